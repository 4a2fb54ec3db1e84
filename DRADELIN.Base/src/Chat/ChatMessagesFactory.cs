/*
 * Reads and writes rows of the ChatMessages table for chat dialogs in two ways: raw SqlCommands
 * run on the caller's transaction, or TaskFilter objects passed to the inherited GetByFilter and
 * GetCountByFilter. Column objectid_1 holds the dialog id and objectid_3 the filial id used to
 * narrow unread selections. A message carries two separate states: the IsUnread flag, which the
 * unread queries and the mark-as-read updates work on, and a ReadStatus enum stored as an integer.
 * Count and list methods share their filter builders, so the same arguments select the same rows
 * in CreationTime-descending order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Events;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Chat
{
    /// <summary>
    /// Factory for ChatMessageInfo rows; every method that takes an IDbTransaction runs its SQL
    /// inside that transaction rather than opening its own connection.
    /// </summary>
    public class ChatMessagesFactory : TaskBaseObjectFactory<ChatMessageInfo>
    {
        /// <summary>
        /// Read once per instance when passed to the base constructor, so the string value at that
        /// moment is what the instance receives.
        /// </summary>
        public static string TableName = "ChatMessages";
        public ChatMessagesFactory() : base(TableName)
        {
        }
        /// <summary>
        /// Returns the stored ReadStatus for each given numeric id. A null or empty list returns an
        /// empty result before any SQL is built, so an invalid "in ()" clause is never sent.
        /// </summary>
        public List<MessageStatusDto> GetMessagesState(List<long> ids, IDbTransaction transaction)
        {
            if (ids == null)
                return new List<MessageStatusDto>();
            if (ids.Count == 0)
                return new List<MessageStatusDto>();
            var res = new List<MessageStatusDto>();
            // The query runs through TransactionHelper.InTransaction with the caller's
            // transaction; the lambda uses the connection and transaction it is handed.
            TransactionHelper.InTransaction(t =>
            {
                // The ids are joined into the IN list, so [5,7,5] becomes "in (5,7,5)" and yields
                // at most two rows; ids with no matching row are simply absent from the result.
                var cmd =
                new SqlCommand("select id, ReadStatus from ChatMessages where id in (" + String.Join(",", ids)+ ")",
                t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                var reader = cmd.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var item = new MessageStatusDto();
                        item.Id = Convert.ToInt64(reader[0]);
                        // ReadStatus is read as an int and cast to the enum, so a stored value
                        // outside the enum still produces an item.
                        item.ReadStatus = (ReadStatusTypes)Convert.ToInt32(reader[1]);
                        res.Add(item);
                    }
                }
                // The reader is closed inside the lambda so the shared connection is free for the
                // next command in the same transaction.
                reader.Close();
            }, transaction);
            return res;
        }

        /// <summary>
        /// Claims the dialog's pending messages for one employee: each unread message with
        /// EmployeeId 0 or below gets this user and is cleared in the same statement. Unread
        /// messages already assigned to another employee stay unread and keep their owner.
        /// </summary>
        public void SetUserToUnreadMessages(long dialogId, long userId, string userName, IDbTransaction transaction)
        {
            var cmd =
            new SqlCommand("update ChatMessages set EmployeeId = @EmployeeId, employeename = @employeename, IsUnread = 0 " +
                "where objectid_1 = @dialogId and EmployeeId <= 0 and IsUnread = 1",
            transaction.Connection as SqlConnection) { Transaction = transaction as SqlTransaction };
            cmd.Parameters.AddWithValue("@dialogId", dialogId);
            cmd.Parameters.AddWithValue("@EmployeeId", userId);
            cmd.Parameters.AddWithValue("@employeename", userName);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Clears IsUnread for the whole dialog whatever the EmployeeId; ReadStatus is left as
        /// stored.
        /// </summary>
        public void MarkAllMessagesAsRead(long dialogId, IDbTransaction transaction)
        {
            var cmd =
            new SqlCommand("update ChatMessages set IsUnread = 0 where objectid_1 = @dialogId and IsUnread = 1",
                transaction.Connection as SqlConnection) { Transaction = transaction as SqlTransaction };
            cmd.Parameters.AddWithValue("@dialogId", dialogId);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Matches on the string MessageId column, not the numeric id. The enum is written into the
        /// SQL as its integer value. Every row sharing that MessageId is updated, and the result is
        /// true when at least one row changed.
        /// </summary>
        public bool UpdateReadStatusByMessageId(string messageId, ReadStatusTypes readStatus, IDbTransaction transaction)
        {
            var cmd =
            new SqlCommand(string.Format("update ChatMessages set ReadStatus = {0} where messageId = @messageId", (int)readStatus), transaction.Connection as SqlConnection) 
            { Transaction = transaction as SqlTransaction };
            cmd.Parameters.AddWithValue("@messageId", messageId);
            return cmd.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Creates a message written by the user: owner and employee are both the user and IsUnread
        /// is false, so the new row never appears in the unread selections below.
        /// </summary>
        public ChatMessageInfo AddMessageForUser(long userId, string userName, long dialogId, long filialId, string channelId, long clientId, 
            string clientFio, string messageId, EventSlaveObjectType messageType, string messageText, 
            ReadStatusTypes readStatus, [DRADELIN.Base.WPF.Utils.Annotations.NotNull] IDbTransaction transaction, string leadId = "")
        {
            var msgInfo = new ChatMessageInfo();
            msgInfo.OwnerId = userId;
            msgInfo.OwnerTitle = userName;
            msgInfo.EmployeeId = userId;
            msgInfo.EmployeeTitle = userName;
            msgInfo.DialogClientId = clientId;
            msgInfo.DialogClientFio = clientFio;
            msgInfo.DialogId = dialogId;
            msgInfo.FilialId = filialId;
            msgInfo.ChannelId = channelId;
            msgInfo.IsUnread = false;
            msgInfo.MessageId = messageId;
            msgInfo.MessageType = messageType;
            msgInfo.MessageText = messageText;
            msgInfo.ReadStatus = readStatus;
            // A failed insert becomes an exception carrying the entity's LastError, so callers
            // never get a message without an id.
            if (!msgInfo.Add(transaction))
            {
                throw new Exception("ошибка создания сообщения: " + msgInfo.LastError);
            }

            // The new row is read back by its id in the same transaction and that copy is returned
            // instead of the in-memory object; if the read fails the call throws.
            msgInfo = new ChatMessageInfo(msgInfo.Id, transaction);
            if (!msgInfo.Loaded)
            {
                throw new Exception("ошибка выборки созданного начисления");
            }
            return msgInfo;
        }

        /// <summary>
        /// Creates a message coming from the client: IsUnread is true, no owner or ReadStatus is
        /// set here, and employeeId decides which unread selection it falls into, for example -1
        /// makes it a FreedomMessages row.
        /// </summary>
        public ChatMessageInfo AddMessageForClient(long dialogId, long filialId, string channelId, long clientId,
            string clientFio, DateTime? createdAt, string messageId, EventSlaveObjectType messageType, string messageText,
            long employeeId, string employeeName, [NotNull] IDbTransaction transaction)
        {
            var msgInfo = new ChatMessageInfo();
            // When createdAt is given it is converted to local time; a UTC 09:00 value becomes
            // 12:00 on a UTC+3 machine, and a value of Unspecified kind is treated as UTC by
            // ToLocalTime. When it is null, CreationTime keeps whatever ChatMessageInfo sets by
            // default.
            if (createdAt.HasValue)
                msgInfo.CreationTime = createdAt.Value.ToLocalTime();
            msgInfo.DialogClientId = clientId;
            msgInfo.DialogClientFio = clientFio;
            msgInfo.EmployeeId = employeeId;
            msgInfo.EmployeeTitle = employeeName;
            msgInfo.DialogId = dialogId;
            msgInfo.FilialId = filialId;
            msgInfo.ChannelId = channelId;
            msgInfo.IsUnread = true;
            msgInfo.MessageId = messageId;
            msgInfo.MessageType = messageType;
            msgInfo.MessageText = messageText;
            if (!msgInfo.Add(transaction))
            {
                throw new Exception("ошибка создания сообщения: " + msgInfo.LastError);
            }

            msgInfo = new ChatMessageInfo(msgInfo.Id, transaction);
            if (!msgInfo.Loaded)
            {
                throw new Exception("ошибка выборки созданного начисления");
            }
            return msgInfo;
        }

        /// <summary>
        /// Builds the shared unread filter used by both the count and the list method. EmployeeId
        /// -1 marks a message assigned to nobody.
        /// </summary>
        public TaskFilter GetFilterUnreadMessagesForUser(long userId, List<long> filialIds, 
            SelectionUnreadMessagesTypes selectionType)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter = " IsUnread = 1";
            switch (selectionType)
            {
                case SelectionUnreadMessagesTypes.CurrentUser:
                    filter.AdditionalFilter += $" and (EmployeeId = {userId})";
                    break;
                case SelectionUnreadMessagesTypes.FreedomMessages:
                    filter.AdditionalFilter += " and EmployeeId = -1";
                    break;
                // A message with EmployeeId 0 matches neither CurrentUser nor FreedomMessages but
                // does fall here, among OtherUsers.
                case SelectionUnreadMessagesTypes.OtherUsers:
                    filter.AdditionalFilter += $" and EmployeeId <> {userId} and EmployeeId <> -1";
                    break;
                case SelectionUnreadMessagesTypes.CurrentUserOrFreedomMessages:
                    filter.AdditionalFilter += $" and (EmployeeId = {userId} or EmployeeId = -1)";
                    break;
                // AllMessages keeps only the IsUnread condition, as does any enum value without a
                // case.
                case SelectionUnreadMessagesTypes.AllMessages:
                    break;
            }

            // The filial condition is added only when the list has at least one positive id; null,
            // empty, or a list of only 0 and -1 leaves filials unrestricted.
            if (filialIds != null)
            {
                if (filialIds.Where(x => x > 0).Count() > 0)
                {
                    // A copy is extended so the caller's list is not changed. -1 and 0 are added
                    // once each so messages without a filial still match: [3,5] becomes
                    // "objectid_3 in (3,5,-1,0)".
                    var fIds = new List<long>(filialIds);
                    if (fIds.Where(x => x == -1).Count() == 0)
                        fIds.Add(-1);
                    if (fIds.Where(x => x == 0).Count() == 0)
                        fIds.Add(0);
                    filter.AdditionalFilter += $" and objectid_3 in ({string.Join(",", fIds)})";
                }
            }
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            return filter;
        }

        public long GetCountUnreadMessagesForUser(long userId, List<long> filialIds, SelectionUnreadMessagesTypes selectionType, IDbTransaction transaction)
        {
            var filter = GetFilterUnreadMessagesForUser(userId, filialIds, selectionType);
            // Uses the same filter as GetUnreadMessagesForUser, so the count equals that list's
            // length for the same arguments and data.
            return GetCountByFilter(filter, transaction);
        }

        public List<ChatMessageInfo> GetUnreadMessagesForUser(long userId, List<long> filialIds, 
            SelectionUnreadMessagesTypes selectionType,   IDbTransaction transaction)
        {
            var filter = GetFilterUnreadMessagesForUser(userId, filialIds, selectionType);
            var items = GetByFilter(filter, transaction);
            // GetByFilter returning null is taken as a failure, and the filter's LastError becomes
            // the exception text.
            if (items == null)
            {
                throw new Exception(filter.LastError);
            }
            return items.ToList();
        }

        /// <summary>
        /// Produces one entry per dialog that has unread messages, with the newest unread
        /// CreationTime and the number of unread rows.
        /// </summary>
        public List<UnreadShortInfo> GetUnreadInfoWithMaxTime(IDbTransaction transaction)
        {
            var sql = @"select objectid_1, max(creationtime), count(id) from ChatMessages where IsUnread = 1 group by objectid_1";
            var res = new List<UnreadShortInfo>();
            var cmd =
            new SqlCommand(sql, transaction.Connection as SqlConnection) { Transaction = transaction as SqlTransaction };
            var reader = cmd.ExecuteReader();
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    res.Add(new UnreadShortInfo()
                    {
                        DialogId = Convert.ToInt64(reader[0]),
                        CreationTime = Convert.ToDateTime(reader[1]),
                        Count = Convert.ToInt64(reader[2])
                    });
                }
            }
            reader.Close();
            return res;
        }

        /// <summary>
        /// Produces one entry per unread message rather than per dialog; Count is left at its
        /// default.
        /// </summary>
        public List<UnreadShortInfo> GetUnreadMessagesShortInfo(IDbTransaction transaction)
        {
            var res = new List<UnreadShortInfo>();
            var cmd =
            new SqlCommand("select objectid_1, creationTime from ChatMessages where IsUnread = 1", 
                transaction.Connection as SqlConnection) { Transaction = transaction as SqlTransaction };
            var reader = cmd.ExecuteReader();
            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    res.Add(new UnreadShortInfo()
                    {
                        DialogId = Convert.ToInt64(reader[0]),
                        CreationTime = Convert.ToDateTime(reader[1])
                    });
                }
            }
            reader.Close();
            return res;
        }

        public void MarkMessagesAsRead(List<long> ids, IDbTransaction transaction)
        {
            // Null or empty input returns without touching the database, so an empty IN list is
            // never built.
            if (ids == null)
                return;
            if (ids != null && ids.Count == 0)
                return;
            var q = $"update ChatMessages set IsUnread = 0 where id in (" + String.Join(",", ids) + ")";
            var cmd =
            new SqlCommand(q,transaction.Connection as SqlConnection) { Transaction = transaction as SqlTransaction };
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// An afterTime at or below DateTime2.MinSystemDate selects the whole dialog. Otherwise the
        /// comparison is strict, so a message created exactly at afterTime is left out.
        /// </summary>
        protected TaskFilter GetFilterForDialogMessages(long dialogId, DateTime afterTime)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter = " objectid_1 = " + dialogId;
            if (afterTime > DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and creationtime > @afterTime";
                filter.FilterParams.Add(new SqlParameter("@afterTime", afterTime));
            }
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            return filter;
        }

        /// <summary>
        /// Same as the time overload but keyed on the numeric id: afterId 0 or below selects
        /// everything, and afterId 10 returns ids from 11 upward, still ordered by CreationTime.
        /// </summary>
        protected TaskFilter GetFilterForDialogMessages(long dialogId, long afterId)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter = " objectid_1 = " + dialogId;
            if (afterId > 0)
            {
                filter.AdditionalFilter += " and Id > @afterId";
                filter.FilterParams.Add(new SqlParameter("@afterId", afterId));
            }
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            return filter;
        }

        /// <summary>
        /// An empty sequence returns an empty list before the IN clause is built. Otherwise it
        /// returns the unread messages of all given dialogs, newest first.
        /// </summary>
        public List<ChatMessageInfo> GetUnreadMessagesForDialogs(IEnumerable<long> dialogIds, IDbTransaction transaction)
        {
            if (!dialogIds.Any())
                return new List<ChatMessageInfo>();
            var filter = CreateFilter();
            filter.AdditionalFilter = " objectid_1 in (" + String.Join(",", dialogIds) + ")";
            filter.AdditionalFilter += " and IsUnread = 1";
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            var items = GetByFilter(filter, transaction);
            if (items == null)
            {
                throw new Exception(filter.LastError);
            }
            return items.ToList();
        }

        /// <summary>
        /// Dialog messages after a point in time, built by the time-based filter helper.
        /// </summary>
        public List<ChatMessageInfo> GetMessagesForDialog(long dialogId, DateTime afterTime, IDbTransaction transaction)
        {
            var filter = GetFilterForDialogMessages(dialogId, afterTime);
            var items = GetByFilter(filter, transaction);
            if (items == null)
            {
                throw new Exception(filter.LastError);
            }
            return items.ToList();
        }

        /// <summary>
        /// Dialog messages after a known message id, built by the id-based filter helper.
        /// </summary>
        public List<ChatMessageInfo> GetMessagesForDialog(long dialogId, long afterId, IDbTransaction transaction)
        {
            var filter = GetFilterForDialogMessages(dialogId, afterId);
            var items = GetByFilter(filter, transaction);
            if (items == null)
            {
                throw new Exception(filter.LastError);
            }
            return items.ToList();
        }

        /// <summary>
        /// Looks up messages by numeric id. The sequence is enumerated once by Count and again by
        /// the join, so a lazily computed sequence is evaluated twice.
        /// </summary>
        public List<ChatMessageInfo> GetByIds(IEnumerable<long> messageIds, IDbTransaction transaction)
        {
            if (messageIds == null)
                return new List<ChatMessageInfo>();
            if (messageIds.Count() == 0)
                return new List<ChatMessageInfo>();
            var filter = CreateFilter();
            filter.AdditionalFilter = " id in (" + String.Join(",", messageIds) + ")";
            var items = GetByFilter(filter, transaction);
            if (items == null)
            {
                throw new Exception(filter.LastError);
            }
            return items.ToList();
        }

        /// <summary>
        /// Shares the filter of the time-based GetMessagesForDialog, so the count matches that list
        /// for the same dialog and time.
        /// </summary>
        public long GetCountMessagesForDialog(long dialogId, DateTime afterTime, IDbTransaction transaction)
        {
            var filter = GetFilterForDialogMessages(dialogId, afterTime);
            return GetCountByFilter(filter, transaction);
        }

        /// <summary>
        /// Pages through a client's messages across dialogs, newest first. pageNumber and pageSize
        /// are passed to the filter unchanged. A null or empty channelId leaves the channel
        /// unrestricted.
        /// </summary>
        public List<ChatMessageInfo> GetMessagesForClient(long clientId, string channelId, int pageNumber, int pageSize, IDbTransaction transaction)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter = " DialogClientId = " + clientId;
            if (!String.IsNullOrEmpty(channelId))
            {
                filter.AdditionalFilter += " and ChannelId = @channelId";
                filter.FilterParams.Add(new SqlParameter("@channelId", channelId));
            }
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            filter.Page = pageNumber;
            filter.PageSize = pageSize;
            var items = GetByFilter(filter, transaction);
            if (items == null)
            {
                throw new Exception(filter.LastError);
            }
            return items.ToList();
        }

        /// <summary>
        /// Selects a client's messages in the half-open range [beginTime, endTime). Either bound is
        /// dropped when it is at or below MinSystemDate, so passing that value for both returns the
        /// client's full history. For example, begin 1 March and end 2 March cover one day,
        /// including midnight on the 1st but not on the 2nd.
        /// </summary>
        public List<ChatMessageInfo> GetMessagesForClient(long clientId, string channelId, DateTime beginTime, DateTime endTime, IDbTransaction transaction)
        {
            var filter = CreateFilter();
            filter.AdditionalFilter = " DialogClientId = " + clientId;
            if (beginTime > DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and CreationTime >= @beginTime";
                filter.FilterParams.Add(new SqlParameter("@beginTime", beginTime));
            }
            if (endTime > DateTime2.MinSystemDate)
            {
                filter.AdditionalFilter += " and CreationTime < @endTime";
                filter.FilterParams.Add(new SqlParameter("@endTime", endTime));
            }
            if (!String.IsNullOrEmpty(channelId))
            {
                filter.AdditionalFilter += " and ChannelId = @channelId";
                filter.FilterParams.Add(new SqlParameter("@channelId", channelId));
            }
            filter.OrderQuery = "order by CreationTime desc";
            filter.OrderColumnType = "datetime";
            var items = GetByFilter(filter, transaction);
            if (items == null)
            {
                throw new Exception(filter.LastError);
            }
            return items.ToList();
        }
    }
}
