/*
 * Creates, overwrites and lists pay order requests in the pay orders table. AddPayOrder and
 * UpdatePayOrder take their values from a PrintArgs, the same shape PayOrder.InitPrintArgs fills,
 * and derive Direction from DocumentId. The lists are: 998, 996 and 999 give In; 997 and 995 give
 * Out; any other value gives Internal. Both methods save, then reload the row by id, inside the
 * optional transaction when one is given, and return null if the save reports failure.
 * GetPayOrders builds a filter from the date, branch, company and operation criteria that are
 * actually supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services;
using OBBELOR.Libs.Services.Tasks;
using LANBEREX.Fields;
using System.Data.SqlClient;
using DRADELIN.Base.Money;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Users;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Print;

namespace DRADELIN.Base.Operations
{
    public class PayOrderItemsFactory : DRADELIN.Base.Common.OldTasks.DefaultTaskItemsFactory<PayOrder>
    {
        /// <summary>
        /// Uses the same table name as PayOrder.GetTableName.
        /// </summary>
        public PayOrderItemsFactory() : base(Config.PayOrdersTableName)
        {

        }

        /// <summary>
        /// Builds a new order from args with OperationId set from operationId. For example,
        /// DocumentId 997 yields Out and 1000 yields Internal. It saves the order and returns a
        /// reloaded copy, or null when Add returns false.
        /// </summary>
        public PayOrder AddPayOrder(PrintArgs args, SourceObject source, long companyId, long userId,string userName, long operationId, System.Data.IDbTransaction tran = null)
        {
            var payOrder = new PayOrder
            {
                OwnerId = userId,
                OwnerTitle = userName,
                Direction = args.DocumentId == 998 || args.DocumentId == 996 || args.DocumentId == 999
                                    ? MoneyDirection.In
                                    : (args.DocumentId == 997 || args.DocumentId == 995 ? MoneyDirection.Out : MoneyDirection.Internal),           
                OperationId = operationId,
                FilialId = args.FilialId,
                FilialTitle = args.FilialTitle,
                CompanyId = companyId,
                DocumentNumber = args.DocumentNumber,
                StringDocumentNumber = args.StringDocumentNumber,
                CalcOperationId = args.CalcOperationId,
                DogovorId = args.DogovorId,
                DogovorStringNumber = args.DogovorStringNumber,
                Summ = args.Summ,
                IsNds = args.IsNds,
                DogovorClientId = args.ClientId,
                DogovorClientName = args.ClientName,
                Title = args.DocumentTitle,
                Description = args.Text1,
                DocumentId = args.DocumentId,
                AccountNumber = args.AdditionalParams,
                PaymentCategories = args.PaymentCategories,
                CompanyName = args.CompanyName,
                CompanyShortName = args.CompanyShortName,
                StructTitle = args.StructTitle,
                Director = args.Director,
                Accountant = args.Accountant,
                Kassir = args.Kassir,
                DogovorSignUserId = args.DogovorSignUserId,
                OKPO = args.CompanyOkpo,
                OrderGroupName = args.OrderGroupName
            };

            // The source's Code is stored; no source stores -1.
            if (source != null)
            {
                payOrder.SourceTypeId = source.Code;
            }
            else
            {
                payOrder.SourceTypeId = -1;
            }
            bool addresult = false;
            // With no transaction the order is added on its own; otherwise it joins the caller's
            // transaction.
            if (tran == null)
                addresult = payOrder.Add();
            else
                addresult = payOrder.Add(tran);

            // On success the order is reloaded by id, so the caller gets the stored values read
            // through LoadAdditionalFields rather than the in-memory object.
            if (!addresult)
            {
                payOrder = null;
            }
            else
            {
                // Reloading within the same transaction lets the read see a row that is not yet
                // committed.
                if (tran == null)
                    payOrder = new PayOrder(payOrder.Id);
                else
                    payOrder = new PayOrder(payOrder.Id, tran);
            }

            return payOrder;
        }
        /// <summary>
        /// Loads the request by id, overwrites it from args and returns a fresh reload, or null if
        /// the update fails. As in AddPayOrder, 998, 996 and 999 map to an incoming order.
        /// </summary>
        public PayOrder UpdatePayOrder(long id, PrintArgs args, SourceObject source, long companyId, long userId, string userName, SqlTransaction tran = null)
        {
            // The existing order is loaded first so that fields not taken from args keep their
            // stored values.
            PayOrder payOrder = null;
            if (tran != null)
                payOrder = new PayOrder(id, tran);
            else
                payOrder = new PayOrder(id);
            payOrder.OwnerId = userId;
            payOrder.OwnerTitle = userName;

            // Same DocumentId mapping as AddPayOrder; 997 and 995 give Out, anything else outside
            // the In list gives Internal.
            MoneyDirection direction = args.DocumentId == 998 || args.DocumentId == 996 || args.DocumentId == 999
                            ? MoneyDirection.In
                            : (args.DocumentId == 997 || args.DocumentId == 995 ? MoneyDirection.Out : MoneyDirection.Internal);

            // The document number changes only when branch, company or direction changes. The
            // comparison must run before the assignments below. For example, stored number 12 with
            // the same branch, company and direction stays 12 even if args carries 15.
            if (payOrder.FilialId != args.FilialId || payOrder.CompanyId != companyId || payOrder.Direction != direction)
            {
                payOrder.DocumentNumber = args.DocumentNumber;
                payOrder.StringDocumentNumber = args.StringDocumentNumber;
            }
            payOrder.Direction = direction;
            payOrder.FilialId = args.FilialId;
            payOrder.FilialTitle = args.FilialTitle;
            payOrder.CompanyId = companyId;
            payOrder.DogovorId = args.DogovorId;
            payOrder.DogovorStringNumber = args.DogovorStringNumber;
            payOrder.Summ = args.Summ;
            payOrder.DogovorClientId = args.ClientId;
            payOrder.DogovorClientName = args.ClientName;
            payOrder.Title = args.DocumentTitle;
            payOrder.Description = args.Text1;
            payOrder.DocumentId = args.DocumentId;
            payOrder.AccountNumber = args.AdditionalParams;
            payOrder.PaymentCategories = args.PaymentCategories;
            payOrder.CompanyName = args.CompanyName;
            payOrder.CompanyShortName = args.CompanyShortName;
            payOrder.StructTitle = args.StructTitle;
            payOrder.Director = args.Director;
            payOrder.Accountant = args.Accountant;
            payOrder.OKPO = args.CompanyOkpo;
            payOrder.Kassir = args.Kassir;
            payOrder.OrderGroupName = args.OrderGroupName;

            if (source != null)
            {
                payOrder.SourceTypeId = source.Code;
            }
            else
            {
                payOrder.SourceTypeId = -1;
            }

            // A null transaction is passed through unchanged. A false result returns null instead
            // of a reload.
            if (!payOrder.UpdateTask(tran))
            {
                payOrder = null;
            }
            else
            {
                if (tran == null)
                    payOrder = new PayOrder(payOrder.Id);
                else
                    payOrder = new PayOrder(payOrder.Id, tran);
            }

            return payOrder;
        }
        /// <summary>
        /// Conditions are joined with "and", and each is skipped when its argument is unset. Dates
        /// at or before DateTime2.MinSystemDate, non-positive ids, and a null or empty id list add
        /// no condition.
        /// </summary>
        public List<PayOrder> GetPayOrders(long filialId, long companyId, DateTime dateBegin, DateTime dateEnd, List<long> operationIds = null, System.Data.IDbTransaction transaction = null)
        {
            var filter = CreateFilter();
            if (dateBegin > DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter = "creationtime >= @dateBegin";
                // Only the date part of dateBegin is used, so the whole first day is included.
                filter.FilterParams.Add(new SqlParameter("@dateBegin", dateBegin.Date));
            }
            if (dateEnd > DateTime2.MinSystemDate)
            {
                if (filter.AdditionalFilter != "")
                    filter.AdditionalFilter = filter.AdditionalFilter + " and ";
                filter.AdditionalFilter = filter.AdditionalFilter + "creationtime < @dateEnd";
                // One day is added and truncated so the whole end day is included: an end of the
                // 10th at 14:00 becomes creationtime before midnight starting the 11th.
                filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd.AddDays(1).Date));
            }
            if (filialId > 0)
            {
                if (filter.AdditionalFilter != "")
                    filter.AdditionalFilter = filter.AdditionalFilter + " and ";
                filter.AdditionalFilter = filter.AdditionalFilter + "filialId = " + filialId;
            }
            if (companyId > 0)
            {
                if (filter.AdditionalFilter != "")
                    filter.AdditionalFilter = filter.AdditionalFilter + " and ";
                filter.AdditionalFilter = filter.AdditionalFilter + "companyId = " + companyId;
            }
            if (operationIds != null && operationIds.Count > 0)
            {
                if (filter.AdditionalFilter != "")
                    filter.AdditionalFilter = filter.AdditionalFilter + " and ";
                // The ids are joined into a comma-separated IN list on the objectid_1 column.
                filter.AdditionalFilter = filter.AdditionalFilter + "objectid_1 in (" + string.Join(",", operationIds) + ")";
            }
            // Results are sorted by objectid_3, then newest first within each value.
            filter.OrderQuery = "order by objectid_3, creationtime desc";
            filter.OrderColumnType = "datetime";
            return GetByFilter(filter, transaction).ToList();
        }
    }
}
