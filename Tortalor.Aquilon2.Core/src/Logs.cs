/*
 * Maps rows of the Logs table to objects carrying a user id, message and stack trace, and loads
 * them back by user or by message text. Each query is built as SQL text and run through the ORM
 * object factory. The result comes back as a dictionary keyed by the ID column.
 */
using System;
using System.Collections.Generic;
using Tortalor.KORM;
using Newtonsoft.Json;

namespace Tortalor.Aquilon2.Core
{
    [ClassMap("Logs")]
    public class Logs : TableBinding
    {
        private long _userId;
        private string _message;
        /// <summary>
        /// Starts as an empty string, so a log made without a stack trace stores empty text rather
        /// than null.
        /// </summary>
        private string _stackTrace = "";
        public enum LogsType { LogToBase, ThrowOut }

        /// <summary>
        /// Static, so one setting is shared by every Logs instance.
        /// </summary>
        public static LogsType LoggingType = LogsType.LogToBase;

        [PropertyMap(IsKeyColumn=true)]
        public long ID { get; set; }

        public long UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }
        

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public string StackTrace
        {
            get { return _stackTrace; }
            set { _stackTrace = value; }
        }

        public Logs()
        {
        }

        public Logs(long userId, string message)
        {
            UserId = userId;
            Message = message;
        }

        public Logs(long userId, string message, string stackTrace)
        {
            UserId = userId;
            Message = message;
            StackTrace = stackTrace;
        }

        public Dictionary<long, Logs> GetLogsByUser(long userId)
        {
            return KORM.ORM.Core.GetNewDictionary<long, Logs>(KORM.ORM.ObjectFactory.GetIndexedObjects(string.Format("select * from logs where UserId = {0}", userId), "ID", typeof(Logs)));
        }

        public Dictionary<long, Logs> FindInLogs(string StrToFind)
        {
            // Single quotes are doubled so the search text stays inside the SQL literal. A null or
            // empty search gives LIKE '%%', which matches every row with a non-null message.
            return KORM.ORM.Core.GetNewDictionary<long, Logs>(KORM.ORM.ObjectFactory.GetIndexedObjects(string.Format("select * from logs where Message LIKE '%{0}%'", (StrToFind ?? "").Replace("'", "''")), "ID", typeof(Logs)));
        }

        public Dictionary<long, Logs> FindInLogs(string StrToFind, long userId)
        {
            return KORM.ORM.Core.GetNewDictionary<long, Logs>(KORM.ORM.ObjectFactory.GetIndexedObjects(string.Format("select * from logs where UserId = {0} and Message LIKE '%{1}%'", userId, (StrToFind ?? "").Replace("'", "''")), "ID", typeof(Logs)));
        }
    }
}
