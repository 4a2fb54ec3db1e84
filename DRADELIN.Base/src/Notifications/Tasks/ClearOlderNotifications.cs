/*
 * Deletes notifications in four passes: by age, and for requests, business tasks and contracts
 * whose closing or other date is more than 30 days old. It then writes one user-log entry holding
 * either the per-pass counts or the error. Each pass runs its own SQL batch through a separate
 * InTransaction call, and every batch ends in select @@ROWCOUNT so that ExecuteScalar returns the
 * number of rows the delete removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Utils;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Notifications.Tasks
{
    public class ClearOlderNotifications
    {
        /// <summary>
        /// Очитстить старые нотификации
        /// </summary>
        public static void Run()
        {
            var list = new List<string>();
            Exception error = null;

            // The passes run in order. If one throws, the remaining passes are skipped and only
            // the error is logged, without any counts.
            DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
            {
                list.Add($"просроченных: {CleanOld()}");
                list.Add($"по закрытым заявкам: {CleanFromRequest()}");
                list.Add($"по закрытым задачам: {CleanFromBusinessTask()}");
                list.Add($"по закрытым договорам: {CleanFromContract()}");
            }, out error);

            if (error == null)
            {
                string log = "Удалено уведомлений:\n" + CommonTools.JoinSeparator(list, "\n");
                UserLogManager.Instance.AddMessageLog($"Notifications:ClearOlderNotifications", UserActionType.Delete, $"{log}");
            }
            else
            {
                UserLogManager.Instance.AddErrorLog($"Notifications:ClearOlderNotifications", error);
            }
        }

        private static long ExecAndGetCount(string cmdText)
        {
            long count = 0;
            TransactionHelper.InTransaction(t =>
            {
                var cmd = new SqlCommand(cmdText, t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                count = OBBELOR.Libs.DB.Exec.ExecuteScalar(cmd);
            }, null);

            return count;
        }

        private static long CleanOld()
        {            
            // Rows with author code 0 or less are kept for 1 month, authored rows on object type 1
            // for 3 months, and other authored rows for 6. DATEDIFF counts month boundaries, so 31
            // January to 1 March already counts as 2. Rows with a NULL time are never deleted by
            // this pass.
            return ExecAndGetCount(@"
                DELETE 
                FROM Notifications 
                WHERE (DATEDIFF(month, NotificationTime, GETDATE()) > 1 and NotificationAuthorCode <= 0)
                    or (DATEDIFF(month, NotificationTime, GETDATE()) > 6 and NotificationAuthorCode > 0 and LinkedObjectTypeSh <> 1)
                    or (DATEDIFF(month, NotificationTime, GETDATE()) > 3 and NotificationAuthorCode > 0 and LinkedObjectTypeSh = 1);
                select @@ROWCOUNT;
            ");
        }

        private static long CleanFromRequest()
        {
            // The property id is looked up so the column name can be built, for example id 57
            // gives property_1_57.
            long lastActionDateCode = Common.CoreLink.CoreValues.GetPropertyId((long)Tortalor.Aquilon2.Core.ItemTypes.Request, "LastActionDate");

            // Because the where clause tests columns of r, only notifications with a matching
            // request row are deleted: those where property_1_34 is 2 and the last action date is
            // more than 30 days old.
            return ExecAndGetCount($@"
                delete n
                from Notifications n
                left join items_14 r on (n.LinkedObjectCode = r.Id) 
                where n.LinkedObjectTypeSh = 1 and r.property_1_34 = 2
                    and r.property_1_{lastActionDateCode} < DATEADD(DAY, -30, GETDATE());
                select @@ROWCOUNT;
            ");
        }

        private static long CleanFromBusinessTask()
        {
            // Deletes notifications on business tasks that were canceled or finished more than 30
            // days ago.
            return ExecAndGetCount($@"
                delete n
                from notifications n 
                inner join BusinessTask t on n.LinkedObjectCode = t.Id and n.LinkedObjectTypeSh = {(long)Common.BaseObjects.BaseObjectTypes.BusinessTask}
                where t.TaskStatusLong in ({(long)BusinessTaskStatuses.Canceled}, {(long)BusinessTaskStatuses.Finished})
                    and t.FinishDateTimeDt < DATEADD(DAY, -30, GETDATE()); 
                select @@ROWCOUNT;
            ");
        }

        private static long CleanFromContract()
        {
            // These fixed numbers are inserted into the column names, giving property_1_48 and
            // property_1_78.
            long regionCode = 48;
            long expDateCode = 78;

            // Rows whose date equals MinSystemDate are excluded. The literal uses style 120, which
            // matches the yyyy-MM-dd HH:mm:ss format it is written in.
            return ExecAndGetCount($@"
                delete n
                from notifications n 
                inner join items_16 c on n.LinkedObjectCode = c.Id and n.LinkedObjectTypeSh = {(long)Common.BaseObjects.BaseObjectTypes.Contract}
                where c.property_1_{regionCode} in (9, -2)
                    and c.property_1_{expDateCode} <> convert(datetime, '{OBBELOR.Libs.DateTime2.MinSystemDate.ToString("yyyy-MM-dd HH:mm:ss")}', 120) 
                    and c.property_1_{expDateCode} < DATEADD(DAY, -30, GETDATE()); 
                select @@ROWCOUNT;
            ");
        }
    }
}
