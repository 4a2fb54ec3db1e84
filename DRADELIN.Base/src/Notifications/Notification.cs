/*
 * Represents a stored reminder or notification row. It extends the base task with the object it
 * was raised about, the client, a subordinate object, its recipients, a due time and an event
 * type, and it maps these to and from SQL columns. Recipient user and branch codes are kept as
 * delimited strings, role lists as serialized strings, and both are exposed as lists that are
 * re-parsed on every read. IsAddressedTo combines these lists to decide who sees the row.
 * ConvertToTableRowDto and ConvertToDto turn the due time into display text and a colour or status
 * for grid and card views.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;

using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Notifications.View;
using DRADELIN.Base.Users;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Utils;
using DRADELIN.Controls;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.Notifications
{
    /// <summary>
    /// Reads and writes its extra columns by overriding the base hooks: LoadAdditionalFields after
    /// a read, and AddAdditionalFields or UpdateAdditionalFields when building SQL parameters. The
    /// code fields use -1 (or 0 for LinkedObjectCode) as "no object", and every display path tests
    /// for a code greater than zero.
    /// </summary>
    public class Notification : Common.OldTasks.SmartTask
    {
        #region Constants

        /// <summary>
        /// Разделитель в строках перечисления идентификаторов ролей и пользователей
        /// </summary>
        private const char Delimiter = '|';

        /// <summary>
        /// Локализованное наименование таблицы в БД
        /// </summary>
        public const string TableName = "Notifications";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="LinkedObjectTypeSh" />
        /// </summary>
        private const string LinkedObjectTypeShFieldName = "LinkedObjectTypeSh";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="LinkedObjectCode" />
        /// </summary>
        private const string LinkedObjectCodeFieldName = "LinkedObjectCode";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="LinkedObjectName" />
        /// </summary>
        private const string LinkedObjectNameFieldName = "LinkedObjectName";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="NotificationAuthorCode" />
        /// </summary>
        private const string NotificationAuthorCodeFieldName = "NotificationAuthorCode";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="NotificatioAuthorName" />
        /// </summary>
        private const string NotificatioAuthorNameFieldName = "NotificatioAuthorName";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="Comment" />
        /// </summary>
        private const string CommentFieldName = "Comment";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="NotificationTime" />
        /// </summary>
        private const string NotificationTimeFieldName = "NotificationTime";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="TargetUserCodes" />
        /// </summary>
        private const string TargetUserCodesFieldName = "TargetUserCodes";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="TargetBranchCodes" />
        /// </summary>
        private const string TargetBranchCodesFieldName = "TargetBranchCodes";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="IsFinished" />
        /// </summary>
        private const string IsFinishedFieldName = "IsFinished";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="TargetOLDRolesString" />
        /// </summary>
        private const string TargetOLDRolesFieldName = "TargetRoleCodes";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="TargetCustomRolesString" />
        /// </summary>
        private const string TargetCustomRolesFieldName = "TargetCustomRolesString";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="HolderCustomRolesString" />
        /// </summary>
        private const string HolderCustomRolesFieldName = "HolderCustomRolesString";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="CompletorCode" />
        /// </summary>
        private const string CompletorCodeFieldName = "CompletorCode";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="CompletorName" />
        /// </summary>
        private const string CompletorNameFieldName = "CompletorName";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="NotificationTypeSh" />
        /// </summary>
        private const string NotificationTypeShFieldName = "NotificationTypeSh";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="SlaveObject1TypeSh" />
        /// </summary>
        private const string SlaveObject1TypeShFieldName = "SlaveObject1TypeSh";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="SlaveObject1Code" />
        /// </summary>
        private const string SlaveObject1CodeFieldName = "SlaveObject1Code";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="SlaveObject1Name" />
        /// </summary>
        private const string SlaveObject1NameFieldName = "SlaveObject1Name";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="NotificationSubTypeLn" />
        /// </summary>
        public const string NotificationSubTypeLnFieldName = "NotificationSubTypeLn";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="LinkedClientCode" />
        /// </summary>
        private const string LinkedClientCodeFieldName = "LinkedClientCode";

        /// <summary>
        /// Наименование поля для записи/чтения параметра <see langword="LinkedClientName" />
        /// </summary>
        private const string LinkedClientNameFieldName = "LinkedClientName";

        #endregion

        #region Public Variables

        /// <summary>
        /// Тип объекта, по которому был создан reminder
        /// </summary>
        public BaseObjectTypes LinkedObjectType
        {
            // The type is stored as a short in LinkedObjectTypeSh. The cast does not check that
            // the number is a defined BaseObjectTypes member.
            get => (BaseObjectTypes) LinkedObjectTypeSh;
            set => LinkedObjectTypeSh = (short) value;
        }

        /// <summary>
        /// Возвращает объект, по которому было создано напоминание <see cref="IBaseObject"/>
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        /// <returns></returns>
        public IBaseObject GetLinkedObject(IDbTransaction transaction = null) => BaseObjectHelper.GetById(LinkedObjectType, LinkedObjectCode, transaction);

        /// <summary>
        /// Returns null when the loaded object is not a T, because it uses `as` instead of a cast.
        /// </summary>
        public T GetLinkedObject<T>(IDbTransaction transaction = null) where T : class, IBaseObject => GetLinkedObject(transaction) as T;

        /// <summary>
        /// Объект, по которому было создано напоминание
        /// </summary>
        public IBaseObject LinkedObject
        {
            // Calls BaseObjectHelper.GetById on every read, with no transaction and no caching
            // here. Code that reads this often should keep the result in a local.
            get => GetLinkedObject();
            set
            {
                // Clearing the link stores None, -1 and an empty name, so the "code greater than
                // zero" checks in the DTO converters treat it as unlinked.
                if (value == null)
                {
                    LinkedObjectType = BaseObjectTypes.None;
                    LinkedObjectCode = -1;
                    LinkedObjectName = "";
                }
                else
                {
                    LinkedObjectType = value.BaseObjectType;
                    LinkedObjectCode = value.BaseObjectId;
                    // The name is copied at assignment time, so it stays as it was even if the
                    // linked object is renamed later.
                    LinkedObjectName = value.BaseObjectName;
                }
            }
        }


        /// <summary>
        /// Список кодов пользователей <see cref="User"/>
        /// </summary>
        public List<long> TargetUserCodesList
        {
            // Parses the delimited string on each access and returns a fresh list, so Add or
            // Remove on the result is lost unless the list is assigned back. RemoveEmptyEntries
            // drops the leading delimiter that the setter writes, and a null or empty string
            // yields an empty list.
            get => TargetUserCodes?
                       .Split(new[] { Delimiter }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(long.Parse)
                       .ToList()
                   ?? new List<long>();
            // Each code is written with a preceding '|' and zero-padded to 18 digits. For example,
            // [42, 7] becomes "|000000000000000042|000000000000000007", and long.Parse reads it
            // back as 42 and 7. A null or empty list stores "".
            set => TargetUserCodes = value?
                       .Aggregate
                       (
                           "",
                           (a, v) => $"{a}{Delimiter}{v:D18}"
                       )
                   ?? "";
        }

        /// <summary>
        /// Список кодов филиалов
        /// </summary>
        public List<long> TargetBranchCodesList
        {
            // Uses the same parse rules as TargetUserCodesList, applied to the branch codes. An
            // empty result means "no branch restriction" in IsAddressedTo.
            get => TargetBranchCodes?
                       .Split(new[] { Delimiter }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(long.Parse)
                       .ToList()
                   ?? new List<long>();
            // Uses the same 18-digit, '|'-prefixed format as the user codes, so both strings can
            // be parsed by one rule.
            set => TargetBranchCodes = value?
                       .Aggregate
                       (
                           "",
                           (a, v) => $"{a}{Delimiter}{v:D18}"
                       )
                   ?? "";
        }

        /// <summary>
        /// Исполнитель
        /// </summary>
        public User Completor
        {
            // Looks up the user by CompletorCode on every read. The stored CompletorName is not
            // used here.
            get => UserItemsFactory.Instance.GetUser(CompletorCode, false, null);
            set
            {
                // Clearing the completor stores -1 and an empty name, matching the property
                // initializers below.
                CompletorCode = value?.ID ?? -1;
                CompletorName = value?.FIO ?? "";
            }
        }

        /// <summary>
        /// Тип подчинённого объекта
        /// </summary>
        public BaseObjectTypes SlaveObject1Type
        {
            // Note that SlaveObject1TypeSh starts at -1, not at the value of None. An untouched
            // instance therefore casts to -1 until SlaveObject1 is assigned or a row is loaded.
            get => (BaseObjectTypes) SlaveObject1TypeSh;
            set => SlaveObject1TypeSh = (short) value;
        }

        /// <summary>
        /// Возвращает подчинённый объект <see cref="IBaseObject"/>
        /// </summary>
        /// <param name="transaction">Транзакция</param>
        /// <returns></returns>
        public IBaseObject GetSlave1Object(IDbTransaction transaction = null) => BaseObjectHelper.GetById(SlaveObject1Type, SlaveObject1Code, transaction);

        /// <summary>
        /// Подчинённый объект
        /// </summary>
        public IBaseObject SlaveObject1
        {
            // Like LinkedObject, this resolves the object through BaseObjectHelper.GetById on each
            // read.
            get => GetSlave1Object();
            set
            {
                // Null stores None, -1 and an empty name, the same convention used for the linked
                // object.
                if (value == null)
                {
                    SlaveObject1Type = BaseObjectTypes.None;
                    SlaveObject1Code = -1;
                    SlaveObject1Name = "";
                }
                else
                {
                    SlaveObject1Type = value.BaseObjectType;
                    SlaveObject1Code = value.BaseObjectId;
                    SlaveObject1Name = value.BaseObjectName;
                }
            }
        }

        /// <summary>
        /// The typed null argument makes Deserialize target List&lt;string&gt;. A null result
        /// becomes an empty list, and a null value is stored as "". The returned list is a new copy
        /// each time.
        /// </summary>
        public List<string> TargetCustomRoles
        {
            get => TargetCustomRolesString.Deserialize ( (List<string>) null ) ?? new List<string>();
            set => TargetCustomRolesString = value?.Serialize () ?? "";
        }

        /// <summary>
        /// Whether the reminder is meant for this user: within one of the user's available
        /// branches (an empty branch list means no branch restriction), and addressed to everyone
        /// (no target users and no target roles), to the user or to one of the user's roles.
        /// </summary>
        public bool IsAddressedTo(long userId, List<string> roleIds, List<long> aviableFilialsIds)
        {
            // "all" is true only when no user codes and no custom roles are set. Branch codes do
            // not count toward it.
            var all = !TargetUserCodesList.Any() && !TargetCustomRoles.Any();
            // An empty branch list lets every branch through. Otherwise at least one target branch
            // must appear among the user's available branches.
            var branchOrAll = !TargetBranchCodesList.Any() || TargetBranchCodesList.Intersect(aviableFilialsIds).Any();
            // Example: targets are users [5] and branches [2], with no roles. User 5 in branches
            // [2, 3] passes. User 5 in branches [3] fails the branch test. User 6 in branch [2]
            // fails because the row is neither for all nor for user 6.
            return branchOrAll && (all || TargetUserCodesList.Contains(userId) || TargetCustomRoles.Any(r => roleIds.Contains(r)));
        }

        /// <summary>
        /// Uses the same serialization and empty-list rules as TargetCustomRoles, applied to
        /// HolderCustomRolesString. The getter returns a new list on each read.
        /// </summary>
        public List<string> HolderCustomRoles
        {
            get => HolderCustomRolesString.Deserialize ( (List<string>) null ) ?? new List<string>();
            set => HolderCustomRolesString = value?.Serialize () ?? "";
        }

        /// <summary>
        /// Uses the defaults: a one-hour overdue window, and Overdued when no time is set.
        /// </summary>
        public ExpirationStatus ExpirationStatus => GetExpirationStatus ();

        public ExpirationStatus GetExpirationStatus(TimeSpan ? overdue = null, ExpirationStatus alllTimeStatus = ExpirationStatus.Overdued)
        {
            // A null window falls back to one hour.
            if (overdue == null) overdue = TimeSpan.FromHours(1);
            // With no due time, the caller-chosen status is returned without looking at the clock.
            if (NotificationTime == null) return alllTimeStatus;
            // NotificationTime is loaded with DateTimeKind.Utc, so subtracting it from UtcNow
            // compares like with like.
            var delta = DateTime.UtcNow - (DateTime) NotificationTime;

            // A due time in the future, or exactly now, is NotAccured. Example with the one-hour
            // window: due 30 minutes ago gives Accured, and due 90 minutes ago gives Overdued.
            if (delta <= new TimeSpan()) return ExpirationStatus.NotAccured;
            return delta <= overdue ? ExpirationStatus.Accured : ExpirationStatus.Overdued;
        }

        public bool QuikDeleteAvailable
        {
            get
            {
                // All three conditions must hold: exactly one target user, that user is the
                // current session user, and the event type is not FeedBack or MissedCall.
                if (TargetUserCodesList.Count == 1)
                {
                    if (TargetUserCodesList[0] == ClientSession.Instance.CurrentUserId)
                    {
                        if (NotificationEventType != NotificationEventTypes.FeedBack &&
                            NotificationEventType != NotificationEventTypes.MissedCall)
                        {
                            return true;
                        }
                    }
                }

                // Rows with several recipients, role-based addressing or no recipients fall
                // through to false.
                return false;
            }
        }

        /// <summary>
        /// Конвертирует объект в DTO строки таблицы
        /// </summary>
        /// <returns>DTO строки таблицы</returns>
        public TableRowDto ConvertToTableRowDto()
        {
            // Builds a row with nine cells in a fixed order: id, event type, recipients, linked
            // object, creation time, due time, time distance, client and comment. A cell is added
            // even when its value stays unset, so column positions never shift.
            var dto = new TableRowDto();
            dto.Id = Id;
            dto.Cells = new List<TableCellDto>();
            // A missing due time is shown as "now", which puts it in the due-within-the-hour
            // yellow case below.
            var nt = NotificationTime ?? DateTime.UtcNow;
            TableCellDto cell = null;
            cell = new TableCellDto();
            cell.Value = Id.ToString();
            cell.CellType = TableCellTypes.Id;
            dto.Cells.Add(cell);
            cell = new TableCellDto();
            // A null event type is displayed as Unknown.
            cell.Value = (NotificationEventType ?? NotificationEventTypes.Unknown).ToBaseViewRepresentation();
            cell.CellType = TableCellTypes.Text;
            dto.Cells.Add(cell);
            cell = new TableCellDto();
            cell.CellType = TableCellTypes.Text;
            // When both user codes and custom roles are present, the role names assigned below
            // replace the user list in this cell.
            if (TargetUserCodesList != null && TargetUserCodesList.Count > 0)
            {
                cell.Value = string.Join(",",
                    TargetUserCodesList.Select(code => UserItemsFactory.Instance.GetUser(code, true, null)));
            }

            if (TargetCustomRoles != null && TargetCustomRoles.Count > 0)
            {
                // Roles not found in the cache are skipped, not shown as blanks.
                cell.Value = string.Join(",", TargetCustomRoles
                    .Select(code => UserRolesCacheManager.Instance.GetById(code)?.RoleName)
                    .Where(x => x != null));
            }

            dto.Cells.Add(cell);
            cell = new TableCellDto();
            cell.CellType = TableCellTypes.BaseObject;
            // The row title is set only when an object is linked. The proxy carries that title as
            // its name, not the stored LinkedObjectName.
            if (LinkedObjectCode > 0)
            {
                dto.Title = LinkedObjectType.ToBaseViewRepresentation();
                dto.Title += " #" + LinkedObjectCode;
                var proxy = new BaseObjectProxy();
                proxy.BaseObjectId = LinkedObjectCode;
                proxy.BaseObjectType = LinkedObjectType;
                proxy.BaseObjectName = dto.Title;
                cell.Value = proxy.Json;
            }

            dto.Cells.Add(cell);
            cell = new TableCellDto();
            cell.CellType = TableCellTypes.Text;
            // The creation time is formatted with Config.NotYearTimeMediumFormat. The due time
            // below goes through GetSmartYearTimeString after conversion to local time.
            cell.Value = CreationTime.ToString(Config.NotYearTimeMediumFormat);
            dto.Cells.Add(cell);
            cell = new TableCellDto();
            cell.CellType = TableCellTypes.Text;
            cell.Value = CommonTools.GetSmartYearTimeString(nt.ToLocalTime());
            dto.Cells.Add(cell);
            cell = new TableCellDto();
            cell.CellType = TableCellTypes.Text;
            // A future due time leaves the row uncoloured.
            if (nt > DateTime.UtcNow)
            {
                cell.Value = (DateTime.UtcNow - nt).GetTimeIntervalString(true, true, true);
            }
            else
            {
                cell.Value = (nt - DateTime.UtcNow).GetTimeIntervalString(true, true, true);
                // Coloured pink once the due time is more than one hour past, and yellow within
                // the first hour. This mirrors the Accured and Overdued split in
                // GetExpirationStatus with its default window.
                if (nt.AddHours(1) < DateTime.UtcNow)
                {
                    // The colour is applied to both the whole row and this cell.
                    dto.Color = cell.BackColor = Color.Pink.ConvertColorToHex();
                }
                else
                {
                    dto.Color = cell.BackColor = Color.Yellow.ConvertColorToHex();
                }
            }

            dto.Cells.Add(cell);
            cell = new TableCellDto();
            cell.CellType = TableCellTypes.BaseObject;
            // The client proxy uses the stored LinkedClientName, so it needs no client lookup.
            if (LinkedClientCode > 0)
            {
                var proxy = new BaseObjectProxy();
                proxy.BaseObjectId = LinkedClientCode;
                proxy.BaseObjectType = BaseObjectTypes.Client;
                proxy.BaseObjectName = LinkedClientName;
                cell.Value = proxy.Json;
            }

            dto.Cells.Add(cell);
            cell = new TableCellDto();
            cell.CellType = TableCellTypes.Text;
            // The comment goes in as stored, and it may be empty.
            cell.Value = Comment;
            dto.Cells.Add(cell);
            return dto;
        }

        /// <summary>
        /// Builds the card-style DTO. It uses the same due-time, recipient and link rules as
        /// ConvertToTableRowDto, but returns a status value instead of a colour.
        /// </summary>
        public NotificationDto ConvertToDto()
        {
            var dto = new NotificationDto();
            dto.Id = Id;
            dto.QuikDeleteAvailable = QuikDeleteAvailable;
            // As in the table row, a missing due time is treated as "now".
            var nt = NotificationTime ?? DateTime.UtcNow;
            dto.Time = nt;
            dto.OnlyTimeString = CommonTools.GetSmartYearTimeString(nt.ToLocalTime());
            if (nt > DateTime.UtcNow)
            {
                dto.OnlyDeltaString = (DateTime.UtcNow - nt).GetTimeIntervalString(true, true, true);

                // Future times are shown as the local time followed by "(через …)", meaning "in
                // …", with the interval.
                dto.TimeString = $"{CommonTools.GetSmartYearTimeString(nt.ToLocalTime())} (через {(DateTime.UtcNow - nt).GetTimeIntervalString(true, true, true)})";
            }
            else
            {
                dto.OnlyDeltaString = (nt - DateTime.UtcNow).GetTimeIntervalString(true, true, true);
                // Past times get "(просрочено …)", meaning "overdue by …", with the interval.
                dto.TimeString = $"{CommonTools.GetSmartYearTimeString(nt.ToLocalTime())} (просрочено {(nt - DateTime.UtcNow).GetTimeIntervalString(true, true, true)})";

                // More than one hour past sets Warning. Within the first hour sets Killed. A
                // future time leaves DataValueType at its default.
                if (nt.AddHours(1) < DateTime.UtcNow)
                {
                    dto.DataValueType = DataValueTypes.Warning;
                }
                else
                {
                    dto.DataValueType = DataValueTypes.Killed;
                }
            }

            if (TargetUserCodesList != null && TargetUserCodesList.Count > 0)
            {
                dto.UserName = string.Join(",",
                    TargetUserCodesList.Select(code => UserItemsFactory.Instance.GetUser(code, true, null)));
            }

            // As in the table row, role names, when any exist, overwrite the user names in
            // UserName.
            if (TargetCustomRoles != null && TargetCustomRoles.Count > 0)
            {
                dto.UserName = string.Join(",", TargetCustomRoles
                    .Select(code => UserRolesCacheManager.Instance.GetById(code)?.RoleName)
                    .Where(x => x != null));
            }

            // The event type shown here and the GroupType come from NotificationSubTypeLn through
            // NotificationEventType.
            dto.NotificationType = NotificationEventType ?? DRADELIN.Base.Notifications.NotificationEventTypes.Unknown;
            dto.GroupType = NotificationGroupType;
            dto.Comment = Comment;
            if (LinkedClientCode > 0)
            {
                dto.Client = new BaseObjectProxy();
                dto.Client.BaseObjectId = LinkedClientCode;
                dto.Client.BaseObjectType = BaseObjectTypes.Client;
                dto.Client.BaseObjectName = LinkedClientName;
            }

            // Header and LinkedObject are filled only for a linked object, using the stored name,
            // not the "#code" title.
            if (LinkedObjectCode > 0)
            {
                dto.LinkedObject = new BaseObjectProxy();
                dto.LinkedObject.BaseObjectId = LinkedObjectCode;
                dto.LinkedObject.BaseObjectType = LinkedObjectType;
                dto.LinkedObject.BaseObjectName = LinkedObjectName;
                dto.Header = LinkedObjectType.ToBaseViewRepresentation();
                dto.Header += " #" + LinkedObjectCode;
            }

            return dto;
        }

        /// <summary>
        /// Groups event types for display. FeedBack and ClientRecall share a group, and TpsEvent
        /// maps to Monitoring.
        /// </summary>
        public NotificationGroupTypes NotificationGroupType
        {
            get
            {
                if (NotificationEventType != null)
                {
                    // Values of the enum without a named case, which the cast from
                    // NotificationSubTypeLn can produce, fall to Unknown.
                    switch (NotificationEventType)
                    {
                        case NotificationEventTypes.FeedBack:
                        case NotificationEventTypes.ClientRecall:
                            return NotificationGroupTypes.FeedBack;
                        case NotificationEventTypes.MissedCall:
                            return NotificationGroupTypes.MissedCall;
                        case NotificationEventTypes.NewItem:
                            return NotificationGroupTypes.NewItem;
                        case NotificationEventTypes.TpsEvent:
                            return NotificationGroupTypes.Monitoring;
                        case NotificationEventTypes.Unknown:
                        case NotificationEventTypes.System:
                        case NotificationEventTypes.Common:
                        case NotificationEventTypes.ItemChange:
                        case NotificationEventTypes.TaskFinished:
                        case NotificationEventTypes.TaskStarted:
                            return NotificationGroupTypes.OtherEvets;
                        default: return NotificationGroupTypes.Unknown;
                    }
                }

                return NotificationGroupTypes.Unknown;
            }
        }
        #endregion

        #region Conctructors

        /// <summary>
        /// Создаёт пустой экземпляр класса <see cref="Notification"/>
        /// </summary>
        public Notification()
        {
        }

        /// <summary>
        /// Создаёт новый экземпляр класса <see cref="Notification"/> с указанным идентификатором
        /// </summary>
        /// <param name="id">Уникальный идентификатор</param>
        public Notification(long id) : base(id)
        {
        }

        /// <summary>
        /// Создаёт новый экземпляр класса <see cref="Notification"/> из записи в таблице БД с 
        /// указанным идентификатором
        /// </summary>
        /// <param name="id">Уникальный идентификатор</param>
        /// <param name="transaction">Транзакция в БД</param>
        public Notification(long id, IDbTransaction transaction) : base(id, transaction)
        {
        }

        /// <summary>
        /// Wraps a service-layer task; the base class decides what is copied from it.
        /// </summary>
        public Notification(OBBELOR.Libs.Services.Tasks.Task task) :
             base(task)
        {

        }
        #endregion

        #region Public methods

        /// <summary>
        /// Gives the base class the table name "Notifications" for its SQL.
        /// </summary>
        protected override string GetTableName() => TableName;

        /// <summary>
        /// No extra preparation before an update beyond what the base does.
        /// </summary>
        protected override void PreUpdate()
        {
        }

        /// <summary>
        /// No extra preparation before an insert beyond what the base does.
        /// </summary>
        protected override void PreAdd()
        {
        }

        #endregion

        #region Protected methods

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            // The base columns are read first, then this class's columns by name, so every listed
            // column must be present in the query result.
            base.LoadAdditionalFields(reader);

            LinkedObjectTypeSh = Convert.ToInt16(reader[LinkedObjectTypeShFieldName]);
            LinkedObjectCode = Convert.ToInt64(reader[LinkedObjectCodeFieldName]);
            // DBNull.ToString() returns "", so empty text columns load as empty strings.
            LinkedObjectName = reader[LinkedObjectNameFieldName].ToString() ?? "";
            NotificationAuthorCode = Convert.ToInt64(reader[NotificationAuthorCodeFieldName]);
            NotificatioAuthorName = reader[NotificatioAuthorNameFieldName].ToString() ?? "";
            Comment = reader[CommentFieldName].ToString() ?? "";
            // A NULL due time stays null. Otherwise the ticks are kept and only the kind is set to
            // UTC, with no time-zone shift.
            NotificationTime = reader.IsDBNull(reader.GetOrdinal(NotificationTimeFieldName)) ? (DateTime?) null : new DateTime(Convert.ToDateTime(reader[NotificationTimeFieldName]).Ticks, DateTimeKind.Utc);
            TargetUserCodes = reader[TargetUserCodesFieldName].ToString() ?? "";
            TargetBranchCodes = reader[TargetBranchCodesFieldName].ToString() ?? "";
            IsFinished = (bool) reader[IsFinishedFieldName];
            CompletorCode = Convert.ToInt64(reader[CompletorCodeFieldName]);
            // Unlike the other text columns, this one has no ?? "" fallback.
            CompletorName = reader[CompletorNameFieldName].ToString();
            NotificationTypeSh = Convert.ToInt16(reader[NotificationTypeShFieldName]);
            SlaveObject1TypeSh = Convert.ToInt16(reader[SlaveObject1TypeShFieldName]);
            SlaveObject1Code = Convert.ToInt64(reader[SlaveObject1CodeFieldName]);
            SlaveObject1Name = reader[SlaveObject1NameFieldName].ToString() ?? "";
            // Role strings are loaded raw. The TargetCustomRoles and HolderCustomRoles properties
            // deserialize them when read.
            TargetCustomRolesString = reader[TargetCustomRolesFieldName]?.ToString() ?? "";
            HolderCustomRolesString = reader[HolderCustomRolesFieldName]?.ToString() ?? "";
            // The property TargetOLDRolesString maps to the column TargetRoleCodes, and its
            // parameter is @TargetRoleCodes. In the shown code it is only loaded and saved;
            // addressing uses TargetCustomRoles instead.
            TargetOLDRolesString = reader[TargetOLDRolesFieldName]?.ToString() ?? "";
            // This column backs NotificationEventType. NotificationTypeSh is a separate column
            // that is stored unchanged.
            NotificationSubTypeLn = Convert.ToInt64(reader[NotificationSubTypeLnFieldName]);
            LinkedClientCode = Convert.ToInt64(reader[LinkedClientCodeFieldName]);
            LinkedClientName = reader[LinkedClientNameFieldName].ToString() ?? "";
        }

        /// <summary>
        /// Adds one parameter per extra column, named after the column. Null strings are sent as ""
        /// rather than DBNull.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@LinkedObjectTypeSh", LinkedObjectTypeSh);
            cmd.Parameters.AddWithValue("@LinkedObjectCode", LinkedObjectCode);
            cmd.Parameters.AddWithValue("@LinkedObjectName", LinkedObjectName ?? "");
            cmd.Parameters.AddWithValue("@NotificationAuthorCode", NotificationAuthorCode);
            cmd.Parameters.AddWithValue("@NotificatioAuthorName", NotificatioAuthorName ?? "");
            cmd.Parameters.AddWithValue("@Comment", Comment ?? "");
            // No @NotificationTime parameter is added when the time is null.
            if (NotificationTime != null)
            {
                cmd.Parameters.AddWithValue("@NotificationTime", NotificationTime);
            }

            cmd.Parameters.AddWithValue("@TargetUserCodes", TargetUserCodes ?? "");
            cmd.Parameters.AddWithValue("@TargetBranchCodes", TargetBranchCodes ?? "");
            cmd.Parameters.AddWithValue("@IsFinished", IsFinished);
            cmd.Parameters.AddWithValue("@CompletorCode", CompletorCode);
            cmd.Parameters.AddWithValue("@CompletorName", CompletorName ?? "");
            cmd.Parameters.AddWithValue("@NotificationTypeSh", NotificationTypeSh);
            cmd.Parameters.AddWithValue("@SlaveObject1TypeSh", SlaveObject1TypeSh);
            cmd.Parameters.AddWithValue("@SlaveObject1Code", SlaveObject1Code);
            cmd.Parameters.AddWithValue("@SlaveObject1Name", SlaveObject1Name ?? "");
            cmd.Parameters.AddWithValue("@TargetCustomRolesString", TargetCustomRolesString ?? "");
            cmd.Parameters.AddWithValue("@HolderCustomRolesString", HolderCustomRolesString ?? "");
            // The old role string is saved under @TargetRoleCodes, matching the column name used
            // when loading.
            cmd.Parameters.AddWithValue("@TargetRoleCodes", TargetOLDRolesString ?? "");
            cmd.Parameters.AddWithValue("@NotificationSubTypeLn", NotificationSubTypeLn);
            cmd.Parameters.AddWithValue("@LinkedClientCode", LinkedClientCode);
            cmd.Parameters.AddWithValue("@LinkedClientName", LinkedClientName ?? "");
        }

        /// <summary>
        /// Сохраняет основные дополнительные параметры записи в БД
        /// </summary>
        /// <param name="cmd">Команда SQL</param>
        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            // Sends the same parameter set as AddAdditionalFields, including the skipped
            // @NotificationTime when the time is null. A column added to one method needs the
            // matching line in the other and in LoadAdditionalFields.
            base.UpdateAdditionalFields(cmd);
            cmd.Parameters.AddWithValue("@LinkedObjectTypeSh", LinkedObjectTypeSh);
            cmd.Parameters.AddWithValue("@LinkedObjectCode", LinkedObjectCode);
            cmd.Parameters.AddWithValue("@LinkedObjectName", LinkedObjectName ?? "");
            cmd.Parameters.AddWithValue("@NotificationAuthorCode", NotificationAuthorCode);
            cmd.Parameters.AddWithValue("@NotificatioAuthorName", NotificatioAuthorName ?? "");
            cmd.Parameters.AddWithValue("@Comment", Comment ?? "");
            if (NotificationTime != null)
            {
                cmd.Parameters.AddWithValue("@NotificationTime", NotificationTime);
            }

            cmd.Parameters.AddWithValue("@TargetUserCodes", TargetUserCodes ?? "");
            cmd.Parameters.AddWithValue("@TargetBranchCodes", TargetBranchCodes ?? "");
            cmd.Parameters.AddWithValue("@IsFinished", IsFinished);
            cmd.Parameters.AddWithValue("@CompletorCode", CompletorCode);
            cmd.Parameters.AddWithValue("@CompletorName", CompletorName ?? "");
            cmd.Parameters.AddWithValue("@NotificationTypeSh", NotificationTypeSh);
            cmd.Parameters.AddWithValue("@SlaveObject1TypeSh", SlaveObject1TypeSh);
            cmd.Parameters.AddWithValue("@SlaveObject1Code", SlaveObject1Code);
            cmd.Parameters.AddWithValue("@SlaveObject1Name", SlaveObject1Name ?? "");
            cmd.Parameters.AddWithValue("@TargetCustomRolesString", TargetCustomRolesString ?? "");
            cmd.Parameters.AddWithValue("@HolderCustomRolesString", HolderCustomRolesString ?? "");
            cmd.Parameters.AddWithValue("@TargetRoleCodes", TargetOLDRolesString ?? "");
            cmd.Parameters.AddWithValue("@NotificationSubTypeLn", NotificationSubTypeLn);
            cmd.Parameters.AddWithValue("@LinkedClientCode", LinkedClientCode);
            cmd.Parameters.AddWithValue("@LinkedClientName", LinkedClientName ?? "");
        }

        #endregion

        /// <summary>
        /// Exposed as nullable, but the getter always returns a value cast from
        /// NotificationSubTypeLn, with 0 for a new instance.
        /// </summary>
        public NotificationEventTypes? NotificationEventType
        {
            get
            {
                return (NotificationEventTypes) NotificationSubTypeLn;
            }
            set
            {
                // Assigning null throws InvalidOperationException, because the cast reads .Value
                // on an empty nullable.
                NotificationSubTypeLn = (long) value;
            }
        }
        
        #region LinkedClient

        /// <summary>
        /// Creates a new ClientItemsFactory and looks the client up by code on every call.
        /// </summary>
        public ClientInfo GetLinkedClient(IDbTransaction transaction = null) =>
            new ClientItemsFactory().GetById(LinkedClientCode, transaction);

        /// <summary>
        /// Ссылка на клиента 
        /// </summary>
        public ClientInfo LinkedClient
        {
            // Each read performs the lookup again, through GetLinkedClient with no transaction.
            get { return GetLinkedClient(); }
            set
            {
                // Clearing the client stores -1 and "", which both DTO converters treat as "no
                // client".
                LinkedClientCode = value?.BaseObjectId ?? -1;
                LinkedClientName = value?.BaseObjectName ?? "";
            }
        }

        #endregion

        #region Stored fields

        /// <summary>
        /// These are raw column values; the typed properties above convert them. LinkedObjectCode
        /// has no initializer, so it starts at 0, which the "greater than zero" checks also treat
        /// as unlinked.
        /// </summary>
        public short LinkedObjectTypeSh { get; set; }

        public long LinkedObjectCode { get; set; }

        public string LinkedObjectName { get; set; }

        public long NotificationAuthorCode { get; set; }

        public string NotificatioAuthorName { get; set; }

        public string Comment { get; set; }

        public DateTime? NotificationTime { get; set; }

        /// <summary>
        /// Holds the '|'-delimited, 18-digit-padded codes written by TargetUserCodesList. Only that
        /// format parses back correctly.
        /// </summary>
        public string TargetUserCodes { get; set; }

        public string TargetBranchCodes { get; set; }

        public bool IsFinished { get; set; }

        public short NotificationTypeSh { get; set; }

        public string TargetOLDRolesString { get; set; }

        public string TargetCustomRolesString { get; set; }

        public string HolderCustomRolesString { get; set; }

        public long NotificationSubTypeLn { get; set; }

        /// <summary>
        /// -1 means "no completor", matching what the Completor setter stores for null.
        /// </summary>
        public long CompletorCode { get; set; } = -1;

        public string CompletorName { get; set; } = "";

        /// <summary>
        /// Starts at -1, not the value of None, so an unassigned subordinate type is -1 until
        /// SlaveObject1 is set or a row is loaded.
        /// </summary>
        public short SlaveObject1TypeSh { get; set; } = -1;

        public long SlaveObject1Code { get; set; } = -1;

        public string SlaveObject1Name { get; set; } = "";

        /// <summary>
        /// -1 means "no client". Both DTO converters include the client only when the code is above
        /// zero.
        /// </summary>
        public long LinkedClientCode { get; set; } = -1;

        public string LinkedClientName { get; set; } = "";

        #endregion
    }
}
