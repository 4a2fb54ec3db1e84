/*
 * Builds and runs filtered queries over notifications through the DefaultTaskItemsFactory base.
 * Each query method gets a filter from CreateFilter, adds named SqlParameters to FilterParams and
 * appends SQL text that refers to those names to AdditionalFilter, so every name used in the text
 * must also be added as a parameter. Most methods also set ordering and a nolock hint before
 * handing the filter and the caller's transaction to GetByFilter. The user, role and branch
 * targeting conditions are built by AppendFilter into separate StringBuilders and then nested
 * inside the main condition. A static method deletes linked rows directly with a SqlCommand inside
 * TransactionHelper.InTransaction.
 */
namespace DRADELIN.Base.Notifications
{
    using OBBELOR.Libs.Services.Tasks;
    using Common.BaseObjects;
    using Common.OldTasks;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;

    public class NotificationsFactory : DefaultTaskItemsFactory<Notification>
    {
        /// <summary>
        /// The name Notifications goes to the base factory, and the raw delete at the end of this
        /// class targets a table of that same name.
        /// </summary>
        public NotificationsFactory() : base("Notifications")
        {
        }

        /// <summary>
        /// Получить все записи с некорректным субтипом. Для проставления из-за непоследовательости в данных
        /// </summary>
        public IEnumerable<Notification> GetAllWithIncorrectSubType(IDbTransaction transaction)
        {
            var filter = CreateFilter();
            var condition = new StringBuilder();

            // The 0L literal makes the parameter a bigint, and the strict less-than selects only
            // rows whose subtype is negative.
            filter.FilterParams.Add(new SqlParameter("@NotificationSubTypeLn", 0L));
            condition.Append(" (NotificationSubTypeLn < @NotificationSubTypeLn)");

            filter.AdditionalFilter += condition.ToString();
            // The nolock hint reads without taking shared locks, so results can include rows that
            // are not yet committed.
            filter.TableHint = "nolock";

            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Получить все записи с пустым линкед клиентом. Для проставления из-за непоследовательости в данных
        /// </summary>
        public IEnumerable<Notification> GetAllWithEmptyLinkedClient(IDbTransaction transaction)
        {
            var filter = CreateFilter();
            var condition = new StringBuilder();

            // The less-than-or-equal test selects both zero and negative client codes.
            filter.FilterParams.Add(new SqlParameter("@LinkedClientCode", 0L)); condition.Append(" (LinkedClientCode <= @LinkedClientCode)");

            filter.AdditionalFilter += condition.ToString();
            filter.TableHint = "nolock";

            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Получить не выполненные напоминания для пользователя или его ролей
        /// </summary>
        public TaskFilter BuildFilterForUnfinishedForUser(long currentUserId, List<string> roleIds, List<long> aviableFilialsIds,
            long pageNumber, long pageSize, string textFilter, bool onlyOverdue, List<NotificationEventTypes> types,
            IDbTransaction transaction = null)
        {
            var filter = CreateFilter();
            var condition = new StringBuilder();

            var userCondition = new StringBuilder();
            // The user id is zero-padded to 18 digits (42 becomes 000000000000000042), so the Like
            // match finds it as a fixed-width token inside the TargetUserCodes text.
            AppendFilter(filter, userCondition, new List<string>() { String.Format("{0:D18}", currentUserId) },
                Conditions.Like, "TargetUserCodes", new[] { "TargetUserCodes" });

            var roleCondition = new StringBuilder();
            // Each role is wrapped in double quotes (admin becomes "admin"), so a Like match hits
            // a whole quoted entry in TargetCustomRolesString rather than part of a longer role
            // name.
            if (roleIds.Any())
            {
                AppendFilter(filter, roleCondition, roleIds.Select(r => "\"" + r + "\"").ToList(),
                    Conditions.Like, "TargetCustomRolesString", new[] { "TargetCustomRolesString" });
            }

            var branchCondition = new StringBuilder();
            // Branch ids get the same 18-digit padding as user ids; a null list reaches
            // AppendFilter as null through the null-conditional.
            AppendFilter(filter, branchCondition, aviableFilialsIds?.Select(f => String.Format("{0:D18}", f)).ToList(),
                    Conditions.Like, "TargetBranchCodes", new[] { "TargetBranchCodes" });


            filter.FilterParams.Add(new SqlParameter("@IsFinished", false));
            filter.FilterParams.Add(new SqlParameter("@NotificationTime", DateTime.UtcNow));
            condition.Append(" (IsFinished = @IsFinished)");
            // The notification is due when it has no time or when its time is strictly before the
            // current UTC instant.
            condition.Append(" AND ((NotificationTime IS NULL) OR (NotificationTime <  @NotificationTime))");

            // A notification with no target branches, stored as '[]' or '', passes for every user;
            // otherwise one of the user's branches must match.
            condition.Append($" AND (({"TargetBranchCodes"} = '[]' OR {"TargetBranchCodes"} = '') OR ({branchCondition}))");

            // This opens a group that is closed below. Notifications with neither target roles nor
            // target users are visible to everyone, and otherwise the user id or one of the roles
            // must match.
            condition.Append(
                $" AND (((TargetCustomRolesString = '[]' OR TargetCustomRolesString = '') AND (TargetUserCodes = '[]' OR TargetUserCodes = ''))");
            condition.Append($" OR ({userCondition})");

            // This test must match the one that built roleCondition. Both branches supply the
            // closing parenthesis, so leaving either out would unbalance the SQL.
            if (roleIds.Any())
            {
                condition.Append($" OR ({roleCondition}))");
            }
            else
            {
                condition.Append(")");
            }

            filter.AdditionalFilter += condition.ToString();

            // Overdue means the time is at least an hour in the past. At 12:00 UTC only rows at
            // 11:00 or earlier pass, on top of the due check above.
            if (onlyOverdue)
            {
                filter.AdditionalFilter += " and NotificationTime <= @ExpiredTime";
                filter.FilterParams.Add(new SqlParameter("@ExpiredTime", DateTime.UtcNow.AddHours(-1)));
            }

            // Enum values are written into the IN list as integers, so [1, 4] becomes in (1,4). A
            // null or empty list adds no subtype filter at all.
            if (types != null && types.Count > 0)
                filter.AdditionalFilter += " and NotificationSubTypeLn in (" + string.Join(",", types.Select(x => (int)x)) + ")";

            // One %-wrapped parameter is referenced three times, giving a substring match on
            // author name, client name or comment.
            if (!string.IsNullOrEmpty(textFilter))
            {
                filter.AdditionalFilter += " and (NotificatioAuthorName like @textFilter or LinkedClientName like @textFilter or Comment like @textFilter)";
                filter.FilterParams.Add(new SqlParameter("@textFilter", "%" + textFilter + "%"));
            }

            filter.OrderQuery = " order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            // Page numbers start at 1, and 0 or a negative number turns paging off. Page 3 with
            // size 20 gives skip 40 and take 20, both narrowed to int.
            if (pageNumber > 0)
            {
                long? skip = (pageNumber - 1) * pageSize;
                long? take = pageSize;
                // ApplyPagingCommon returns a filter, and that result replaces the local one.
                filter = filter.ApplyPagingCommon((int)skip, (int)take);

            }
            filter.TableHint = "nolock";
            return filter;
        }

        /// <summary>
        /// Получить не выполненные напоминания для пользователя или его ролей
        /// </summary>
        public IEnumerable<Notification> GetUnfinishedForUser(long currentUserId, List<string> roleIds, List<long> aviableFilialsIds,
            long pageNumber, long pageSize, string textFilter, bool onlyOverdue, List<NotificationEventTypes> types,
            IDbTransaction transaction = null)
        {
            // The builder never uses its transaction argument, so the transaction only reaches
            // GetByFilter.
            var filter = BuildFilterForUnfinishedForUser(currentUserId, roleIds, aviableFilialsIds, pageNumber, pageSize, textFilter, onlyOverdue, types);

            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Получить просроченные не выполненные напоминания по объекту, который является выполняемым(linked)
        /// </summary>
        public IEnumerable<Notification> GetExpiredUnfinishedObject(
            BaseObjectTypes linkedType, long linkedCode,
            IDbTransaction transaction = null)
        {
            // Matches only through the primary LinkedObject columns, newest notifications first.
            var filter = CreateFilter();
            var condition = new StringBuilder();

            filter.FilterParams.Add(new SqlParameter("@IsFinished", false));
            filter.FilterParams.Add(new SqlParameter("@NotificationTime", DateTime.UtcNow));
            filter.FilterParams.Add(new SqlParameter("@LinkedObjectTypeSh", (short)linkedType));
            filter.FilterParams.Add(new SqlParameter("@LinkedObjectCode", linkedCode));
            condition.Append(" (IsFinished = @IsFinished)");
            condition.Append(" AND ((NotificationTime IS NULL) OR (NotificationTime <  @NotificationTime))");
            condition.Append(" AND (LinkedObjectTypeSh = @LinkedObjectTypeSh)");
            condition.Append(" AND (LinkedObjectCode = @LinkedObjectCode)");
            filter.AdditionalFilter += condition.ToString();

            filter.OrderQuery = " order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            filter.TableHint = "nolock";

            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Получить просроченные не выполненные напоминания по объекту, конкретного типа
        /// </summary>
        public IEnumerable<Notification> GetExpiredUnfinishedForObjectAndType(
            BaseObjectTypes linkedType, long linkedCode,
            bool master, long subType,
            IDbTransaction transaction = null)
        {
            var filter = CreateFilter();

            // master chooses between the LinkedObject and SlaveObject1 columns. Parameter names
            // are built from the column names, so the SQL text and FilterParams stay in step; with
            // master false the parameter is @SlaveObject1TypeSh.
            string typeIndxName = master ? "LinkedObjectTypeSh" : "SlaveObject1TypeSh";
            string codeIndxName = master ? "LinkedObjectCode" : "SlaveObject1Code";
            var condition = new StringBuilder();

            filter.FilterParams.Add(new SqlParameter("@IsFinished", false));
            filter.FilterParams.Add(new SqlParameter("@NotificationTime", DateTime.UtcNow));
            filter.FilterParams.Add(new SqlParameter("@" + typeIndxName, (short)linkedType));
            filter.FilterParams.Add(new SqlParameter("@" + codeIndxName, linkedCode));
            filter.FilterParams.Add(new SqlParameter("@NotificationSubTypeLn", subType));
            condition.Append(" (IsFinished = @IsFinished)");
            condition.Append(" AND ((NotificationTime IS NULL) OR (NotificationTime <  @NotificationTime))");
            condition.Append(" AND (" + typeIndxName + " = @" + typeIndxName + ")");
            condition.Append(" AND (" + codeIndxName + " = @" + codeIndxName + ")");
            condition.Append(" AND (NotificationSubTypeLn = @NotificationSubTypeLn)");
            filter.AdditionalFilter += condition.ToString();

            filter.OrderQuery = " order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            filter.TableHint = "nolock";

            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Получить не выполненные, но старый тип напоминания
        /// </summary>
        public IEnumerable<Notification> GetUnfinishedWithOldTargetRoles(IDbTransaction transaction = null)
        {
            var filter = CreateFilter();
            var condition = new StringBuilder();

            // Selects unfinished rows whose TargetRoleCodes is not an empty string. Unlike the
            // other queries, this one sets neither a table hint nor an order.
            AppendFilter(filter, condition,
                    false, null, Conditions.Equal, "@IsFinished", new[] { "IsFinished" });
            AppendFilter(filter, condition,
                    "", null, Conditions.NotEqual, "@TargetRoleCodes", new[] { "TargetRoleCodes" });
            filter.AdditionalFilter += condition.ToString();

            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Получить не выполненные но просроченные напоминания по объекту, который является исполняемым(linked) и сессии
        /// </summary>
        public IEnumerable<Notification> GetUnfinishedForObjectAndSession(ClientSession currentSession, BaseObjectTypes linkedType, long linkedCode,
            bool onlyExpered, int? take,
            IDbTransaction transaction = null)
        {
            var filter = CreateFilter();
            var condition = new StringBuilder();

            filter.FilterParams.Add(new SqlParameter("@LinkedObjectTypeSh", (short)linkedType));
            filter.FilterParams.Add(new SqlParameter("@LinkedObjectCode", linkedCode));
            filter.FilterParams.Add(new SqlParameter("@IsFinished", false));
            condition.Append(" (LinkedObjectTypeSh = @LinkedObjectTypeSh)");
            condition.Append(" AND (LinkedObjectCode = @LinkedObjectCode)");
            condition.Append(" AND (IsFinished = @IsFinished)");

            // Without onlyExpered, the query also returns unfinished notifications that are
            // scheduled for the future.
            if (onlyExpered)
            {
                filter.FilterParams.Add(new SqlParameter("@NotificationTime", DateTime.UtcNow));
                condition.Append(" AND ((NotificationTime IS NULL) OR (NotificationTime <  @NotificationTime))");
            }

            // With a null session no recipient filter is applied, so every unfinished notification
            // on the object is returned.
            if (currentSession != null)
            {
                var userCondition = new StringBuilder();
                AppendFilter(filter, userCondition, new List<string>() { String.Format("{0:D18}", currentSession.CurrentUserId) },
                    Conditions.Like, "TargetUserCodes", new[] { "TargetUserCodes" });

                var roleCondition = new StringBuilder();
                // This check decides both whether roleCondition is built and, further down, how
                // the OR group is closed.
                if (currentSession.RoleIds.Any())
                {
                    AppendFilter(filter, roleCondition, currentSession.RoleIds?.Select(r => $"\"{r}\"").ToList(),
                        Conditions.Like, "TargetCustomRolesString", new[] { "TargetCustomRolesString" });
                }

                var branchCondition = new StringBuilder();
                AppendFilter(filter, branchCondition, currentSession.AviableFilialsIds?.Select(f => String.Format("{0:D18}", f)).ToList(),
                    Conditions.Like, "TargetBranchCodes", new[] { "TargetBranchCodes" });

                condition.Append($" AND (({"TargetBranchCodes"} = '[]' OR {"TargetBranchCodes"} = '') OR ({branchCondition}))");

                condition.Append(
                    $" AND (((TargetCustomRolesString = '[]' OR TargetCustomRolesString = '') AND (TargetUserCodes = '[]' OR TargetUserCodes = ''))");
                condition.Append($" OR ({userCondition})");

                if (currentSession.RoleIds.Any())
                {
                    condition.Append($" OR ({roleCondition}))");
                }
                else
                {
                    condition.Append(")");
                }
            }

            filter.AdditionalFilter += condition.ToString();

            // Ascending time puts the earliest due notifications first, and that matters when take
            // limits the result.
            filter.OrderQuery = " order by NotificationTime asc";
            filter.OrderColumnType = "datetime";

            // take is applied as the first page of that size, for example 5 gives the five
            // earliest.
            if (take != null)
            {
                filter.Page = 1;
                filter.PageSize = take.Value;
            }
            filter.TableHint = "nolock";

            return GetByFilter(filter, transaction);
        }

        /// <summary>
        /// Удалить напоминания связанные с объектом напрямую.
        /// <para>Отбор уведомлений идет по первой связки объект-уведомления</para>
        /// </summary>
        public static void DeleteNotificationsByObject(BaseObjectTypes objectType, long objectId, IDbTransaction tran)
        {
            // The object type is written into the SQL as an integer and the id is passed as a
            // parameter. Rows linked only through the SlaveObject1 columns are left in place.
            Common.Transactions.TransactionHelper.InTransaction(
            delegate (IDbTransaction t)
            {
                string sql = $"delete from Notifications where LinkedObjectTypeSh = {(int)objectType} and LinkedObjectCode = @objectId";
                using (var comm = new SqlCommand(sql, (SqlConnection)t.Connection, (SqlTransaction)t))
                {
                    comm.Parameters.AddWithValue("@objectId", objectId);
                    comm.ExecuteNonQuery();
                }
            }, tran);
        }
    }
}
