/*
 * Builds database filters and runs queries for payment requests, which live as task rows in the
 * a2_tasks table. RestoreCollectionFilter turns a dictionary of UI control values into typed
 * criteria and hands them to GetPaymentRequestsFilter. That method appends SQL fragments to the
 * filter's AdditionalFilter text and adds matching parameters to FilterParams. Other methods load
 * requests by owner, client or id list, and sum signed amounts. They also create simple requests
 * and link or unlink calculations to complex requests through the PaymentRequestId column. The
 * write methods run their commands on the connection of the transaction the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using static DRADELIN.Base.Companies.Config;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Money;
using DRADELIN.Base.Payments;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Images.Dom;
using DRADELIN.Base.Security;
using DRADELIN.Base.WPF.Utils.Annotations;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.PaymentRequests
{
    /// <summary>
    /// Factory for PaymentRequest objects, bound to the a2_tasks table through the base
    /// constructor.
    /// </summary>
    public class PaymentRequestItemsFactory : TaskBaseObjectFactory<PaymentRequest>
    {
        public PaymentRequestItemsFactory() : base("a2_tasks")
        {
        }

        /// <summary>
        /// Takes the base filter and narrows it to the payment task category by setting SystemId to
        /// Payments.Config.PaysTaskCategoryId.
        /// </summary>
        protected override OBBELOR.Libs.Services.Tasks.TaskFilter CreateFilter(bool onlyCreated, bool withoutParent)
        {
            var filter = base.CreateFilter(onlyCreated, withoutParent);
            filter.SystemId = Payments.Config.PaysTaskCategoryId;
            return filter;
        }

        /// <summary>
        /// Reads each key of the UI filter dictionary and ignores keys it does not know. Each value
        /// is converted into a typed list or value. Any criterion whose key is absent stays null or
        /// zero, and GetPaymentRequestsFilter adds no clause for it.
        /// </summary>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial,
            List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter,
            int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            var text = "";
            long? typeValue;
            // Shared scratch list, reused by every key that holds a list of enum codes before the
            // cast to the matching enum type.
            List<long> values = null;
            DateTime? beginDate = new DateTime?();
            DateTime? endDate = new DateTime?();
            long requestorId = 0;
            List<long> categories = null;
            List<long> filials = null;
            List<PaymentResultStates> states = null;
            List<SecurityStatementStates> statements = null;
            List<MoneyTransferTypes> types = null;
            List<long> companies = null;
            List<string> flags = null;
            var typePaymentRequest = 0;
            var users = UserItemsFactory.Instance.GetUsers().ToList();
            foreach (var key in filter.Keys)
            {
                var value = filter[key];
                switch (key)
                {
                    case "txtSmartFilter":
                        text = value;
                        break;
                    case "ddlMoneyMoveFilials":
                        filials = DtoUtils.RestoreFilials(value, aviableUserFilials, currentUserFilial);
                        break;
                    case "ddlMoneyMoveCompany":
                        companies = DtoUtils.RestoreCompanies(value, aviableUserCompanies);
                        break;
                    case "ddlSecurityStatement":
                        values = DtoUtils.RestoreLongCollection(value);
                        // When the stored text yields no collection, the typed list stays null, so
                        // no status condition is added later.
                        if (values != null)
                        {
                            statements = values.Select(a => (SecurityStatementStates)a).ToList();
                        }

                        break;
                    case "ddlCalulationState":
                        values = DtoUtils.RestoreLongCollection(value);
                        if (values != null)
                        {
                            states = values.Select(a => (PaymentResultStates)a).ToList();
                        }

                        break;
                    case "ddlCategories":
                        categories = DtoUtils.RestoreLongCollection(value);
                        break;
                    case "ddlMoneyTransferTypes":
                        values = DtoUtils.RestoreLongCollection(value);
                        if (values != null)
                        {
                            types = values.Select(a => (MoneyTransferTypes)a).ToList();
                        }

                        break;
                    case "ddlTypePaymentRequest":
                        typeValue = DtoUtils.RestoreLongValue(value);
                        if (typeValue.HasValue)
                        {
                            // Only 1 and 2 have an effect downstream (regular and non-regular
                            // requests). Any other value leaves the filter open.
                            typePaymentRequest = (int)typeValue.Value;
                        }

                        break;
                    case "dateMoneyMoveBegin":
                        beginDate = DtoUtils.RestoreDate(value);
                        break;
                    case "dateMoneyMoveEnd":
                        endDate = DtoUtils.RestoreDate(value);
                        break;
                    case "ddlFlags":
                        flags = DtoUtils.RestoreFlags(value);
                        break;
                    case "chbOnlyUserRequests":
                        // Resolves to the current user's id when the box is checked and to -1
                        // otherwise. GetPaymentRequestsFilter only applies an owner when the id is
                        // above zero, so -1 and the default 0 both mean any owner.
                        requestorId = value == "1" ? ClientSession.Instance.User.ID : -1;
                        break;
                }
            }

            // A missing begin date becomes MinSystemDate, which the builder treats as no lower
            // bound. A missing end date becomes MaxSystemDate, which still passes the builder's
            // "later than MinSystemDate" check, so an upper bound clause is always emitted.
            var dateBegin = beginDate ?? OBBELOR.Libs.DateTime2.MinSystemDate;
            endDate = endDate ?? OBBELOR.Libs.DateTime2.MaxSystemDate;
            return GetPaymentRequestsFilter(dateBegin, endDate.Value, requestorId, categories, filials, companies, text, flags, states,
                statements, types, typePaymentRequest);
        }

        /// <summary>
        /// Composes the filter in a fixed order: owner, base text, top-level objectType 3 rows,
        /// filials, categories, free text, dates, states, security statements, transfer types,
        /// companies, flags and the regular-payment type. Every clause after the first starts with
        /// " and ", so it depends on the preceding text already being a valid condition. Null or
        /// empty lists add nothing.
        /// </summary>
        public OBBELOR.Libs.Services.Tasks.TaskFilter GetPaymentRequestsFilter(
            DateTime dateBegin,
            DateTime dateEnd,
            long ownerId,
            List<long> paysCategories,
            List<long> filialIds,
            List<long> companyIds,
            string filterString,
            List<string> flags,
            List<PaymentResultStates> calculationStates = null,
            List<SecurityStatementStates> securityStatements = null,
            List<MoneyTransferTypes> transferTypes = null,
            int typePaymentRequest = 0)
        {
            var filter = CreateFilter();
            if (ownerId > 0L)
            {
                filter.OwnerId = ownerId;
            }

            var stringBuilder = new StringBuilder();
            // Joins onto whatever condition CreateFilter already placed in AdditionalFilter.
            // Without this step the parentId clause would run into it with no operator.
            if (filter.AdditionalFilter != "")
            {
                filter.AdditionalFilter += " and ";
            }

            filter.AdditionalFilter += " parentId = 0";
            filter.AdditionalFilter = filter.AdditionalFilter + " and objectType = " + 3;
            var hasFilials = filialIds != null && filialIds.Any();
            if (hasFilials)
            {
                // AppendFilter writes the filial condition into stringBuilder, which is then
                // appended as one more " and " clause.
                DefaultTaskItemsFactory<PaymentRequest>.AppendFilter(filter, stringBuilder, filialIds, Conditions.Equal, "filialId", "filialId");
                filter.AdditionalFilter = filter.AdditionalFilter + " and " + stringBuilder;
            }

            // Non-positive category ids are dropped and the rest are joined with commas, with the
            // trailing comma trimmed. For example, [5, 0, 7] gives "5,7,", then "objectid_1 in
            // (5,7)". If no id is positive, no clause is added.
            if (paysCategories != null)
            {
                var categoryIds = "";
                foreach (var cid in paysCategories)
                {
                    if (cid > 0L)
                    {
                        categoryIds = categoryIds + cid + ",";
                    }
                }

                if (categoryIds.Length > 0)
                {
                    categoryIds = categoryIds.Substring(0, categoryIds.Length - 1);
                    filter.AdditionalFilter = filter.AdditionalFilter + " and (objectid_1 in (" + categoryIds + "))";
                }
            }

            var idValue = 0L;
            // The text is matched with LIKE '%text%' against several columns through the @osn
            // parameter. If GetLong yields a positive number, an "or id = n" test is also added.
            // If GetDouble yields a value of zero or more, "or floatSumm = @sum" is added, with
            // @sum registered only in that case so the SQL and its parameters stay in step.
            if (!string.IsNullOrEmpty(filterString))
            {
                idValue = filterString.GetLong();
                var sumValue = filterString.GetDouble();
                filter.AdditionalFilter = filter.AdditionalFilter + " and (dogovorStringNumber like @osn or docPackTypeCode like @osn or dogovorClientFio like @osn or moneyDescription like @osn or categoryTitle like @osn " +
                                              (idValue > 0L ? " or id = " + idValue : "") + (sumValue >= 0.0 ? " or floatSumm = @sum" : "") +
                                              " or ownername like @osn)";
                filter.FilterParams.Add(new SqlParameter("@osn", "%" + filterString + "%"));
                if (sumValue >= 0.0)
                {
                    filter.FilterParams.Add(new SqlParameter("@sum", sumValue));
                }
            }

            // The lower bound is skipped when the begin date equals MinSystemDate, the "not set"
            // value from RestoreCollectionFilter.
            if (dateBegin > OBBELOR.Libs.DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and factCreationDate >= @dateBegin";
                filter.FilterParams.Add(new SqlParameter("@dateBegin", dateBegin));
            }

            // An end value carrying a time of day is used as an inclusive upper bound. A bare date
            // at midnight is widened to the whole day by using "< next midnight". For example, day
            // D 18:30 gives "<= D 18:30", while day D 00:00 gives "< D+1 00:00".
            if (dateEnd > OBBELOR.Libs.DateTime2.MinSystemDate)
            {
                if (dateEnd.Second > 0 || dateEnd.Minute > 0 || dateEnd.Hour > 0)
                {
                    filter.AdditionalFilter += " and factCreationDate <= @dateEnd";
                    filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd));
                }
                else
                {
                    filter.AdditionalFilter += " and factCreationDate < @dateEnd";
                    filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd.AddDays(1D).Date));
                }
            }

            // One state produces "= code" and several produce "in (codes)", with each enum written
            // as its integer value. Security statements and transfer types below follow the same
            // pattern.
            if (calculationStates != null && calculationStates.Count > 0)
            {
                if (calculationStates.Count == 1)
                {
                    filter.AdditionalFilter = string.Concat(filter.AdditionalFilter, " and calculationState = ",
                        (int) calculationStates[0]);
                }
                else
                {
                    filter.AdditionalFilter = filter.AdditionalFilter + " and calculationState in (" +
                                              string.Join(",", calculationStates.Select(a => (int) a)) + ")";
                }
            }

            if (securityStatements != null && securityStatements.Count > 0)
            {
                if (securityStatements.Count == 1)
                {
                    filter.AdditionalFilter = string.Concat(filter.AdditionalFilter, " and AggregatedSecurityStatusCode = ",
                        (int) securityStatements[0]);
                }
                else
                {
                    filter.AdditionalFilter = filter.AdditionalFilter + " and AggregatedSecurityStatusCode in (" +
                                              string.Join(",", securityStatements.Select(a => (int) a)) + ")";
                }
            }

            if (transferTypes != null && transferTypes.Count > 0)
            {
                if (transferTypes.Count == 1)
                {
                    filter.AdditionalFilter = string.Concat(filter.AdditionalFilter, " and TransferMoneyType = ",
                        (int) transferTypes[0]);
                }
                else
                {
                    filter.AdditionalFilter = filter.AdditionalFilter + " and TransferMoneyType in (" +
                                              string.Join(",", transferTypes.Select(a => (int) a)) + ")";
                }
            }

            var hasCompanies = companyIds != null && companyIds.Count > 0;
            // The company condition is skipped when the number of positive ids equals the number
            // of companies in CompaniesBuffer, so selecting every company adds no clause. For
            // example, 3 positive ids against 3 buffered companies leaves the filter open, while 2
            // of 3 restricts it. An empty list adds no clause.
            if (hasCompanies && companyIds.Count(x => x > 0L) != CompaniesBuffer.Values.Count)
            {
                filter.AdditionalFilter = filter.AdditionalFilter + " and companyId in ( " + string.Join(",", companyIds) + ")";
            }

            // A single empty flag means "no template flags", matched as Flags = ''. Otherwise each
            // flag becomes its own LIKE parameter, and the parameters are ORed inside parentheses.
            // For example, ["4","9"] gives "(Flags LIKE @flag0 OR Flags LIKE @flag1)", with
            // patterns %TemplateId":4% and %TemplateId":9%.
            var hasFlags = flags != null && flags.Count > 0;
            if (hasFlags)
            {
                if (flags.Count == 1 && string.IsNullOrEmpty(flags[0]))
                {
                    filter.AdditionalFilter += " and Flags = ''";
                }
                else
                {
                    filter.AdditionalFilter += " and (";
                    for (var index = 0; index < flags.Count; index++)
                    {
                        var flagParamName = "@flag" + index;
                        filter.AdditionalFilter += "Flags LIKE " + flagParamName;
                        filter.FilterParams.Add(new SqlParameter(flagParamName, "%TemplateId\":" + flags[index] + "%"));
                        if (index + 1 < flags.Count)
                        {
                            filter.AdditionalFilter += " OR ";
                        }
                    }

                    filter.AdditionalFilter += ")";
                }
            }

            // 1 keeps only regular payment requests and 2 only non-regular ones. Any other
            // positive value adds no clause.
            if (typePaymentRequest > 0)
            {
                switch (typePaymentRequest)
                {
                    case 1:
                        filter.AdditionalFilter += " and IsRegularPayment = 1";
                        break;
                    case 2:
                        filter.AdditionalFilter += " and IsRegularPayment = 0";
                        break;
                }
            }

            return filter;
        }

        /// <summary>
        /// Simple requests supply their own payments through GetPayments. Complex requests collect
        /// the calculations linked to them by PaymentRequestId, then fetch the payments for those
        /// calculation ids. Any other request type returns an empty list.
        /// </summary>
        public List<PayTask> GetPaymentsForPaymentRequests(PaymentRequest request, IDbTransaction transaction)
        {
            var result = new List<PayTask>();
            switch (request.PaymentRequestType)
            {
                case PaymentRequestTypes.Simple:
                    result = request.GetPayments(transaction);
                    break;
                case PaymentRequestTypes.Complex:
                    var calculationsForPaymentRequest = GetCalculationsForPaymentRequest(request.Id, transaction);
                    result = new PaymentItemsFactory().GetPaymentsForCalculationsIds(
                        calculationsForPaymentRequest.Select(x => x.Id).ToList(), transaction);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Sets PaymentRequestId to -1 on every row linked to the request, which detaches all of
        /// its calculations. The command uses the caller's transaction and its connection, so the
        /// transaction must not be null.
        /// </summary>
        public void UnbindCalculatonsFromComplexRequest(long requestId, IDbTransaction transaction)
        {
            using (var sqlCommand = new SqlCommand("update a2_tasks set PaymentRequestId = -1 where PaymentRequestId = " + requestId,
                transaction.Connection as SqlConnection) {Transaction = transaction as SqlTransaction})
            {
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns an empty list without querying when requestId is zero or negative. Otherwise it
        /// loads calculations whose PaymentRequestId equals the id through CalculationItemsFactory.
        /// The work runs inside TransactionHelper.InTransaction with the given transaction.
        /// </summary>
        public List<CalculationInfo> GetCalculationsForPaymentRequest(long requestId, IDbTransaction transaction = null)
        {
            var calcList = new List<CalculationInfo>();
            if (requestId > 0L)
            {
                TransactionHelper.InTransaction(t =>
                {
                    var itemsFactory = new CalculationItemsFactory();
                    var filter = itemsFactory.CreateFilter();
                    filter.AdditionalFilter = filter.AdditionalFilter + " PaymentRequestId = " + requestId;
                    calcList = itemsFactory.GetByFilter(filter, transaction).ToList();
                }, transaction);
            }

            return calcList;
        }

        /// <summary>
        /// Ids are queried in chunks produced by SplitArray(100), one "in (...)" query per chunk,
        /// and the results are appended in chunk order. A null or empty id list returns an empty
        /// list with no query.
        /// </summary>
        public List<CalculationInfo> GetCalculationsForPaymentRequestIds(List<long> requestIds,
            IDbTransaction transaction = null)
        {
            var calcList = new List<CalculationInfo>();
            if (requestIds != null && requestIds.Count > 0)
            {
                TransactionHelper.InTransaction(t =>
                {
                    foreach (var items in requestIds.SplitArray(100))
                    {
                        var itemsFactory = new CalculationItemsFactory();
                        var filter = itemsFactory.CreateFilter();
                        filter.AdditionalFilter = filter.AdditionalFilter + " PaymentRequestId in (" + string.Join(",", items) + ")";
                        calcList.AddRange(itemsFactory.GetByFilter(filter, transaction));
                    }
                }, transaction);
            }

            return calcList;
        }

        /// <summary>
        /// Returns null for no calculations. When all calculations share one CategoryId, it returns
        /// that id with the first calculation's title. Otherwise it returns -1 with the distinct
        /// titles joined by ", ". For example, (2,"Rent"), (5,"Fuel"), (2,"Rent") give (-1, "Rent,
        /// Fuel").
        /// </summary>
        public Tuple<long, string> GetCategoryFromCalculations(List<CalculationInfo> calculations)
        {
            if (calculations == null || calculations.Count == 0)
                return null;

            if (calculations.Select(x => x.CategoryId).Distinct().Count() == 1)
                return new Tuple<long, string>(calculations.First().CategoryId, calculations.First().CategoryTitle);

            var uniqueCategories = calculations.Select(x => x.CategoryTitle).Distinct();

            return new Tuple<long, string>(-1, string.Join(", ", uniqueCategories));
        }

        /// <summary>
        /// Recomputes and relinks a complex request. The calculations sum must not be positive, or
        /// an exception is thrown. The request stores the negated total, so a total of -1200 is
        /// saved as 1200. After the save, every earlier link is removed and then only the given
        /// calculation ids are linked. Running the unlink before the link means calculations
        /// dropped from the list end up detached while the ones kept are relinked.
        /// </summary>
        public void UpdateComplexPaymentRequest(PaymentRequest request, List<CalculationInfo> calculations, IDbTransaction transaction)
        {
            var total = 0D;
            if (calculations != null)
                total = calculations.CalculationsSum();

            // A null or empty calculation list gives a total of 0, which passes this check and
            // saves a zero sum.
            if (total > 0D)
                throw new Exception("Сумма заявки на оплату должна быть больше 0");

            request.SetCalculationSum(-1 * total, -1, "", 0);
            // The request row is saved before any links change. If saving fails, the method throws
            // and no calculation is unlinked or relinked.
            if (!TryModify(request, transaction))
                throw new Exception("Ошибка сохранения комлпексной заявки на оплату");

            UnbindCalculatonsFromComplexRequest(request.Id, transaction);
            if (calculations != null && calculations.Count > 0)
            {
                using (var sqlCommand = new SqlCommand(
                    "update a2_tasks set PaymentRequestId = " + request.Id + " where id in (" + string.Join(",", calculations.Select(x => x.Id)) + ")",
                    transaction.Connection as SqlConnection) {Transaction = transaction as SqlTransaction})
                {
                    sqlCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Loads top-level objectType 3 requests for one owner, newest first. Both dates are cut to
        /// whole days: the begin date's time is dropped, and the end date becomes an exclusive
        /// bound at the following midnight, so the whole end day is included.
        /// </summary>
        public List<PaymentRequest> GetPaymentRequestsForUser(
            long ownerId,
            DateTime dateBegin,
            DateTime dateEnd,
            IDbTransaction transaction = null)
        {
            var filter = CreateFilter();
            filter.OwnerId = ownerId;
            // Assigned rather than appended, so any condition CreateFilter placed in
            // AdditionalFilter is replaced here.
            filter.AdditionalFilter = string.Format("objectType = {0} and parentid = 0", 3);
            if (dateBegin > OBBELOR.Libs.DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and factCreationDate >= @dateBegin";
                filter.FilterParams.Add(new SqlParameter("@dateBegin", dateBegin.Date));
            }

            if (dateEnd > OBBELOR.Libs.DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and factCreationDate < @dateEnd";
                filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd.AddDays(1D).Date));
            }

            filter.OrderQuery = "order by factCreationDate desc";
            filter.OrderColumnType = "datetime";
            return (from p in GetByFilter(filter, transaction)
                select p).ToList();
        }

        /// <summary>
        /// Returns an empty list for a client id of zero or below. Category ids are used as given,
        /// without dropping non-positive values as GetPaymentRequestsFilter does. Both dates are
        /// taken with their time intact, and the end date is an exclusive bound. Ties on creation
        /// time are ordered by id, newest first.
        /// </summary>
        public List<PaymentRequest> GetPaymentRequestsForClient(
            long clientId,
            long[] paysCategories,
            DateTime beginDate,
            DateTime endDate,
            IDbTransaction tran = null)
        {
            if (0L >= clientId)
                return new List<PaymentRequest>();

            var filter = CreateFilter();
            filter.AdditionalFilter = string.Format("objectType = {0} and parentid = 0", 3);
            filter.AdditionalFilter += " and dogovorClientId = @clientId";
            filter.FilterParams.Add(new SqlParameter("@clientId", clientId));
            if (paysCategories != null && paysCategories.Length > 0)
            {
                filter.AdditionalFilter = filter.AdditionalFilter + " and (objectid_1 in (" +
                                          string.Join(",", paysCategories.Select(x => x.ToString()).ToArray()) + "))";
            }

            if (beginDate > OBBELOR.Libs.DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and factCreationDate >= @beginDate";
                filter.FilterParams.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (endDate > OBBELOR.Libs.DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and factCreationDate < @endDate";
                filter.FilterParams.Add(new SqlParameter("@endDate", endDate));
            }

            filter.OrderQuery = "order by factCreationDate desc, id desc";
            filter.OrderColumnType = "datetime";
            return (from p in GetByFilter(filter, tran)
                select p).ToList();
        }

        /// <summary>
        /// Sums floatSumm over objectType 3 rows, adding rows whose payDirection is 1 and
        /// subtracting all others. For example, 100 in direction 1 and 30 in another direction give
        /// 70. The filial and company filters apply only above zero. The source filter on
        /// objectid_3 applies at zero or above, so -1 turns it off while 0 is a real value. The
        /// query text is appended as one more " and " clause, and every entry of dbParams is added
        /// to the command, so the list must not be null. The result is rounded to two decimals.
        /// </summary>
        public double GetPaymentRequestsSum(IDbTransaction transaction,
            long filialId, long companyId, long source, string query,
            List<SqlParameter> dbParams)
        {
            return Math.Round(TransactionHelper.InTransaction(t =>
            {
                var result = 0.0;
                var text = string.Format("select sum(case payDirection when 1 then floatSumm else floatSumm*(-1) end) " +
                                         "from a2_tasks where objectType = {0}",
                    3);
                if (filialId > 0)
                {
                    text += string.Format(" and filialId = {0}", filialId);
                }

                if (companyId > 0)
                {
                    text += string.Format(" and companyId = {0}", companyId);
                }

                if (source >= 0)
                {
                    text += string.Format(" and objectid_3 = {0}", source);
                }

                if (!string.IsNullOrEmpty(query))
                {
                    text += " and " + query;
                }

                using (var sqlCommand = new SqlCommand(text, t.Connection as SqlConnection))
                {
                    sqlCommand.Transaction = t as SqlTransaction;
                    foreach (var sqlParameter in dbParams)
                    {
                        sqlCommand.Parameters.Add(sqlParameter);
                    }

                    var val = sqlCommand.ExecuteScalar();
                    if (val is DBNull)
                    {
                        result = 0.0;
                    }
                    else
                    {
                        result = Convert.ToDouble(val);
                    }
                }

                return result;
            }, transaction), 2);
        }

        /// <summary>
        /// Creates and saves a simple outgoing payment request and returns it re-read from the
        /// database. It requires a non-null transaction and a filialId above zero, and throws
        /// otherwise.
        /// </summary>
        public PaymentRequest AddPaymentRequest(IBaseObject primaryObject, ClientInfo client,
            DateTime accountingDate, long payCategory, string subCategory,
            long ownerId, string ownerTitle, string description, double sum, long itemsCount, string itemsCountTitle,
            MoneyTransferTypes? transferType, long filialId, long companyId, bool isRegularPayment,
            PaymentRequestRegularType regularPaymentType, string comment, [NotNull] IDbTransaction transaction,
            XImagesContainer xImages = null)
        {
            if (transaction == null)
                throw new NullReferenceException("Транзакция не задана");

            PaymentRequest r = null;
            if (filialId > 0)
            {
                // Angle brackets are stripped from the description before it is stored.
                if (!string.IsNullOrEmpty(description))
                    description = description.Replace("<", "").Replace(">", "");
                var category = CategoriesFactory.GetCategoryByIdFromBuffer(payCategory);
                r = new PaymentRequest();
                r.PaymentRequestType = PaymentRequestTypes.Simple;
                r.Direction = MoneyDirection.Out;
                r.AccountingDate = accountingDate;
                // A null client gives id -1, an empty name, None statuses and a 0 bonus percent. A
                // client marked DontAddBonuses also gets 0 bonus percent.
                r.CalculationClientId = client?.ItemID ?? -1;
                r.CalculationClientFio = client?.DisplayName ?? "";
                r.ClientLegalStatus = client?.ClientLegalStatus ?? ClientLegalStatusTypes.None;
                r.ClientLoyaltyStatus = client?.ClientLoyaltyStatus ?? ClientLoyaltyStatusTypes.None;
                r.ClientBonusPercentForCalculation = client?.BonusPercent ?? 0;
                if (client != null && client.DontAddBonuses)
                    r.ClientBonusPercentForCalculation = 0;
                r.SetSlaveObjects(primaryObject, null);
                r.OwnerId = ownerId;
                r.OwnerTitle = ownerTitle ?? "";
                r.SystemId = Payments.Config.PaysTaskCategoryId;
                r.CategoryId = payCategory;
                // The category comes from the in-memory buffer, and the title stays empty when the
                // id is not found there.
                r.CategoryTitle = category?.Title ?? "";
                r.SubCategory = subCategory;
                r.SetCalculationSum(sum, -1, "", 0);
                r.Amount = itemsCount;
                r.AmountTitle = itemsCountTitle;
                r.MoneyDescription = description;
                if (transferType.HasValue && transferType.HasValue)
                    r.TransferMoneyType = transferType.Value;
                else
                    r.TransferMoneyType = MoneyTransferTypes.None;
                // Convert.ToInt32 throws an OverflowException when filialId exceeds the int range.
                r.FilialId = Convert.ToInt32(filialId);
                r.CompanyId = companyId;
                r.IsRegularPayment = isRegularPayment;
                r.PaymentRequestRegularType = regularPaymentType;
                r.ResultComment = comment ?? "";
                r.Photos = xImages;
                if (!r.Add(transaction))
                    throw new Exception("ошибка добавления заявки на оплату: " + r.LastError);

                // The saved row is loaded again by its new id within the same transaction, so the
                // returned object holds the values as stored. If it cannot be loaded, an exception
                // is thrown.
                r = new PaymentRequest(r.Id, transaction);
                if (!r.Loaded)
                    throw new Exception("ошибка выборки созданной заявки на оплату");
            }
            else
            {
                throw new Exception("не указан код филиала для создания заявки на оплату");
            }

            return r;
        }

        /// <summary>
        /// Loads top-level objectType 3 requests by id, newest first with ties ordered by id. Zero,
        /// negative and duplicate ids are removed first. If none remain, an empty list is returned
        /// without a query. The transaction must not be null.
        /// </summary>
        public List<PaymentRequest> GetByIdsList(List<long> ids, [NotNull] IDbTransaction tran)
        {
            if (tran == null)
                throw new ArgumentNullException("транзакция не задана");

            var checkedIds = ids.Where(x => x > 0).Distinct().ToList();
            if (checkedIds.Count == 0)
                return new List<PaymentRequest>();

            var filter = CreateFilter();
            // Assigned rather than appended, so any condition CreateFilter placed in
            // AdditionalFilter is replaced by this id-based filter.
            filter.AdditionalFilter = " parentId = 0";
            filter.AdditionalFilter = filter.AdditionalFilter + " and objectType = " + 3;
            filter.AdditionalFilter = filter.AdditionalFilter + " and id in (" + string.Join(",", checkedIds) + ")";
            filter.OrderQuery = "order by factCreationDate desc, id desc";
            filter.OrderColumnType = "datetime";
            return GetByFilter(filter, tran).ToList();
        }
    }
}
