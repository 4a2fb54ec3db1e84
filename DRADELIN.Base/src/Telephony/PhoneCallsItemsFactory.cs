/*
 * Builds SQL filters and runs queries over phone call rows, and makes sure that every saved call
 * has matching events on its linked client, contract and request. Each query follows the same
 * pattern: AppendFilter adds condition text to a StringBuilder and parameters to a MyTaskFilter,
 * and the finished text is then assigned to AdditionalFilter. The public filter builders return
 * that filter for the caller to run. The lookup methods go through the private Get helper, which
 * adds id ordering and an optional row limit. Every add or modify first saves the row through the
 * base factory and then calls FixEvents.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MangoCalls.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Helpers;

namespace DRADELIN.Base.Telephony
{
    /// <summary>
    /// Фабрика звонков (таблица PhoneCall). После каждой записи звонка его события на привязанных
    /// клиенте, договоре и заявке приводятся в соответствие со звонком.
    /// </summary>
    public class PhoneCallsItemsFactory : MyTaskBaseObjectFactory<PhoneCall>
    {
        protected override string TableName => PhoneCall.TableName;

        /// <summary>
        /// События звонка пишутся в той же транзакции, что и сам звонок; иначе - в своей, так что
        /// откат записи звонка их не отменяет.
        /// </summary>
        public bool UseSameTransactionForEvents { get; set; }

        #region Фильтры

        /// <summary>
        /// Фильтр звонков: созданных не ранее createdDateFrom, с одной из тематик subjects (пустой
        /// список - любые) и длительностью разговора не менее durationMsFrom мс; сортировка по полю
        /// sortField, когда оно задано.
        /// </summary>
        public MyTaskFilter GetFilter(string sortField = null, SortOrder sortOrder = SortOrder.Unspecified,
            DateTime? createdDateFrom = null, List<CallSubject?> subjects = null, long? durationMsFrom = null)
        {
            var filter = NewFilter;
            // All conditions collect in sb, and the text is copied into AdditionalFilter only
            // after the last one has been added, so conditions added later still reach the query.
            var sb = new StringBuilder();
            AppendFilter(filter, sb, createdDateFrom, null, Conditions.GreaterOrEqual, "createdDateFrom", nameof(PhoneCall.CreatedDateTimeDt));
            // Null entries are dropped and the rest are cast to their short column codes; a list
            // that holds only nulls becomes an empty list.
            AppendFilter(filter, sb, subjects?.Where(s => s.HasValue).Select(s => (short)s.Value).ToList(), Conditions.Equal, "subject", nameof(PhoneCall.CallSubjectSh));
            // The value is compared with TalkDurationRedundancy in milliseconds, so durationMsFrom
            // = 60000 keeps calls that lasted at least one minute.
            AppendFilter(filter, sb, durationMsFrom, null, Conditions.GreaterOrEqual, "durationMsFrom", nameof(PhoneCall.TalkDurationRedundancy));
            filter.AdditionalFilter = sb.ToString();
            // The second tuple item is 0 only for Descending, so both Ascending and Unspecified
            // sort as 1.
            if (!string.IsNullOrEmpty(sortField))
                filter.ApplySorting(new List<Tuple<string, int, int>> { Tuple.Create(sortField, SortOrder.Descending == sortOrder ? 0 : 1, 0) });
            return filter;
        }

        /// <summary>
        /// Фильтр звонков клиента clientId и/или звонков с номера или на номер number (очищенный),
        /// созданных в промежутке dateFrom..dateTo; clientOrNumber - достаточно совпадения клиента
        /// или номера, иначе нужны оба. Не заданные клиент и номер не ограничивают выборку.
        /// </summary>
        public MyTaskFilter GetFilterForItemsForClientOrNumber(long? clientId, string number, string sortField, Tortalor.Aquilon2.Core.SortModes sortMode,
            DateTime? dateFrom, DateTime? dateTo, bool clientOrNumber, int? take, int? skip)
        {
            var filter = NewFilter;
            var clientSb = new StringBuilder();
            // A client id of 0 or below becomes null and an empty number becomes null, so neither
            // value is turned into a condition.
            AppendFilter(filter, clientSb, 0 < clientId ? clientId : null, null, Conditions.Equal, "client", nameof(PhoneCall.ClientCode));
            var numberSb = new StringBuilder();
            // The one number parameter is compared with both FromNumberClearing and
            // ToNumberClearing, so a call matches whichever side the number was on.
            AppendFilter(filter, numberSb, string.IsNullOrEmpty(number) ? null : number, null, Conditions.Equal, "number", nameof(PhoneCall.FromNumberClearing), nameof(PhoneCall.ToNumberClearing));
            var sb = new StringBuilder();
            // When both parts are present they are wrapped separately. For example, client 5 with
            // number given and clientOrNumber true gives "((client part) OR (number part))".
            // Otherwise whichever part exists is used on its own.
            if (0 < clientSb.Length && 0 < numberSb.Length)
                sb.Append(" ((" + clientSb + ") " + (clientOrNumber ? "OR" : "AND") + " (" + numberSb + "))");
            else
                sb.Append(clientSb.ToString() + numberSb);
            // Both date bounds are inclusive, because they use GreaterOrEqual and LessOrEqual on
            // CreatedDateTimeDt.
            AppendFilter(filter, sb, dateFrom, null, Conditions.GreaterOrEqual, "dateFrom", nameof(PhoneCall.CreatedDateTimeDt));
            AppendFilter(filter, sb, dateTo, null, Conditions.LessOrEqual, "dateTo", nameof(PhoneCall.CreatedDateTimeDt));
            filter.AdditionalFilter = sb.ToString();
            // The mapping here is the reverse of GetFilter's: only ASC gives 1, so every other
            // mode sorts as 0.
            if (!string.IsNullOrEmpty(sortField))
                filter.ApplySorting(new List<Tuple<string, int, int>> { Tuple.Create(sortField, Tortalor.Aquilon2.Core.SortModes.ASC == sortMode ? 1 : 0, 0) });
            // Paging is applied last, and the filter that ApplyPaging returns is the one passed
            // back to the caller.
            return filter.ApplyPaging(skip, take);
        }

        /// <summary>
        /// Фильтр списка звонков по полям фильтра модуля телефонии (дата, направление, статусы
        /// соединения, пропущенных, обработки и проверки, сотрудники, предметы разговора, ИИ,
        /// длительность разговора, клиентские статусы); не заданное значение не ограничивает выборку.
        /// user - коды сотрудников, которые вели звонок, callSubject - статус обработки звонка.
        /// userIdForFiltering и userFilterField ограничивают выборку звонками этого пользователя по
        /// указанному столбцу.
        /// </summary>
        public MyTaskFilter GetItemsFilter(DateTime? dateFrom, DateTime? dateTo, string textFilter, CallDirections? callDirection,
            MissedCallStatuses? missedStatus, List<string> user, List<string> handlers, List<long> filials, CallConnectionStatus? state,
            bool? moderatorFlag, CallProcessingStatus? callSubject, bool onlyAIProcessed, bool excludePreCreated,
            TimeSpan? minTalkDuration, TimeSpan? maxTalkDuration, List<CallSubject?> subjects, long? clientCode,
            IEnumerable<Contacts.ClientLegalStatusTypes?> clientLegalStatuses, IEnumerable<Contacts.ClientLoyaltyStatusTypes?> clientLoyaltyStatuses,
            long userIdForFiltering, string userFilterField, string sortField, SortOrder? sortOrder, int? take)
        {
            var filter = NewFilter;
            var sb = new StringBuilder();
            AppendFilter(filter, sb, dateFrom, null, Conditions.GreaterOrEqual, "dateFrom", nameof(PhoneCall.CreatedDateTimeDt));
            AppendFilter(filter, sb, dateTo, null, Conditions.LessOrEqual, "dateTo", nameof(PhoneCall.CreatedDateTimeDt));
            // The text is matched with Like against the two cleaned numbers and the client,
            // contact and user names.
            AppendFilter(filter, sb, string.IsNullOrEmpty(textFilter) ? null : textFilter, null, Conditions.Like, "text",
                nameof(PhoneCall.FromNumberClearing), nameof(PhoneCall.ToNumberClearing), nameof(PhoneCall.ClientName), nameof(PhoneCall.ContactName), nameof(PhoneCall.UserName));
            // The cast keeps a null direction null, so no direction is forced.
            AppendFilter(filter, sb, (short?)callDirection, null, Conditions.Equal, "direction", nameof(PhoneCall.CallDirectionSh));
            // Each entry must parse as a positive long. For example, ["12", "x", "0"] yields [12]:
            // "x" becomes null, and null or 0 fails the 0 < id test.
            AppendFilter(filter, sb, user?.Select(u => long.TryParse(u, out var id) ? id : (long?)null).Where(id => 0 < id).ToList(), Conditions.Equal, "user", nameof(PhoneCall.UserCode));
            AppendFilter(filter, sb, handlers?.Select(u => long.TryParse(u, out var id) ? id : (long?)null).Where(id => 0 < id).ToList(), Conditions.Equal, "handler", nameof(PhoneCall.CallCompletionUserCode));
            // Filial codes of 0 or below are dropped before the list is used.
            AppendFilter(filter, sb, filials?.Where(f => 0 < f).ToList(), Conditions.Equal, "filial", nameof(PhoneCall.FilialCode));
            AppendFilter(filter, sb, moderatorFlag, null, Conditions.Equal, "moderatorFlag", nameof(PhoneCall.ModeratorFlag));
            // The flag becomes "AnalysisCompleteSh > 0" only when it is set; when it is clear,
            // null is passed.
            AppendFilter(filter, sb, onlyAIProcessed ? (short)0 : (short?)null, null, Conditions.Greater, "aiProcessed", nameof(PhoneCall.AnalysisCompleteSh));
            // The flag excludes rows whose state is PreCreated only when excludePreCreated is set.
            AppendFilter(filter, sb, excludePreCreated ? (short)CallState.PreCreated : (short?)null, null, Conditions.NotEqual, "preCreated", nameof(PhoneCall.CallStateSh));
            // The TimeSpan is converted to whole milliseconds by the cast. For example, 90 s gives
            // 90000, and 1.5 ms gives 1.
            AppendFilter(filter, sb, (long?)minTalkDuration?.TotalMilliseconds, null, Conditions.GreaterOrEqual, "minTalk", nameof(PhoneCall.TalkDurationRedundancy));
            AppendFilter(filter, sb, (long?)maxTalkDuration?.TotalMilliseconds, null, Conditions.LessOrEqual, "maxTalk", nameof(PhoneCall.TalkDurationRedundancy));
            AppendFilter(filter, sb, subjects?.Where(x => x.HasValue).Select(x => (short)x.Value).ToList(), Conditions.Equal, "subject", nameof(PhoneCall.CallSubjectSh));
            AppendFilter(filter, sb, 0 < clientCode ? clientCode : null, null, Conditions.Equal, "client", nameof(PhoneCall.ClientCode));
            AppendFilter(filter, sb, clientLegalStatuses?.Where(x => x.HasValue).Select(x => (int)x.Value).ToList(), Conditions.Equal, "legal", nameof(PhoneCall.ClientLegalStatusInt));
            AppendFilter(filter, sb, clientLoyaltyStatuses?.Where(x => x.HasValue).Select(x => (int)x.Value).ToList(), Conditions.Equal, "loyalty", nameof(PhoneCall.ClientLoyaltyStatusInt));
            // Both a positive user id and a column name are required; userFilterField is used
            // directly as the column.
            if (0 < userIdForFiltering && !string.IsNullOrEmpty(userFilterField))
                AppendFilter(filter, sb, userIdForFiltering, null, Conditions.Equal, "userForFiltering", userFilterField);

            // Состояния звонка те же, что у PhoneCall.ConnectionStatus и ProcessingStatus: не
            // соединённый звонок, дошедший до появления, пропущен (входящий) или недозвон (исходящий).
            const string notConnected = "(" + nameof(PhoneCall.ConnectedDateTimeDt) + " IS NULL AND " + nameof(PhoneCall.CallStateSh) + " >= @appeared)";
            // These conditions are built by hand because they combine several columns and use the
            // shared @appeared parameter.
            var conditions = new List<string>();
            if (state.HasValue && CallConnectionStatus.Undefined != state.Value)
            {
                // SuccessfulConnection is the negation of notConnected. MissedCall adds the In
                // direction, and every other defined status adds Out.
                if (CallConnectionStatus.SuccessfulConnection == state.Value)
                    conditions.Add("(NOT " + notConnected + ")");
                else
                    conditions.Add("(" + notConnected + " AND " + nameof(PhoneCall.CallDirectionSh) + " = " + (short)(CallConnectionStatus.MissedCall == state.Value ? CallDirections.In : CallDirections.Out) + ")");
            }
            if (callSubject.HasValue && CallProcessingStatus.Undefined != callSubject.Value)
            {
                // Processed means a non-empty CallSubjectStr, and in SQL "<> ''" also leaves NULL
                // rows out. The other status requires an empty or NULL subject on a call that did
                // connect.
                if (CallProcessingStatus.Processed == callSubject.Value)
                    conditions.Add("(" + nameof(PhoneCall.CallSubjectStr) + " <> '')");
                else
                    conditions.Add("((" + nameof(PhoneCall.CallSubjectStr) + " = '' OR " + nameof(PhoneCall.CallSubjectStr) + " IS NULL) AND NOT " + notConnected + ")");
            }
            // Статус пропущенного: никто не перезвонил, перезвонил клиент, перезвонил сотрудник
            // вовремя или с опозданием (LongestRecallFlag).
            if (missedStatus.HasValue && MissedCallStatuses.Undefined != missedStatus.Value)
            {
                // Every missed status starts from an incoming call that never connected.
                var missed = "(" + notConnected + " AND " + nameof(PhoneCall.CallDirectionSh) + " = " + (short)CallDirections.In + ")";
                switch (missedStatus.Value)
                {
                    // No recall means ReconnectCode is 0 or below.
                    case MissedCallStatuses.WithotRecall:
                        conditions.Add("(" + missed + " AND " + nameof(PhoneCall.ReconnectCode) + " <= 0)");
                        break;
                    // The client called back (ReconnectCode > 0), no employee callback is
                    // recorded, and LongestRecallFlag is 0.
                    case MissedCallStatuses.CientRecall:
                        conditions.Add("(" + missed + " AND " + nameof(PhoneCall.ReconnectCode) + " > 0 AND " + nameof(PhoneCall.CallbackCode) + " <= 0 AND " + nameof(PhoneCall.LongestRecallFlag) + " = 0)");
                        break;
                    // Any positive CallbackCode qualifies here, and LongestRecallFlag is not
                    // checked.
                    case MissedCallStatuses.FastManagerRecall:
                        conditions.Add("(" + missed + " AND " + nameof(PhoneCall.CallbackCode) + " > 0)");
                        break;
                    // Only LongestRecallFlag = 1 is checked, so a row with both a callback and the
                    // flag matches this case as well as FastManagerRecall.
                    case MissedCallStatuses.LongestManagerRecall:
                        conditions.Add("(" + missed + " AND " + nameof(PhoneCall.LongestRecallFlag) + " = 1)");
                        break;
                }
            }
            if (0 < conditions.Count)
            {
                // @appeared is added once, only when there are hand-built conditions, and every
                // one of them that embeds notConnected shares it.
                filter.FilterParams.Add(new SqlParameter("@appeared", (short)CallState.Appeared));
                foreach (var condition in conditions)
                {
                    // Each condition is joined to the existing text with " AND", and the leading
                    // space keeps the SQL tokens apart.
                    if (0 < sb.Length)
                        sb.Append(" AND");
                    sb.Append(" " + condition);
                }
            }
            filter.AdditionalFilter = sb.ToString();
            if (!string.IsNullOrEmpty(sortField))
                filter.ApplySorting(new List<Tuple<string, int, int>> { Tuple.Create(sortField, SortOrder.Descending == sortOrder ? 0 : 1, 0) });
            // Only a row limit is set here; this builder applies no skip.
            filter.Take = take;
            return filter;
        }

        /// <summary>
        /// The conditions callback writes both the parameters and the text, and Get adds the id
        /// ordering and the optional limit before running the query in transaction t.
        /// </summary>
        private IEnumerable<PhoneCall> Get(Action<MyTaskFilter, StringBuilder> conditions, int? take, bool lastFirst, IDbTransaction t)
        {
            var filter = NewFilter;
            var sb = new StringBuilder();
            conditions(filter, sb);
            filter.AdditionalFilter = sb.ToString();
            filter.Take = take;
            // Ordering is by id, not by creation date, so with take = 1 and lastFirst the row with
            // the highest id is returned.
            filter.OrderQuery = lastFirst ? "order by id desc" : "order by id asc";
            return GetByFilter(filter, t);
        }

        #endregion

        #region Выборки

        /// <summary>
        /// Звонок, которому назначен анализ разговора.
        /// </summary>
        public PhoneCall GetByCallAnalysisId(long callAnalysisId, IDbTransaction t = null)
        {
            // If several calls share the analysis id, the one with the highest id is returned.
            return Get((f, sb) => AppendFilter(f, sb, callAnalysisId, null, Conditions.Equal, "callAnalysisId", nameof(PhoneCall.CallAnalysisId)), 1, true, t).FirstOrDefault();
        }

        /// <summary>
        /// Последний звонок с этим идентификатором вызова.
        /// </summary>
        public PhoneCall GetItemForCall(string callId, IDbTransaction t = null)
        {
            // A null extension is passed so that the extension does not restrict the lookup.
            return GetItemForCallAndExtension(callId, null, t);
        }

        /// <summary>
        /// The synchronous lookup runs on the calling thread, and its result is returned as a
        /// completed task.
        /// </summary>
        public async Task<PhoneCall> GetItemForCallAsync(string callId, IDbTransaction t, CancellationToken ct)
        {
            return GetItemForCall(callId, t);
        }

        /// <summary>
        /// Последний звонок с этим идентификатором вызова на этом внутреннем номере (extension null - на любом).
        /// </summary>
        public PhoneCall GetItemForCallAndExtension(string callId, string extension, IDbTransaction t = null)
        {
            // An empty id returns null without running a query.
            if (string.IsNullOrEmpty(callId))
                return null;
            // With a limit of 1 and descending ids, the most recently inserted matching row is
            // returned.
            return Get((f, sb) =>
            {
                AppendFilter(f, sb, callId, null, Conditions.Equal, "callId", nameof(PhoneCall.CallId));
                AppendFilter(f, sb, extension, null, Conditions.Equal, "extension", nameof(PhoneCall.UserExtensionStr));
            }, 1, true, t).FirstOrDefault();
        }

        /// <summary>
        /// The synchronous lookup runs, and its result is returned as a completed task.
        /// </summary>
        public async Task<PhoneCall> GetItemForCallAndExtensionAsync(string callId, string extension, IDbTransaction t, CancellationToken ct)
        {
            return GetItemForCallAndExtension(callId, extension, t);
        }

        /// <summary>
        /// Все звонки (плечи по внутренним номерам) с этим идентификатором вызова, по порядку
        /// создания; callType - направление, null - любое.
        /// </summary>
        public async Task<IEnumerable<PhoneCall>> GetItemsForCallAsync(string callId, CallDirections? callType = null, IDbTransaction t = null, CancellationToken ct = default(CancellationToken))
        {
            // An empty id returns an empty list instead of querying every call.
            if (string.IsNullOrEmpty(callId))
                return new List<PhoneCall>();
            return Get((f, sb) =>
            {
                AppendFilter(f, sb, callId, null, Conditions.Equal, "callId", nameof(PhoneCall.CallId));
                // A null callType gives a null value, so calls in both directions are returned.
                AppendFilter(f, sb, callType.HasValue ? (short?)callType.Value : null, null, Conditions.Equal, "callType", nameof(PhoneCall.CallDirectionSh));
            }, null, false, t);
        }

        /// <summary>
        /// Пропущенный звонок входа: входящий, завершенный, без идентификатора вызова и без
        /// внутреннего номера (так его сохраняет сводка о пропущенном звонке).
        /// </summary>
        public async Task<PhoneCall> GetMissedItemForEntryAsync(string entryId, IDbTransaction t, CancellationToken ct)
        {
            // An empty entry id returns null without a query.
            if (string.IsNullOrEmpty(entryId))
                return null;
            return Get((f, sb) =>
            {
                AppendFilter(f, sb, entryId, null, Conditions.Equal, "entryId", nameof(PhoneCall.EntryId));
                // AppendMissed adds the incoming, disconnected, empty call id and empty extension
                // conditions to the entry id condition.
                AppendMissed(f, sb);
            }, 1, true, t).FirstOrDefault();
        }

        /// <summary>
        /// Еще не завершенные звонки входа.
        /// </summary>
        public async Task<IEnumerable<PhoneCall>> GetNonDisconnectedItemsForEntryAsync(string entryId, IDbTransaction t, CancellationToken ct)
        {
            // An empty entry id returns an empty list without a query.
            if (string.IsNullOrEmpty(entryId))
                return new List<PhoneCall>();
            return Get((f, sb) =>
            {
                AppendFilter(f, sb, entryId, null, Conditions.Equal, "entryId", nameof(PhoneCall.EntryId));
                // Every state other than Disconnected counts here, including PreCreated.
                AppendFilter(f, sb, (short)CallState.Disconnected, null, Conditions.NotEqual, "disconnected", nameof(PhoneCall.CallStateSh));
            }, null, false, t);
        }

        /// <summary>
        /// Пропущенные звонки с номера (number null - с любого), созданные не ранее from;
        /// onlyWithoutReconnect - только те, по которым еще не было следующего звонка; filialId -
        /// только звонки филиала.
        /// </summary>
        public IEnumerable<PhoneCall> GetMissedCallsForNumber(string number, DateTime from, bool onlyWithoutReconnect = true, long? filialId = null, IDbTransaction t = null)
        {
            return Get((f, sb) =>
            {
                AppendMissed(f, sb);
                // Only FromNumberClearing is compared, so calls made to the number are not
                // returned. A null number is passed as it stands.
                AppendFilter(f, sb, number, null, Conditions.Equal, "number", nameof(PhoneCall.FromNumberClearing));
                AppendFilter(f, sb, from, null, Conditions.GreaterOrEqual, "from", nameof(PhoneCall.CreatedDateTimeDt));
                // When onlyWithoutReconnect is set, the query requires ReconnectCode <= 0; when it
                // is clear, null is passed.
                AppendFilter(f, sb, onlyWithoutReconnect ? 0L : (long?)null, null, Conditions.LessOrEqual, "reconnect", nameof(PhoneCall.ReconnectCode));
                AppendFilter(f, sb, filialId, null, Conditions.Equal, "filial", nameof(PhoneCall.FilialCode));
            }, null, false, t);
        }

        public async Task<IEnumerable<PhoneCall>> GetMissedCallsForNumberAsync(string number, DateTime from, bool onlyWithoutReconnect = true, IDbTransaction t = null, CancellationToken ct = default(CancellationToken))
        {
            // This overload passes no filial.
            return GetMissedCallsForNumber(number, from, onlyWithoutReconnect, null, t);
        }

        /// <summary>
        /// Последний заранее созданный из интерфейса исходящий звонок с внутреннего номера на номер.
        /// </summary>
        public PhoneCall GetPreCreatedOutLastItemForExtensionAndNumber(string extension, string number, IDbTransaction t = null)
        {
            return Get((f, sb) =>
            {
                AppendFilter(f, sb, (short)CallState.PreCreated, null, Conditions.Equal, "preCreated", nameof(PhoneCall.CallStateSh));
                AppendFilter(f, sb, (short)CallDirections.Out, null, Conditions.Equal, "out", nameof(PhoneCall.CallDirectionSh));
                // Null becomes "", so a missing extension or number still compares against an
                // empty column instead of being passed as null.
                AppendFilter(f, sb, extension ?? "", null, Conditions.Equal, "extension", nameof(PhoneCall.UserExtensionStr));
                AppendFilter(f, sb, number ?? "", null, Conditions.Equal, "number", nameof(PhoneCall.ToNumberClearing));
            }, 1, true, t).FirstOrDefault();
        }

        /// <summary>
        /// Звонки внутреннего номера, чье состояние еще не обработано (обработанное состояние
        /// отстает от текущего).
        /// </summary>
        public IEnumerable<PhoneCall> GetUnprocessedItemsForExtension(string extension, IDbTransaction t = null)
        {
            return Get((f, sb) =>
            {
                // A null extension becomes "" and matches rows whose extension is empty.
                AppendFilter(f, sb, extension ?? "", null, Conditions.Equal, "extension", nameof(PhoneCall.UserExtensionStr));
                // The state comparison is between two columns and has no parameter, so its text
                // and its " AND" joiner are written directly.
                if (0 < sb.Length)
                    sb.Append(" AND");
                sb.Append(" (" + nameof(PhoneCall.CallStateProcessedSh) + " <> " + nameof(PhoneCall.CallStateSh) + ")");
            }, null, false, t);
        }

        /// <summary>
        /// The parameter names start with "missed", so they stay distinct from the entryId, number
        /// and from parameters that share the same filter.
        /// </summary>
        private static void AppendMissed(MyTaskFilter filter, StringBuilder sb)
        {
            AppendFilter(filter, sb, (short)CallDirections.In, null, Conditions.Equal, "missedIn", nameof(PhoneCall.CallDirectionSh));
            AppendFilter(filter, sb, (short)CallState.Disconnected, null, Conditions.Equal, "missedState", nameof(PhoneCall.CallStateSh));
            AppendFilter(filter, sb, "", null, Conditions.Equal, "missedCallId", nameof(PhoneCall.CallId));
            AppendFilter(filter, sb, "", null, Conditions.Equal, "missedExtension", nameof(PhoneCall.UserExtensionStr));
        }

        #endregion

        #region Запись

        /// <summary>
        /// Удаляет заранее созданные звонки, так и не получившие событий телефонии, созданные до threshold.
        /// </summary>
        public void ClearOldRedundantItems(DateTime threshold, IDbTransaction t)
        {
            // The ToList call loads every matching row before any delete runs, so the deletes do
            // not overlap the read. The threshold is strict: a row created exactly at threshold is
            // kept.
            var items = Get((f, sb) =>
            {
                AppendFilter(f, sb, (short)CallState.PreCreated, null, Conditions.Equal, "preCreated", nameof(PhoneCall.CallStateSh));
                AppendFilter(f, sb, threshold, null, Conditions.Less, "threshold", nameof(PhoneCall.CreatedDateTimeDt));
            }, null, false, t).ToList();
            // Rows are deleted one at a time through Delete in the caller's transaction.
            foreach (var item in items)
                Delete(item, t);
        }

        public override void Add(PhoneCall item, IDbTransaction transaction = null)
        {
            // The base insert must come first, because FixEvents skips items whose Id is still 0
            // or below.
            base.Add(item, transaction);
            FixEvents(item, transaction);
        }

        public override void Modify(PhoneCall item, IDbTransaction transaction = null)
        {
            // Calls made through the base signature come here and take the reset = true path, so
            // FixEvents runs for them too.
            Modify(item, true, transaction);
        }

        /// <summary>
        /// The "new" modifier hides the base overload that takes reset, so this class runs
        /// FixEvents after every modify.
        /// </summary>
        public new void Modify(PhoneCall item, bool reset = true, IDbTransaction transaction = null)
        {
            base.Modify(item, reset, transaction);
            FixEvents(item, transaction);
        }

        public override async Task AddAsync(PhoneCall item, IDbTransaction t, CancellationToken ct)
        {
            await base.AddAsync(item, t, ct);
            // Events are fixed synchronously, after the awaited insert has finished.
            FixEvents(item, t);
        }

        public override async Task ModifyAsync(PhoneCall item, IDbTransaction t = null, CancellationToken ct = default(CancellationToken))
        {
            await base.ModifyAsync(item, t, ct);
            FixEvents(item, t);
        }

        public override Task DeleteAsync(PhoneCall item, IDbTransaction t = null, CancellationToken ct = default(CancellationToken))
        {
            // A delete only passes through to the base factory; no events are changed.
            return base.DeleteAsync(item, t, ct);
        }

        /// <summary>
        /// Создает или обновляет события звонка на привязанных к нему клиенте, договоре и заявке.
        /// </summary>
        private void FixEvents(PhoneCall item, IDbTransaction transaction)
        {
            // Null items and unsaved items (Id of 0 or below) are skipped.
            if (item == null || item.Id <= 0)
                return;
            // With UseSameTransactionForEvents clear, null is passed, so the events are written
            // outside the caller's transaction.
            var t = UseSameTransactionForEvents ? transaction : null;
            // Each link is handled only when its code is positive, and the three checks are
            // independent; a call with a client and a contract fixes events on both.
            if (item.ClientCode > 0)
                item.CreateAndFixEventsIfNotExist(BaseObjectTypes.Client, item.ClientCode, t);
            if (item.ContractCode > 0)
                item.CreateAndFixEventsIfNotExist(BaseObjectTypes.Contract, item.ContractCode, t);
            if (item.RequestCode > 0)
                item.CreateAndFixEventsIfNotExist(BaseObjectTypes.Request, item.RequestCode, t);
        }

        #endregion
    }
}
