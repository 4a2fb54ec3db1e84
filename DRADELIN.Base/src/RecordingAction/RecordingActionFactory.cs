/*
 * Reads and writes daily aggregate rows of the recording_action task table. Report and day lookups
 * build a TaskFilter through the base AppendFilter helper, then append the collected conditions,
 * plus any raw SQL, to AdditionalFilter before calling GetByFilter. AddRecordingAction runs in a
 * transaction: it looks for today's row with the same action type and subaction and either inserts
 * the new item or adds its counts and details to that row. As a result there is one row per day,
 * type and subaction when all writes go through this method.
 */
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.OldTasks;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.BaseObjects;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.RecordingAction
{
    public class RecordingActionFactory : TaskBaseObjectFactory<RecordingActionItem>
    {
        public RecordingActionFactory()
            : base("recording_action")
        {
        }
        protected override bool OnlyCreatedDefault { get; } = true;

        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty, SortModes orderDirection)
        {
            return null;
        }
        public TaskFilter GetFilter()
        {
            return CreateFilter();
        }
        public List<RecordingActionItem> GetActionsForReport(
            string detail,
            DateTime? dateFrom, 
            DateTime? dateTo,
            ActionTypes actionType,
            List<string> subActionTypes,
            IDbTransaction transaction = null)
        {
            TaskFilter Filter = CreateFilter();
            StringBuilder addFilter = new StringBuilder();

            if (!string.IsNullOrEmpty(detail))
            {
                // The detail text is matched with Like against both the success and the failed
                // detail columns.
                AppendFilter(Filter, addFilter, detail, null, Conditions.Like, "detail", new[] { "SuccessDetail", "FailedDetail" });
            }

            AppendFilter(Filter, addFilter, (int)actionType, null, Conditions.Equal, "ActionType", new[] { "ActionType" });

            if (dateFrom.HasValue)
            {
                // Both sides are compared as dates, so dateTo covers its whole day: a row created
                // late on that day still matches.
                AppendFilter(Filter, addFilter, dateFrom.Value.Date, null, Conditions.GreaterOrEqual, "creationtimeFrom", new string[] { "CAST(creationtime AS DATE)" });
            }
            if (dateTo.HasValue)
            {
                AppendFilter(Filter, addFilter, dateTo.Value.Date, null, Conditions.LessOrEqual, "creationtimeTo", new string[] { "CAST(creationtime AS DATE)" });
            }
            // The conditions collected in addFilter are attached only after all AppendFilter
            // calls.
            Filter.AdditionalFilter = Filter.AdditionalFilter + addFilter.ToString();

            if (subActionTypes != null && subActionTypes.Count > 0)
            {
                // " and " is inserted only when a condition already exists. Each value is quoted
                // with single quotes doubled, so O'x becomes 'O''x' and null becomes ''.
                if (Filter.AdditionalFilter != "")
                    Filter.AdditionalFilter += " and ";
                Filter.AdditionalFilter = Filter.AdditionalFilter + 
                    "(SubActionTypeStr in (" + String.Join(",", subActionTypes.Select(x => "'" + (x ?? "").Replace("'", "''") + "'")) + "))";
            };


            // A null result from GetByFilter is turned into an empty list.
            return GetByFilter(Filter, transaction)?.ToList()
                ?? new List<RecordingActionItem>();
        }

        /// <summary>
        /// Matches on action type, subaction string and calendar day of creationtime, and returns
        /// the first match or null.
        /// </summary>
        public RecordingActionItem GetDayResult(DateTime date, ActionTypes actionType, string subActionType, IDbTransaction transaction = null)
        {
            TaskFilter Filter = CreateFilter();
            StringBuilder addFilter = new StringBuilder();

            AppendFilter(Filter, addFilter, (int)actionType, null, Conditions.Equal, "ActionType", new[] { "ActionType" });
            AppendFilter(Filter, addFilter, subActionType, null, Conditions.Equal, "SubActionType", new[] { "SubActionTypeStr" });
            AppendFilter(Filter, addFilter, date.Date, null, Conditions.Equal, "creationtime", new string[] { "CAST(creationtime AS DATE)" });

            
            Filter.AdditionalFilter = Filter.AdditionalFilter + addFilter.ToString();

            return GetByFilter(Filter, transaction)
                .FirstOrDefault();
        }

        public bool AddRecordingAction(RecordingActionItem recordingAction, IDbTransaction transaction = null)
        {
            bool result = false;
            TransactionHelper.InTransaction(t =>
            {
                // The current date, not the item's own creation time, decides which daily row is
                // merged into; lookup and write use the same transaction t.
                var existedItem = GetDayResult(DateTime.Now, recordingAction.ActionType, recordingAction.SubActionTypeStr, t);
                if (existedItem == null)
                {
                    result = recordingAction.Add(t);
                }
                else
                {
                    // обновление
                    existedItem.TotalCount += recordingAction.TotalCount;
                    existedItem.SuccessCount += recordingAction.SuccessCount;
                    existedItem.FailedCount += recordingAction.FailedCount;
                    // For these three types the details are comma-separated id lists: "1, 2"
                    // merged with "3" becomes "1, 2, 3"; duplicates are kept and empty items
                    // dropped.
                    if (
                        recordingAction.ActionType == ActionTypes.ChecksByClient
                        || recordingAction.ActionType == ActionTypes.RequestCheck
                        || recordingAction.ActionType == ActionTypes.TotalReport)
                    {
                        List<string> list = (existedItem.SuccessDetail.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Concat(recordingAction.SuccessDetail.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))).ToList();
                        list = list.Select(x => x.Trim()).ToList();
                        existedItem.SuccessDetail = String.Join(", ", list);

                        list = (existedItem.FailedDetail.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Concat(recordingAction.FailedDetail.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))).ToList();
                        list = list.Select(x => x.Trim()).ToList();
                        existedItem.FailedDetail = String.Join(", ", list);                        
                    }
                    else
                    {
                        // For other types the texts are joined with a line break, and an empty
                        // side simply takes the other side's text.
                        if (String.IsNullOrEmpty(existedItem.SuccessDetail))
                            existedItem.SuccessDetail = recordingAction.SuccessDetail;
                        else
                            if (!String.IsNullOrEmpty(recordingAction.SuccessDetail))
                                existedItem.SuccessDetail += '\n' + recordingAction.SuccessDetail;
                        if (String.IsNullOrEmpty(existedItem.FailedDetail))
                            existedItem.FailedDetail = recordingAction.FailedDetail;
                        else
                            if (!String.IsNullOrEmpty(recordingAction.FailedDetail))
                                existedItem.FailedDetail += '\n' + recordingAction.FailedDetail;
                    }
                    // The result is whatever Update returns; the new item itself is not saved in
                    // this branch.
                    result = existedItem.Update(t);
                }                
            }, transaction);
            return result;
        }

    }
}
