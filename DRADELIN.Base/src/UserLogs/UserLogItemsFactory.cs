/*
 * Builds query filters for the user log table on top of the task-based factory.
 * RestoreCollectionFilter turns a dictionary of UI control values into typed criteria and hands
 * them to GetItemsFilter. GetItemsFilter adds one condition per supplied criterion through the
 * inherited AppendFilter helpers, collecting SQL text in a StringBuilder that is appended to the
 * filter's AdditionalFilter at the end. Free-text search runs last in AppendTextFilter, which
 * chooses between one LIKE across several columns and an AND or OR token search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.UserLogs
{
    public class UserLogItemsFactory : TaskBaseObjectFactory<UserLog>
    {
        /// <summary>
        /// Public, static and mutable; the constructor passes it to the base and
        /// UserLog.GetTableName returns it, so both read whatever value it holds at that moment.
        /// </summary>
        public static string TableName = "UserLog";

        public UserLogItemsFactory()
            : base(TableName)
        {
        }

        /// <summary>
        /// Every branch searches the same seven columns: owner name, title, result comment, before
        /// and after values, IP and stack trace.
        /// </summary>
        private void AppendTextFilter(OBBELOR.Libs.Services.Tasks.TaskFilter filter, StringBuilder sb, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // Text with both operators or neither is searched as one LIKE phrase; for example "a
            // && b || c" is matched literally, and "error" becomes a plain LIKE on "error".
            if ((text.Contains("&&") && text.Contains("||")) || (!text.Contains("&&") && !text.Contains("||")))
            {
                AppendFilter(filter, sb, text, checkNull: null, condition: Conditions.Like, parameterName: "text", properties: new[]
                {
                    "ownername",
                    "title",
                    "resultcomment",
                    "beforevalue",
                    "aftervalue",
                    "ip",
                    "StackTrace"
                });
                return;
            }
            if (text.Contains("&&"))
            {
                // Only spaces around the whole text are trimmed and empty pieces are dropped, so
                // "disk && timeout" yields "disk " and " timeout" with inner spaces kept, and
                // "x&&" yields just "x".
                List<string> andTokens = text.Trim(' ').Split(new string[]
                {
                    "&&"
                }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
                AppendFilterSmartText(filter, sb, andTokens, SmartTextSearchPattern.And, new string[]
                {
                    "ownername",
                    "title",
                    "resultcomment",
                    "beforevalue",
                    "aftervalue",
                    "ip",
                    "StackTrace"
                });
                return;
            }
            // Reached only when the text has "||" without "&&", so the tokens are combined with
            // the OR pattern; splitting follows the AND branch.
            if (text.Contains("||"))
            {
                List<string> tokens = text.Trim(' ').Split(new string[]
                {
                    "||"
                }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();
                AppendFilterSmartText(filter, sb, tokens, SmartTextSearchPattern.Or, new string[]
                {
                    "ownername",
                    "title",
                    "resultcomment",
                    "beforevalue",
                    "aftervalue",
                    "ip",
                    "StackTrace"
                });
            }

        }

        /// <summary>
        /// Only the keys listed in the switch are used and others are ignored; the paging, sorting,
        /// user, role, filial and company arguments do not affect the result. valuesIds is reused
        /// by each list key, and each case converts it into its own typed list right away. The
        /// TaskFilter from GetItemsFilter is returned as object.
        /// </summary>
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            var txtSmartFilter = String.Empty;
            List<UserEventTypes?> eventTypes = null;
            List<UserActionType?> actionTypes = null;
            List<BaseObjectTypes?> objectTypes = null;
            DateTime? dateFrom = null;
            DateTime? dateTo = null;
            // Defaults to false, so the importance condition is added only when the checkbox key
            // is present and restores to true.
            var isImportantChange = false;

            List<long> valuesIds = null;

            UserItemsFactory.Instance.GetUsers(true, true).ToList();

            foreach (var item in filter.Keys)
            {
                var value = filter[item];
                switch (item)
                {
                    case "txtSmartFilter":
                        txtSmartFilter = value;
                        break;
                    case "dtFrom":
                        dateFrom = DtoUtils.RestoreDate(value);
                        break;
                    case "dtTo":
                        dateTo = DtoUtils.RestoreDate(value);
                        break;
                    case "ddlEventTypes":
                        valuesIds = DtoUtils.RestoreLongCollection(value);
                        if (valuesIds != null)
                        {
                            // Each number is cast directly to the enum, so an id with no matching
                            // member is kept and searched as that raw number.
                            eventTypes = valuesIds.Select(x => (UserEventTypes?)x).ToList();
                        }
                        break;
                    case "ddlActionType":
                        valuesIds = DtoUtils.RestoreLongCollection(value);
                        if (valuesIds != null)
                        {
                            actionTypes = valuesIds.Select(x => (UserActionType?)x).ToList();
                        }
                        break;
                    case "ddlObjectType":
                        valuesIds = DtoUtils.RestoreLongCollection(value);
                        if (valuesIds != null)
                        {
                            objectTypes = valuesIds.Select(x => (BaseObjectTypes?)x).ToList();
                        }
                        break;
                    case "chbIsImportnatChange":
                        isImportantChange = DtoUtils.RestoreBoolValueWithDefault(value);
                        break;
                }
            }

            // One day is added to the upper date so the chosen end day is fully included: if dtTo
            // restores to 00:00 on the 5th, the bound becomes 00:00 on the 6th. No user id is
            // passed.
            return GetItemsFilter(txtSmartFilter,
                eventTypes,
                actionTypes,
                dateFrom,
                dateTo.HasValue ? dateTo.Value.AddDays(1) : (DateTime?)null,
                null,
                objectTypes,
                isImportantChange);
        }

        /// <summary>
        /// Each criterion is optional: null dates, user id or lists add nothing, and so do lists
        /// left empty after dropping null entries. isImportantChange adds a condition only when
        /// true, so false does not restrict to unimportant entries. Dates and the user id filter on
        /// starttime and ownerid, which UserLog exposes as ActionTime and UserId.
        /// </summary>
        public OBBELOR.Libs.Services.Tasks.TaskFilter GetItemsFilter(string text, List<UserEventTypes?> eventTypes, List<UserActionType?> actionTypes, DateTime? dateFrom, DateTime? dateTo, long? userId, List<BaseObjectTypes?> objectTypes, bool isImportantChange)
        {
            var filter = CreateFilter();
            var sb = new StringBuilder();
            if (dateFrom.HasValue)
            {
                AppendFilter(filter, sb, dateFrom, checkNull: null, condition: DRADELIN.Base.Common.OldTasks.Conditions.GreaterOrEqual, parameterName: "starttimeFrom", properties: new[] { "starttime" });
            }
            if (dateTo.HasValue)
            {
                AppendFilter(filter, sb, dateTo, checkNull: null, condition: DRADELIN.Base.Common.OldTasks.Conditions.LessOrEqual, parameterName: "starttimeTo", properties: new[] { "starttime" });
            }
            if (userId.HasValue)
            {
                AppendFilter(filter, sb, userId, checkNull: null, condition: DRADELIN.Base.Common.OldTasks.Conditions.Equal, parameterName: "ownerid", properties: new[] { "ownerid" });
            }
            if (actionTypes != null)
            {
                var actionTypesIds = actionTypes.NotNull().Select(s => (long)s).ToList();
                if (actionTypesIds.Any())
                {
                    AppendFilter(filter, sb, actionTypesIds, condition: DRADELIN.Base.Common.OldTasks.Conditions.Equal, parameterName: "objectid_3", properties: new[] { "objectid_3" });
                }
            }
            if (objectTypes != null)
            {
                var objectTypesIds = objectTypes.NotNull().Select(s => (long)s).ToList();
                if (objectTypesIds.Any())
                {
                    AppendFilter(filter, sb, objectTypesIds, condition: DRADELIN.Base.Common.OldTasks.Conditions.Equal, parameterName: "objectid_2", properties: new[] { "objectid_2" });
                }
            }
            if (eventTypes != null)
            {
                var eventTypesIds = eventTypes.NotNull().Select(x => (long)x).ToList();
                if (eventTypesIds.Any())
                {
                    AppendFilter(filter, sb, eventTypesIds, condition: DRADELIN.Base.Common.OldTasks.Conditions.Equal, parameterName: "EventType", properties: new[] { "EventType" });
                }
            }

            if (isImportantChange)
            {
                AppendFilter(filter, sb, isImportantChange, checkNull: null, condition: DRADELIN.Base.Common.OldTasks.Conditions.Equal, parameterName: "IsImportantChange", properties: new[] { "IsImportantChange" });
            }
            AppendTextFilter(filter, sb, text);
            // Appends with += so any text already in AdditionalFilter stays ahead of the new
            // conditions.
            filter.AdditionalFilter += sb.ToString();
            return filter;
        }
    }
}
