/*
 * Queries and appends rows of the request state log through the generic task factory, bound to the
 * same table as StateLogItem. Reads build a filter from optional day bounds and a working state
 * and return the rows newest first. Writes fill a new StateLogItem and insert it, inside the
 * caller's transaction when one is given, and turn a failed insert into an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.Requests.RequestStateLog
{
    public class StateLogItemsFactory : DefaultTaskItemsFactory<StateLogItem>
    {
        public StateLogItemsFactory() : base(Config.DbTableName)
        { }

        public List<StateLogItem> GetStateLogItems(DateTime dateBegin, DateTime dateEnd, RequestWorkingState workingState, IDbTransaction tran = null)
        {
            TaskFilter filter = CreateFilter();
            // A bound at or below DateTime2.MinSystemDate counts as unset. Bounds cover whole
            // days: a begin of day D at 15:30 becomes creationTime >= D 00:00, and an end on day E
            // becomes creationTime < E+1 00:00, so all of day E is kept.
            if (dateBegin > DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter = "creationTime >= @dateBegin";
                filter.FilterParams.Add(new SqlParameter("@dateBegin", dateBegin.Date));
            }
            if (dateEnd > DateTime2.MinSystemDate)
            {
                if (filter.AdditionalFilter != "") filter.AdditionalFilter += " and ";
                filter.AdditionalFilter += "creationTime < @dateEnd";
                filter.FilterParams.Add(new SqlParameter("@dateEnd", dateEnd.AddDays(1).Date));
            }
            // Only states above Unknown add a filter, and the value is written into the SQL as its
            // number rather than as a parameter.
            if (workingState > RequestWorkingState.Unknown)
            {
                if (filter.AdditionalFilter != "") filter.AdditionalFilter += " and ";
                filter.AdditionalFilter += "objectid_2 = " + (long)workingState;
            }
            filter.OrderQuery = "order by creationTime desc";
            filter.OrderColumnType = "datetime";
            IEnumerable<StateLogItem> logItems = GetByFilter(filter, tran);
            // A null result from GetByFilter is passed on as null, not as an empty list.
            if (logItems == null) return null;
            return logItems.ToList();
        }

        public long AddStateLogItem(long userId, string userName, long requestId, RequestWorkingState workingState,
            DateTime requestCreationDate, long contractId, string contractNumber, double dealSum, double dealProfit, IDbTransaction tran = null)
        {
            StateLogItem stateLogItem = null;

            stateLogItem = new StateLogItem();
            stateLogItem.OwnerId = userId;
            stateLogItem.OwnerTitle = userName;
            stateLogItem.RequestId = requestId;
            stateLogItem.WorkingState = workingState;
            stateLogItem.RequestCreationDate = requestCreationDate;
            stateLogItem.ContractId = contractId;
            stateLogItem.ContractNumber = contractNumber;
            stateLogItem.DealProfit = dealProfit;
            stateLogItem.DealSum = dealSum;

            bool result = false;

            if (tran == null)
            {
                result = stateLogItem.Add();
            }
            else
            {
                result = stateLogItem.Add(tran);
            }

            // Add reports failure by returning false, and the exception then carries the item's
            // LastError text; on success the item's Id after the insert is returned.
            if (!result)
            {
                throw new Exception("ошибка создания объекта изменения статуса заявки: " + stateLogItem.LastError);
            }
            return stateLogItem.Id;
        }
    }
}
