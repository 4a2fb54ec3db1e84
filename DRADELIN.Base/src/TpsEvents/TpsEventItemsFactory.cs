/*
 * Builds MyTaskFilter objects for TPS event records in the TpsEvent table and runs queries with
 * them through the inherited factory methods. Each method follows the same pattern: it starts from
 * NewFilter, calls AppendFilter once per criterion with one shared StringBuilder, and then appends
 * the builder's text to AdditionalFilter before returning or executing the filter.
 * RestoreCollectionFilter turns the string dictionary sent by a list view into typed values and
 * passes them to GetItemsFilter. The other methods take typed arguments directly and either return
 * the filter or run it, optionally inside a caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.TpsEvents;
using DRADELIN.Base.Users;
using DRADELIN.Services.TpsEventsCommon;
using DtoUtils = DRADELIN.Base.Modules.DtoFactory.DtoUtils;
using static DRADELIN.Base.Common.OldTasks.Conditions;

namespace DRADELIN.Base.TpsEvents
{
    /// <summary>
    /// Фабрика предупреждений ТПС
    /// </summary>
    public class TpsEventItemsFactory : MyTaskBaseObjectFactory<TpsEvent>
    {
        /// <summary>
        /// Путь к таблице БД для работы
        /// </summary>
        protected override string TableName => @"TpsEvent";

        /// <summary>
        /// Восстановление фильтра из параметров
        /// </summary>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            // Each criterion starts empty or null and is set only when its key appears in the
            // dictionary.
            var textFilter = "";
            var ddlViewed = (long?)-1;
            List<long> ddlTypes = null;

            var minDate = DateTime2.MinSystemDate;
            DateTime? beginingDate = null, endingDate = null;
            bool? viewed = null, linkageAutoStatus = null, linkageObjectStatus = null;
            List<TpsEventTypes> types = null;
            List<string> categories = null;
            IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses = null;

            var users = UserItemsFactory.Instance.GetUsers().ToList();
            // Keys are matched against fixed control names and any other key is ignored; each
            // matched value string is parsed by the DtoUtils helper for its type.
            foreach (var key in filter.Keys)
            {
                var value = filter[key];
                switch (key)
                {
                    case @"txtSmartFilter":
                        textFilter = value;
                        break;
                    case @"dateViolationBegin":
                        beginingDate = DtoUtils.RestoreDate(value);
                        break;
                    case @"dateViolationEnd":
                        endingDate = DtoUtils.RestoreDate(value);
                        break;
                    // The event-type list arrives as numbers and is cast to TpsEventTypes; a null
                    // restore leaves types null.
                    case @"ddlEventTypes":
                        ddlTypes = DtoUtils.RestoreLongCollection(value);
                        if (ddlTypes != null)
                        {
                            types = ddlTypes.Select(x => (TpsEventTypes) x).ToList();
                        }
                        break;
                    // A restored 1 gives true, any other non-null value gives false, and null
                    // leaves the criterion unset; for example a restored 0 selects the not-viewed
                    // branch.
                    case @"ddlViewed":
                        ddlViewed = DtoUtils.RestoreLongValue(value);
                        if (ddlViewed != null)
                        {
                            viewed = (ddlViewed == 1);
                        }
                        break;
                    // Both linkage dropdowns reuse the ddlViewed variable to hold the parsed value
                    // and apply the same 1, other or null mapping to their own flags.
                    case @"ddlLinkedToVehicle":
                        {
                            ddlViewed = DtoUtils.RestoreLongValue(value);
                            if (ddlViewed != null)
                            {
                                linkageAutoStatus = (ddlViewed == 1);
                            }

                            break;
                        }
                    case @"ddlLinkedToContract":
                        {
                            ddlViewed = DtoUtils.RestoreLongValue(value);
                            if (ddlViewed != null)
                            {
                                linkageObjectStatus = (ddlViewed == 1);
                            }

                            break;
                        }
                    // Client categories are kept as strings and compared as such.
                    case @"ddlClientCategory":
                        categories = DtoUtils.RestoreStringCollection(value);
                        break;
                    // Contract-count selections are cast to nullable ClientLoyaltyStatusTypes and
                    // passed on as loyalty statuses; ddlTypes is shared with the event-type case,
                    // but types itself is not changed here.
                    case @"ddlContractsCountType":
                        ddlTypes = DtoUtils.RestoreLongCollection(value);
                        if (ddlTypes != null)
                        {
                            clientLoyaltyStatuses =
                                ddlTypes.Select(x => (ClientLoyaltyStatusTypes?)x).ToList();
                        }
                        break;
                }
            }

            return GetItemsFilter(beginingDate, endingDate, textFilter, viewed, linkageAutoStatus, linkageObjectStatus, types, categories, clientLoyaltyStatuses);
        }

        /// <summary>
        /// Получение фильтра для выполнения запросов к БД
        /// </summary>
        public MyTaskFilter GetItemsFilter(DateTime? dateFrom, DateTime? dateTo, string textFilter, bool? viewed, bool? linkageAutoStatus, bool? linkageObjectStatus, List<TpsEventTypes> types, List<string> categories, IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses)
        {
            // Conditions go into one builder in a fixed order; the date range is inclusive at both
            // ends, with dateFrom as GreaterOrEqual and dateTo as LessOrEqual against the same
            // ExternalDateTimeDt column under separate parameter names.
            var myTaskFilter = NewFilter;
            var queryString = new StringBuilder();

            AppendFilter(myTaskFilter, queryString, dateFrom, null, GreaterOrEqual, @"ExternalDateTimeDtMin", @"ExternalDateTimeDt");
            AppendFilter(myTaskFilter, queryString, dateTo, null, LessOrEqual, @"ExternalDateTimeDtMax", @"ExternalDateTimeDt");
            // The smart-filter text goes under a single smartFilter parameter with the Like
            // condition across five name and description columns.
            AppendFilter<string>(myTaskFilter, queryString, textFilter, null, Like, @"smartFilter", @"VehicleName", @"ContractName", @"ClientName", @"ExternalDescriptionString", @"NotificationName");
            // Each tri-state flag works the same way: true requires the code column to differ from
            // 0, false requires it to equal 0, and null adds no condition; for example viewed =
            // true yields a FirstViewerCode NotEqual 0 condition.
            if (viewed != null)
            {
                AppendFilter(myTaskFilter, queryString, 0, null, viewed.Value ? NotEqual : Equal, @"FirstViewerCode", @"FirstViewerCode");
            }
            if (linkageAutoStatus != null)
            {
                AppendFilter(myTaskFilter, queryString, 0, null, linkageAutoStatus.Value ? NotEqual : Equal, @"VehicleCode", @"VehicleCode");
            }
            if (linkageObjectStatus != null)
            {
                AppendFilter(myTaskFilter, queryString, 0, null, linkageObjectStatus.Value ? NotEqual : Equal, @"ContractCode", @"ContractCode");
            }

            // Event types are converted back to longs for the EventTypeLn column; a null list is
            // passed on as null.
            AppendFilter(myTaskFilter, queryString, types?.Select(t => (long)t).ToList(), Conditions.Equal, @"EventTypeLn", @"EventTypeLn");

            // Categories and loyalty statuses are appended only when at least one value is
            // present, so an empty selection does not narrow the results.
            if (categories != null && categories.Count > 0)
            {
                AppendFilter(myTaskFilter, queryString, categories, Conditions.Equal, @"ClientCategory", @"ClientCategory");
            }

            var clientLoyaltyStatusesLongs = clientLoyaltyStatuses?.NotNull().Select(s => (long)s).ToList();
            if (clientLoyaltyStatusesLongs != null && clientLoyaltyStatusesLongs.Any())
            {
                AppendFilter(myTaskFilter, queryString, clientLoyaltyStatusesLongs, Conditions.Equal, @"ClientLoyaltyStatusTypeLong", @"ClientLoyaltyStatusTypeLong");
            }
            // The text is appended with +=, so anything NewFilter already put in AdditionalFilter
            // stays in front of it.
            myTaskFilter.AdditionalFilter += queryString.ToString();
            return myTaskFilter;
        }

        /// <summary>
        /// Получение фильтра для выполнения запросов к БД
        /// </summary>
        public MyTaskFilter GetItemsFilter(long clientCode)
        {
            // This single-criterion variant selects the events of one client by ClientCode
            // equality.
            var myTaskFilter = NewFilter;
            var queryString = new StringBuilder();
            AppendFilter(myTaskFilter, queryString, clientCode, null, Equal, @"ClientCode",
                @"ClientCode");
            myTaskFilter.AdditionalFilter += queryString.ToString();
            return myTaskFilter;
        }

        /// <summary>
        /// Получить ТПС-события для объектов
        /// </summary>
        /// <param name="contractCode">Код договора</param>
        /// <param name="vehicleCode">Код ТС</param>
        /// <param name="clientCode">Код клиента</param>
        /// <param name="take">Ограничение на количество загруженных событий</param>
        /// <param name="transaction">Транзакция</param>
        /// <returns>ТПС-события</returns>
        public IEnumerable<TpsEvent> GetForObjects(long? contractCode, long? vehicleCode, long? clientCode, int? take, IDbTransaction transaction = null)
        {
            // Contract, vehicle and client codes are combined in one filter, each as an equality
            // condition.
            var myTaskFilter = NewFilter;
            var queryString = new StringBuilder();
            AppendFilter(myTaskFilter, queryString, contractCode, null, Equal, @"ContractCode", @"ContractCode");
            AppendFilter(myTaskFilter, queryString, vehicleCode, null, Equal, @"VehicleCode", @"VehicleCode");
            AppendFilter(myTaskFilter, queryString, clientCode, null, Equal, @"ClientCode", @"ClientCode");
            myTaskFilter.AdditionalFilter += queryString.ToString();

            // Paging from offset 0 keeps the first take rows, so take = 20 returns at most 20
            // events; a null take leaves the filter unpaged.
            if (take != null)
            {
                myTaskFilter = myTaskFilter.ApplyPaging(0, take);
            }

            // The query runs within the caller's transaction when one is given.
            return GetByFilter(myTaskFilter, transaction);
        }        

        /// <summary>
        /// Проверить наличие по внешнему id и id тс
        /// </summary>
        public async Task<bool> AnyByExternalIdVehicleIdAndExternalCreationDateAsync(TpsEventProviders provider, string externalId, string vehicleId, DateTime? externalCreationDateTime,
            IDbTransaction transaction, CancellationToken ct)
        {
            // This checks whether an incoming event already exists: provider, external event id,
            // external vehicle id and external creation time must all match, and any count above
            // zero returns true.
            var myTaskFilter = NewFilter;
            var queryString = new StringBuilder();
            AppendFilter(myTaskFilter, queryString, provider, null, Equal, @"ServiceTypeLn", @"ServiceTypeLn");
            AppendFilter(myTaskFilter, queryString, externalId, null, Equal, @"ExternalIdString", @"ExternalIdString");
            AppendFilter(myTaskFilter, queryString, vehicleId, null, Equal, @"ExternalVehicleIdString", @"ExternalVehicleIdString");
            AppendFilter(myTaskFilter, queryString, externalCreationDateTime, null, Equal, @"ExternalCreationDateTimeDt", @"ExternalCreationDateTimeDt");
            myTaskFilter.AdditionalFilter += queryString.ToString();
            myTaskFilter.ApplyPaging(0, 1);
            var count = await GetCountByFilterAsync(myTaskFilter, transaction, ct);
            return 0 < count;
        }


        /// <summary>
        /// Получить по внешнему id и id тс
        /// </summary>
        public async Task<IEnumerable<TpsEvent>> GetByExternalIdVehicleIdAndExternalCreationDateAsync(TpsEventProviders provider, string externalId, string vehicleId, DateTime? externalCreationDateTime,
            IDbTransaction transaction, CancellationToken ct)
        {
            // It uses the same four-field match as the existence check, but returns the matching
            // events themselves.
            var myTaskFilter = NewFilter;
            var queryString = new StringBuilder();
            AppendFilter(myTaskFilter, queryString, provider, null, Equal, @"ServiceTypeLn", @"ServiceTypeLn");
            AppendFilter(myTaskFilter, queryString, externalId, null, Equal, @"ExternalIdString", @"ExternalIdString");
            AppendFilter(myTaskFilter, queryString, vehicleId, null, Equal, @"ExternalVehicleIdString", @"ExternalVehicleIdString");
            AppendFilter(myTaskFilter, queryString, externalCreationDateTime, null, Equal, @"ExternalCreationDateTimeDt", @"ExternalCreationDateTimeDt");
            myTaskFilter.AdditionalFilter += queryString.ToString();
            return await GetByFilterAsync(myTaskFilter, transaction, ct);
        }

        /// <summary>
        /// Получить по привязкам с объектами
        /// </summary>
        public async Task<IEnumerable<TpsEvent>> GetByBindingsAsync(DateTime? threshold, bool? vehicleBinded, bool? contractOrTaskBinded, bool? clientBinded, IDbTransaction transaction, CancellationToken ct)
        {
            // Selects events created at or after threshold, narrowed by three tri-state binding
            // flags: true means the code column is non-zero, false means it equals 0, and null
            // adds no condition. For example vehicleBinded = false with the others null returns
            // events that have no vehicle.
            var myTaskFilter = NewFilter;
            var queryString = new StringBuilder();
            AppendFilter(myTaskFilter, queryString, threshold, null, GreaterOrEqual, @"CreationDateTimeDt", @"CreationDateTimeDt");
            if (vehicleBinded != null)
            {
                AppendFilter(myTaskFilter, queryString, 0, null, vehicleBinded.Value ? NotEqual : Equal, @"VehicleCode", @"VehicleCode");
            }
            if (contractOrTaskBinded != null)
            {
                AppendFilter(myTaskFilter, queryString, 0, null, contractOrTaskBinded.Value ? NotEqual : Equal, @"ContractCode", @"ContractCode");
            }
            if (clientBinded != null)
            {
                AppendFilter(myTaskFilter, queryString, 0, null, clientBinded.Value ? NotEqual : Equal, @"ClientCode", @"ClientCode");
            }

            myTaskFilter.AdditionalFilter += queryString.ToString();
            return await GetByFilterAsync(myTaskFilter, transaction, ct);
        }
    }
}
