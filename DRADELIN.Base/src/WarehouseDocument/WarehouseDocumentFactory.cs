/*
 * Queries and removes warehouse documents stored in warehouse_documents, building on
 * TaskBaseObjectFactory. Both cancel methods run the same steps inside
 * TransactionHelper.InTransaction. They load the document's table-part rows by ParentId, delete
 * each row, then delete the document through the private Delete. The same t is passed to every
 * call. RestoreCollectionFilter turns a UI filter dictionary into arguments for
 * GetDocumentsFilter, which builds the SQL condition string and parameters for a list query.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory;
using FilterConditions = DRADELIN.Base.Common.OldTasks.Conditions;

namespace DRADELIN.Base.WarehouseDocument
{
    /// <summary>
    /// Фабрика для работы с документом склада
    /// </summary>
    public class WarehouseDocumentFactory : TaskBaseObjectFactory<WarehouseDocument>
    {
        /// <summary>
        /// Passes the documents table name to the base factory.
        /// </summary>
        public WarehouseDocumentFactory() : base(Config.WarehouseDocumentsTableName) { }

        protected override bool OnlyCreatedDefault { get; } = true;

        /// <summary>
        /// Отменить документ оприходования товаров
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="transaction"></param>
        public void CancelOperationAdmission(long docId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(
                (t) =>
                {
                    var warehouseDocumentTablePartFactory = new WarehouseDocumentTablePartFactory();
                    var tablePartFilter = warehouseDocumentTablePartFactory.CreateFilter();
                    // Table-part rows point to their document through ParentId; docId is a long,
                    // so the interpolated condition is a plain number.
                    tablePartFilter.AdditionalFilter = $"ParentId = {docId}";

                    var tableParts = warehouseDocumentTablePartFactory.GetByFilter(tablePartFilter, t);

                    // Rows are deleted first and the document last; with no rows the loop is
                    // skipped and only the document is deleted.
                    foreach (var tablePart in tableParts)
                    {
                        warehouseDocumentTablePartFactory.Delete(tablePart.Id, t);
                    }

                    Delete(docId, t);
                },
                transaction
            );
        }

        /// <summary>
        /// Отменить документ
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="transaction"></param>
        public void CancelOperation(long docId, IDbTransaction transaction = null)
        {
            // Same sequence as CancelOperationAdmission: the table-part rows found by ParentId,
            // then the document.
            TransactionHelper.InTransaction(
                (t) =>
                {
                    var warehouseDocumentTablePartFactory = new WarehouseDocumentTablePartFactory();
                    var tablePartFilter = warehouseDocumentTablePartFactory.CreateFilter();
                    tablePartFilter.AdditionalFilter = $"ParentId = {docId}";

                    var tableParts = warehouseDocumentTablePartFactory.GetByFilter(tablePartFilter, t);

                    foreach (var tablePart in tableParts)
                    {
                        warehouseDocumentTablePartFactory.Delete(tablePart.Id, t);
                    }

                    Delete(docId, t);
                },
                transaction
            );
        }

        /// <summary>
        /// Удаление документа склада
        /// </summary>
        /// <param name="docId"></param>
        /// <param name="transaction"></param>
        /// <exception cref="Exception"></exception>
        private void Delete(long docId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(
                (t) =>
                {
                    // Throws if the id is not found, and throws again if DeleteTask returns false;
                    // the transaction is cast to SqlTransaction, so it must come from a SqlClient
                    // connection.
                    var document = GetById(docId, t);

                    if (document == null)
                        throw new Exception("Не удалось получить документ склада из БД");

                    if (!document.DeleteTask((SqlTransaction)t))
                        throw new Exception("Ошибка удаления документа склада");
                },
                transaction
            );
        }

        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter,
            int? pageNumber,
            int? pageSize,
            string sortProperty,
            Tortalor.Aquilon2.Core.SortModes orderDirection)
        {
            var smartFilter = "";
            DateTime? dateOperationsBegin = null;
            DateTime? dateOperationsEnd = null;

            // Фильтры списка
            List<long> _types = null;
            List<WarehouseDocumentType> documentTypes = null;

            // Only the four known keys are acted on; any other key in the dictionary is ignored.
            foreach (var key in filter.Keys)
            {
                var val = filter[key];

                switch (key)
                {
                    case "txtSmartFilter":
                        smartFilter = val;
                        break;
                    case "dateOperationsBegin":
                        dateOperationsBegin = DtoUtils.RestoreDate(val);
                        break;
                    case "dateOperationsEnd":
                        dateOperationsEnd = DtoUtils.RestoreDate(val);
                        break;
                    case "ddlDocumentTypes":
                        // A null collection leaves documentTypes null, which GetDocumentsFilter
                        // treats as no type condition.
                        _types = DtoUtils.RestoreLongCollection(val);
                        if (_types != null)
                            documentTypes = _types.Select(x => (WarehouseDocumentType)x).ToList();
                        break;
                }
            }

            // A date left null becomes DateTime2.MinSystemDate, which GetDocumentsFilter reads as
            // an open bound.
            return GetDocumentsFilter(smartFilter, dateOperationsBegin ?? DateTime2.MinSystemDate, dateOperationsEnd ?? DateTime2.MinSystemDate, documentTypes);
        }

        public TaskFilter GetDocumentsFilter(string text, DateTime dateBegin, DateTime dateEnd, List<WarehouseDocumentType> documentTypes)
        {
            // The condition is built up in f.AdditionalFilter; each later piece gets " and " only
            // when something is already there, so the string never starts with it.
            var f = CreateFilter();

            // Text filtering
            var sbSmartFilter = new StringBuilder();
            // The search text goes to AppendFilter with a Like condition and the listed columns;
            // whatever it writes into sbSmartFilter becomes the first part of AdditionalFilter.
            AppendFilter(f, sbSmartFilter, text, null, FilterConditions.Like, "text", new string[]
            {
                "id",
                "resultcomment",
                "dogovorClientFio",
                "dogovorAuthorFio",
                "contractNumber",
                "dogovorClientFio",
                "RelativeObjectName"
            });

            f.AdditionalFilter += sbSmartFilter.ToString();

            // Фильтрация по типу 
            if (documentTypes != null && documentTypes.Count > 0)
            {
                if (f.AdditionalFilter != "")
                    f.AdditionalFilter += " and ";
                // Types are written as integer literals, so types with values 1 and 3 give
                // "DocumentType in (1,3)".
                f.AdditionalFilter += $"DocumentType in ({string.Join(",", documentTypes.Select(t => ((int)t).ToString()))})";
            }

            //Фильтрация по временному промежутку
            if (dateBegin > DateTime2.MinSystemDate)
            {
                if (f.AdditionalFilter != "")
                    f.AdditionalFilter += " and ";
                f.AdditionalFilter += "operationDate >= @dateBegin";

                f.FilterParams.Add(new System.Data.SqlClient.SqlParameter("@dateBegin", dateBegin));
            }

            if (dateEnd > DateTime2.MinSystemDate)
            {
                // An end date with a time of day is an inclusive bound at that moment. A bare
                // midnight date means the whole day, so day D at 00:00 becomes operationDate < D+1
                // at 00:00. Only hours, minutes and seconds are checked, so a value with
                // milliseconds alone still counts as a bare date.
                if (dateEnd.Second > 0 || dateEnd.Minute > 0 || dateEnd.Hour > 0)
                {
                    if (f.AdditionalFilter != "")
                        f.AdditionalFilter += " and ";
                    f.AdditionalFilter += "operationDate <= @dateEnd";

                    f.FilterParams.Add(new System.Data.SqlClient.SqlParameter("@dateEnd", dateEnd));
                }
                else
                {
                    if (f.AdditionalFilter != "")
                        f.AdditionalFilter += " and ";
                    f.AdditionalFilter += "operationDate < @dateEnd";

                    f.FilterParams.Add(new System.Data.SqlClient.SqlParameter("@dateEnd", dateEnd.AddDays(1).Date));
                }
            }
            return f;
        }
    }
}
