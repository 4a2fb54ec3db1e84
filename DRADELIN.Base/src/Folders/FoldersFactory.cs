using System;
using System.Data;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;

namespace DRADELIN.Base.Folders
{
    /// <summary>
    /// Фабрика для создания типовых папок
    /// </summary>
    public class FoldersFactory : Common.Core.DefaultCoreItemsFactory<FolderTemplate>
    {
        /// <summary>
        /// Folders live in core table 17, the same table Config queries for the root group.
        /// </summary>
        public static long FoldersTableId => 17;

        /// <summary>
        /// В конструкторе указываем в какую таблицу будем добавлять папки
        /// </summary>
        public FoldersFactory(long tableId = 17) : base(tableId) { }

        /// <summary>
        /// Создает новый экземпляр шаблона папки
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        /// <returns>Созданный экземпляр шаблона папки</returns>
        public override FolderTemplate Create(IDbTransaction transaction = null)
        {
            FolderTemplate ret = null;
            // New items are always attached to Config.FoldersBaseGroup, so Config.Init must run
            // before this or a NullReferenceException is thrown.
            Item item = Common.CoreLink.CoreValues.AddCoreItem(TableId, Config.FoldersBaseGroup.ID, transaction);
            if (item != null)
            {
                ret = new FolderTemplate(item);
            }
            else
            {
                // A null item from the core layer is turned into an exception rather than a null
                // result.
                throw new Exception("Ошибка записи в базу данных");
            }

            return ret;
        }
    }
}
