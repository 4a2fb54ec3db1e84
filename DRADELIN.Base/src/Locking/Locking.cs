/*
 * Represents one row of the Locking table: which object is locked (its type, code and name), which
 * user holds the lock and when it was taken. Each stored value sits behind a property whose setter
 * also raises a matching Changed flag, and the TaskProperty attribute names that flag, a property
 * group and a default for the VerySmartTask base. Typed properties convert between the stored
 * short and long fields and enum values or loaded objects, querying on demand rather than caching.
 */
using System;
using System.Data;
using OBBELOR.Libs;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Requests;

namespace DRADELIN.Base.Locking
{
    // Блокировка
    public class Locking : VerySmartTask<long>
    {
        /// <summary>
        /// Shared with GetTableName and LockingItemsFactory.TableName, so the record and its
        /// factory address the same table.
        /// </summary>
        public const string TableName = "Locking";

        private const string BindingPg = "Binding";
        private const string CorePg = "Core";

        /// <summary>
        /// Sentinels for an empty lock: -1 for the type, object code and user code, and empty
        /// strings for the names; new instances start with these values.
        /// </summary>
        private const short LockedObjectTypeShDefaultValue = -1;
        private const long LockedObjectCodeDefaultValue = -1L;
        private const string LockedObjectNameDefaultValue = "";
        private const long UserCodeDefaultValue = -1L;
        private const string UserNameDefaultValue = "";

        private static readonly DateTime CreatedDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        // Тип объекта, который был заблокирован
        public BaseObjectTypes LockedObjectType
        {
            // Casts the stored short directly, so -1 or any number without a BaseObjectTypes
            // member comes back as an unnamed enum value instead of failing. The setter writes
            // through LockedObjectTypeSh, so its Changed flag is raised as well.
            get { return (BaseObjectTypes)LockedObjectTypeSh; }
            set { LockedObjectTypeSh = (short)value; }
        }

        public IBaseObject GetLockedObject(IDbTransaction transaction = null)
        {
            // Looks the object up by the stored type and code on every call; nothing is cached.
            // Pass a transaction to read inside one that is already open.
            return BaseObjectHelper.GetById(LockedObjectType, LockedObjectCode, transaction);
        }

        public IBaseObject LockedObject
        {
            // Always reads without a transaction, so inside an open transaction call
            // GetLockedObject with it instead.
            get { return GetLockedObject(); }
            set
            {
                // Null clears the binding to type None, code -1 and an empty name; either branch
                // writes all three properties, so all three Changed flags end up true.
                if (value == null)
                {
                    LockedObjectType = BaseObjectTypes.None;
                    LockedObjectCode = LockedObjectCodeDefaultValue;
                    LockedObjectName = LockedObjectNameDefaultValue;
                }
                else
                {
                    LockedObjectType = value.BaseObjectType;
                    LockedObjectCode = value.BaseObjectId;
                    LockedObjectName = value.BaseObjectName;
                }
            }
        }

        public bool IsRequest
        {
            get { return BaseObjectTypes.Request == LockedObjectType; }
        }

        public Request Request
        {
            get
            {
                // Returns null unless the lock is on a request with a code of 0 or more; otherwise
                // a new factory query runs on every read, e.g. a Request lock with code 42 loads
                // request 42 each time.
                if (!IsRequest || 0 > LockedObjectCode)
                    return null;

                return new RequestItemsFactory().GetById(LockedObjectCode);
            }
        }

        // Дата время захвата блокировки
        public DateTime LockDateTime
        {
            get { return LockDateTimeDt; }
            set { LockDateTimeDt = value; }
        }

        protected override string GetTableName()
        {
            return TableName;
        }

        #region LockedObjectTypeSh

        /// <summary>
        /// Each setter below sets its Changed flag to true even when the new value equals the old
        /// one; nothing in this class resets the flags.
        /// </summary>
        public bool LockedObjectTypeShChanged { get; set; }

        private short _lockedObjectTypeSh = LockedObjectTypeShDefaultValue;

        /// <summary>
        /// Тип объекта, который был заблокирован
        /// </summary>
        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = LockedObjectTypeShDefaultValue, IsChangedName = "LockedObjectTypeShChanged")]
        public short LockedObjectTypeSh
        {
            get { return _lockedObjectTypeSh; }
            set { _lockedObjectTypeSh = value; LockedObjectTypeShChanged = true; }
        }

        #endregion

        #region LockedObjectCode

        public bool LockedObjectCodeChanged { get; set; }

        private long _lockedObjectCode = LockedObjectCodeDefaultValue;

        /// <summary>
        /// Код объекта, который был заблокирован
        /// </summary>
        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = LockedObjectCodeDefaultValue, IsChangedName = "LockedObjectCodeChanged")]
        public long LockedObjectCode
        {
            get { return _lockedObjectCode; }
            set { _lockedObjectCode = value; LockedObjectCodeChanged = true; }
        }

        #endregion

        #region LockedObjectName

        public bool LockedObjectNameChanged { get; set; }

        private string _lockedObjectName = LockedObjectNameDefaultValue;

        /// <summary>
        /// Имя объекта, который был заблокирован
        /// </summary>
        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = LockedObjectNameDefaultValue, IsChangedName = "LockedObjectNameChanged")]
        public string LockedObjectName
        {
            get { return _lockedObjectName; }
            set { _lockedObjectName = value; LockedObjectNameChanged = true; }
        }

        #endregion

        #region UserCode

        public bool UserCodeChanged { get; set; }

        private long _userCode = UserCodeDefaultValue;

        /// <summary>
        /// Код пользователя, который заблокировал объект
        /// </summary>
        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = UserCodeDefaultValue, IsChangedName = "UserCodeChanged")]
        public long UserCode
        {
            get { return _userCode; }
            set { _userCode = value; UserCodeChanged = true; }
        }

        #endregion

        #region UserName

        public bool UserNameChanged { get; set; }

        private string _userName = UserNameDefaultValue;

        /// <summary>
        /// Имя пользователя, который заблокировал объект
        /// </summary>
        [TaskProperty(PropertyGroup = BindingPg, DefaultValue = UserNameDefaultValue, IsChangedName = "UserNameChanged")]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; UserNameChanged = true; }
        }

        #endregion

        #region LockDateTimeDt

        public bool LockDateTimeDtChanged { get; set; }

        /// <summary>
        /// Starts at DateTime2.MinSystemDate, taken from CreatedDateTimeDtDefaultValue.
        /// </summary>
        private DateTime _lockDateTimeDt = CreatedDateTimeDtDefaultValue;

        /// <summary>
        /// Дата время захвата блокировки
        /// </summary>
        [TaskProperty(PropertyGroup = CorePg, DefaultValue = true, IsChangedName = "LockDateTimeDtChanged")]
        public DateTime LockDateTimeDt
        {
            get { return _lockDateTimeDt; }
            set { _lockDateTimeDt = value; LockDateTimeDtChanged = true; }
        }
        #endregion
    }
}
