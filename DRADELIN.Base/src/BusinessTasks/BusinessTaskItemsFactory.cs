/*
 * Builds SQL filters over stored tasks and saves tasks together with the objects they are linked
 * to. Every query method starts from NewFilter and collects conditions in a StringBuilder through
 * AppendFilter, which receives the filter and a parameter name for each condition. The collected
 * text becomes the filter's AdditionalFilter, and GetForUserAsync also runs the query.
 * AppendPotentialConditions is the shared piece that expresses who may take up a new task without
 * an executor; the potential-tasks filter, the user's task list and the smart-state filter all
 * reuse it. Saving a task rewrites its entry in the TasksInfo of its primary and secondary
 * objects.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.BusinessTasks.View;

namespace DRADELIN.Base.BusinessTasks
{
    /// <summary>
    /// Фабрика задач (таблица BusinessTask).
    /// </summary>
    public class BusinessTaskItemsFactory : MyTaskBaseObjectFactory<BusinessTask>
    {
        /// <summary>
        /// Сохраняет задачу и обновляет сведения о ней в связанных объектах (IBusinessTask.TasksInfo).
        /// </summary>
        public void ModifyOrAddTaskWithLinkedObject(BusinessTask task, IDbTransaction transaction = null)
        {
            // The task is stored first; only then are the linked objects read through it and their
            // entries rebuilt from it.
            ModifyOrAdd(task, transaction);

            var primaryObject = task.GetPrimaryObject(transaction);
            var secondaryObject = task.GetSecondaryObject(transaction);
            // Both calls get both objects because each entry records the task's primary and
            // secondary object; the flag picks which of the two receives the entry.
            UpdateLinkedObject(task, true, primaryObject, secondaryObject, transaction);
            UpdateLinkedObject(task, false, primaryObject, secondaryObject, transaction);
        }

        /// <summary>
        /// The linked object keeps one entry per task: the entry of this task is replaced by a fresh one.
        /// </summary>
        private static void UpdateLinkedObject(BusinessTask task, bool isPrimary, IBaseObject primaryObject, IBaseObject secondaryObject, IDbTransaction transaction)
        {
            var linkedObject = isPrimary ? primaryObject : secondaryObject;
            var holder = linkedObject as IBusinessTask;
            if (holder == null)
                return;

            // Any entry of this task is dropped before the new one is added, so repeated saves
            // never pile up entries. For example, entries for tasks 5 and 9 become 5 and a new 9
            // after task 9 is saved. A null list counts as empty.
            var tasksInfo = (holder.TasksInfo ?? Enumerable.Empty<BusinessTaskInfo>())
                .Where(x => x.BusinessTaskId != task.Id)
                .ToList();
            tasksInfo.Add(new BusinessTaskInfo(task, isPrimary, primaryObject as IBusinessTask, secondaryObject as IBusinessTask));
            // The new list is assigned back, and the object is written in the same transaction
            // only if it is IUpdateable.
            holder.TasksInfo = tasksInfo;

            (linkedObject as IUpdateable)?.Update(transaction);
        }

        /// <summary>
        /// Фильтр задач, исполнителем которых может стать пользователь: новые задачи без исполнителя,
        /// назначенные на одну из его ролей, либо (когда роли не заданы) на него или на всех.
        /// </summary>
        public MyTaskFilter GetFilterForPotentialUserTasks(long userId, IEnumerable<string> roleIds, int? pageSize = null)
        {
            var filter = NewFilter;
            var queryString = new StringBuilder();
            AppendPotentialConditions(filter, queryString, userId, roleIds);
            // The conditions are appended to any AdditionalFilter text the new filter already
            // carries.
            filter.AdditionalFilter += queryString.ToString();
            if (pageSize != null)
            {
                // Paging starts at 0, so only the first page of pageSize tasks is kept.
                filter = filter.ApplyPaging(0, pageSize);
            }
            return filter;
        }

        /// <summary>
        /// Задачи пользователя: те, что он исполняет и не завершил, и те, исполнителем которых он может стать.
        /// </summary>
        public async Task<IEnumerable<BusinessTask>> GetForUserAsync(long userId, List<string> roleIds, int? pageSize, IDbTransaction transaction, CancellationToken ct)
        {
            var filter = NewFilter;

            var executorString = new StringBuilder();
            // This is the executor half: ExecutorCode equals userId and TaskStatusLong is New,
            // InProgress or Paused.
            AppendFilter(filter, executorString, userId, null, Conditions.Equal, "executorCode", "ExecutorCode");
            AppendFilter(filter, executorString,
                new List<long> { (long)BusinessTaskStatuses.New, (long)BusinessTaskStatuses.InProgress, (long)BusinessTaskStatuses.Paused },
                Conditions.Equal, "executorStatus", "TaskStatusLong");

            var potentialString = new StringBuilder();
            AppendPotentialConditions(filter, potentialString, userId, roleIds);

            // Both halves are wrapped so that the OR joins whole groups: a task qualifies either
            // as the user's unfinished task or as one the user may take up.
            filter.AdditionalFilter += " ((" + executorString + ") OR (" + potentialString + "))";
            if (pageSize != null)
            {
                filter = filter.ApplyPaging(0, pageSize);
            }
            return await GetByFilterAsync(filter, transaction, ct);
        }

        /// <summary>
        /// Фильтр списка задач по полям фильтра модуля задач: сроки и дата создания, привязка к
        /// объекту, отношение пользователя userId к задаче (smartStates: автор, исполнитель,
        /// возможный исполнитель по ролям roleIds), тип пользователя, текст (название, описание,
        /// автор, исполнитель), статусы, просрочка, результат. excludeFinished - без завершённых и
        /// отменённых, includeDrafts - вместе с задачами в статусе Формируется. Не заданное
        /// значение не ограничивает выборку.
        /// </summary>
        public MyTaskFilter GetItemsFilter(int? take, string sortField, System.Data.SqlClient.SortOrder sortOrder,
            System.DateTime? deadlineFrom, System.DateTime? deadlineTo, System.DateTime? createdFrom, System.DateTime? createdTo,
            bool? linkedToObject, List<BusinessTaskSmartStates> smartStates, FilterUserTypeStatus? userType, long userId, List<string> roleIds,
            string textFilter, List<BusinessTaskStatuses?> statuses, List<BusinessTaskOverdueStatus?> overdue,
            List<BusinessTaskCompletionStatuses?> completionStatuses, System.DateTime? startDeadline, System.DateTime? finishDeadline,
            BaseObjectTypes? objectType, long? objectCode, bool excludeFinished, bool includeDrafts, long? authorCode, long? executorCode)
        {
            var filter = NewFilter;
            var sb = new StringBuilder();
            AppendFilter(filter, sb, deadlineFrom, null, Conditions.GreaterOrEqual, "deadlineFrom", nameof(BusinessTask.DeadlineDateTimeDt));
            AppendFilter(filter, sb, deadlineTo, null, Conditions.LessOrEqual, "deadlineTo", nameof(BusinessTask.DeadlineDateTimeDt));
            AppendFilter(filter, sb, createdFrom, null, Conditions.GreaterOrEqual, "createdFrom", nameof(BusinessTask.CreationDateTimeDt));
            AppendFilter(filter, sb, createdTo, null, Conditions.LessOrEqual, "createdTo", nameof(BusinessTask.CreationDateTimeDt));
            AppendFilter(filter, sb, startDeadline, null, Conditions.GreaterOrEqual, "startDeadline", nameof(BusinessTask.AvaliabilityDateTimeDt));
            AppendFilter(filter, sb, finishDeadline, null, Conditions.LessOrEqual, "finishDeadline", nameof(BusinessTask.ExpectedСompletionDateTimeDt));
            // An empty text becomes null so that it adds no condition; any other text is matched
            // with LIKE against name, description, author and executor.
            AppendFilter(filter, sb, string.IsNullOrEmpty(textFilter) ? null : textFilter, null, Conditions.Like, "text",
                nameof(BusinessTask.TaskName), nameof(BusinessTask.CommonDescription), nameof(BusinessTask.AuthorName), nameof(BusinessTask.ExecutorName));
            // Null entries in the status lists are dropped before the values are converted to
            // long.
            AppendFilter(filter, sb, statuses?.Where(x => x.HasValue).Select(x => (long)x.Value).ToList(), Conditions.Equal, "status", nameof(BusinessTask.TaskStatusLong));
            AppendFilter(filter, sb, completionStatuses?.Where(x => x.HasValue).Select(x => (long)x.Value).ToList(), Conditions.Equal, "completion", nameof(BusinessTask.CompletionStatusLong));
            // Object type and object code are each matched against both the primary and the
            // secondary object.
            AppendFilter(filter, sb, (long?)objectType, null, Conditions.Equal, "objectType", nameof(BusinessTask.PrimaryObjectTypeLong), nameof(BusinessTask.SecondaryObjectTypeLong));
            AppendFilter(filter, sb, objectCode, null, Conditions.Equal, "objectCode", nameof(BusinessTask.PrimaryObjectCode), nameof(BusinessTask.SecondaryObjectCode));
            AppendFilter(filter, sb, authorCode, null, Conditions.Equal, "authorCode", nameof(BusinessTask.AuthorCode));
            AppendFilter(filter, sb, executorCode, null, Conditions.Equal, "executorCode", nameof(BusinessTask.ExecutorCode));
            if (excludeFinished)
            {
                AppendFilter(filter, sb, (long)BusinessTaskStatuses.Finished, null, Conditions.NotEqual, "finished", nameof(BusinessTask.TaskStatusLong));
                AppendFilter(filter, sb, (long)BusinessTaskStatuses.Canceled, null, Conditions.NotEqual, "canceled", nameof(BusinessTask.TaskStatusLong));
            }
            if (!includeDrafts)
                AppendFilter(filter, sb, (long)BusinessTaskStatuses.Build, null, Conditions.NotEqual, "draft", nameof(BusinessTask.TaskStatusLong));

            var conditions = new List<string>();
            // Linked means either object code is positive; unlinked means both codes are zero or
            // below.
            if (linkedToObject.HasValue)
                conditions.Add(linkedToObject.Value ? "(PrimaryObjectCode > 0 OR SecondaryObjectCode > 0)" : "(PrimaryObjectCode <= 0 AND SecondaryObjectCode <= 0)");

            // Отношение пользователя к задаче; выбранные отношения объединяются через OR.
            var states = new List<string>();
            foreach (var state in (smartStates ?? new List<BusinessTaskSmartStates>()).Distinct())
            {
                // Example: Author gives "(AuthorCode = @smartUser)", AllMyTasks adds the author
                // and executor conditions, and PotentialExecutorAndAllMyTasks adds those two plus
                // the potential group. Author together with AllMyTasks yields the author condition
                // twice, which states.Distinct() below collapses into one.
                if (BusinessTaskSmartStates.Author == state || BusinessTaskSmartStates.AllMyTasks == state || BusinessTaskSmartStates.PotentialExecutorAndAllMyTasks == state)
                    states.Add("(AuthorCode = @smartUser)");
                if (BusinessTaskSmartStates.Executor == state || BusinessTaskSmartStates.AllMyTasks == state || BusinessTaskSmartStates.PotentialExecutorAndAllMyTasks == state)
                    states.Add("(ExecutorCode = @smartUser)");
                if (BusinessTaskSmartStates.PotentialExecutor == state || BusinessTaskSmartStates.PotentialExecutorAndAllMyTasks == state)
                {
                    var potential = new StringBuilder();
                    AppendPotentialConditions(filter, potential, userId, roleIds);
                    states.Add("(" + potential + ")");
                }
            }
            // userType is a separate condition ANDed with the rest, so when smart states are also
            // chosen, both must hold.
            if (userType.HasValue)
                conditions.Add(FilterUserTypeStatus.Creator == userType.Value ? "(AuthorCode = @smartUser)" : "(ExecutorCode = @smartUser)");
            if (0 < states.Count)
                conditions.Add("(" + string.Join(" OR ", states.Distinct()) + ")");
            // @smartUser is added once, and only when some condition above uses it.
            if (0 < states.Count || userType.HasValue)
                filter.FilterParams.Add(new System.Data.SqlClient.SqlParameter("@smartUser", userId));

            // Просрочка так же, как у BusinessTask.IsOverdueStart и IsOverdueFinish (даты в UTC,
            // не заданная дата хранится как минимальная системная).
            var overdueStates = overdue?.Where(x => x.HasValue && BusinessTaskOverdueStatus.None != x.Value).Select(x => x.Value).Distinct().ToList();
            if (overdueStates != null && 0 < overdueStates.Count)
            {
                // Only tasks past New count, and an overdue state needs a set deadline, meaning a
                // date above @overdueMin.
                var started = "TaskStatusLong > " + (long)BusinessTaskStatuses.New;
                var overdueConditions = new List<string>();
                // Start overdue means either not started with the availability deadline already
                // passed, or started after that deadline. For example, with a deadline of 10:00, a
                // time of 12:00 now and no start date, the task is overdue; a start at 9:00 is
                // not.
                if (overdueStates.Contains(BusinessTaskOverdueStatus.Start))
                    overdueConditions.Add("(" + started + " AND ExistStartDeadline = 1 AND AvaliabilityDateTimeDt > @overdueMin AND ((StartDateTimeDt <= @overdueMin AND AvaliabilityDateTimeDt < @overdueNow) OR (StartDateTimeDt > @overdueMin AND StartDateTimeDt > AvaliabilityDateTimeDt)))");
                // Finish overdue follows the same rule, using the expected completion date and the
                // finish date.
                if (overdueStates.Contains(BusinessTaskOverdueStatus.Finish))
                {
                    var expected = nameof(BusinessTask.ExpectedСompletionDateTimeDt);
                    overdueConditions.Add("(" + started + " AND " + expected + " > @overdueMin AND ((FinishDateTimeDt <= @overdueMin AND " + expected + " < @overdueNow) OR (FinishDateTimeDt > @overdueMin AND FinishDateTimeDt > " + expected + ")))");
                }
                filter.FilterParams.Add(new System.Data.SqlClient.SqlParameter("@overdueMin", OBBELOR.Libs.DateTime2.MinSystemDate));
                filter.FilterParams.Add(new System.Data.SqlClient.SqlParameter("@overdueNow", System.DateTime.UtcNow));
                // Choosing both Start and Finish returns tasks that are overdue in either way.
                conditions.Add("(" + string.Join(" OR ", overdueConditions) + ")");
            }
            foreach (var condition in conditions)
            {
                // The extra conditions are joined with AND to those from AppendFilter; " AND" is
                // inserted only after existing text.
                if (0 < sb.Length)
                    sb.Append(" AND");
                sb.Append(" " + condition);
            }
            // This is an assignment, not +=, so this filter's text replaces whatever
            // AdditionalFilter held before.
            filter.AdditionalFilter = sb.ToString();
            // Sorting uses one field: SortOrder.Descending maps to 0 and any other order to 1.
            if (!string.IsNullOrEmpty(sortField))
                filter.ApplySorting(new List<System.Tuple<string, int, int>> { System.Tuple.Create(sortField, System.Data.SqlClient.SortOrder.Descending == sortOrder ? 0 : 1, 0) });
            filter.Take = take;
            return filter;
        }

        /// <summary>
        /// Same rule as BusinessTask.CanUserBecomeExecutor, less the branch check (the user's branch is not known here).
        /// The target lists are stored as JSON arrays: roles as ["a","b"], users as [1,2].
        /// </summary>
        private static void AppendPotentialConditions(MyTaskFilter filter, StringBuilder sb, long userId, IEnumerable<string> roleIds)
        {
            // A potential task is New and has no executor, that is, an ExecutorCode of 0 or below.
            AppendFilter(filter, sb, (long)BusinessTaskStatuses.New, null, Conditions.Equal, "potentialStatus", "TaskStatusLong");
            AppendFilter(filter, sb, 0L, null, Conditions.LessOrEqual, "potentialExecutor", "ExecutorCode");

            var rolesString = new StringBuilder();
            // Each role is quoted as it appears in the JSON array, so role "a" matches ["a","b"]
            // but not ["ab"].
            AppendFilter(filter, rolesString, (roleIds ?? Enumerable.Empty<string>()).Select(r => "\"" + r + "\"").ToList(), Conditions.Like, "potentialRole", "TargetRoleCodesString");

            var usersString = new StringBuilder();
            // "[" is a wildcard bracket in LIKE, "[[]" matches it as it is.
            AppendFilter(filter, usersString, new List<string> { "[[]" + userId + "]", "[[]" + userId + ",", "," + userId + ",", "," + userId + "]" },
                Conditions.Like, "potentialUser", "TargetUserCodesString");

            const string noRoles = "(TargetRoleCodesString IS NULL OR TargetRoleCodesString = '' OR TargetRoleCodesString = '[]')";
            const string noUsers = "(TargetUserCodesString IS NULL OR TargetUserCodesString = '' OR TargetUserCodesString = '[]')";

            // Without target roles, a task is open to everyone when it also has no target users,
            // and otherwise only to the users it lists.
            var targetCondition = "(" + noRoles + " AND (" + noUsers + " OR" + usersString + "))";
            // A matching role admits the user regardless of the target users.
            if (rolesString.Length > 0)
                targetCondition = "(" + rolesString + " OR " + targetCondition + ")";

            if (0 < sb.Length)
                sb.Append(" AND");
            sb.Append(" " + targetCondition);
        }
    }
}
