/*
 * Defines a persisted task record whose stored columns are plain strings, longs, doubles and
 * DateTimes, each with a backing field, a public "Changed" flag and a TaskProperty attribute that
 * names that flag and assigns a property group. Typed properties sit on top of these columns and
 * translate them into enums, users, JSON lists, cached objects and nullable dates that use
 * sentinel values. The lifecycle overrides PreAdd, PostAdd, PreUpdate, PostUpdate and PostLoad
 * keep OldStatus in step with the saved status. PreUpdate compares OldStatus with Status to stamp
 * start and finish times, add up time spent in progress and recompute the deadline. Overdue checks
 * either run inline against DateTime.UtcNow or pass the same five inputs to
 * BuisnessTasksHelper.GetOverdueStatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.BusinessTasks.View;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.Marker.Attributes;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Events;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Users;
using DRADELIN.Users.InterOp;
using Json = Newtonsoft.Json.JsonConvert;

namespace DRADELIN.Base.BusinessTasks
{
    /// <summary>
    /// ЗАДАЧА (версия 2.0) (!!!ВАЖНО: в BusinessTaskStatuses состояния расположены НЕ по порядку!!!).
    /// </summary>
    [Table(TableName)]
    public class BusinessTask: VerySmartTask<long>, IBaseObject, IFlags
    {
        #region Protected fields
        /// <summary>
        /// Флаги (ленивый кеш).
        /// </summary>
        protected List<FlagInfo> _flags;

        /// <summary>
        /// Кеш _primaryDictValue.
        /// </summary>
        protected DictValueStatic _primaryDictValue;

        /// <summary>
        /// Кеш _secondaryDictValue.
        /// </summary>
        protected DictValueStatic _secondaryDictValue;
        #endregion

        #region Constructors

        /// <summary>
        /// Конст-тор.
        /// </summary>
        public BusinessTask()
        {
            // Field initializers run before this body, so Status here is the cast of
            // TaskStatusLongDefaultValue (0). OldStatus therefore starts at that value. Any later
            // change to Status before the first update shows up as a transition in PreUpdate,
            // unless PostLoad or PostAdd has synced OldStatus first.
            OldStatus = Status;
        }

        #endregion

        #region Public consts

        /// <summary>
        /// Имя таблицы.
        /// </summary>
        public const string TableName = "BusinessTask";

        /// <summary>
        /// ОСНОВНЫЕ.
        /// </summary>
        private const string CorePg = "Core";

        /// <summary>
        /// СВЯЗИ.
        /// </summary>
        private const string BindingPg = "Binding";

        /// <summary>
        /// ДАННЫЕ.
        /// </summary>
        private const string DataPg = "Data";

        /// <summary>
        /// ОПИСАНИЕ.
        /// </summary>
        private const string MetaPg = "Meta";

        /// <summary>
        /// РЕДЮДАНТНОСТЬ.
        /// </summary>
        private const string RedundancyPg = "Redundancy";

        /// <summary>
        /// TaskName.
        /// </summary>
        private const string TaskNameDefaultValue = "";

        /// <summary>
        /// TaskTypeCode.
        /// </summary>
        private const string TaskTypeCodeDefaultValue = "";

        /// <summary>
        /// TaskTypeName.
        /// </summary>
        private const string TaskTypeNameDefaultValue = "";

        /// <summary>
        /// CommonDescription.
        /// </summary>
        private const string CommonDescriptionDefaultValue = "";

        /// <summary>
        /// TaskStatusLong.
        /// </summary>
        private const long TaskStatusLongDefaultValue = 0;

        /// <summary>
        /// CompletionStatusLong.
        /// </summary>
        private const long CompletionStatusLongDefaultValue = 0;

        /// <summary>
        /// CompletionDescription.
        /// </summary>
        private const string CompletionDescriptionDefaultValue = "";

        /// <summary>
        /// AuthorCode.
        /// </summary>
        private const long AuthorCodeDefaultValue = -1;

        /// <summary>
        /// AuthorName.
        /// </summary>
        private const string AuthorNameDefaultValue = "";

        /// <summary>
        /// TargetUserCodesString.
        /// </summary>
        private const string TargetUserCodesStringDefaultValue = "";

        /// <summary>
        /// TargetRoleCodesString.
        /// </summary>
        private const string TargetRoleCodesStringDefaultValue = "";

        /// <summary>
        /// TargetBranchCodesString.
        /// </summary>
        private const string TargetBranchCodesStringDefaultValue = "";

        /// <summary>
        /// ExecutorCode.
        /// </summary>
        private const long ExecutorCodeDefaultValue = -1;

        /// <summary>
        /// ExecutorName.
        /// </summary>
        private const string ExecutorNameDefaultValue = "";

        /// <summary>
        /// ExecutionTimeDb.
        /// </summary>
        private const double ExecutionTimeDbDefaultValue = 0;

        /// <summary>
        /// FlagsString.
        /// </summary>
        private const string FlagsStringDefaultValue = "";

        /// <summary>
        /// PrimaryObjectTypeLong.
        /// </summary>
        private const long PrimaryObjectTypeLongDefaultValue = 0;

        /// <summary>
        /// PrimaryObjectCode.
        /// </summary>
        private const long PrimaryObjectCodeDefaultValue = -1;

        /// <summary>
        /// PrimaryObjectName.
        /// </summary>
        private const string PrimaryObjectNameDefaultValue = "";

        /// <summary>
        /// SecondaryObjectTypeLong.
        /// </summary>
        private const long SecondaryObjectTypeLongDefaultValue = 0;

        /// <summary>
        /// SecondaryObjectCode.
        /// </summary>
        private const long SecondaryObjectCodeDefaultValue = -1;

        /// <summary>
        /// SecondaryObjectName.
        /// </summary>
        private const string SecondaryObjectNameDefaultValue = "";

        /// <summary>
        /// PrimaryDictValueString.
        /// </summary>
        private const string PrimaryDictValueStringDefaultValue = "";

        /// <summary>
        /// SecondaryDictValueString.
        /// </summary>
        private const string SecondaryDictValueStringDefaultValue = "";

        /// <summary>
        /// ExistStartDeadline.
        /// </summary>
        private const bool ExistStartDeadlineDefaultValue = false;

        /// <summary>
        /// ChangeTimeManually.
        /// </summary>
        private const bool ChangeTimeManuallyDefaultValue = false;
        #endregion

        #region Public non-hidden Properties

        /// <summary>
        /// Предыдущий статус задачи.
        /// </summary>
        public BusinessTaskStatuses OldStatus { get; set; }

        /// <summary>
        /// Статус задачи.
        /// </summary>
        public BusinessTaskStatuses Status
        {
            // A plain cast of the stored long with no range check, so an unknown stored number
            // becomes an enum value with no name. Comparisons such as Status > New elsewhere in
            // this class compare these numbers, not a workflow order.
            get { return (BusinessTaskStatuses)TaskStatusLong; }
            set { TaskStatusLong = (long)value; }
        }

        /// <summary>
        /// Статус завершения задачи.
        /// </summary>
        public BusinessTaskCompletionStatuses CompletionStatus
        {
            // A plain cast of CompletionStatusLong, like Status. Nothing in this class reads
            // CompletionStatus when deciding timing or deadlines.
            get { return (BusinessTaskCompletionStatuses)CompletionStatusLong; }
            set { CompletionStatusLong = (long)value; }
        }

        /// <summary>
        /// Автор. 
        /// </summary>
        public User Author
        {
            // Nothing is cached, so every read asks UserItemsFactory for AuthorCode. The code is
            // -1 when no author was ever set.
            get { return UserItemsFactory.Instance.GetUser(AuthorCode); }
            set
            {
                // A null user resets both columns to their defaults (-1 and ""). The code and the
                // display name are always written together, so AuthorName holds the FIO captured
                // at assignment time and does not follow later changes to the user.
                AuthorCode = value?.ID ?? -1;
                AuthorName = value?.FIO ?? "";
            }
        }

        /// <summary>
        /// Список ролей, соответствующих назначенным пользователям.
        /// </summary>
        public List<string> TargetRoles
        {
            get
            {
                // Each read deserializes the JSON string into a fresh list. Adding to the returned
                // list therefore changes nothing stored; change the list and assign it back
                // through the setter. When deserialization yields null, the result is an empty
                // list.
                return TargetRoleCodesString?.Deserialize<List<string>>() ?? new List<string>();
            }
            set
            {
                // Assigning null stores "". Any other list is serialized, and writing
                // TargetRoleCodesString through its own setter marks that column as changed.
                TargetRoleCodesString = value?.Serialize() ?? "";
            }
        }

        /// <summary>
        /// Список ЗВК назначенных, не назначенных на конкретную роль, пользователей.
        /// </summary>
        public List<long> TargetUserCodes
        {
            get
            {
                // This works like TargetRoles, but the JSON holds user IDs as longs. The list is
                // re-read on every access, so in CanUserBecomeExecutor it is deserialized up to
                // twice.
                return TargetUserCodesString?.Deserialize<List<long>>() ?? new List<long>();
            }
            set
            {
                TargetUserCodesString = value?.Serialize() ?? "";
            }
        }

        /// <summary>
        /// Список филиалов, назначенных пользователей.
        /// </summary>
        public List<long> TargetBranchCodes
        {
            get
            {
                // Branch codes are deserialized anew on each access, in the same way.
                // CanUserBecomeExecutor reads this twice, once for Count and once for Contains.
                return TargetBranchCodesString?.Deserialize<List<long>>() ?? new List<long>();
            }
            set
            {
                TargetBranchCodesString = value?.Serialize() ?? "";
            }
        }

        /// <summary>
        /// Исполнитель.
        /// </summary>
        public User Executor
        {
            get { return UserItemsFactory.Instance.GetUser(ExecutorCode); }
            set
            {
                // This mirrors Author. A null executor restores -1 and "", and
                // CanUserBecomeExecutor treats any ExecutorCode above zero as an assigned
                // executor.
                ExecutorCode = value?.ID ?? -1;
                ExecutorName = value?.FIO ?? "";
            }
        }

        /// <summary>
        /// Дата создания.
        /// </summary>
        public DateTime? CreationDateTime
        {
            // DateTime2.MinSystemDate serves as the "not set" sentinel. Any stored value at or
            // before it reads back as null, and assigning null stores it. A round trip of null
            // therefore survives saving even though the column itself is not nullable.
            get { return CreationDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?) null : CreationDateTimeDt; }
            set
            {
                CreationDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Срок выполнения.
        /// </summary>
        public DateTime? ExpectedСompletionDateTime
        {
            // Same sentinel scheme as CreationDateTime. SetDeadlineTime and IsOverdueFinish treat
            // a null due date as "no completion deadline".
            get { return ExpectedСompletionDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?) null : ExpectedСompletionDateTimeDt; }
            set
            {
                ExpectedСompletionDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Дата последнего изменения.
        /// </summary>
        public DateTime? UpdationDateTime
        {
            // In this class UpdationDateTime is stamped by PreAdd and, in PreUpdate, only when the
            // status changes. That makes it the moment of the last status transition, and
            // PreUpdate uses it to measure time spent in progress.
            get { return UpdationDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?) null : UpdationDateTimeDt; }
            set
            {
                UpdationDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Дата начала активности.
        /// </summary>
        public DateTime? AvaliabilityDateTime
        {
            // Same sentinel scheme. This date only counts toward the start deadline and overdue
            // checks when ExistStartDeadline is true.
            get { return AvaliabilityDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?) null : AvaliabilityDateTimeDt; }
            set
            {
                AvaliabilityDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Дата начала выполнения.
        /// </summary>
        public DateTime? StartDateTime
        {
            // PreUpdate sets this on the first New→InProgress transition when it is still null.
            // Returning to InProgress later keeps the original start.
            get { return StartDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?) null : StartDateTimeDt; }
            set
            {
                StartDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Дата конца выполнения
        /// </summary>
        public DateTime? FinishDateTime
        {
            get { return FinishDateTimeDt <= DateTime2.MinSystemDate ? (DateTime?) null : FinishDateTimeDt; }
            set
            {
                // PreUpdate assigns DateTime2.MinSystemDate through this setter to clear the
                // finish. That stores the sentinel, so the property then reads back as null.
                FinishDateTimeDt = value ?? DateTime2.MinSystemDate;
            }
        }

        /// <summary>
        /// Общее время.
        /// </summary>
        public TimeSpan? TotalTime
        {
            get
            {
                // The result is wall-clock time from first start to finish, including any pauses.
                // It differs from ExecutionTime, which only adds up intervals spent InProgress.
                // For example, a start at 10:00 and a finish at 12:30 gives 2.5 hours here, even
                // if the task was paused for an hour. The result is null if either date is unset.
                DateTime? start = StartDateTime;
                DateTime? finish = FinishDateTime;
                return start.HasValue && finish.HasValue ? finish.Value - start.Value : (TimeSpan?)null;
            }
        }

        /// <summary>
        /// Время выполнения.
        /// </summary>
        public TimeSpan ExecutionTime
        {
            get
            {
                // The column stores seconds as a double. A stored 5400 reads as 1 hour 30 minutes,
                // and assigning a TimeSpan of 45 minutes stores 2700.
                return TimeSpan.FromSeconds(ExecutionTimeDb);
            }
            set
            {
                ExecutionTimeDb = value.TotalSeconds;
            }
        }

        /// <summary>
        /// Флаги.
        /// </summary>
        public IEnumerable<FlagInfo> Flags
        {
            // This is a lazy cache. The first read deserializes FlagsString into _flags and later
            // reads return that list. Assigning FlagsString directly afterwards does not refresh
            // _flags; only the Flags setter updates both.
            get { return _flags ?? (_flags = FlagsString.Deserialize<List<FlagInfo>>() ?? new List<FlagInfo>()); }
            set
            {
                // The setter copies the sequence into a list and serializes it with JsonConvert. A
                // null value clears the cache and stores "", so the next read deserializes again.
                _flags = value?.ToList();
                FlagsString = _flags != null ? JsonConvert.SerializeObject(_flags) : "";
            }
        }

        /// <summary>
        /// Прокси объекта.
        /// </summary>
        public BaseObjectProxy BaseObject
        {
            // A new proxy is built on each read from the inherited BaseObjectId and from
            // BaseObjectType and BaseObjectName as overridden below.
            get { return new BaseObjectProxy(BaseObjectId, BaseObjectType, BaseObjectName); }
        }
        #endregion

        #region Public hidden consts

        /// <summary>
        /// Неустановленное значение для CreationDateTimeDtDefaultValue.
        /// </summary>
        private static readonly DateTime CreationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// Неустановленное значение для ExpectedСompletionDateTimeDtDefaultValue.
        /// </summary>
        private static readonly DateTime ExpectedСompletionDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// Неустановленное значение для UpdationDateTimeDtDefaultValue.
        /// </summary>
        private static readonly DateTime UpdationDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// Неустановленное значение для AvaliabilityDateTimeDtDefaultValue.
        /// </summary>
        private static readonly DateTime AvaliabilityDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// Неустановленное значение для StartDateTimeDtDefaultValue.
        /// </summary>
        private static readonly DateTime StartDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// Неустановленное значение для FinishDateTimeDtDefaultValue.
        /// </summary>
        private static readonly DateTime FinishDateTimeDtDefaultValue = DateTime2.MinSystemDate;

        /// <summary>
        /// Неустановленное значение для DeadlineDateTimeDtDefaultValue.
        /// </summary>
        private static readonly DateTime DeadlineDateTimeDtDefaultValue = DateTime2.MaxSystemDate;
        #endregion

        #region Public hidden Properties
        /// <summary>
        /// PrimaryObjectType.
        /// </summary>
        public BaseObjectTypes PrimaryObjectType
        {
            // The type number is cast without checks. Together with PrimaryObjectCode it
            // identifies the linked object for BaseObjectHelper.GetById.
            get { return (BaseObjectTypes)PrimaryObjectTypeLong; }
            set { PrimaryObjectTypeLong = (long)value; }
        }

        /// <summary>
        /// PrimaryObject.
        /// </summary>
        public IBaseObject PrimaryObject
        {
            get { return GetPrimaryObject(); }
            set
            {
                // Type, code and name are written together, and null resets them to None, -1 and
                // "". The name is a snapshot taken from BaseObjectName at assignment time.
                PrimaryObjectType = value != null ? value.BaseObjectType : BaseObjectTypes.None;
                PrimaryObjectCode = value != null ? value.BaseObjectId : -1L;
                PrimaryObjectName = value?.BaseObjectName ?? "";
            }
        }

        /// <summary>
        /// Возвращает PrimaryObject.
        /// </summary>
        /// <param name="transaction">Транзакция.</param>
        public IBaseObject GetPrimaryObject(IDbTransaction transaction = null)
        {
            // Resolves the link each time it is called, with no caching. The PrimaryObject getter
            // calls this without a transaction; pass one explicitly to read inside an open
            // transaction.
            return BaseObjectHelper.GetById(PrimaryObjectType, PrimaryObjectCode, transaction);
        }

        /// <summary>
        /// SecondaryObjectType.
        /// </summary>
        public BaseObjectTypes SecondaryObjectType
        {
            get { return (BaseObjectTypes)SecondaryObjectTypeLong; }
            set { SecondaryObjectTypeLong = (long)value; }
        }

        /// <summary>
        /// SecondaryObject.
        /// </summary>
        public IBaseObject SecondaryObject
        {
            get { return GetSecondaryObject(); }
            set
            {
                // This mirrors PrimaryObject for the second link and writes the three Secondary
                // columns with the same null defaults.
                SecondaryObjectType = value != null ? value.BaseObjectType : BaseObjectTypes.None;
                SecondaryObjectCode = value != null ? value.BaseObjectId : -1L;
                SecondaryObjectName = value?.BaseObjectName ?? "";
            }
        }

        /// <summary>
        /// Возвращает SecondaryObject.
        /// </summary>
        /// <param name="transaction">Транзакция.</param>
        public IBaseObject GetSecondaryObject(IDbTransaction transaction = null)
        {
            // The same lookup as GetPrimaryObject, using the Secondary type and code. Nothing is
            // cached.
            return BaseObjectHelper.GetById(SecondaryObjectType, SecondaryObjectCode, transaction);
        }

        /// <summary>
        /// Словарное значение для PrimaryObject
        /// </summary>
        public DictValueStatic PrimaryDictValue
        {
            // A lazy cache like Flags, except that only a non-null result is kept. When the string
            // deserializes to null, every read tries again. Assigning PrimaryDictValueString
            // directly does not reset an already cached value.
            get { return _primaryDictValue ?? (_primaryDictValue = PrimaryDictValueString.Deserialize<DictValueStatic>() ?? null); }
            set
            {
                _primaryDictValue = value;
                // Json is the alias for Newtonsoft's JsonConvert declared in the usings. A null
                // value stores "".
                PrimaryDictValueString = _primaryDictValue != null ? Json.SerializeObject(_primaryDictValue) : "";
            }
        }

        /// <summary>
        /// Словарное значение для SecondaryObject.
        /// </summary>
        public DictValueStatic SecondaryDictValue
        {
            // Same caching rules as PrimaryDictValue, backed by SecondaryDictValueString.
            get { return _secondaryDictValue ?? (_secondaryDictValue = SecondaryDictValueString.Deserialize<DictValueStatic>() ?? null); }
            set
            {
                _secondaryDictValue = value;
                SecondaryDictValueString = _secondaryDictValue != null ? Json.SerializeObject(_secondaryDictValue) : "";
            }
        }

        /// <summary>
        /// Отображаемое значение просроченности.
        /// </summary>
        public string DeadlineStatusString
        {
            // The availability date is passed only when ExistStartDeadline is true, otherwise
            // null. DeadlineStatusString, IsOverdue and ExpirationStatus each call the helper
            // separately with the same inputs and take Item2, Item1 and Item4 respectively.
            get { return BuisnessTasksHelper.GetOverdueStatus(Status, ExistStartDeadline ? AvaliabilityDateTime : null, ExpectedСompletionDateTime, StartDateTime, FinishDateTime).Item2; }
        }

        /// <summary>
        /// Тип объекта.
        /// </summary>
        public override BaseObjectTypes BaseObjectType
        {
            // A fixed type tag, so proxies and BaseObjectHelper lookups treat every instance as a
            // BusinessTask.
            get { return BaseObjectTypes.BusinessTask; }
        }

        /// <summary>
        /// Имя объекта.
        /// </summary>
        public override string BaseObjectName
        {
            // Returns "" when TaskName is null, so the proxy and any snapshot copies never get a
            // null name.
            get { return TaskName ?? ""; }
        }
        #endregion

        #region Public hidden methods

        /// <summary>
        /// Сохраняет задачу в БД.
        /// </summary>
        /// <param name="transaction">Транзакция.</param>
        /// <param name="operationLog">Лог (если потребуется.).</param>
        /// <returns></returns>
        public bool Update(IDbTransaction transaction = null, StringBuilder operationLog = null)
        {
            // Saving delegates to a new BusinessTaskItemsFactory and returns its TryModifyOrAdd
            // result.
            return new BusinessTaskItemsFactory().TryModifyOrAdd(this, transaction);
        }

        /// <summary>
        /// Текущий пользователь может стать исполнителем задачи.
        /// </summary>
        /// <param name="user">Пользователь.</param>
        /// <returns></returns>
        public bool CanUserBecomeExecutor(User user)
        {
            // An executor code above zero means someone already took the task. Only tasks in New
            // status can be claimed.
            if (ExecutorCode > 0 || Status != BusinessTaskStatuses.New)
                return false;

            var result = true;
            // The branch filter applies only when branches are listed: the user's default filial
            // must then be one of them. A user who fails it is rejected before roles or user codes
            // are checked.
            if (TargetBranchCodes.Count > 0)
            {
                result = false;
                var filialId = user.GetDefaultFilial();
                result = TargetBranchCodes.Contains(filialId);
            }

            if (!result) return false;
            // When roles are listed, matching any one of them is enough. TargetUserCodes is then
            // not consulted at all, so a role match admits a user who is absent from that list.
            if (0 < TargetRoles.Count)
            {
                var roles = user.GetUserRoleIds().ToList();
                return TargetRoles.Any(target => roles.Any(id => id == target));
            }

            // With no roles, an empty user list admits everyone who passed the branch filter.
            // Otherwise the user's ID must be listed. For example, with branches [5], no roles and
            // users [12, 40], a user in filial 5 with ID 40 qualifies, but ID 7 does not.
            if (TargetUserCodes.Count == 0) return true;
            return TargetUserCodes.Contains(user.ID);
        }

        /// <summary>
        /// Просрочена.
        /// </summary>
        public bool IsOverdue
        {
            // Item1 of the helper's tuple. The inputs are identical to those of
            // DeadlineStatusString, so both always describe the same evaluation moment only if
            // they are read at the same instant.
            get { return BuisnessTasksHelper.GetOverdueStatus(Status, ExistStartDeadline ? AvaliabilityDateTime : null, ExpectedСompletionDateTime, StartDateTime, FinishDateTime).Item1; }
        }

        /// <summary>
        /// Статус просроченности.
        /// </summary>
        public ExpirationStatus ExpirationStatus
        { 
            // Item4 of the same helper tuple, computed through a separate call.
            get { return BuisnessTasksHelper.GetOverdueStatus(Status, ExistStartDeadline ? AvaliabilityDateTime : null, ExpectedСompletionDateTime, StartDateTime, FinishDateTime).Item4; }
        }
        #endregion

        #region Public hidden calculated Properties

        /// <summary>
        /// Просрочено начало выполнения.
        /// </summary>
        public bool IsOverdueStart
        {
            // True only when the status number is above New, a start deadline is enabled and an
            // availability date exists. The task must also be either not started with the
            // availability already past UtcNow, or started after the availability date. For
            // example, availability 09:00 with a start at 09:40 is overdue, and so is availability
            // 09:00 with no start when it is now 10:00.
            get
            {
                // ReSharper disable once PossibleInvalidOperationException
                return Status > BusinessTaskStatuses.New && ExistStartDeadline && (AvaliabilityDateTime != null && (StartDateTime == null && AvaliabilityDateTime.Value < DateTime.UtcNow || StartDateTime != null && AvaliabilityDateTime != null && StartDateTime.Value > AvaliabilityDateTime.Value));
            }
        }

        /// <summary>
        /// Просрочено начало выполнения на сколько.
        /// </summary>
        public TimeSpan? OverdueStartTimeSpan
        {
            get
            {
                if (!IsOverdueStart) return null;
                // Each case yields a positive span. If the task has not started, the span is the
                // time elapsed since availability, so availability 09:00 and now 11:15 give 2h15m.
                // If it has started, the span is the start minus availability, so 09:00 and 09:40
                // give 40 minutes. Non-overdue tasks return null.
                var start = StartDateTime;
                if (!start.HasValue)
                {
                    var now = DateTime.UtcNow;
                    var end = AvaliabilityDateTime;
                    return !end.HasValue ? (TimeSpan?)null : (now - end.Value);
                }
                
                // ReSharper disable once PossibleInvalidOperationException
                return start.HasValue && AvaliabilityDateTime.HasValue ? start.Value - AvaliabilityDateTime.Value : (TimeSpan?)null;
            }
        }

        /// <summary>
        /// Просрочена выполнение.
        /// </summary>
        public bool IsOverdueFinish
        {
            get
            {
                // The same shape as IsOverdueStart, but checked against the expected completion
                // date and the finish date. It has no ExistStartDeadline condition: any task above
                // New with a due date can be overdue here.
                return Status > BusinessTaskStatuses.New  && (ExpectedСompletionDateTime != null && (FinishDateTime == null && ExpectedСompletionDateTime.Value < DateTime.UtcNow || FinishDateTime != null && ExpectedСompletionDateTime != null && FinishDateTime.Value > ExpectedСompletionDateTime.Value));
            }
        }

        /// <summary>
        /// Просрочена выполнение на сколько.
        /// </summary>
        public TimeSpan? OverdueFinishTimeSpan
        {
            get
            {
                // Unfinished tasks measure UtcNow minus the due date, and finished ones measure
                // finish minus due. For example, due 18:00 and finished 19:30 gives 1h30m. Null
                // means the task is not overdue.
                if (!IsOverdueFinish) return null;
                var start = FinishDateTime;
                if (!start.HasValue)
                {
                    var now = DateTime.UtcNow;
                    var end = ExpectedСompletionDateTime;
                    return !end.HasValue ? (TimeSpan?)null : (now - end.Value);
                }

                // ReSharper disable once PossibleInvalidOperationException
                return start.HasValue && ExpectedСompletionDateTime.HasValue ? start.Value - ExpectedСompletionDateTime.Value : (TimeSpan?)null;
            }
        }
        #endregion

        #region Hidden no-mapped Properties

        /// <summary>
        /// Расчетная дата начала исполнения.
        /// </summary>
        public DateTime? DeadlineDateTime
        {
            // This uses the opposite sentinel: DateTime2.MaxSystemDate means "no deadline". Any
            // value at or past it reads as null, and assigning null stores it. SetDeadlineTime is
            // the only writer in this class.
            get { return DeadlineDateTimeDt >= DateTime2.MaxSystemDate ? (DateTime?) null : DeadlineDateTimeDt; }
            set
            {
                DeadlineDateTimeDt = value ?? DateTime2.MaxSystemDate;
            }
        }

        /// <summary>
        /// Последний комментарий события.
        /// </summary>
        public IEventTapeItem LastEventTapeComment
        {
            // Deserializes the stored JSON as the concrete EventTapeItemMock type. The extension
            // method is called in static form with null as its second argument.
            get
            {
                // ReSharper disable once InvokeAsExtensionMethod
                return DRADELIN.Base.Common.Utils.Json.JsonExtension.Deserialize<DRADELIN.Base.Events.EventTapeItemMock>(LastEventTapeCommentString, null);
            }
            // Serializes the given item into the string column through the JsonExtension Serialize
            // extension.
            set { LastEventTapeCommentString = value.Serialize(); }
        }

        #endregion

        #region Protected non-mapped methods
        /// <summary>
        /// Устанавливает время наступления дедлайна.
        /// </summary>
        private void SetDeadlineTime()
        {
            // Finished and Canceled tasks have no pending deadline, so the column is set to the
            // MaxSystemDate sentinel.
            if (Status == BusinessTaskStatuses.Finished || Status == BusinessTaskStatuses.Canceled)
            {
                DeadlineDateTime = null;
                return;
            }

            // A start deadline wins only while the status number is below InProgress,
            // ExistStartDeadline is set and availability exists. Otherwise the due date is used,
            // or none at all. For example, availability 09:00 and due 18:00 give 09:00 while New
            // and 18:00 once InProgress.
            DeadlineDateTime = Status < BusinessTaskStatuses.InProgress && ExistStartDeadline && AvaliabilityDateTime.HasValue ? AvaliabilityDateTime.Value : ExpectedСompletionDateTime.HasValue ? ExpectedСompletionDateTime.Value : (DateTime?)null;
        }

        
        /// <summary>
        /// В случае необходимости вызывается до добавления объекта в БД.
        /// </summary>
        protected override void PreAdd(IDbTransaction transaction)
        {
            // Base pre-add logic runs first. Creation and update times then share one UtcNow
            // reading, so the first in-progress interval counts from the creation moment, and the
            // deadline is computed before the row is written.
            base.PreAdd(transaction);
            var now = DateTime.UtcNow;
            CreationDateTime = now;
            UpdationDateTime = now;
            SetDeadlineTime();
        }

        /// <summary>
        /// В случае необходимости вызывается после добавления объекта в БД.
        /// </summary>
        protected override void PostAdd(IDbTransaction transaction)
        {
            base.PostAdd(transaction);
            // After insert, the saved status becomes the baseline. The next PreUpdate then only
            // reacts to changes made after this save.
            OldStatus = Status;
        }
       
        /// <summary>
        /// В случае необходимости вызывается до обновления объекта в БД.
        /// </summary>
        protected override void PreUpdate(IDbTransaction transaction)
        {
            base.PreUpdate(transaction);
            // All timing bookkeeping is skipped when the status did not change. Editing other
            // fields never moves the start, finish or update stamps.
            if (OldStatus != Status)
            {
                DateTime now = DateTime.UtcNow;
                // This must be read before the stamp is overwritten at the end of the block. It
                // holds the time of the previous status change, which begins the interval being
                // closed.
                var prevUpdationDateTime = UpdationDateTime;
                // Only leaving InProgress adds time. For example, entering InProgress at 10:00 and
                // moving to Finished at 11:30 adds 5400 seconds to ExecutionTimeDb. Repeated work
                // periods add up across several updates.
                if (OldStatus == BusinessTaskStatuses.InProgress && Status != BusinessTaskStatuses.InProgress && prevUpdationDateTime.HasValue)
                    ExecutionTime += now - prevUpdationDateTime.Value;
                switch (Status)
                {                        
                    case BusinessTaskStatuses.InProgress:
                        // Only the first move out of New sets the start. Resuming from any other
                        // status keeps the original start. Both branches clear the finish so that
                        // a reopened task no longer reads as finished.
                        if (OldStatus == BusinessTaskStatuses.New && !StartDateTime.HasValue)
                        {
                            StartDateTime = now;
                            FinishDateTime = DateTime2.MinSystemDate;
                        }
                        else
                        {
                            FinishDateTime = DateTime2.MinSystemDate;
                        }
                        break;
                    case BusinessTaskStatuses.Finished:
                    // Both terminal statuses stamp the same finish time. SetDeadlineTime then
                    // clears the deadline for them.
                    case BusinessTaskStatuses.Canceled:
                        FinishDateTime = now;
                        break;
                    default:
                        // Any other status target clears the finish by storing the MinSystemDate
                        // sentinel.
                        FinishDateTime = DateTime2.MinSystemDate;
                        break;
                }
                // Stamped only on a status change, so the next transition measures from here.
                UpdationDateTime = now;
            }
            // Runs on every update, status change or not, so edits to ExistStartDeadline or to the
            // availability or due dates are reflected in DeadlineDateTimeDt.
            SetDeadlineTime();
        }

        /// <summary>
        /// В случае необходимости вызывается после обновления объекта в БД.
        /// </summary>
        protected override void PostUpdate(IDbTransaction transaction)
        {
            base.PostUpdate(transaction);
            // Resyncing after a save prevents the same transition from being counted twice, which
            // would stamp times again and add execution time twice on the next save.
            OldStatus = Status;
        }

        /// <summary>
        /// В случае необходимости вызывается после заполнения объекта из БД.
        /// </summary>
        protected override void PostLoad()
        {
            base.PostLoad();
            // Makes the loaded status the baseline. Without this, OldStatus would keep the
            // constructor's value and the first update of a loaded task would look like a status
            // transition.
            OldStatus = Status;
        }
        #endregion

        /// <summary>
        /// Признак задачи, содержащей действия.
        /// </summary>
        public bool IsAutoTask
        {
            get
            {
                // An exact, case-sensitive comparison against two literal type codes.
                return (TaskTypeCode == "auto_return" || TaskTypeCode == "auto_delivery");
            }
        }

        /// <summary>
        /// Возвращает описание задачи.
        /// </summary>
        /// <param name="lineSeparator"></param>
        /// <returns></returns>
        public string GetTaskParams(string lineSeparator)
        {
            // Builds labelled lines, each ending with lineSeparator, the last one included. Author
            // is resolved through the user factory here. The date line appears only when an
            // availability date is set and uses Config.DefaultTimeMediumFormat.
            var text = "";
            text += "Код: " + Id + lineSeparator;
            text += "Автор: " + Author.FIO + lineSeparator;
            if (AvaliabilityDateTime.HasValue)
            {
                text += "Дата: " + AvaliabilityDateTime.Value.ToString(Config.DefaultTimeMediumFormat) + lineSeparator;
            }
            text += "Тип: " + TaskTypeName + lineSeparator;
            text += "Описание: " + CommonDescription + lineSeparator;

            return text;
        }

        /// <summary>
        /// Имя таблицы
        /// </summary>
        protected override string GetTableName()
        {
            // Returns the same constant that the Table attribute on the class uses.
            return TableName;
        }

        /// <summary>
        /// Все группы полей
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> AllPropertyGroups()
        {
            // Yields the five group names in a fixed order. These are the same constants used as
            // PropertyGroup in the TaskProperty attributes below.
            yield return CorePg;
            yield return BindingPg;
            yield return DataPg;
            yield return MetaPg;
            yield return RedundancyPg;
        }

        /// <summary>
        /// Every stored column below follows one pattern: a public Changed flag, a property whose
        /// setter always sets that flag (even for an equal value), and a TaskProperty attribute
        /// naming the flag by string. Renaming a flag property requires updating its IsChangedName
        /// text. Nothing in this class clears these flags.
        /// </summary>
        public bool TaskNameChanged { get; set; }

        /// <summary>
        /// TaskName
        /// </summary>
        [TaskProperty(IsChangedName = "TaskNameChanged", DefaultValue = TaskNameDefaultValue, PropertyGroup = DataPg)]
        public string TaskName
        {
            get { return _taskName; }
            set
            {
                // Any assignment counts as a change, including assigning the value already held.
                _taskName = value;
                TaskNameChanged = true;
            }
        }
        private string _taskName = TaskNameDefaultValue;

        public bool TaskTypeCodeChanged { get; set; }

        /// <summary>
        /// TaskTypeCode
        /// </summary>
        [TaskProperty(IsChangedName = "TaskTypeCodeChanged", DefaultValue = TaskTypeCodeDefaultValue, PropertyGroup = DataPg)]
        public string TaskTypeCode
        {
            // The backing field is named _taskType although the column is TaskTypeCode. IsAutoTask
            // compares this value with literal codes.
            get { return _taskType; }
            set
            {
                _taskType = value;
                TaskTypeCodeChanged = true;
            }
        }
        private string _taskType = TaskTypeCodeDefaultValue;

        public bool TaskTypeNameChanged { get; set; }

        /// <summary>
        /// TaskTypeName
        /// </summary>
        [TaskProperty(IsChangedName = "TaskTypeNameChanged", DefaultValue = TaskTypeNameDefaultValue, PropertyGroup = DataPg)]
        public string TaskTypeName
        {
            get { return _taskTypeName; }
            set
            {
                _taskTypeName = value;
                TaskTypeNameChanged = true;
            }
        }
        private string _taskTypeName = TaskTypeNameDefaultValue;

        public bool CommonDescriptionChanged { get; set; }

        /// <summary>
        /// CommonDescription
        /// </summary>
        [TaskProperty(IsChangedName = "CommonDescriptionChanged", DefaultValue = CommonDescriptionDefaultValue, PropertyGroup = DataPg)]
        public string CommonDescription
        {
            get { return _commonDescription; }
            set
            {
                _commonDescription = value;
                CommonDescriptionChanged = true;
            }
        }
        private string _commonDescription = CommonDescriptionDefaultValue;

        /// <summary>
        /// Status writes through this property, so setting Status also marks TaskStatusLongChanged.
        /// It belongs to CorePg, not DataPg.
        /// </summary>
        public bool TaskStatusLongChanged { get; set; }

        /// <summary>
        /// TaskStatusLong
        /// </summary>
        [TaskProperty(IsChangedName = "TaskStatusLongChanged", DefaultValue = TaskStatusLongDefaultValue, PropertyGroup = CorePg)]
        public long TaskStatusLong
        {
            get { return _taskStatusLong; }
            set
            {
                _taskStatusLong = value;
                TaskStatusLongChanged = true;
            }
        }
        private long _taskStatusLong = TaskStatusLongDefaultValue;

        /// <summary>
        /// Set through CompletionStatus. It sits in CorePg together with the status.
        /// </summary>
        public bool CompletionStatusLongChanged { get; set; }

        /// <summary>
        /// CompletionStatusLong
        /// </summary>
        [TaskProperty(IsChangedName = "CompletionStatusLongChanged", DefaultValue = CompletionStatusLongDefaultValue, PropertyGroup = CorePg)]
        public long CompletionStatusLong
        {
            get { return _completionStatusLong; }
            set
            {
                _completionStatusLong = value;
                CompletionStatusLongChanged = true;
            }
        }
        private long _completionStatusLong = CompletionStatusLongDefaultValue;

        public bool CompletionDescriptionChanged { get; set; }

        /// <summary>
        /// CompletionDescription
        /// </summary>
        [TaskProperty(IsChangedName = "CompletionDescriptionChanged", DefaultValue = CompletionDescriptionDefaultValue, PropertyGroup = DataPg)]
        public string CompletionDescription
        {
            get { return _completionDescription; }
            set
            {
                _completionDescription = value;
                CompletionDescriptionChanged = true;
            }
        }
        private string _completionDescription = CompletionDescriptionDefaultValue;

        /// <summary>
        /// Written together with AuthorName by the Author setter. The -1 default means no author.
        /// </summary>
        public bool AuthorCodeChanged { get; set; }

        /// <summary>
        /// AuthorCode
        /// </summary>
        [TaskProperty(IsChangedName = "AuthorCodeChanged", DefaultValue = AuthorCodeDefaultValue, PropertyGroup = BindingPg)]
        public long AuthorCode
        {
            get { return _authorCode; }
            set
            {
                _authorCode = value;
                AuthorCodeChanged = true;
            }
        }
        private long _authorCode = AuthorCodeDefaultValue;

        public bool AuthorNameChanged { get; set; }

        /// <summary>
        /// AuthorName
        /// </summary>
        [TaskProperty(IsChangedName = "AuthorNameChanged", DefaultValue = AuthorNameDefaultValue, PropertyGroup = BindingPg)]
        public string AuthorName
        {
            get { return _authorName; }
            set
            {
                _authorName = value;
                AuthorNameChanged = true;
            }
        }
        private string _authorName = AuthorNameDefaultValue;

        /// <summary>
        /// Holds a JSON array of user IDs written by the TargetUserCodes setter. An empty string is
        /// the default stored value.
        /// </summary>
        public bool TargetUserCodesStringChanged { get; set; }

        /// <summary>
        /// TargetUserCodesString
        /// </summary>
        [TaskProperty(IsChangedName = "TargetUserCodesStringChanged", DefaultValue = TargetUserCodesStringDefaultValue, PropertyGroup = CorePg)]
        public string TargetUserCodesString
        {
            get { return _targetUserCodesString; }
            set
            {
                _targetUserCodesString = value;
                TargetUserCodesStringChanged = true;
            }
        }
        private string _targetUserCodesString = TargetUserCodesStringDefaultValue;

        public bool TargetRoleCodesStringChanged { get; set; }

        /// <summary>
        /// TargetRoleCodesString
        /// </summary>
        [TaskProperty(IsChangedName = "TargetRoleCodesStringChanged", DefaultValue = TargetRoleCodesStringDefaultValue, PropertyGroup = CorePg)]
        public string TargetRoleCodesString
        {
            get { return _targetRoleCodesString; }
            set
            {
                _targetRoleCodesString = value;
                TargetRoleCodesStringChanged = true;
            }
        }
        private string _targetRoleCodesString = TargetRoleCodesStringDefaultValue;

        public bool TargetBranchCodesStringChanged { get; set; }

        /// <summary>
        /// TargetBranchCodesString
        /// </summary>
        [TaskProperty(IsChangedName = "TargetBranchCodesStringChanged", DefaultValue = TargetBranchCodesStringDefaultValue, PropertyGroup = CorePg)]
        public string TargetBranchCodesString
        {
            get { return _targetBranchCodesString; }
            set
            {
                _targetBranchCodesString = value;
                TargetBranchCodesStringChanged = true;
            }
        }
        private string _targetBranchCodesString = TargetBranchCodesStringDefaultValue;

        /// <summary>
        /// CanUserBecomeExecutor treats any value above zero as taken, so 0 counts as unassigned
        /// there as well as the default -1.
        /// </summary>
        public bool ExecutorCodeChanged { get; set; }

        /// <summary>
        /// ExecutorCode
        /// </summary>
        [TaskProperty(IsChangedName = "ExecutorCodeChanged", DefaultValue = ExecutorCodeDefaultValue, PropertyGroup = BindingPg)]
        public long ExecutorCode
        {
            get { return _executorCode; }
            set
            {
                _executorCode = value;
                ExecutorCodeChanged = true;
            }
        }
        private long _executorCode = ExecutorCodeDefaultValue;

        public bool ExecutorNameChanged { get; set; }

        /// <summary>
        /// ExecutorName
        /// </summary>
        [TaskProperty(IsChangedName = "ExecutorNameChanged", DefaultValue = ExecutorNameDefaultValue, PropertyGroup = BindingPg)]
        public string ExecutorName
        {
            get { return _executorName; }
            set
            {
                _executorName = value;
                ExecutorNameChanged = true;
            }
        }
        private string _executorName = ExecutorNameDefaultValue;

        /// <summary>
        /// Stores the raw date behind CreationDateTime. The MinSystemDate default makes the
        /// nullable wrapper read null until PreAdd stamps it.
        /// </summary>
        public bool CreationDateTimeDtChanged { get; set; }

        /// <summary>
        /// CreationDateTimeDt
        /// </summary>
        [TaskProperty(IsChangedName = "CreationDateTimeDtChanged", DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime CreationDateTimeDt
        {
            get { return _creationDateTimeDt; }
            set
            {
                _creationDateTimeDt = value;
                CreationDateTimeDtChanged = true;
            }
        }
        private DateTime _creationDateTimeDt = CreationDateTimeDtDefaultValue;

        public bool ExpectedСompletionDateTimeDtChanged { get; set; }

        /// <summary>
        /// ExpectedСompletionDateTimeDt
        /// </summary>
        [TaskProperty(IsChangedName = "ExpectedСompletionDateTimeDtChanged", DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime ExpectedСompletionDateTimeDt
        {
            get { return _expectedСompletionDateTimeDt; }
            set
            {
                _expectedСompletionDateTimeDt = value;
                ExpectedСompletionDateTimeDtChanged = true;
            }
        }
        private DateTime _expectedСompletionDateTimeDt = ExpectedСompletionDateTimeDtDefaultValue;

        /// <summary>
        /// Raw column behind UpdationDateTime. PreUpdate reads it through the wrapper as the start
        /// of an in-progress interval.
        /// </summary>
        public bool UpdationDateTimeDtChanged { get; set; }

        /// <summary>
        /// UpdationDateTimeDt
        /// </summary>
        [TaskProperty(IsChangedName = "UpdationDateTimeDtChanged", DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime UpdationDateTimeDt
        {
            get { return _updationDateTimeDt; }
            set
            {
                _updationDateTimeDt = value;
                UpdationDateTimeDtChanged = true;
            }
        }
        private DateTime _updationDateTimeDt = UpdationDateTimeDtDefaultValue;

        /// <summary>
        /// Raw column behind AvaliabilityDateTime. Assigning it directly bypasses nothing, because
        /// the wrapper adds only the null mapping.
        /// </summary>
        public bool AvaliabilityDateTimeDtChanged { get; set; }

        /// <summary>
        /// Дата начала активности.
        /// </summary>
        [TaskProperty(IsChangedName = "AvaliabilityDateTimeDtChanged", DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime AvaliabilityDateTimeDt
        {
            get { return _avaliabilityDateTimeDt; }
            set
            {
                _avaliabilityDateTimeDt = value;
                AvaliabilityDateTimeDtChanged = true;
            }
        }
        private DateTime _avaliabilityDateTimeDt = AvaliabilityDateTimeDtDefaultValue;

        /// <summary>
        /// Raw start column in DataPg. PreUpdate writes it only once, on the first transition out
        /// of New.
        /// </summary>
        public bool StartDateTimeDtChanged { get; set; }

        /// <summary>
        /// StartDateTimeDt
        /// </summary>
        [TaskProperty(IsChangedName = "StartDateTimeDtChanged", DefaultValue = true, PropertyGroup = DataPg)]
        public DateTime StartDateTimeDt
        {
            get { return _startDateTimeDt; }
            set
            {
                _startDateTimeDt = value;
                StartDateTimeDtChanged = true;
            }
        }
        private DateTime _startDateTimeDt = StartDateTimeDtDefaultValue;

        /// <summary>
        /// Raw finish column. It holds MinSystemDate whenever the task is not in a terminal status
        /// after an update.
        /// </summary>
        public bool FinishDateTimeDtChanged { get; set; }

        /// <summary>
        /// FinishDateTimeDt
        /// </summary>
        [TaskProperty(IsChangedName = "FinishDateTimeDtChanged", DefaultValue = true, PropertyGroup = DataPg)]
        public DateTime FinishDateTimeDt
        {
            get { return _finishDateTimeDt; }
            set
            {
                _finishDateTimeDt = value;
                FinishDateTimeDtChanged = true;
            }
        }
        private DateTime _finishDateTimeDt = FinishDateTimeDtDefaultValue;

        /// <summary>
        /// Accumulated seconds spent InProgress, stored as a double in MetaPg and read through
        /// ExecutionTime.
        /// </summary>
        public bool ExecutionTimeDbChanged { get; set; }

        /// <summary>
        /// ExecutionTimeDb
        /// </summary>
        [TaskProperty(IsChangedName = "ExecutionTimeDbChanged", DefaultValue = ExecutionTimeDbDefaultValue, PropertyGroup = MetaPg)]
        public double ExecutionTimeDb
        {
            get { return _executionTimeDb; }
            set
            {
                _executionTimeDb = value;
                ExecutionTimeDbChanged = true;
            }
        }
        private double _executionTimeDb = ExecutionTimeDbDefaultValue;

        /// <summary>
        /// Assigning this column directly leaves an already filled _flags cache untouched. The
        /// Flags setter writes both.
        /// </summary>
        public bool FlagsStringChanged { get; set; }

        /// <summary>
        /// FlagsString
        /// </summary>
        [TaskProperty(IsChangedName = "FlagsStringChanged", DefaultValue = FlagsStringDefaultValue, PropertyGroup = DataPg)]
        public string FlagsString
        {
            get { return _flagsString; }
            set
            {
                _flagsString = value;
                FlagsStringChanged = true;
            }
        }
        private string _flagsString = FlagsStringDefaultValue;

        /// <summary>
        /// Numeric form of PrimaryObjectType. The default 0 is the value the PrimaryObject setter
        /// writes for None when cleared.
        /// </summary>
        public bool PrimaryObjectTypeLongChanged { get; set; }

        /// <summary>
        /// PrimaryObjectTypeLong
        /// </summary>
        [TaskProperty(IsChangedName = "PrimaryObjectTypeLongChanged", DefaultValue = PrimaryObjectTypeLongDefaultValue, PropertyGroup = BindingPg)]
        public long PrimaryObjectTypeLong
        {
            get { return _primaryObjectTypeLong; }
            set
            {
                _primaryObjectTypeLong = value;
                PrimaryObjectTypeLongChanged = true;
            }
        }
        private long _primaryObjectTypeLong = PrimaryObjectTypeLongDefaultValue;

        /// <summary>
        /// The default -1 marks an absent linked object, matching what the PrimaryObject setter
        /// writes for null.
        /// </summary>
        public bool PrimaryObjectCodeChanged { get; set; }

        /// <summary>
        /// PrimaryObjectCode
        /// </summary>
        [TaskProperty(IsChangedName = "PrimaryObjectCodeChanged", DefaultValue = PrimaryObjectCodeDefaultValue, PropertyGroup = BindingPg)]
        public long PrimaryObjectCode
        {
            get { return _primaryObjectCode; }
            set
            {
                _primaryObjectCode = value;
                PrimaryObjectCodeChanged = true;
            }
        }
        private long _primaryObjectCode = PrimaryObjectCodeDefaultValue;

        public bool PrimaryObjectNameChanged { get; set; }

        /// <summary>
        /// PrimaryObjectName
        /// </summary>
        [TaskProperty(IsChangedName = "PrimaryObjectNameChanged", DefaultValue = PrimaryObjectNameDefaultValue, PropertyGroup = BindingPg)]
        public string PrimaryObjectName
        {
            get { return _primaryObjectName; }
            set
            {
                _primaryObjectName = value;
                PrimaryObjectNameChanged = true;
            }
        }
        private string _primaryObjectName = PrimaryObjectNameDefaultValue;

        /// <summary>
        /// Numeric form of SecondaryObjectType, following the same defaults as the Primary columns.
        /// </summary>
        public bool SecondaryObjectTypeLongChanged { get; set; }

        /// <summary>
        /// SecondaryObjectTypeLong
        /// </summary>
        [TaskProperty(IsChangedName = "SecondaryObjectTypeLongChanged", DefaultValue = SecondaryObjectTypeLongDefaultValue, PropertyGroup = BindingPg)]
        public long SecondaryObjectTypeLong
        {
            get { return _SecondaryObjectTypeLong; }
            set
            {
                _SecondaryObjectTypeLong = value;
                SecondaryObjectTypeLongChanged = true;
            }
        }
        private long _SecondaryObjectTypeLong = SecondaryObjectTypeLongDefaultValue;

        public bool SecondaryObjectCodeChanged { get; set; }

        /// <summary>
        /// SecondaryObjectCode
        /// </summary>
        [TaskProperty(IsChangedName = "SecondaryObjectCodeChanged", DefaultValue = SecondaryObjectCodeDefaultValue, PropertyGroup = BindingPg)]
        public long SecondaryObjectCode
        {
            get { return _SecondaryObjectCode; }
            set
            {
                _SecondaryObjectCode = value;
                SecondaryObjectCodeChanged = true;
            }
        }
        private long _SecondaryObjectCode = SecondaryObjectCodeDefaultValue;

        public bool SecondaryObjectNameChanged { get; set; }

        /// <summary>
        /// SecondaryObjectName
        /// </summary>
        [TaskProperty(IsChangedName = "SecondaryObjectNameChanged", DefaultValue = SecondaryObjectNameDefaultValue, PropertyGroup = BindingPg)]
        public string SecondaryObjectName
        {
            get { return _SecondaryObjectName; }
            set
            {
                _SecondaryObjectName = value;
                SecondaryObjectNameChanged = true;
            }
        }
        private string _SecondaryObjectName = SecondaryObjectNameDefaultValue;

        /// <summary>
        /// JSON behind PrimaryDictValue. Its cache is filled from here only while the cache is
        /// still null.
        /// </summary>
        public bool PrimaryDictValueStringChanged { get; set; }

        /// <summary>
        /// PrimaryDictValueString
        /// </summary>
        [TaskProperty(IsChangedName = "PrimaryDictValueStringChanged", DefaultValue = PrimaryDictValueStringDefaultValue, PropertyGroup = DataPg)]
        public string PrimaryDictValueString
        {
            get { return _primaryDictValueString; }
            set
            {
                _primaryDictValueString = value;
                PrimaryDictValueStringChanged = true;
            }
        }
        private string _primaryDictValueString = PrimaryDictValueStringDefaultValue;

        /// <summary>
        /// JSON behind SecondaryDictValue, with the same caching rule as the primary one.
        /// </summary>
        public bool SecondaryDictValueStringChanged { get; set; }

        /// <summary>
        /// SecondaryDictValueString
        /// </summary>
        [TaskProperty(IsChangedName = "SecondaryDictValueStringChanged", DefaultValue = SecondaryDictValueStringDefaultValue, PropertyGroup = DataPg)]
        public string SecondaryDictValueString
        {
            get { return _secondaryDictValueString; }
            set
            {
                _secondaryDictValueString = value;
                SecondaryDictValueStringChanged = true;
            }
        }
        private string _secondaryDictValueString = SecondaryDictValueStringDefaultValue;

        /// <summary>
        /// This switch controls whether the availability date counts as a start deadline. It is
        /// used in SetDeadlineTime, IsOverdueStart and every GetOverdueStatus call.
        /// </summary>
        public bool ExistStartDeadlineChanged { get; set; }

        /// <summary>
        /// ExistStartDeadline
        /// </summary>
        [TaskProperty(IsChangedName = "ExistStartDeadlineChanged", DefaultValue = ExistStartDeadlineDefaultValue, PropertyGroup = DataPg)]
        public bool ExistStartDeadline
        {
            get { return _existStartDeadline; }
            set
            {
                _existStartDeadline = value;
                ExistStartDeadlineChanged = true;
            }
        }
        private bool _existStartDeadline = ExistStartDeadlineDefaultValue;

        public bool ChangeTimeManuallyChanged { get; set; }

        /// <summary>
        /// ChangeTimeManually - в задаче установлено срочное выполнение.
        /// </summary>
        [TaskProperty(IsChangedName = "ChangeTimeManuallyChanged", DefaultValue = ChangeTimeManuallyDefaultValue, PropertyGroup = DataPg)]
        public bool ChangeTimeManually
        {
            get { return _сhangeTimeManually; }
            set
            {
                _сhangeTimeManually = value;
                ChangeTimeManuallyChanged = true;
            }
        }
        private bool _сhangeTimeManually = ChangeTimeManuallyDefaultValue;

        /// <summary>
        /// Unlike the other dates, this defaults to DateTime2.MaxSystemDate, which DeadlineDateTime
        /// reads as null.
        /// </summary>
        public bool DeadlineDateTimeDtChanged { get; set; }

        /// <summary>
        /// DeadlineDateTimeDt - расчетная дата начала исполнения.
        /// </summary>
        [TaskProperty(IsChangedName = "DeadlineDateTimeDtChanged", DefaultValue = true, PropertyGroup = CorePg)]
        public DateTime DeadlineDateTimeDt
        {
            get
            {
                return _deadlineDateTimeDt;
            }
            set
            {
                _deadlineDateTimeDt = value;
                DeadlineDateTimeDtChanged = true;
            }
        }
        private DateTime _deadlineDateTimeDt = DeadlineDateTimeDtDefaultValue;

        /// <summary>
        /// Marks LastEventTapeCommentString as changed. The setter of LastEventTapeComment sets it
        /// through that column.
        /// </summary>
        public bool LastEventTapeCommentStringChanged { get; set; }

        /// <summary>
        /// LastEventTapeCommentString - последний комментарий события.
        /// </summary>
        [TaskProperty(IsChangedName = "LastEventTapeCommentStringChanged", DefaultValue = LastEventTapeCommentStringDefaultValue, PropertyGroup = MetaPg)]
        public string LastEventTapeCommentString
        {
            get { return _lastEventTapeCommentString; }
            set
            {
                _lastEventTapeCommentString = value;
                LastEventTapeCommentStringChanged = true;
            }
        }
        /// <summary>
        /// A const can be declared after the attribute that uses it, because C# resolves member
        /// order independently of textual position.
        /// </summary>
        private const string LastEventTapeCommentStringDefaultValue = "";
        private string _lastEventTapeCommentString = LastEventTapeCommentStringDefaultValue;

    }
}
