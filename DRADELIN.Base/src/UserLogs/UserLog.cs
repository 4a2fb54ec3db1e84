/*
 * Represents one user-activity journal entry by reusing a generic task record. Most log properties
 * are thin accessors over inherited task fields (start time, owner, title, result comment and the
 * numeric object slots). IP address, before and after values, stack trace, event type and the
 * importance flag live in their own properties. Those extra properties are read from a data reader
 * on load and added as SQL parameters on insert and update through the three override hooks.
 * GetTableName ties the record to the table name held by UserLogItemsFactory.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.UserLogs
{
    public class UserLog : SmartTask, IBaseObject, IBaseObject<long>, IUpdateable
    {
        /// <summary>
        /// These start as empty strings rather than null, so an entry created without them still
        /// passes a string to the insert and update parameters.
        /// </summary>
        public string IpAddress { get; set; } = "";
        public string BeforeValue { get; set; } = "";
        public string AfterValue { get; set; } = "";
        public string StackTrace { get; set; } = "";
        public UserLog()
        {}

        public UserLog(long id) : base(id)
        { }

        public UserLog(long id, IDbTransaction transaction) : base(id, transaction)
        { }

        public UserLog(OBBELOR.Libs.Services.Tasks.Task task) : base(task)
        { }

        public DateTime ActionTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public long UserId
        {
            get { return _ownerId; }
            set { _ownerId = value; }
        }

        public string UserName
        {
            get { return _ownerTitle; }
            set { _ownerTitle = value; }
        }

        /// <summary>
        /// Stored as an int in the inherited second object slot; the factory filters object types
        /// on column objectid_2, and ActionType below likewise on objectid_3.
        /// </summary>
        public BaseObjectTypes ObjectType
        {
            get { return (BaseObjectTypes)_object2; }
            set { _object2 = (int)value; }
        }

        public long ObjectCode
        {
            get { return _object1; }
            set { _object1 = value; }
        }

        public string ObjectName
        {
            get { return _title; }
            set { _title = value; }
        }

        public UserActionType ActionType
        {
            get { return  (UserActionType)_object3; }
            set { _object3 = (int)value; }
        }

        public string ActionDescription
        {
            get { return _resultComment; }
            set { _resultComment = value; }
        }

        public UserEventTypes EventType { get; set; }
        
        public bool IsImportantChange { get; set; }

        public long BaseObjectId => Id;

        public DateTime BaseObjectDate => CreationTime;

        public BaseObjectTypes BaseObjectType => BaseObjectTypes.UserLog;

        public string BaseObjectName => $"Запись журнала №{Id}";

        /// <summary>
        /// The transaction is cast to SqlTransaction inside the wrapped call, so another
        /// IDbTransaction implementation fails there; the bool returned is what TryCallDefault
        /// reports, and its out value is discarded.
        /// </summary>
        public bool Update(IDbTransaction transaction = null)
        {
            return DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() => { base.UpdateTask((SqlTransaction)transaction); }, out _);
        }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);
            IpAddress = reader["ip"].ToString();
            BeforeValue = reader["beforeValue"].ToString();
            AfterValue = reader["afterValue"].ToString();
            StackTrace = reader["StackTrace"].ToString();
            // EventType and IsImportantChange go through Convert, so these columns must hold
            // values convertible to int and bool, unlike the string columns above, which are read
            // with ToString.
            EventType = (UserEventTypes)Convert.ToInt32(reader["EventType"]);
            IsImportantChange = Convert.ToBoolean(reader["IsImportantChange"]);
        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@ip", IpAddress);
            cmd.Parameters.AddWithValue("@beforeValue", BeforeValue);
            cmd.Parameters.AddWithValue("@afterValue", AfterValue);
            cmd.Parameters.AddWithValue("@StackTrace", StackTrace);
            cmd.Parameters.AddWithValue("@EventType", (int)EventType);
            // The flag is sent as 0 or 1; this parameter list must stay identical to the one in
            // UpdateAdditionalFields.
            cmd.Parameters.AddWithValue("@IsImportantChange", Convert.ToInt32(IsImportantChange));
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@ip", IpAddress);
            cmd.Parameters.AddWithValue("@beforeValue", BeforeValue);
            cmd.Parameters.AddWithValue("@afterValue", AfterValue);
            cmd.Parameters.AddWithValue("@StackTrace", StackTrace);
            cmd.Parameters.AddWithValue("@EventType", (int)EventType);
            cmd.Parameters.AddWithValue("@IsImportantChange", Convert.ToInt32(IsImportantChange));
        }

        protected override string GetTableName()
        {
            return UserLogItemsFactory.TableName;
        }
    }
}
