/*
 * Stores and reads entries of per-object event tapes kept in the object_events table. AddEvent
 * builds an EventInfo and inserts it inside a transaction. For comments it also copies a summary
 * into the master object's last-comment slot for the chosen tape and saves that object on the same
 * transaction. GetEvents turns its arguments into a TaskFilter with a parameterised SQL fragment
 * and reads rows back through TaskFactory, keeping only loaded ones. The delete methods run direct
 * SQL on the same table, and the caption lookup supplies default event titles.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Services;
using OBBELOR.Libs.Services.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Security;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Events
{
    /// <summary>
    /// Фабрика событий
    /// </summary>
    public class EventsFactory
    {
        /// <summary>
        /// Перевести SlaveObjectType в читабельную форму
        /// </summary>
        public static string GetSlaveObjectTypeTitle(EventSlaveObjectType slaveObjectType)
        {
            // Gives the default title when AddEvent receives none. Image messages read as plain
            // comments, and unlisted types give an empty string.
            switch (slaveObjectType)
            {
                case EventSlaveObjectType.Comment:
                case EventSlaveObjectType.JSonImagesMessage:
                    return "комментарий";
                case EventSlaveObjectType.InCall:
                    return "входящий звонок";
                case EventSlaveObjectType.OutCall:
                    return "исходящий звонок";
                case EventSlaveObjectType.Message:
                    return "системное сообщение";
                case EventSlaveObjectType.Warning:
                    return "предупреждение";
                case EventSlaveObjectType.Error:
                    return "ошибка";
                case EventSlaveObjectType.Sms:
                    return "смс";
                case EventSlaveObjectType.Mail:
                    return "email";
                case EventSlaveObjectType.JSonChangesHistoryItem:
                    return "Изменение полей формы";
                case EventSlaveObjectType.TpsEvent:
                    return "GPS-мониторинг";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Записать в базу новое событие для объекта
        /// </summary>
        public static EventInfo AddEvent(
            int eventTapeType,
            BaseObjectTypes masterObjectType, long masterObjectId, EventSlaveObjectType slaveObjectType, string slaveObjectId,
            string eventTitle,
            string message, DateTime creationTime,
            out Exception innerException,
            IDbTransaction tran = null, bool dontSyncLastComment = false)
        {
            // Delegates with no explicit user, so the owner falls back to the current session
            // user, and with the event not marked important.
            return AddEvent(
                eventTapeType,
                masterObjectType, masterObjectId, slaveObjectType, slaveObjectId, null, null,
                eventTitle, message, creationTime,
                out innerException,
                false,
                tran, dontSyncLastComment);
        }
        /// <summary>
        /// Записать в базу новое событие для объекта
        /// </summary>
        public static EventInfo AddEvent(
            int eventTapeType,
            BaseObjectTypes masterObjectType, long masterObjectId, EventSlaveObjectType slaveObjectType, string slaveObjectId,
            long? userId, string userName,
            string eventTitle,
            string message, DateTime creationTime,
            out Exception innerException, bool isImportant = false,
            IDbTransaction tran = null, bool dontSyncLastComment = false)
        {
            // Callers must check the returned item: null means failure, with the cause left in
            // innerException by TryCallDefault.
            innerException = null;

            if (message == null)
                message = "";

            var item = new EventInfo
            {
                Title = !string.IsNullOrEmpty( eventTitle ) ? eventTitle : GetSlaveObjectTypeTitle(slaveObjectType),
            };

            // A creation time not later than DateTime2.MinSystemDate leaves whatever CreationTime
            // the EventInfo already has.
            if (creationTime > DateTime2.MinSystemDate)
                item.CreationTime = creationTime;

            // Object3 carries the tape number. GetEvents passes the tape both as
            // TaskFilter.Object3 and as an objectId_3 condition.
            item.Object3 = eventTapeType;
            
            item.Description = message;

            item.MasterObjectType = masterObjectType;
            item.MasterObjectId = masterObjectId;
            item.SlaveObjectType = slaveObjectType;
            item.SlaveObjectId = slaveObjectId;
            // Only null arguments fall back to the session user, so an empty string userName is
            // stored as empty rather than replaced.
            item.OwnerId = userId ?? ClientSession.Instance.CurrentUserId;
            item.OwnerTitle = userName ?? ClientSession.Instance.CurrentUserName;
            item.IsImportant = isImportant;

            // Any exception inside the lambda, including those thrown below, makes TryCallDefault
            // return false. The item is then replaced by null and the exception comes back through
            // innerException.
            if ( !ExceptionsEater.TryCallDefault( () =>
                {
                    // The insert and the master-object update share the transaction t, so a failed
                    // update is reported as a failure of the whole call.
                    TransactionHelper.InTransaction( t =>
                        {
                            if ( !item.Add( t ) )
                                throw new SimpleErrorMessageException( "ошибка добавления объекта EventInfo: " + message + ", " + masterObjectId + ", " + masterObjectType + ": " + item.LastError );

                            IEventTapeItem eventTapeItem = null;

                            // Only comments and image messages get a tape summary. Every other
                            // slave type leaves eventTapeItem null and so skips the
                            // synchronisation below.
                            switch (slaveObjectType)
                            {
                                case EventSlaveObjectType.Comment:
                                    {
                                        eventTapeItem = EventTapeItemMock.CreateMock(item);
                                        break;
                                    }
                                case EventSlaveObjectType.JSonImagesMessage:
                                    eventTapeItem = EventTapeItemMock.CreateMock( item );
                                    eventTapeItem.SlaveObjectType = EventSlaveObjectType.Comment;
                                    // Image messages keep their JSON in Description. The summary
                                    // holds only the decoded MessageText and is labelled a plain
                                    // comment, so the master object never receives the raw JSON.
                                    eventTapeItem.Description = message?.Deserialize<ImagesMessage>()?.MessageText;
                                    break;
                            }

                            // The config value "1" turns synchronisation off for every call,
                            // whatever the argument says.
                            if ( Security.Config.DontSyncCommentsWithObjects == "1" )
                                dontSyncLastComment = true;

                            if ( !dontSyncLastComment && eventTapeItem != null )
                            {
                                // синхронизация с последним комментарием
                                if (slaveObjectType == EventSlaveObjectType.Comment ||
                                    slaveObjectType == EventSlaveObjectType.JSonImagesMessage)
                                {
                                    // The master object is read on the same transaction t, so its
                                    // later update belongs to the same unit of work as the insert.
                                    var obj = BaseObjectHelper.GetById(
                                        masterObjectType,
                                        masterObjectId, t);
                                    var result = false;

                                    // Tape 0 needs IEventTapeHolder, while tapes 1 and 2 both need
                                    // IEventTapeHolder_1 and fill its two separate slots. Any
                                    // other tape number, or an object lacking the interface,
                                    // leaves result false.
                                    switch (eventTapeType)
                                    {
                                        case 0:
                                            if (obj is IEventTapeHolder ch)
                                            {
                                                ch.LastEventTapeComment = eventTapeItem;
                                                result = true;
                                            }
                                            break;

                                        case 1:
                                            if (obj is IEventTapeHolder_1 vw)
                                            {
                                                vw.LastEventTapeComment_1 = eventTapeItem;
                                                result = true;
                                            }
                                            break;

                                        case 2:
                                            if (obj is IEventTapeHolder_1 mon)
                                            {
                                                mon.LastEventTapeComment_2 = eventTapeItem;
                                                result = true;
                                            }
                                            break;
                                    }

                                    // не синхронизируем с объектами без коммента в ленте
                                    if (result)
                                    {
                                        // CoreValues objects are saved through their DBItem and
                                        // others through IUpdateable; an object matching neither
                                        // is changed in memory only. A failed save throws after
                                        // the event row was already added, so AddEvent returns
                                        // null.
                                        if (obj is CoreValues cv)
                                        {
                                            if (!cv.DBItem.Update(t))
                                                throw new SimpleErrorMessageException("ошибка синхронизации последнего сообщения в ленту: " + message + ":" + masterObjectId + ":" + masterObjectType);
                                        }
                                        else if (obj is IUpdateable u && !u.Update(t, null))
                                            throw new SimpleErrorMessageException("ошибка синхронизации последнего сообщения в ленту: " + message + ":" + masterObjectId + ":" + masterObjectType);
                                    }
                                }
                            }
                        }, tran );
                } , out innerException ) )
                item = null;

            return item;
        }

    /// <summary>
    /// Получить ленту событий для указанного объекта.
    /// </summary>
    /// <param name="masterObjectType">Тип объекта</param>
    /// <param name="masterObjectId">Id объекта</param>
    /// <param name="lastEventId">Индекс последнего объекта</param>
    /// <param name="direction">Направление загрузки</param>
    /// <param name="types">Фильтр по типам событий</param>
    /// <param name="searchText">Текст, по которому осуществляется поиск</param>
    /// <param name="slaveObjectId">ID объекта, регистрирующего события.</param>
    /// <param name="asc">Сортировка в порядке возрастания</param>
    public static List<EventInfo> GetEvents(
        int eventTapeType,
        BaseObjectTypes? masterObjectType,
        long? masterObjectId, long lastEventId = -1, int direction = 0,
        IEnumerable<EventSlaveObjectType> types = null, string searchText = null, long? slaveObjectId = null, bool asc = false, int? take = null, IDbTransaction transaction = null )
    {
        // Page 1 with PageSize take, or int.MaxValue when take is null, so without take every
        // matching row is read. Only tasks in the Running state with parent 0 are selected.
        var filter = new TaskFilter
        {
            Object3 = eventTapeType,
            TableName = "object_events",
            Page = 1,
            PageSize = take ?? int.MaxValue,
            ParentId = 0,
            States = {TaskStates.Running},
        };

        // A null master type or id drops that condition, so with both null the query covers events
        // of every object on this tape.
        if ( masterObjectType.HasValue )
            filter.SystemId = (int)masterObjectType.Value;

        if ( masterObjectId.HasValue )
            filter.Object1 = masterObjectId.Value;
        
        var additionalFilter = new StringBuilder( "" );

        // Paging cursor: direction 0 asks for ids above lastEventId, 1 for ids below, and any
        // other value behaves like 0. A lastEventId of zero or less, such as the default -1,
        // disables the cursor.
        if ( lastEventId > 0 )
        {
            if ( 0 < additionalFilter.Length )
                additionalFilter.Append( " AND" );

            var paramName = "@lastEventId";
            filter.FilterParams.Add( new SqlParameter( paramName, lastEventId ) );
            var op = " > ";
            if ( direction == 0 )
                op = " > ";
            else if ( direction == 1 )
                op = " < ";

            additionalFilter.Append( " (id " + op + " " + paramName + ")" );
        }

        if ( types != null )
        {
            var list = types.ToList();

            // A non-null but empty types list allows no type, so an empty result is returned
            // without querying. A null list means no type filter.
            if ( list.Count == 0 )
                return new List<EventInfo>();

            if ( 0 < additionalFilter.Length )
                additionalFilter.Append( " AND" );

            // Each type gets its own parameter. [Comment, Sms] gives "(objectid_2 = @types0) OR
            // (objectid_2 = @types1)", wrapped in parentheses so the OR stays inside the AND
            // chain.
            var ts = "@types" + 0;
            filter.FilterParams.Add( new SqlParameter( ts, list[0] ) );
            var sb = new StringBuilder( "(objectid_2 = " + ts + ")" );

            for ( var i = 1; i < list.Count; i++ )
            {
                ts = @"@" + "types" + i;
                filter.FilterParams.Add( new SqlParameter( ts, list[i] ) );
                sb.Append( " OR (objectid_2 = " + ts + ")" );
            }

            additionalFilter.Append( " (" );
            additionalFilter.Append( sb );
            additionalFilter.Append( ")" );
        }

        if ( slaveObjectId != null )
        {
            var paramName = "@slaveObjectId";
            if ( 0 < additionalFilter.Length )
                additionalFilter.Append( " AND" );

            // The slave id is passed as a string, so resultcomment is compared as text: 42 becomes
            // '42'.
            filter.FilterParams.Add( new SqlParameter( paramName, slaveObjectId.ToString() ) );
            var q = "resultcomment = " + paramName;

            additionalFilter.Append( " (" );
            additionalFilter.Append( q );
            additionalFilter.Append( ")" );
        }

        if ( !string.IsNullOrEmpty( searchText ) )
        {
            var paramName = "@searchText";
            if ( 0 < additionalFilter.Length )
                additionalFilter.Append( " AND " );


            filter.FilterParams.Add( new SqlParameter( paramName, searchText ) );
            // The search text stays a parameter and is joined with wildcards inside SQL, so it
            // matches anywhere in the owner name or the description.
            var sb = new StringBuilder( "(ownername LIKE '%' +" + paramName + "+'%' OR  description LIKE '%'+" + paramName + "+'%')" );

            additionalFilter.Append( sb );
        }

        filter.AdditionalFilter = additionalFilter.ToString();

        // The tape condition is always appended, joined with " and " only when earlier conditions
        // exist. Tape 1 with a cursor yields " (id  >  @lastEventId) and  objectId_3 = 1".
        if ( !string.IsNullOrEmpty( filter.AdditionalFilter ) )
            filter.AdditionalFilter += " and ";
        filter.AdditionalFilter += $" objectId_3 = {eventTapeType}";

        // Rows are sorted by creation time, newest first unless asc is set. The cursor above
        // compares ids, not times.
        var dir = asc ? "asc" : "desc";
        filter.OrderQuery = "order by creationtime " + dir;
        filter.OrderColumnType = "datetime";
        filter.TableHint = "nolock";

        var tasks = new List<Task>();

        // A supplied transaction must be a SqlTransaction, because it is cast before use.
        if ( transaction != null )
            tasks = TaskFactory.GetTasksByPages( filter, typeof( EventInfo ), (SqlTransaction)transaction );
        else
            tasks = TaskFactory.GetTasksByPages( filter, typeof( EventInfo ) );

        return ConvertEventsObjects( tasks );
    }

        /// <summary>
        /// Удаление событий по ID объекта
        /// </summary>
        public static void DeleteEventsByObject(
            BaseObjectTypes objectType, long objectId, IDbTransaction tran )
        {
            // Removes every event of the object on all tapes, since no objectId_3 condition is
            // applied. The type goes into the SQL text as its integer value, and the id goes in as
            // a parameter.
            TransactionHelper.InTransaction( t =>
            {
                // The transaction passed to the lambda must be a SqlTransaction on a
                // SqlConnection, as both casts require.
                using ( var cmd = new SqlCommand( "delete from object_events where systemid = " + (int)objectType + " and objectid_1 = @objectId", (SqlConnection)t.Connection, (SqlTransaction)t ) )
                {
                    cmd.Parameters.AddWithValue( "@objectId", objectId );
                    cmd.ExecuteNonQuery();
                }
            }, tran );
        }

        /// <summary>
        /// Удаление события по ID
        /// </summary>
        public static void DeleteEventById(
            long eventId, IDbTransaction transaction = null )
        {
            // Deletes one row by id regardless of tape or master object. An unknown id deletes
            // nothing and raises no error here.
            TransactionHelper.InTransaction( t =>
            {
                using ( var cmd = new SqlCommand( "delete from object_events where id = @eventId", (SqlConnection)t.Connection, (SqlTransaction)t ) )
                {
                    cmd.Parameters.AddWithValue( "@eventId", eventId );
                    cmd.ExecuteNonQuery();
                }
            }, transaction );
        }

        protected static List<EventInfo> ConvertEventsObjects( List<Task> tasks )
        {
            var list = new List<EventInfo>();

            if ( tasks != null )
            {
                foreach ( var task in tasks )
                {
                    // Unloaded tasks are skipped. Each loaded one is cast to EventInfo, which
                    // GetEvents requests as the task type. A null list gives an empty list.
                    if ( task.Loaded )
                    {
                        EventInfo eventInfo = (EventInfo)task;
                        list.Add( eventInfo );
                    }
                }
            }

            return list;
        }
    }
}
