/*
 * Builds search filters and runs lookups for request records. RestoreCollectionFilter turns the
 * screen's filter dictionary, keyed by control names, into typed values and passes them to
 * GetRequestFilter, which adds one condition group per supplied criterion to a base query. The
 * base query comes from CreateNewFilter, which most lookups here also start from, so those lookups
 * only return records whose dealTypeId is above zero. Other methods fetch requests by client, by
 * ids, by search text with paging, or for export, and AddRequest creates a new record with initial
 * state values inside a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.DtoFactory.Requests;
using SortModes = Tortalor.Aquilon2.Core.SortModes;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.String;

namespace DRADELIN.Base.Requests
{
    /// <summary>
    /// Request factory whose base is built with 14L, the same number the Query and Item
    /// constructors below receive and the one in the raw SQL table names items_14 and Items_14.
    /// </summary>
    public class RequestItemsFactory : CoreBaseObjectFactory<Request>
    {
        /// <summary>
        /// Security labels offered in the filter UI; the first is the "any" choice, and
        /// RestoreCollectionFilter uses this list to build the exclusion set for the approved case.
        /// </summary>
        public List<string> AvaliableSecurityStates { get; } = new List<string>
        {
            "Неважно", "Неизвестно", "В процессе проверки", "Отклонено", "Запрос дополнительных данных", "Одобрено"
        };

        /// <summary>
        /// The 14L here must match the 14L passed to every Query and Item created in this class, or
        /// the sub-filters would target a different item set than the base filter.
        /// </summary>
        public RequestItemsFactory() : base(14L)
        {
        }

        /// <summary>
        /// Returns a new RequestModuleDtoFactory on every call; no instance is cached.
        /// </summary>
        public override BaseDtoFactory GetDtoFactory()
        {
            return new RequestModuleDtoFactory();
        }

        /// <summary>
        /// Reads each known key of filter into a local, ignores unknown keys, calls
        /// GetRequestFilter once with all of them, then adds the CustomField1 condition. Keys
        /// absent from filter leave their locals null, false or -1, and GetRequestFilter skips each
        /// null, false or -1 criterion.
        /// </summary>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial,
            List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles,
            Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty,
            SortModes orderDirection)
        {
            // An empty search text makes GetRequestFilter skip the smart-filter block, because
            // that block checks string.IsNullOrEmpty.
            var searchFilter = "";
            // idVal is shared by the numeric cases; each case overwrites it through TryParse
            // before reading it, so a value left by an earlier key never leaks into a later case.
            var idVal = -1L;
            // workingStatesIds is reused as scratch storage by several list cases; each case
            // assigns it before reading it, so the last key processed does not affect the others.
            List<long> workingStatesIds = null;
            List<string> canceledStates = null;
            var requestOverdue = false;
            DateTime? dateFrom = null;
            DateTime? dateTo = null;
            DateTime? dateReminderStart = null;
            DateTime? dateReminderFinish = null;
            DealType _dealType = null;
            List<RequestState> requestStates = null;
            List<RequestWorkingState> _workingStates = null;
            List<RequestWorkingState> _alterWorkingStates = null;
            List<string> allowedSecurityStates = null;
            List<string> disallowedSecurityStates = null;
            List<string> advertSources = null;
            List<long> filialIds = null;
            List<string> flags = null;
            List<string> forDelCancelledState = null;
            List<string> forDelAlterCancelledState = null;
            IEnumerable<ClientLegalStatusTypes?> clientLegalStatusTypes = null;
            IEnumerable<ClientFeedBackStatusTypes?> clientFeedBackStatusTypes = null;
            IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatusTypes = null;
            DateTime? dateLastActivityStartNull = null;
            DateTime? dateLastActivityFinishNull = null;
            // Users are loaded once before the loop so the three user-list keys can map ids to
            // User objects without querying again per key.
            List<User> users = UserItemsFactory.Instance.GetUsers(true, true, null).ToList();
            List<User> firstContactedUsers = null;
            List<User> lastContactedUsers = null;
            List<User> responsibleManagerUsers = null;
            List<string> ctrlExcludingFlags = null;
            var clientLocationTimeLimitation = false;
            string clientLocationTimeFrom = null;
            string clientLocationTimeTo = null;
            var customField1ValueFilterVal = -1L;
            // Keys are processed in dictionary order; no case depends on another, except the
            // scratch variables noted above, which each case resets.
            foreach (var key in filter.Keys)
            {
                var value = filter[key];
                switch (key)
                {
                    case "txtSmartFilter":
                        searchFilter = value;
                        break;
                    case "ddlRequestTypes":
                        // A non-numeric value leaves _dealType null, so no deal type condition is
                        // added beyond the base dealTypeId > 0.
                        if (!long.TryParse(value, out idVal)) break;
                        // The id is matched against ItemID of the buffered deal types; an id with
                        // no match also leaves _dealType null.
                        _dealType = Config.DealTypesBuffer.Values.FirstOrDefault(x => x.ItemID == idVal);
                        break;
                    case "ddlRequestSource":
                        // An empty selection becomes a one-element list holding "", which
                        // GetRequestFilter turns into a field 15 = "" condition, so it selects
                        // records with an empty source rather than meaning "any source".
                        if (string.IsNullOrEmpty(value))
                            advertSources = new List<string> { "" };
                        else
                            advertSources = DtoUtils.RestoreStringCollection(value);
                        break;
                    case "ddlWorkingStates":
                        // A null result from RestoreLongCollection leaves _workingStates null;
                        // otherwise each long is cast directly to the enum, so ids with no named
                        // member pass through as raw numbers.
                        workingStatesIds = DtoUtils.RestoreLongCollection(value);
                        if (workingStatesIds == null) break;
                        _workingStates = workingStatesIds.Select(x => (RequestWorkingState) x).ToList();
                        break;
                    // Same handling as ddlWorkingStates, but the result feeds the
                    // AlterWorkingState condition instead of field 27.
                    case "ddlWorkingStatesAlter":
                        workingStatesIds = DtoUtils.RestoreLongCollection(value);
                        if (workingStatesIds == null) break;
                        _alterWorkingStates = workingStatesIds.Select(x => (RequestWorkingState) x).ToList();
                        break;
                    case "ddlRequestState":
                        if (!long.TryParse(value, out idVal)) break;
                        // Choice 1 selects New and Process, which GetRequestFilter matches with
                        // In; choice 2 selects Closed alone, matched with Equal; any other number
                        // adds no state condition.
                        switch (idVal)
                        {
                            case 1:
                                requestStates = new List<RequestState> {RequestState.New, RequestState.Process};
                                break;
                            case 2:
                                requestStates = new List<RequestState> {RequestState.Closed};
                                break;
                        }
                        break;
                    case "dllRequestSecurityState":
                        // "Неважно" adds nothing, "Неизвестно" allows that label or an empty
                        // value, "Одобрено" excludes every other label, and any other text must
                        // match exactly.
                        if (value == null) break;
                        switch (value)
                        {
                            case "Неважно":
                                break;
                            case "Неизвестно":
                                // The empty string is included so records whose aggregated status
                                // was never filled count as unknown.
                                allowedSecurityStates = new List<string>(new[] {value, string.Empty});
                                break;
                            case "Одобрено":
                                // Built as an exclusion so approved records are kept: the list
                                // holds the five labels other than "Одобрено" from
                                // AvaliableSecurityStates plus "", and the label "Неважно" is
                                // among them.
                                disallowedSecurityStates = new List<string>(AvaliableSecurityStates.Where(s => !string.IsNullOrEmpty(s) && s != "Одобрено").Concat(new[] { string.Empty }));
                                break;
                            default:
                                // Any other label, including text not in AvaliableSecurityStates,
                                // is matched with In on a one-element list.
                                allowedSecurityStates = new List<string>(new[] { value });
                                break;
                        }
                        break;
                    case "chbRequestOverdue":
                        requestOverdue = DtoUtils.RestoreBoolValueWithDefault(value);
                        break;
                    case "dateFrom":
                        dateFrom = DtoUtils.RestoreDate(value);
                        break;
                    case "dateTo":
                        dateTo = DtoUtils.RestoreDate(value);
                        // The end date is moved forward one day because GetRequestFilter compares
                        // creation date with Lower; a dateTo of day D becomes midnight of D+1, so
                        // records created at any time on D are kept.
                        if (dateTo.HasValue) dateTo = dateTo.Value.AddDays(1);
                        break;
                    case "dtRemindStart":
                        dateReminderStart = DtoUtils.RestoreDate(value);
                        break;
                    case "dtRemindFinish":
                        dateReminderFinish = DtoUtils.RestoreDate(value);
                        // Also moved to the next day, but the reminder-to bound in
                        // GetRequestFilter uses LowerOrEqual, so a value exactly at midnight of
                        // the next day also matches.
                        if(dateReminderFinish.HasValue) dateReminderFinish = dateReminderFinish.Value.AddDays(1);
                        break;
                    case "ddlCheckedFilials":
                        // RestoreFilials receives the user's available filials and current filial
                        // along with the raw value, and its result is passed on unchanged.
                        filialIds = DtoUtils.RestoreFilials(value, aviableUserFilials, currentUserFilial);
                        break;
                    case "ddlFlags":
                        flags = DtoUtils.RestoreFlags(value);
                        break;
                    case "ddlCheckedCanceledState":
                        canceledStates = DtoUtils.RestoreStringCollection(value);
                        if (canceledStates == null) break;
                        // "Неважно" entries are removed here; if nothing else remains, the list is
                        // empty and GetRequestFilter adds no cancelled-state condition.
                        forDelCancelledState = canceledStates.Where(x => x != "Неважно").ToList();
                        break;
                    case "ddlCheckedCanceledStateAlter":
                        canceledStates = DtoUtils.RestoreStringCollection(value);
                        if (canceledStates == null) break;
                        forDelAlterCancelledState = canceledStates.Where(x => x != "Неважно").ToList();
                        break;
                    case "ddlClientLegalType":
                        workingStatesIds = DtoUtils.RestoreLongCollection(value);
                        if (workingStatesIds == null) break;
                        // Each id is cast to a nullable enum; GetRequestFilter later drops nulls
                        // and casts back to long for an In condition.
                        clientLegalStatusTypes = workingStatesIds.Select(x => (ClientLegalStatusTypes?) x).ToList();
                        break;
                    case "ddlFeedBackState":
                        workingStatesIds = DtoUtils.RestoreLongCollection(value);
                        if (workingStatesIds == null) break;
                        // These nullable casts never produce null, so this list always passes the
                        // no-null check that GetRequestFilter applies to feedback statuses.
                        clientFeedBackStatusTypes = workingStatesIds.Select(x => (ClientFeedBackStatusTypes?) x).ToList();
                        break;
                    case "ddlContractsCountType":
                        workingStatesIds = DtoUtils.RestoreLongCollection(value);
                        if (workingStatesIds == null) break;
                        clientLoyaltyStatusTypes = workingStatesIds.Select(x => (ClientLoyaltyStatusTypes?) x).ToList();
                        break;
                    case "dtLastAtivityFrom":
                        dateLastActivityStartNull = DtoUtils.RestoreDate(value);
                        break;
                    case "dtLastActivityTo":
                        dateLastActivityFinishNull = DtoUtils.RestoreDate(value);
                        break;
                    case "ddlUsersFirstContact":
                        var firstContactUsersIds = DtoUtils.RestoreLongCollection(value);
                        if (firstContactUsersIds == null) break;
                        // Ids with no matching user in the loaded list are dropped; if none match,
                        // the list is empty and no condition is added for it.
                        firstContactedUsers = users.Where(x => firstContactUsersIds.Contains(x.ID)).ToList();
                        break;
                    case "ddlUsersLastContact":
                        var lastContactUsersIds = DtoUtils.RestoreLongCollection(value);
                        if (lastContactUsersIds == null) break;
                        lastContactedUsers = users.Where(x => lastContactUsersIds.Contains(x.ID)).ToList();
                        break;
                    case "ddlUsersResponsibleManager":
                        var responsibleManagerUsersIds = DtoUtils.RestoreLongCollection(value);
                        if (responsibleManagerUsersIds == null) break;
                        responsibleManagerUsers = users.Where(x => responsibleManagerUsersIds.Contains(x.ID)).ToList();
                        break;
                    case "ctrlExcludingFlags":
                        ctrlExcludingFlags = DtoUtils.RestoreFlags(value);
                        break;
                    case "chkClientLocationTime":
                        clientLocationTimeLimitation = DtoUtils.RestoreBoolValueWithDefault(value);
                        break;
                    case "txtClientLocationTimeFrom":
                        clientLocationTimeFrom = value;
                        break;
                    case "txtClientLocationTimeTo":
                        clientLocationTimeTo = value;
                        break;
                    case "ddlCustomField1":
                        // 1 asks for records with a non-empty CustomField1, 2 for empty ones; any
                        // other number, or text that fails to parse, adds nothing.
                        if (long.TryParse(value, out idVal))
                            customField1ValueFilterVal = idVal;
                        break;
                }
            }
            // -1 and "" disable the user-column filter; lastContactedUsers goes to the
            // lastModifiedUsers parameter and firstContactedUsers to firstModifiedUsers, which
            // GetRequestFilter matches on fields 10 and 7.
            var requestFilter = GetRequestFilter(_dealType?.ItemID, advertSources,
                _workingStates, _alterWorkingStates, requestStates, allowedSecurityStates, disallowedSecurityStates,
                requestOverdue, dateFrom, dateTo, dateReminderStart, dateReminderFinish,
                filialIds, flags, forDelCancelledState, forDelAlterCancelledState,
                clientLegalStatusTypes, clientLoyaltyStatusTypes, clientFeedBackStatusTypes,
                dateLastActivityStartNull, dateLastActivityFinishNull,
                searchFilter, -1, "", lastContactedUsers, firstContactedUsers,
                responsibleManagerUsers, ctrlExcludingFlags, clientLocationTimeLimitation, clientLocationTimeFrom, clientLocationTimeTo);
            // The CustomField1 condition is added after GetRequestFilter returns, so it applies on
            // top of every other criterion.
            if (customField1ValueFilterVal == 1) requestFilter.Condition("CustomField1", SearchSign.NotEqual, "");
            else if (customField1ValueFilterVal == 2) requestFilter.Condition("CustomField1", SearchSign.Equal, "");
            return requestFilter;
        }

        /// <summary>
        /// Every query built from this method starts with dealTypeId &gt; 0, which keeps records
        /// without a positive deal type out of most lookups in this class.
        /// </summary>
        public override Query CreateNewFilter()
        {
            return base.CreateNewFilter().Condition("dealTypeId", SearchSign.Greater, 0);
        }

        /// <summary>
        /// Returns filter unchanged when filter is null or no state is given; otherwise adds field
        /// 27 equal to the state's numeric value, the same field the working-state In filter uses.
        /// </summary>
        public Query AppendWorkingState(Query filter, RequestWorkingState? requestWorkingState)
        {
            if (filter == null || !requestWorkingState.HasValue) return filter;
            return filter.Condition(27L, (long) requestWorkingState.Value);
        }

        /// <summary>
        /// Метод делает фильтр для заявок,
        /// который возвращает всю фильтрацию по системному разделу (Экран "Заявки")
        /// </summary>
        /// <param name="dealType"> Тип сделки</param>
        /// <param name="advertSources">Источник рекламы</param>
        /// <param name="requestWorkingStates">Состояние заявки</param>
        /// <param name="alterRequestWorkingStates">Измененное состояние заявки</param>
        /// <param name="requestStates">Состояние статуса заявки</param>
        /// <param name="allowedSecurityStates">Результат проверки безопасности.</param>
        /// <param name="disallowedSecurityStates">Результат проверки безопасности (исключение).</param>
        /// <param name="requestOverdue">Состояние - просроченные.</param>
        /// <param name="dateFrom">Дата заявки от.</param>
        /// <param name="dateTo">Дата заявки до.</param>
        /// <param name="dateRemindFrom"> Дата напоминания об обратной связи от</param>
        /// <param name="dateRemindTo">Дата напоминания об обратной связи до</param>
        /// <param name="filialIds">Филиалы, в которых оформлена заявка.</param>
        /// <param name="flags">Флаги статусов заявки.</param>
        /// <param name="cancelledState">состояние статуса, при котором была отменена заявка</param>
        /// <param name="alterCancelledState">альтернативные состояния статуса, при которых была отменена заявка</param>
        /// <param name="clientLegalStatuses">правовой статус клиента</param>
        /// <param name="clientLoyaltyStatuses">статус лояльности клиента</param>
        /// <param name="clientFeedBackStatuses">предпочтительный формат обратной связи</param>
        /// <param name="lastActivityFrom">Дата и время последней активности от</param>
        /// <param name="lastActivityTo">Дата и время последней активности до</param>
        /// <param name="smartFilter">Строка, введенная в умный фильтр.</param>
        /// <param name="userIdForFiltering">Идентификатор пользователя для фильтра.</param>
        /// <param name="userFilterColumnName">Имя колонки фильтра по пользователю.</param>
        /// <param name="lastModifiedUsers">Qфильтр по пользователям аккаунта изменивших карту</param>
        /// <param name="firstModifiedUsers">фильтр по пользователям аккаунта создавших карту</param>
        /// <param name="responsibleManagerUsers">фильтр по пользователяем \ мен-ам ответственным</param>
        /// <param name="excludingFlags"> Флаг, обозначающий исключение фильтра. Пример: карты, не входящие в выбранный Филиал и Статус карты </param>
        /// <param name="clientLocationTime"> включено ли делание запроса по времени пребывания клиента в его регионе</param>
        /// <param name="clientLocationTimeFrom"> строка, в которой хранится время, ОТ которого идет запрос по Региону и времени пребывания клиента</param>
        /// <param name="clientLocationTimeTo"> строка, в которой хранится время, ДО которого идет запрос по Региону и времени пребывания клиента</param>
        /// <returns>Фильтр запроса.</returns>
        public Query GetRequestFilter(long? dealType,
            IEnumerable<string> advertSources,
            IEnumerable<RequestWorkingState> requestWorkingStates,
            IEnumerable<RequestWorkingState> alterRequestWorkingStates,
            IEnumerable<RequestState> requestStates,
            IEnumerable<string> allowedSecurityStates,
            IEnumerable<string> disallowedSecurityStates,
            bool requestOverdue,
            DateTime? dateFrom,
            DateTime? dateTo,
            DateTime? dateRemindFrom,
            DateTime? dateRemindTo,
            IEnumerable<long> filialIds,
            List<string> flags,
            List<string> cancelledState,
            List<string> alterCancelledState,
            IEnumerable<ClientLegalStatusTypes?> clientLegalStatuses,
            IEnumerable<ClientLoyaltyStatusTypes?> clientLoyaltyStatuses,
            IEnumerable<ClientFeedBackStatusTypes?> clientFeedBackStatuses,
            DateTime? lastActivityFrom,
            DateTime? lastActivityTo,
            string smartFilter,
            long userIdForFiltering = -1,
            string userFilterColumnName = "",
            List<User> lastModifiedUsers = null,
            List<User> firstModifiedUsers = null,
            List<User> responsibleManagerUsers = null,
            List<string> excludingFlags = null,
            bool clientLocationTime = false,
            string clientLocationTimeFrom = "",
            string clientLocationTimeTo = "")
        {
            // Starts from CreateNewFilter and adds one block per supplied criterion; sub-groups
            // are built on separate queries and attached with And so their internal Or choices
            // stay grouped. A null or empty argument skips its block.
            var query = CreateNewFilter();
            // Managers are matched against a pipe-delimited id list; for user 5 the pattern is
            // %|5|%, and the pipes before and after stop it from matching a stored |15| or |51|.
            if (responsibleManagerUsers != null && responsibleManagerUsers.Count > 0)
            {
                var tempQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                foreach (var user in responsibleManagerUsers)
                {
                    tempQuery.Or().Condition("ResponsibleManagerIds", SearchSign.LIKE, $"%|{user.ID}|%");
                }
                query.And(tempQuery);
            }
            // Enum values are cast to long; a single state uses Equal and several use In, so New
            // plus Process becomes In (…) while Closed alone becomes an equality test.
            var requestStatesList = requestStates?.Select(rs => (long) rs).ToList();
            if (requestStatesList?.Count > 0)
            {
                if (requestStatesList.Count > 1)
                    query = query.Condition(34L, SearchSign.In, requestStatesList);
                else if (requestStatesList.Count == 1)
                    query = query.Condition(34L, SearchSign.Equal, requestStatesList.First());
            }
            // Working states go to field 27 as longs, the same field AppendWorkingState and
            // AddRequest write.
            if (requestWorkingStates != null && requestWorkingStates.Count() > 0)
            {
                query.Condition(27L, SearchSign.In, requestWorkingStates.Select(x => (long) x));
            }
            if (dealType != null)
            {
                query = query.Condition("dealTypeId", dealType.Value);
            }
            // The list is materialised once so it can be scanned and then iterated without
            // enumerating the source twice.
            var advertSourcesList = advertSources?.ToList();
            if (advertSourcesList != null)
            {
                // A list containing only nulls adds nothing; otherwise every entry, including ""
                // from an empty UI choice, becomes a field 15 equality joined by Or.
                if (advertSourcesList.Any(s => s != null))
                {
                    var sources = CreateNewEmptyFilter().Or();
                    foreach (var source in advertSourcesList)
                    {
                        sources = sources.Condition(15L, source);
                    }
                    query = query.And(sources);
                }
            }
            if (alterRequestWorkingStates != null && alterRequestWorkingStates.Count() > 0)
            {
                query.Condition("AlterWorkingState", SearchSign.In,
                    alterRequestWorkingStates.Select(x => (long) x));
            }
            // Allowed states use In and disallowed states use NotIn on the same column; when both
            // are supplied, both conditions apply together.
            var allowedSecurityStatesList = allowedSecurityStates?.ToList();
            if ((allowedSecurityStatesList != null) && (0 < allowedSecurityStatesList.Count))
            {
                query = query.Condition("AggregatedSecurityStatusString", SearchSign.In, allowedSecurityStatesList);
            }
            var disallowedSecurityStatesList = disallowedSecurityStates?.ToList();
            if ((disallowedSecurityStatesList != null) && (0 < disallowedSecurityStatesList.Count))
            {
                query = query.Condition("AggregatedSecurityStatusString", SearchSign.NotIn, disallowedSecurityStatesList);
            }
            // The group holds reminderTime above the minimum system date and not later than now in
            // UTC, then after Or() a check that field 34 equals 0; the whole group is joined to
            // the query with And.
            if (requestOverdue)
            {
                var filter = CreateNewEmptyFilter();
                filter = filter.Condition("reminderTime", SearchSign.Greater,
                    OBBELOR.Libs.DateTime2.MinSystemDate);
                filter = filter.Condition("reminderTime", SearchSign.LowerOrEqual,
                    DateTime.UtcNow);
                filter = filter.Or().Condition(34L, SearchSign.Equal, 0L);
                query = query.And(filter);
            }
            // From is inclusive and To is exclusive; RestoreCollectionFilter already moved dateTo
            // to the following midnight, so the day picked as the end is included.
            if (dateFrom.HasValue || dateTo.HasValue)
            {
                var filter = CreateNewEmptyFilter();
                if (dateFrom.HasValue)
                    filter = filter.Condition(DbItemField.CreationDate, SearchSign.GreaterOrEqual,
                        dateFrom.Value);
                if (dateTo.HasValue)
                    filter = filter.Condition(DbItemField.CreationDate, SearchSign.Lower, dateTo.Value);
                query = query.And(filter);
            }
            // Both reminder bounds are inclusive, and each is added on its own, so a single bound
            // gives an open-ended range.
            if (dateRemindFrom.HasValue)
            {
                query = query.Condition("feedBackReminderTime", SearchSign.GreaterOrEqual, dateRemindFrom.Value);
            }

            if (dateRemindTo.HasValue)
            {
                query = query.Condition("feedBackReminderTime", SearchSign.LowerOrEqual, dateRemindTo.Value);
            }
            // When either reminder bound is set, values equal to the minimum or maximum system
            // date are excluded as well, so records holding those limit values never match a date
            // range.
            if (dateRemindFrom.HasValue || dateRemindTo.HasValue)
            {
                query = query.Condition("feedBackReminderTime", SearchSign.Greater, OBBELOR.Libs.DateTime2.MinSystemDate);
                query = query.Condition("feedBackReminderTime", SearchSign.LowerOrEqual, OBBELOR.Libs.DateTime2.MaxSystemDate);
            }
            // Ids of zero or less are dropped; if none remain, no filial condition is added.
            var filialIdsList = filialIds?.Where(x => x > 0).ToList();
            if ((filialIdsList != null) && (0 < filialIdsList.Count))
            {
                var filial = CreateNewEmptyFilter().Or();
                foreach (var id in filialIdsList)
                {
                    // Additional branch ids are stored as '#id#', so the whole '#id#' is matched.
                    // The primary branch, field 12, is ORed in through In.
                    filial = filial.Condition("AdditionalFilials", SearchSign.LIKE, string.Format("%#{0}#%", id));
                }
                filial = filial.Condition(12L, SearchSign.In, filialIdsList);
                query = query.And(filial);
            }
            // No minimum-date exclusion is needed on the From side, since a From later than the
            // minimum system date already rules that value out.
            if (lastActivityFrom.HasValue)
            {
                query = query.Condition(9L, SearchSign.GreaterOrEqual, lastActivityFrom.Value);
            }

            // The To side also excludes the minimum system date, because a stored minimum would
            // otherwise satisfy any LowerOrEqual upper bound.
            if (lastActivityTo.HasValue)
            {
                query = query.Condition(9L, SearchSign.LowerOrEqual, lastActivityTo.Value);
                query = query.Condition(9L, SearchSign.NotEqual, OBBELOR.Libs.DateTime2.MinSystemDate);
            }

            // Flags are matched as text inside a JSON-like string of template ids, each joined by
            // Or.
            if (flags != null && flags.Count > 0)
            {
                var flagsFilter = CreateNewEmptyFilter().Or();
                // A single empty flag means "records without flags", matched as either an empty
                // string or an empty JSON array "[]".
                if (flags.Count == 1 && string.IsNullOrEmpty(flags[0]))
                {
                    flagsFilter.Or().Condition("Flags", SearchSign.Equal, "")
                        .Condition("Flags", SearchSign.Equal, "[]");
                }
                else
                {
                    foreach (var flag in flags)
                    {
                        // The pattern ends with a comma, so flag 1 becomes %TemplateId":1,% and
                        // does not match a stored TemplateId":12,.
                        flagsFilter.Or().Condition("Flags", SearchSign.LIKE, "%TemplateId\":" + flag + ",%");
                    }
                }

                query = query.And(flagsFilter);
            }

            // The condition is added only if at least one entry is not "Неважно"; the list passed
            // to In still contains every entry given.
            if (cancelledState != null && cancelledState.Count(x => x != "Неважно") > 0)
            {
                query = query.Condition(17L, SearchSign.In, cancelledState);
            }

            if (alterCancelledState != null && alterCancelledState.Count(x => x != "Неважно") > 0)
            {
                query = query.Condition("AlterRefuseState", SearchSign.In, alterCancelledState);
            }
            // Null entries are dropped and the rest cast to long; a list of only nulls gives an
            // empty list and no condition.
            var clientLegalStatusTypeList = clientLegalStatuses?.Where(s => s.HasValue).Select(s => (long)s.Value).ToList();
            if (clientLegalStatusTypeList != null && clientLegalStatusTypeList.Any())
            {
                query = query.Condition("ClientLegalStatus", SearchSign.In,
                    clientLegalStatusTypeList);
            }
            var clientLoyaltyStatusTypeList = clientLoyaltyStatuses?.Where(s => s.HasValue).Select(s => (long)s.Value).ToList();
            if (clientLoyaltyStatusTypeList != null && clientLoyaltyStatusTypeList.Any())
            {
                query = query.Condition("ClientLoyaltyStatus", SearchSign.In,
                    clientLoyaltyStatusTypeList);
            }

            // The feedback block runs only when the list has no null entries and at least one
            // value; a single null anywhere skips the whole feedback filter.
            if (clientFeedBackStatuses != null && clientFeedBackStatuses.Count(x => x == null) == 0 && clientFeedBackStatuses.Count(x => x != null) > 0)
            {
                // tempQuery is set to Or so each selected status adds an alternative; tempQuery2
                // holds one status's And-range before it is attached to tempQuery.
                var tempQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                tempQuery.Or();
                var tempFilterIncluded = false;
                var tempQuery2 = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                // The NonFeedBack conditions test feedBackReminderTime against the minimum and the
                // maximum system date directly inside the Or group, so either limit value counts.
                if (clientFeedBackStatuses.Count(x => x == ClientFeedBackStatusTypes.NonFeedBack) > 0)
                {
                    tempFilterIncluded = true;
                    tempQuery.Condition("feedBackReminderTime", OBBELOR.Libs.DateTime2.MinSystemDate);
                    tempQuery.Condition("feedBackReminderTime", OBBELOR.Libs.DateTime2.MaxSystemDate);
                }
                // Overdue means a reminder at or before now in UTC that is neither limit value.
                if (clientFeedBackStatuses.Count(x => x == ClientFeedBackStatusTypes.Overdue) > 0)
                {
                    tempFilterIncluded = true;
                    tempQuery2 = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                    tempQuery2.And();
                    tempQuery2.Condition("feedBackReminderTime", SearchSign.LowerOrEqual, DateTime.Now.ToUniversalTime());
                    tempQuery2.Condition("feedBackReminderTime", SearchSign.NotEqual, OBBELOR.Libs.DateTime2.MinSystemDate);
                    tempQuery2.Condition("feedBackReminderTime", SearchSign.NotEqual, OBBELOR.Libs.DateTime2.MaxSystemDate);
                    tempQuery.Or(tempQuery2);
                }
                // Today, Tomorrow and AfterTomorrow each take one local day, from just after its
                // midnight up to and including the next midnight, converted to UTC.
                if (clientFeedBackStatuses.Count(x => x == ClientFeedBackStatusTypes.Today) > 0)
                {
                    tempFilterIncluded = true;
                    tempQuery2 = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                    tempQuery2.And();
                    tempQuery2.Condition("feedBackReminderTime", SearchSign.Greater, DateTime.Now.Date.ToUniversalTime());
                    tempQuery2.Condition("feedBackReminderTime", SearchSign.LowerOrEqual, DateTime.Now.Date.AddDays(1).ToUniversalTime());
                    tempQuery.Or(tempQuery2);
                }
                if (clientFeedBackStatuses.Count(x => x == ClientFeedBackStatusTypes.Tomorrow) > 0)
                {
                    tempFilterIncluded = true;
                    tempQuery2 = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                    tempQuery2.And();
                    tempQuery2.Condition("feedBackReminderTime", SearchSign.Greater, DateTime.Now.Date.AddDays(1).ToUniversalTime());
                    tempQuery2.Condition("feedBackReminderTime", SearchSign.LowerOrEqual, DateTime.Now.Date.AddDays(2).ToUniversalTime());
                    tempQuery.Or(tempQuery2);
                }
                if (clientFeedBackStatuses.Count(x => x == ClientFeedBackStatusTypes.AfterTomorrow) > 0)
                {
                    tempFilterIncluded = true;
                    tempQuery2 = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                    tempQuery2.And();
                    tempQuery2.Condition("feedBackReminderTime", SearchSign.Greater, DateTime.Now.Date.AddDays(2).ToUniversalTime());
                    tempQuery2.Condition("feedBackReminderTime", SearchSign.LowerOrEqual, DateTime.Now.Date.AddDays(3).ToUniversalTime());
                    tempQuery.Or(tempQuery2);
                }
                // Later starts just after the furthest day already selected; with Today and Later
                // picked, Later starts after local midnight at the start of tomorrow, so the two
                // ranges meet without overlap, and with none of the day choices it starts after
                // the current time.
                if (clientFeedBackStatuses.Count(x => x == ClientFeedBackStatusTypes.Later) > 0)
                {
                    var tempTime = OBBELOR.Libs.DateTime2.MinSystemDate;
                    if (clientFeedBackStatuses.Count(x => x == ClientFeedBackStatusTypes.AfterTomorrow) > 0)
                        tempTime = DateTime.Now.Date.AddDays(3);
                    else if (clientFeedBackStatuses.Count(x => x == ClientFeedBackStatusTypes.Tomorrow) > 0)
                        tempTime = DateTime.Now.Date.AddDays(2);
                    else if (clientFeedBackStatuses.Count(x => x == ClientFeedBackStatusTypes.Today) > 0)
                        tempTime = DateTime.Now.Date.AddDays(1);
                    else
                        tempTime = DateTime.Now;
                    // Only when this check passes is the Later branch added and tempFilterIncluded
                    // set.
                    if (tempTime > OBBELOR.Libs.DateTime2.MinSystemDate)
                    {
                        tempFilterIncluded = true;
                        tempQuery2 = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                        tempQuery2.And();
                        tempQuery2.Condition("feedBackReminderTime", SearchSign.Greater, tempTime.ToUniversalTime());
                        tempQuery2.Condition("feedBackReminderTime", SearchSign.NotEqual, OBBELOR.Libs.DateTime2.MaxSystemDate);
                        tempQuery.Or(tempQuery2);
                    }
                }
                // tempFilterIncluded stays false when none of the handled status values appear, so
                // an empty Or group is not attached to the query.
                if (tempFilterIncluded) query.And(tempQuery);
            }

            // The smart filter ORs together several text matches: field 15, phone numbers
            // extracted from the text, SearchIndex, field 20, the record id when the text is a
            // positive integer, CustomField1 and SourceDetail.
            if (!string.IsNullOrEmpty(smartFilter))
            {
                var tempFilter = CreateNewEmptyFilter();
                tempFilter = tempFilter.Or().Condition(15L, SearchSign.LIKE, "%" + smartFilter + "%");

                // Each phone extracted from the search text is tried against both the record's
                // phone column and its contact phone column, with partial matching allowed.
                foreach (var phone in Classes.Utils.GetPhonesFromSearchString(smartFilter, 4))
                {
                    tempFilter = AppendPhoneFilter(tempFilter, phone, true);
                    tempFilter = AppendContactPhoneFilter(tempFilter, phone, true);
                }

                tempFilter = tempFilter.Or().Condition("SearchIndex", SearchSign.LIKE, "%" + smartFilter + "%");
                tempFilter = tempFilter.Or().Condition(20L, SearchSign.LIKE, "%" + smartFilter + "%");

                long smartFilterIdValue;
                // An exact id match is added only for a positive integer, so text such as "0" or
                // "-5" is searched only as a substring.
                if (long.TryParse(smartFilter, out smartFilterIdValue) && smartFilterIdValue > 0)
                {
                    tempFilter = tempFilter.Or().Condition(DbItemField.ID, smartFilterIdValue);
                }

                tempFilter = tempFilter.Or().Condition("CustomField1", SearchSign.LIKE, "%" + smartFilter + "%");
                tempFilter = tempFilter.Or().Condition("SourceDetail", SearchSign.LIKE, "%" + smartFilter + "%");

                query = query.And(tempFilter);
            }
            // The column name is parsed into either a numeric field id or a field name; the
            // numeric id is used when it is positive, otherwise the name, and if neither is set no
            // condition is added.
            if (userIdForFiltering > 0 && !string.IsNullOrEmpty(userFilterColumnName))
            {
                string nameVal;
                long idVal;
                DbItemField dbField;
                CoreValues.ParseField(userFilterColumnName, out idVal, out dbField, out nameVal);
                if (idVal > 0)
                    query = query.Condition(idVal, userIdForFiltering);
                else if (!string.IsNullOrEmpty(nameVal))
                    query = query.Condition(nameVal, userIdForFiltering);
            }
            // Field 10 receives the users from lastModifiedUsers and field 7 the users from
            // firstModifiedUsers, each matched by user ID with In.
            if (lastModifiedUsers?.Count > 0)
            {
                query = query.Condition(10L, SearchSign.In, lastModifiedUsers.Select(x => x.ID));
            }

            if (firstModifiedUsers?.Count > 0)
            {
                query = query.Condition(7L, SearchSign.In, firstModifiedUsers.Select(x => x.ID));
            }
            // Each excluded flag adds an AndNot LIKE with the same comma-terminated pattern as the
            // flags block, so a record carrying any listed template id is left out.
            if (excludingFlags?.Count > 0)
            {
                foreach (var flag in excludingFlags)
                {
                    query.AndNot().Condition("Flags", SearchSign.LIKE, "%TemplateId\":" + flag + ",%");
                }

                query.And();
            }
            // Values are read from strings with -100 as the fallback; From is clamped to at least
            // 0 and To to at most 25. With both blank the range is 0 to 25.
            if (clientLocationTime)
            {
                long fieldTimestampMin = CommonTools.GetLongFromString(clientLocationTimeFrom, -100);
                long fieldTimestampMax = CommonTools.GetLongFromString(clientLocationTimeTo, -100);
                if (fieldTimestampMin == -100 || fieldTimestampMin < 0) fieldTimestampMin = 0;
                if (fieldTimestampMax == -100 || fieldTimestampMax > 25) fieldTimestampMax = 25;
                // Both bounds are shifted by the current UTC hour, so a stored region value v
                // matches when the current UTC hour plus v falls between From and To. For From 9,
                // To 18 at UTC hour 6 the range for v is 3 to 12.
                fieldTimestampMin = fieldTimestampMin - DateTime.UtcNow.Hour;
                fieldTimestampMax = fieldTimestampMax - DateTime.UtcNow.Hour;
                var reqFieldRegion = "RegionTzSt";
                // Records whose region value is -100 or lower are left out whenever this filter is
                // on.
                query.Condition(reqFieldRegion, SearchSign.Greater, -100L);
                // When the shifted range is not reversed, v must fall within it or within the same
                // range moved by -24 or +24; in the example above that gives 3..12, -21..-12 and
                // 27..36, joined by Or.
                if (fieldTimestampMin <= fieldTimestampMax)
                {
                    var totalTempFilter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                    var conditionStringInsideQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L)
                        .And().Condition(reqFieldRegion, SearchSign.GreaterOrEqual, fieldTimestampMin)
                        .And().Condition(reqFieldRegion, SearchSign.LowerOrEqual, fieldTimestampMax);
                    totalTempFilter.Or(conditionStringInsideQuery);
                    conditionStringInsideQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L)
                       .And().Condition(reqFieldRegion, SearchSign.GreaterOrEqual, fieldTimestampMin - 24)
                       .And().Condition(reqFieldRegion, SearchSign.LowerOrEqual, fieldTimestampMax - 24);
                    totalTempFilter.Or(conditionStringInsideQuery);
                    conditionStringInsideQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L)
                       .And().Condition(reqFieldRegion, SearchSign.GreaterOrEqual, fieldTimestampMin + 24)
                       .And().Condition(reqFieldRegion, SearchSign.LowerOrEqual, fieldTimestampMax + 24);
                    totalTempFilter.Or(conditionStringInsideQuery);
                    query.And(totalTempFilter);
                }
                else
                {
                    // When the shifted minimum is above the maximum, each of the three shifts
                    // becomes an Or pair of "at least min" or "at most max", and the three pairs
                    // are joined to each other with And.
                    var tempFilter = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                    var conditionStringInsideQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L)
                        .Or().Condition(reqFieldRegion, SearchSign.GreaterOrEqual, fieldTimestampMin)
                        .Or().Condition(reqFieldRegion, SearchSign.LowerOrEqual, fieldTimestampMax);
                    tempFilter.And(conditionStringInsideQuery);
                    conditionStringInsideQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L)
                       .Or().Condition(reqFieldRegion, SearchSign.GreaterOrEqual, fieldTimestampMin - 24)
                       .Or().Condition(reqFieldRegion, SearchSign.LowerOrEqual, fieldTimestampMax - 24);
                    tempFilter.And(conditionStringInsideQuery);
                    conditionStringInsideQuery = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 14L)
                       .Or().Condition(reqFieldRegion, SearchSign.GreaterOrEqual, fieldTimestampMin + 24)
                       .Or().Condition(reqFieldRegion, SearchSign.LowerOrEqual, fieldTimestampMax + 24);
                    tempFilter.And(conditionStringInsideQuery);
                    query.And(tempFilter);
                }
            }
            return query;
        }

        /// <summary>
        /// Метод возвращает все заявки, которые надо выгружать во внешние сервисы. 
        /// </summary>
        /// <param name="t">Транзакция.</param>
        /// <param name="requestTypes">Типы заявок для выгрузки.</param>
        /// <param name="flag">Флаг выгрузки, по которому выбираются заявки.</param>
        /// <returns>Список заявок.</returns>
        public List<Request> GetRequestsForExternalServices(IEnumerable<DealType> requestTypes, IDbTransaction t = null, string flag = "UploadedToExternalSystem")
        {
            // Selects records whose flag field is true, optionally limited to the given deal
            // types; flag names the field, and a different name can be passed for other exports.
            Query query = CreateNewFilter();
            query.Condition(flag, true);
            // A null or empty requestTypes adds no deal type condition, so records of every
            // positive deal type are returned.
            if (requestTypes != null && requestTypes != null && requestTypes.Count() > 0)
            {
                query.Condition("dealTypeId", SearchSign.In, requestTypes.Select(x => x.ItemID));
            }
            return GetByFilter(query, t).ToList();
        }

        public List<string> GetSources(DateTime beginDate, DateTime endDate)
        {
            // Runs raw SQL for distinct values of source column property_1_15 in the date range;
            // null values come back as "" because DBNull.ToString gives an empty string.
            var result = new List<string>();
            TransactionHelper.InTransaction((t) =>
            {
                using (var cmd = new System.Data.SqlClient.SqlCommand("select distinct property_1_15 from items_14 where creationDate >= @beginDate and creationDate < @endDate", (System.Data.SqlClient.SqlConnection)t.Connection, (System.Data.SqlClient.SqlTransaction)t))
                {
                    cmd.Parameters.AddWithValue("@beginDate", beginDate);
                    // The end bound is endDate's date plus one day and is compared with <, so a
                    // call ending at any time on day D includes all of D; beginDate is used with
                    // its time part intact.
                    cmd.Parameters.AddWithValue("@endDate", endDate.Date.AddDays(1));
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                result.Add(reader[0].ToString());
                            }
                        }
                    }
                }
            }, null);
            return result;
        }

        public Request GetLinkedRequest(long dogId, IDbTransaction tran)
        {
            // Looks up the request whose dog_code equals dogId, using the given transaction.
            var query = CreateNewFilter().Condition("dog_code", dogId);
            return GetItemByFilter(query, tran);
        }

        /// <summary>
        /// Returns the first value of the deal type buffer, or null when the buffer is null or
        /// empty.
        /// </summary>
        public static DealType GetAnyDealType()
        {
            DealType requestDealType = null;
            if (Config.DealTypesBuffer != null && Config.DealTypesBuffer.Count > 0)
            {
                requestDealType = Config.DealTypesBuffer.Values.First();
            }
            return requestDealType;
        }

        public Request AddRequest(IDbTransaction transaction)
        {
            // innerRequest is set only inside the transaction callback after a successful update;
            // on failure the exception path throws before it is returned.
            Request innerRequest = null;
            Exception ex;
            // TryCallDefault reports failure through its return value and the exception in ex; any
            // failure here is logged and then rethrown as SimpleErrorMessageException carrying
            // ex's message.
            if (!ExceptionsEater.TryCallDefault(() => TransactionHelper.InTransaction(t =>
            {
                var innerItem = new Item(BaseInfo.ConfigSettings.DefaultLanguage, 14L);
                // The item is inserted first to get an identity, then reloaded in full so the
                // property collections exist before the initial values are written.
                if (innerItem.InsertIdentity(t) != null)
                {
                    // Устанавливаем состояния как новая
                    innerItem.Select(LoadingType.Full, t);
                    // Field 27 receives 5, field 34 receives 0, field 38 receives -1 and field 39
                    // receives 0; WorkingStateChangedTime is set to local time, not UTC.
                    innerItem.Properties[27L].ObjectValue = 5L;
                    innerItem.Properties[38L].ObjectValue = -1L;
                    innerItem.Properties[34L].ObjectValue = 0L;
                    innerItem.Properties[39L].ObjectValue = 0;
                    innerItem.AliasProperties["WorkingStateChangedTime"].ObjectValue = DateTime.Now;
                    if (innerItem.Update(t))
                    {
                        innerRequest = new Request(innerItem);
                    }
                    else
                    {
                        // If the update fails, the inserted row is deleted within the same
                        // transaction before throwing, so no half-initialised record is left
                        // behind.
                        CoreValues.DeleteCoreItem(innerItem, t);
                        throw new SimpleErrorMessageException("не удалось обновить объект созданной заявки");
                    }
                }
                else
                {
                    throw new SimpleErrorMessageException("ошибка добавления элемента");
                }
            }, transaction), out ex))
            {
                UserLogs.UserLogManager.Instance.AddErrorLog("ошибка добавления заявки методом AddRequest",
                    ex, string.Empty);
                throw new SimpleErrorMessageException(ex.Message);
            }
            return innerRequest;
        } 

        /// <summary>
        /// Метод возвращает список заявок по списку их идентификаторов.
        /// </summary>
        /// <param name="ids">Список идентификаторов заявок.</param>
        /// <returns>Список заявок.</returns>
        public List<Request> GetRequestsListByIds(List<long> ids)
        {
            // Ids are queried in batches produced by CommonTools.SplitArray with 100 as its size
            // argument, keeping each In list short; results are appended in batch order.
            List<Request> result = new List<Request>();

            foreach (var cutIds in CommonTools.SplitArray(ids, 100))
            {
                Query query = CreateNewFilter();

                query.Condition(DbItemField.ID, SearchSign.In, cutIds);

                // A null result from GetByFilter is treated as an empty batch.
                var requests = GetByFilter(query, null)?.ToList() ?? new List<Request>();
                if (requests.Count > 0)
                {
                    result.AddRange(requests);
                }
            }

            return result;
        }

        /// <summary>
        /// Метод возвращает список заявок по заданному фильтру.
        /// </summary>
        /// <param name="parthnerId">Партнер.</param>
        /// <param name="onlyOpened">Только открытые.</param>
        /// <param name="filialIds">Филиалы.</param>
        /// <param name="searchText">Строка поиска.</param>
        /// <param name="pageNumber">Номер страницы.</param>
        /// <returns>Список заявок.</returns>
        public List<Request> GetRequestList(long parthnerId,
                                            bool onlyOpened,
                                            List<long> filialIds,
                                            string searchText,
                                            int pageNumber,
                                            out long totalPagesCount)
        {
            // totalPagesCount stays 0 unless the paged branch below runs.
            totalPagesCount = 0;

            Query query = CreateNewFilter();
            // The ID > 0 condition adds nothing for records with positive ids; onlyOpened then
            // requires field 34 to equal 1.
            query.Condition(DbItemField.ID, SearchSign.Greater, 0);
            if (onlyOpened)
                query.Condition(34L, 1L);

            // The partner condition on field 37 is added only for positive ids; 0 or a negative
            // value means any partner.
            if (0 < parthnerId)
                query = query.Condition(37L, parthnerId);

            // Same filial matching as in GetRequestFilter: ids of zero or less are dropped, and
            // each remaining id matches as '#id#' in AdditionalFilials or through field 12.
            var filialIdsList = filialIds?.Where(x => x > 0).ToList();
            if (filialIdsList != null && 0 < filialIdsList.Count)
            {
                var filial = CreateNewEmptyFilter().Or();
                foreach (var id in filialIdsList)
                {
                    filial = filial.Condition("AdditionalFilials", SearchSign.LIKE, string.Format("%#{0}#%", id));
                }
                filial = filial.Condition(12L, SearchSign.In, filialIdsList);
                query = query.And(filial);
            }

            // Like the smart filter in GetRequestFilter, but fields 29 and 33 and the
            // SummaryFields JSON are searched instead of SearchIndex and CustomField1.
            if (!string.IsNullOrEmpty(searchText))
            {
                var tempFilter = CreateNewEmptyFilter();
                tempFilter = tempFilter.Or().Condition(15L, SearchSign.LIKE, "%" + searchText + "%");

                foreach (var phone in Classes.Utils.GetPhonesFromSearchString(searchText, 4))
                {
                    tempFilter = AppendPhoneFilter(tempFilter, phone, true);
                    tempFilter = AppendContactPhoneFilter(tempFilter, phone, true);
                }

                tempFilter = tempFilter.Or().Condition(29L, SearchSign.LIKE, "%" + searchText + "%");
                tempFilter = tempFilter.Or().Condition(33L, SearchSign.LIKE, "%" + searchText + "%");
                tempFilter = tempFilter.Or().Condition(20L, SearchSign.LIKE, "%" + searchText + "%");

                long idValue;
                if (long.TryParse(searchText, out idValue) && idValue > 0)
                {
                    tempFilter = tempFilter.Or().Condition(DbItemField.ID, idValue);
                }

                // For search text abc the pattern is %"Value":"%abc%"%, so the text must sit
                // inside the value part of a "Value":"…" entry rather than anywhere in the JSON.
                tempFilter = tempFilter.Or().Condition("SummaryFields", SearchSign.LIKE, "%\"Value\":\"%" + searchText + "%\"%");
                tempFilter = tempFilter.Or().Condition("SourceDetail", SearchSign.LIKE, "%" + searchText + "%");

                query = query.And(tempFilter);
            }

            // Results are always sorted newest first by creation date.
            query = query.OrderBy(DbItemField.CreationDate, SortModes.DESC);

            // A non-negative page number returns one page of 100 and sets totalPagesCount; a
            // negative one returns every match and leaves totalPagesCount at 0.
            if (pageNumber >= 0)
            {
                query.PageNumber = pageNumber;
                query.PageSize = 100;
                return (GetByFilterWithTotalPagesCount(query, null, out totalPagesCount))?.ToList() ?? new List<Request>();
            }

            return (GetByFilter(query, null))?.ToList() ?? new List<Request>();
        }

        public List<Request> GetClientRequests(long clientId,
            List<long> dealTypes,
            List<RequestState> states,
            List<RequestWorkingState> workingStates,
            RequestsOrderColumns? orderColumn = null,
            SortModes? sortMode = null,
            IDbTransaction tran = null,
            bool selectWithNoLock = false)
        {
            // Field 23 holds the client id, the same column the raw SQL in
            // GetRequestBindingInfoByClientId reads as Property_1_23.
            var query = CreateNewFilter().Condition(23L, clientId);
            if (dealTypes != null)
            {
                // The deal type condition is added when any id is positive, but the full list is
                // passed to In, including any non-positive entries.
                if (dealTypes.Count(x => x > 0) > 0)
                {
                    query.Condition("dealTypeId", SearchSign.In, dealTypes);
                }
            }
            if (states != null)
            {
                // Unknown is removed from states before the In condition; a list holding only
                // Unknown adds no state condition. Working states below are handled the same way.
                if (states.Count(x => x != RequestState.Unknown) > 0)
                {
                    query.Condition(34L, SearchSign.In,
                        states.Where(x => x != RequestState.Unknown).Select(x => (long)x));
                }
            }
            if (workingStates != null)
            {
                if (workingStates.Count(x => x != RequestWorkingState.Unknown) > 0)
                {
                    query.Condition(27L, SearchSign.In,
                        workingStates.Where(x => x != RequestWorkingState.Unknown).Select(x => (long)x));
                }
            }
            // With selectWithNoLock the query's isolation level is set to nolock before it runs.
            if (selectWithNoLock)
            {
                query.MainIsolationLevel = "nolock";
            }

            // Sorting comes from AppendOrderBy, so null order and mode mean creation date, newest
            // first.
            return GetRequestList(query, orderColumn, sortMode, tran);
        }

        public Query GetClientRequestQuery(long clientId, RequestsOrderColumns? order = null, SortModes? mode = null)
        {
            // Ordering is added only when both order and mode are given; with either missing the
            // query has no sort.
            var query = CreateNewFilter().Condition(23L, clientId);
            if (order != null && mode != null)
            {
                query = AppendOrderBy(query, order, mode);
            }
            return query;
        }

        public List<Request> GetRequestList(Query query, RequestsOrderColumns? order = null, SortModes? mode = null, IDbTransaction transaction = null)
        {
            // AppendOrderBy always runs here, so unsorted input comes back newest first by
            // creation date; a null result becomes an empty list.
            return GetByFilter(AppendOrderBy(query, order, mode), transaction)?.ToList() ?? new List<Request>();
        }

        public Tuple<long, string> GetRequestBindingInfoByClientId(long clientId, IDbTransaction transaction = null)
        {
            // Picks the client's most recently modified request and returns its id with the string
            // number Request.CreateStringNumber builds from it.
            return ExceptionsEater.CallDefault(() =>
                TransactionHelper.InTransaction(t =>
                {
                    using (var innerCmd = new System.Data.SqlClient.SqlCommand("SELECT TOP 1 Id FROM Items_14 WHERE Property_1_23 = @clientId ORDER BY LastModification DESC",
                                   (System.Data.SqlClient.SqlConnection)t.Connection, (System.Data.SqlClient.SqlTransaction)t))
                    {
                        innerCmd.Parameters.AddWithValue("@clientId", clientId);
                        using (var innerReader = innerCmd.ExecuteReader())
                        {
                            // With no row an exception is thrown, and CallDefault receives null as
                            // its default value for this call.
                            if (!innerReader.HasRows || !innerReader.Read())
                            {
                                throw new Exception();
                            }

                            var innerItemId = Convert.ToInt64(innerReader["Id"]);
                            var innerStringNumber = Request.CreateStringNumber(innerItemId);
                            return new Tuple<long, string>(innerItemId, innerStringNumber);
                        }
                    }
                }, transaction), (Tuple<long, string>)null);
        }

        /// <summary>
        /// Добавляет фильтр на телефон к заданному.
        /// </summary>
        /// <param name="query">Фильтр.</param>
        /// <param name="phone">Телефон.</param>
        /// <param name="allowPart">Сравнивать по части строки.</param>
        /// <returns>Полученный фильтр.</returns>
        public static Query AppendPhoneFilter(Query query, string phone, bool allowPart)
        {
            // A null phone is treated as "". With allowPart false the number is wrapped in colons,
            // so it must match a whole ':number:' entry in the stored phone list, not a substring;
            // the result goes through ToBothLikeString and is added with Or.
            string actualString = phone ?? "";
            if (!allowPart)
            {
                actualString = ":" + actualString + ":";
            }

            return query.Or().Condition("ClearingPhonesRedundancy", SearchSign.LIKE, actualString.ToBothLikeString());
        }

        public static Query AppendContactPhoneFilter(Query query, string phone, bool allowPart)
        {
            // Same handling as AppendPhoneFilter, but against the contact phone column.
            string actualString = phone ?? "";
            if (!allowPart)
            {
                actualString = ":" + actualString + ":";
            }

            return query.Or().Condition("ContactClearingPhonesRedundancy", SearchSign.LIKE, actualString.ToBothLikeString());
        }

        /// <summary>
        /// Добавляет условие сортировки к заданному фильтру.
        /// </summary>
        /// <param name="query">Фильтр.</param>
        /// <param name="order">Колонка сортировки.</param>
        /// <param name="mode">Режим сортировки</param>
        /// <returns>Полученный фильтр.</returns>
        public static Query AppendOrderBy(Query query, RequestsOrderColumns? order = null, SortModes? mode = null)
        {
            // A null query throws ArgumentNullException; a null mode defaults to DESC and a null
            // order to creation date.
            if (query == null)
                throw new ArgumentNullException("query");
            mode = mode ?? SortModes.DESC;
            order = order ?? RequestsOrderColumns.RequsetDate;
            switch (order)
            {
                case RequestsOrderColumns.RequsetDate:
                    query = query.OrderBy(DbItemField.CreationDate, mode.Value);
                    break;
                case RequestsOrderColumns.NotificationName:
                    query = query.OrderBy("reminderTime", mode.Value);
                    break;
                case RequestsOrderColumns.LastActivity:
                    query = query.OrderBy(9L, mode.Value);
                    break;
                case RequestsOrderColumns.LastActionDate:
                    query = query.OrderBy("LastActionDate", mode.Value);
                    break;
                case RequestsOrderColumns.WorkingStateChangedTime:
                    query = query.OrderBy("WorkingStateChangedTime", mode.Value);
                    break;
                // An order value with no case here returns the query without a sort.
                default:
                    break;
            }
            return query;
        }

    }
}
