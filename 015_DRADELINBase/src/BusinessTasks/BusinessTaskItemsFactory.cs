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
            ModifyOrAdd(task, transaction);

            var primaryObject = task.GetPrimaryObject(transaction);
            var secondaryObject = task.GetSecondaryObject(transaction);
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

            var tasksInfo = (holder.TasksInfo ?? Enumerable.Empty<BusinessTaskInfo>())
                .Where(x => x.BusinessTaskId != task.Id)
                .ToList();
            tasksInfo.Add(new BusinessTaskInfo(task, isPrimary, primaryObject as IBusinessTask, secondaryObject as IBusinessTask));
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
            filter.AdditionalFilter += queryString.ToString();
            if (pageSize != null)
            {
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
            AppendFilter(filter, executorString, userId, null, Conditions.Equal, "executorCode", "ExecutorCode");
            AppendFilter(filter, executorString,
                new List<long> { (long)BusinessTaskStatuses.New, (long)BusinessTaskStatuses.InProgress, (long)BusinessTaskStatuses.Paused },
                Conditions.Equal, "executorStatus", "TaskStatusLong");

            var potentialString = new StringBuilder();
            AppendPotentialConditions(filter, potentialString, userId, roleIds);

            filter.AdditionalFilter += " ((" + executorString + ") OR (" + potentialString + "))";
            if (pageSize != null)
            {
                filter = filter.ApplyPaging(0, pageSize);
            }
            return await GetByFilterAsync(filter, transaction, ct);
        }

        /// <summary>
        /// Same rule as BusinessTask.CanUserBecomeExecutor, less the branch check (the user's branch is not known here).
        /// The target lists are stored as JSON arrays: roles as ["a","b"], users as [1,2].
        /// </summary>
        private static void AppendPotentialConditions(MyTaskFilter filter, StringBuilder sb, long userId, IEnumerable<string> roleIds)
        {
            AppendFilter(filter, sb, (long)BusinessTaskStatuses.New, null, Conditions.Equal, "potentialStatus", "TaskStatusLong");
            AppendFilter(filter, sb, 0L, null, Conditions.LessOrEqual, "potentialExecutor", "ExecutorCode");

            var rolesString = new StringBuilder();
            AppendFilter(filter, rolesString, (roleIds ?? Enumerable.Empty<string>()).Select(r => "\"" + r + "\"").ToList(), Conditions.Like, "potentialRole", "TargetRoleCodesString");

            var usersString = new StringBuilder();
            // "[" is a wildcard bracket in LIKE, "[[]" matches it as it is.
            AppendFilter(filter, usersString, new List<string> { "[[]" + userId + "]", "[[]" + userId + ",", "," + userId + ",", "," + userId + "]" },
                Conditions.Like, "potentialUser", "TargetUserCodesString");

            const string noRoles = "(TargetRoleCodesString IS NULL OR TargetRoleCodesString = '' OR TargetRoleCodesString = '[]')";
            const string noUsers = "(TargetUserCodesString IS NULL OR TargetUserCodesString = '' OR TargetUserCodesString = '[]')";

            var targetCondition = "(" + noRoles + " AND (" + noUsers + " OR" + usersString + "))";
            if (rolesString.Length > 0)
                targetCondition = "(" + rolesString + " OR " + targetCondition + ")";

            if (0 < sb.Length)
                sb.Append(" AND");
            sb.Append(" " + targetCondition);
        }
    }
}
