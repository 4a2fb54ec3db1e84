/*
 * Creates and queries CallTrakingMetaInfo rows in the callTrackingInfo table. Adding validates the
 * input, saves the object and then reloads it by id, optionally inside a caller's transaction.
 * Querying extends the base filter with a phone match and optional creation-time bounds, and
 * returns the rows newest first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.OldTasks;

using OBBELOR.Libs;

namespace DRADELIN.Base.Telephony.CallTraking
{
    public class CallTrakingMetaInfoFactory : DefaultTaskItemsFactory<CallTrakingMetaInfo>
    {
        /// <summary>
        /// CallTrakingMetaInfo.GetTableName also returns this field, so both sides use this value.
        /// </summary>
        public static string TableName = "callTrackingInfo";

        public CallTrakingMetaInfoFactory() : base(TableName)
        {
        }

        protected override TaskFilter CreateFilter(bool onlyCreated = false, bool withoutParent = false)
        {
            return base.CreateFilter(onlyCreated, withoutParent);
        }

        public CallTrakingMetaInfo AddCallTrakingMetaInfo(string dataProvider, string callId, 
            string clientPhone, MetaInfoObject metaInfo, IDbTransaction tran = null)
        {
            // An empty phone is rejected as well as a null one. A null dataProvider is stored as
            // empty, while callId is stored as given.
            if (String.IsNullOrEmpty(clientPhone)) throw new ArgumentNullException("clientPhone is null");
            if (metaInfo == null) throw new ArgumentNullException("metaInfo object is null");

            var callTracking = new CallTrakingMetaInfo();
            callTracking.DataProvider = dataProvider ?? "";
            // The setter serialises metaInfo into MetaInfoString here, before Add.
            callTracking.MetaInfo = metaInfo;
            callTracking.CallId = callId;
            callTracking.ClientPhone = clientPhone;

            var addResult = false;
            if (tran == null) addResult = callTracking.Add();
            else addResult = callTracking.Add(tran);
            if (!addResult)
            {
                throw new Exception("ошибка добавления meta-объекта: " + callTracking.LastError);
            }

            // Reloads through the same transaction so the uncommitted row can be read, and returns
            // the fresh copy with the values as stored rather than the object built above.
            if (tran == null) callTracking = new CallTrakingMetaInfo(callTracking.Id);
            else callTracking = new CallTrakingMetaInfo(callTracking.Id, tran);

            if (!callTracking.Loaded)
            {
                throw new Exception("ошибка выборки созданного meta-объекта");
            }

            return callTracking;
        }

        public IEnumerable<CallTrakingMetaInfo> GetItemsByClientPhone(string clientPhone, DateTime intervalBeginTime,
            DateTime intervalEndTime, IDbTransaction transaction)
        {
            var filter = CreateFilter();
            if(!String.IsNullOrEmpty(filter.AdditionalFilter))
            {
                filter.AdditionalFilter += " and ";
            }

            filter.AdditionalFilter += "clientPhone=@clientPhone";
            filter.FilterParams.Add(new SqlParameter("@clientPhone", clientPhone));

            // A bound is applied only when it is later than DateTime2.MinSystemDate, so passing
            // that value turns it off, and both bounds are inclusive. For example, a begin time
            // with an end at the minimum gives clientPhone=@clientPhone and creationtime >=
            // @beginTime.
            if (intervalBeginTime > DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and creationtime >= @beginTime";
                filter.FilterParams.Add(new SqlParameter("@beginTime", intervalBeginTime));
            }

            if (intervalEndTime > DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and creationtime <= @endTime";
                filter.FilterParams.Add(new SqlParameter("@endTime", intervalEndTime));
            }

            filter.OrderColumnType = "datetime";
            filter.OrderQuery = " order by creationtime desc";
            return GetByFilter(filter, transaction);
        }
    }
}
