/*
 * Builds database filters for payment orders and runs the lookups that other code needs.
 * RestoreCollectionFilter parses a list screen's key/value filter into typed values and hands them
 * to GetFilter. GetFilter turns them into parameter conditions plus SQL fragments appended to the
 * filter's AdditionalFilter. The api methods reuse GetFilter, or the base filter directly, to find
 * the open order for a fine, the orders still to poll, or an order by its external number. Each
 * lookup can run inside a caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Integration.PaymentOrders;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.PaymentOrders
{
    public class PaymentOrderItemsFactory : TaskBaseObjectFactory<PaymentOrderItem>
    {
        public PaymentOrderItemsFactory() : base(PaymentOrderItem.TableName) { }


        /// <summary>
        /// Keys not handled by the switch are ignored, and a missing key leaves its value null,
        /// None or -1. Because null is passed as the linked object id, GetFilter adds no id
        /// condition and the list is never narrowed to one object.
        /// </summary>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId,
            List<string> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, Tortalor.Aquilon2.Core.SortModes orderDirection)
        {
            string smartFilterText = null;
            DateTime? dateFrom = null;
            DateTime? dateTo = null;
            List<User> managers = null;
            long objType = -1;
            List<long> longArr = null;
            BaseObjectTypes filterObjType = BaseObjectTypes.None;
            List<PaymentOrderStates?> filterStates = null;

            // All users are loaded once so that ids chosen in the users drop-down can be mapped
            // back to User objects; ids that match no user are dropped without error.
            List<User> allManagers = UserItemsFactory.Instance.GetUsers().ToList();
            foreach (var key in filter.Keys)
            {
                var val = filter[key];

                switch (key)
                {
                    case "txtSmartFilter":
                        smartFilterText = val;
                        break;
                    case "dateFrom":
                        dateFrom = DtoUtils.RestoreDate(val);
                        break;
                    case "dateTo":
                        dateTo = DtoUtils.RestoreDate(val);
                        break;

                    case "ddlUsers":

                        longArr = DtoUtils.RestoreLongCollection(val);
                        if (longArr != null)
                        {
                            managers = allManagers.Where(x => longArr.Contains(x.ID)).ToList();
                        }

                        break;
                    case "ddlObjectType":

                        // If the text does not parse, filterObjType keeps its previous value; a
                        // negative number such as -1 means no type filter.
                        if (long.TryParse(val, out objType))
                        {
                            filterObjType = objType < 0 ? BaseObjectTypes.None : (BaseObjectTypes)objType;
                        }

                        break;
                    case "ddlPayOrderStatus":

                        longArr = DtoUtils.RestoreLongCollection(val);

                        if (longArr != null && longArr.Count > 0)
                        {
                            // Each number is cast straight to the enum, so a value with no named
                            // state still becomes a filter entry.
                            filterStates = longArr.Select(x => new PaymentOrderStates?((PaymentOrderStates)x)).ToList();
                        }

                        break;
                }
            }

            return GetFilter(smartFilterText, dateFrom, dateTo, null, filterObjType, managers, filterStates);
        }

        #region api

        /// <summary>
        /// Finds an order for this fine in New, InProgress or Error state, one that may still be
        /// paid or resent. The fine id acts as the linked object id, so an id of zero or less adds
        /// no id condition. When several orders match, the first one returned is used.
        /// </summary>
        public PaymentOrderItem GetOrderForPayment(long fineId, IDbTransaction transaction = null)
        {
            List<PaymentOrderStates?> paymentOrderStatuses = new List<PaymentOrderStates?>()
            {
                PaymentOrderStates.New,
                PaymentOrderStates.InProgress,
                PaymentOrderStates.Error
            };

            TaskFilter filter = GetFilter(null, null, null, fineId, states: paymentOrderStatuses);

            return GetByFilter(filter, transaction).FirstOrDefault();
        }

        /// <summary>
        /// Returns New and InProgress orders for any linked object; -1 keeps GetFilter from adding
        /// a linked-object condition. CheckOrdersStatesProcessor polls the payment service for
        /// these orders.
        /// </summary>
        public List<PaymentOrderItem> GetUnfinishedOrders(IDbTransaction transaction = null)
        {
            List<PaymentOrderStates?> paymentOrderStates = new List<PaymentOrderStates?>()
            {
                PaymentOrderStates.New,
                PaymentOrderStates.InProgress
            };

            TaskFilter filter = GetFilter(null, null, null, -1, states: paymentOrderStates);

            return GetByFilter(filter, transaction).ToList();
        }

        public PaymentOrderItem GetOrderByExternalId(string externalId, IDbTransaction transaction = null)
        {
            TaskFilter filter = this.CreateFilter();
            // The id is written into the SQL text with its single quotes doubled, so ab'c becomes
            // 'ab''c'; a null id is treated as an empty string.
            filter.AdditionalFilter += " ExternalNumber = '" + (externalId ?? "").Replace("'", "''") + "'";

            return GetByFilter(filter, transaction).FirstOrDefault();
        }

        #endregion

        #region helpers

        /// <summary>
        /// The text and the two dates go through AppendFilter as named parameters. The
        /// linked-object, states and managers conditions are added only when they carry a value.
        /// States and managers are written into sb as literal IN lists, each prefixed with AND when
        /// sb already holds text.
        /// </summary>
        public TaskFilter GetFilter(string smartFilterText, DateTime? dateFrom, DateTime? dateTo, long? linkedObjectId, BaseObjectTypes? linkedObjectType = null, IEnumerable<User> managers = null, List<PaymentOrderStates?> states = null)
        {
            var filter = base.CreateFilter();

            StringBuilder sb = new StringBuilder();

            // The smart text uses one Like parameter against the id, external number and manager
            // name columns.
            AppendFilter(filter, sb, smartFilterText, checkNull: null, condition: Conditions.Like, parameterName: "text", properties: new[] { "id", "ExternalNumber", "ManagerName" });
            AppendFilter(filter, sb, dateFrom, checkNull: null, condition: Conditions.GreaterOrEqual, parameterName: "dateMin", properties: new[] { "creationtime" });
            // The upper bound is moved one day ahead and compared inclusively so that the whole
            // chosen day counts: day D at midnight becomes D+1 at midnight.
            AppendFilter(filter, sb, dateTo == null ? dateTo : dateTo.Value.AddDays(1), checkNull: null, condition: Conditions.LessOrEqual, parameterName: "dateMax", properties: new[] { "creationtime" });

            // This is a lifted comparison: a null id is not greater than zero, so null, zero and
            // negative ids all skip this condition.
            if (linkedObjectId > 0)
            {
                AppendFilter(filter, sb, linkedObjectId, checkNull: null, condition: Conditions.Equal, parameterName: "LinkedObjectId", properties: new[] { "LinkedObjectId" });
            }

            if (linkedObjectType != null && (BaseObjectTypes) linkedObjectType != BaseObjectTypes.None)
            {
                AppendFilter(filter, sb, (int) linkedObjectType, checkNull: null, condition: Conditions.Equal, parameterName: "LinkedObjectType", properties: new[] { "LinkedObjectType" });
            }

            if (states != null)
            {
                // An empty list, or one holding only nulls, adds no status condition.
                if (states.Where(x => x != null).Count() > 0)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" AND ");
                    }

                    var statesStr = states.Select(x => (int)x.Value);
                    sb.Append("(OrderStatus IN (" + string.Join(",", statesStr) + "))");                    
                }
            }                       

            if (managers != null && managers.Any())
            {
                if (sb.Length > 0)
                {
                    sb.Append(" AND ");
                }

                var managersIds = managers.Select(x => x.ID).ToList();
                // For example, managers with IDs 5 and 7 produce (ManagerId IN (5,7)).
                sb.Append("(ManagerId IN (" + string.Join(",", managersIds) + "))");                
            }

            // The built text is concatenated onto whatever AdditionalFilter already holds; no
            // separator is added here.
            filter.AdditionalFilter += sb.ToString();
            return filter;

        }

        #endregion    
    }
}
