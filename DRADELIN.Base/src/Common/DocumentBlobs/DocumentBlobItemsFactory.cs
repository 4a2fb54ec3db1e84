using System;
using System.Data;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Common.DocumentBlobs
{
    /// <summary>
    /// Фабрика элементов типа DocumentBlob.
    /// </summary>
    public class DocumentBlobItemsFactory : DefaultMyVerySmartTaskItemsFactory<DocumentBlob, long>
    {
        #region Properties

        /// <summary>
        /// The blob table is named directly rather than by catalog id.
        /// </summary>
        protected override string TableName => "DocumentBlob";

        #endregion

        #region Public methods

        /// <summary>
        /// Загружает бинарные данные.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="data">Данные.</param>
        /// <param name="transaction">Транзакция БД.</param>
        public void UploadData(long id, byte[] data, IDbTransaction transaction)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Create is inherited from a base not shown here; the blob then takes the caller's id
            // so that later lookups by that id find it.
            DocumentBlob blob = Create();
            blob.SetId(id);
            blob.Data = data;

            // The add joins the caller's transaction when one is given.
            TransactionHelper.InTransaction(t => Add(blob, t), transaction);
        }

        /// <summary>
        /// Перезагружает бинарные данные.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="data">Данные.</param>
        /// <param name="transaction">Транзакция БД.</param>
        /// <returns>Данные, загруженные ранее.</returns>
        public byte[] ReloadData(long id, byte[] data, IDbTransaction transaction)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Lookup and update run in one transaction so the returned old data matches what was
            // replaced.
            return TransactionHelper.InTransaction(t =>
            {
                var blob = GetById(id, t);
                // Reloading needs an existing blob; use UploadData for a new id.
                if (blob == null)
                    throw new InvalidOperationException();

                var oldData = blob.Data;
                blob.Data = data;
                Modify(blob, t);

                return oldData;
            }, transaction);
        }

        /// <summary>
        /// Загружает бинарные данные.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="transaction">Транзакция БД.</param>
        /// <returns>Данные.</returns>
        public byte[] DownloadData(long id, IDbTransaction transaction)
        {
            // Returns null when no blob has this id, and also when the stored data is null.
            return TransactionHelper.InTransaction(t => GetById(id, t), transaction)?.Data;
        }

        /// <summary>
        /// Проверяет наличие данных.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="transaction">Транзакция БД.</param>
        /// <returns>Признак существования данных.</returns>
        public bool DataExist(long id, IDbTransaction transaction)
        {
            return TransactionHelper.InTransaction(t => CheckById(id, t), transaction);
        }

        #endregion
    }
}
