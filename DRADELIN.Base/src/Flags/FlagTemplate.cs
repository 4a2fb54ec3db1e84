using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.CoreLink;



namespace DRADELIN.Base.Flags
{
    /// <summary>
    /// Flag template stored as a core item: title and code in the item's title fields, settings as
    /// JSON in its description, object type in its owner id.
    /// </summary>
    public class FlagTemplate : CoreValues
    {
        /// <summary>
        /// Сохраняемые настройки
        /// </summary>
        public List<string> EnabledForRoles { get; set; } = new List<string>();
        /// <summary>
        /// The same list instance is handed to every FlagInfo built from this template.
        /// </summary>
        public List<string> SendNotificationsUserRoles { get; set; } = new List<string>();
        public string SendNotificationText { get; set; } = "";

        /// <summary>
        /// Список филиалов на которых начнет виден данный флаг
        /// </summary>
        public List<long> AdditionalFilials = new List<long>();

        /// <summary>
        /// Отправлять ли оповещение
        /// </summary>
        protected bool _sendNotification;

        /// <summary>
        /// Объект шаблона флага.
        /// </summary>
        public Common.BaseObjects.BaseObjectTypes BaseObjectType { get; set; } = Common.BaseObjects.BaseObjectTypes.Contract;

        /// <summary>
        /// Отображать ли флаг строки списка цветом
        /// </summary>
        protected bool _isPrivate;

        /// <summary>
        /// Снимается ли флаг при закрытии объекта
        /// </summary>
        protected bool _takeOffOnClosed;

        /// <summary>
        /// Блокируется ли действие при установке флага
        /// </summary>
        protected bool _isBlocked;

        /// <summary>
        /// Операция заблокированная при установке флага
        /// </summary>
        protected int _blockedOperation = -1;

        /// <summary>
        /// Цвет флага
        /// </summary>
        protected string _colorCode = "";

        /// <summary>
        /// Не используется
        /// </summary>
        protected bool _notUsing;

        /// <summary>
        /// Снимается ли флаг при продлении договора,
        /// если на продлеваемом есть такой же флаг
        /// </summary>
        protected bool _takeOffOnProlongation;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="item"></param>
        public FlagTemplate(Item item)
            : base(item)
        {
            // Settings are read once on construction; later changes to the item description are
            // not picked up.
            InitSettings();
        }

        /// <summary>
        /// Создаст и возвратит инфо этого шаблона с заголовком и кодом взятыми из настроек.
        /// </summary>
        /// <returns></returns>
        public FlagInfo GetFlagInfo()
        {
            // Copies only display and notification settings; user, time and comment are left for
            // the caller to fill.
            return new FlagInfo
            {
                TemplateId = this.ItemID,
                Title = this.Title,
                FlagCode = this.FlagCode,

                IsPrivate = this.IsPrivate,
                DrawRowWithFlagColor = this.DrawRowWithFlagColor,
                ColorCode = this.ColorCode,
                SendNotification = this.SendNotification,
                SendNotificationsUserRoles = this.SendNotificationsUserRoles,
                SendNotificationText = this.SendNotificationText,
                AdditionalFilials = this.AdditionalFilials
            };
        }

        public override string ToString()
        {
            return _item.Title;
        }

        public override bool Update(IDbTransaction transaction = null, StringBuilder operationLog = null)
        {
            bool res = false;
            if (_item != null)
            {
                var settings = new FlagTemplateSettings()
                {
                    ColorCode = ColorCode,
                    TakeOffOnProlongation = TakeOffOnProlongation,
                    TakeOffOnClosed = TakeOffOnClosed,
                    IsPrivate = IsPrivate,
                    IsBlocked = IsBlocked,
                    BlockedOperation = BlockedOperation,
                    NotUsing = NotUsing,
                    EnabledForRoles = EnabledForRoles,
                    RequiredComment = RequiredComment,
                    DrawRowWithFlagColor = DrawRowWithFlagColor,
                    SendNotification = SendNotification,
                    SendNotificationsUserRoles = SendNotificationsUserRoles,
                    AdditionalFilials = AdditionalFilials,
                    SendNotificationText = SendNotificationText
                };

                _item.Description = settings.Serialize(DRADELIN.Base.Config.JsonDateFormatSettings);
                // Writing the owner id on each save fills in the object type for templates created
                // before it was stored.
                _item.OwnerId = (long)BaseObjectType; // делаем возможность дозаполнить информацию о таблице к которой относится шаблон 

                res = base.Update(transaction);
            }
            return res;
        }
        /// <summary>
        /// Инициализация настроек шаблона
        /// </summary>
        private void InitSettings()
        {
            var settings = _item.Description.Deserialize<FlagTemplateSettings>(DRADELIN.Base.Config.JsonDateFormatSettings);
            // A null result is taken to mean the older semicolon format.
            if (settings == null)
            {
                InitSettingsFromString(); // поиск легаси представления, если нет json то не ругаемся в лог
                return;
            }

            settings = settings ?? new FlagTemplateSettings();

            ColorCode = settings.ColorCode;
            TakeOffOnProlongation = settings.TakeOffOnProlongation;
            TakeOffOnClosed = settings.TakeOffOnClosed;
            IsPrivate = settings.IsPrivate;
            IsBlocked = settings.IsBlocked;
            BlockedOperation = settings.BlockedOperation;
            NotUsing = settings.NotUsing;
            EnabledForRoles = settings.EnabledForRoles;
            RequiredComment = settings.RequiredComment;
            DrawRowWithFlagColor = settings.DrawRowWithFlagColor;
            SendNotification = settings.SendNotification;
            SendNotificationsUserRoles = settings.SendNotificationsUserRoles;
            AdditionalFilials = settings.AdditionalFilials;
            SendNotificationText = settings.SendNotificationText;

            // Owner id 0 means the template predates this field and is treated as a contract
            // template.
            BaseObjectType = _item.OwnerId == 0 ? BaseObjectTypes.Contract : (BaseObjectTypes)_item.OwnerId;
        }

        /// <summary>
        /// Устарел, прошу перейти на сериализацию в json
        /// </summary>
        [System.Obsolete("Новое сохранение сделано в json, а не через ;")]
        protected void InitSettingsFromString()
        {
            // At most 14 fields, so a semicolon inside the last field, the notification text,
            // stays part of that text.
            string[] ps = _item.Description.Split(new char[] {';'}, 14, System.StringSplitOptions.None);
            // Each field is optional; missing trailing fields keep their defaults, so shorter
            // strings from fewer settings still load.
            if (ps.Length > 0)
            {
                _colorCode = ps[0];
            }

            if (ps.Length > 1)
            {
                _takeOffOnProlongation = ps[1] == "1";
            }

            if (ps.Length > 2)
            {
                _takeOffOnClosed = ps[2] == "1";
            }


            if (ps.Length > 3)
            {
                _isPrivate = ps[3] == "1";
            }

            if (ps.Length > 4)
            {
                _isBlocked = ps[4] == "1";
            }

            // A field present but not a number leaves the operation as -1, meaning no blocked
            // operation.
            if (ps.Length > 5 && !int.TryParse(ps[5], out _blockedOperation))
            {
                _blockedOperation = -1;
            }

            if (ps.Length > 6)
            {
                _notUsing = ps[6] == "1";
            }

            if (ps.Length > 7)
            {
                EnabledForRoles = ps[7].Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            if (ps.Length > 8)
            {
                RequiredComment = ps[8] == "1";
            }

            if (ps.Length > 9)
            {
                DrawRowWithFlagColor = ps[9] == "1";
            }

            if (ps.Length > 10)
            {
                SendNotification = ps[10] == "1";
            }

            if (ps.Length > 11)
            {
                SendNotificationsUserRoles = ps[11].Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            if (ps.Length > 12)
            {
                var temp = ps[12].Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                // Filial ids ignore spaces, but a non-numeric entry throws and aborts
                // construction.
                AdditionalFilials = temp.Select(x => System.Convert.ToInt64(x.Replace(" ", ""))).ToList();
            }

            if (ps.Length > 13)
            {
                SendNotificationText = ps[13];
            }

            BaseObjectType = (_item.OwnerId == 0) ? BaseObjectTypes.Contract : (BaseObjectTypes)_item.OwnerId;

        }

        /// <summary>
        /// Отображать ли строки в списке цветом флага
        /// </summary>
        public bool DrawRowWithFlagColor { get; set; }
        
        /// <summary>
        /// Отправлять ли оповещение
        /// </summary>
        public bool SendNotification
        {
            get { return _sendNotification; }
            set
            {
                _sendNotification = value;
            }
        }

        /// <summary>
        /// Признак системности флага
        /// </summary>
        public bool IsSystem
        {
            get { return _item.IsSystem; }
        }

        /// <summary>
        /// Отображать ли флаг строки списка цветом
        /// </summary>
        public bool IsPrivate
        {
            get { return _isPrivate; }
            set
            {
                _isPrivate = value;
            }
        }

        /// <summary>
        /// Снимается ли флаг при закрытии объекта
        /// </summary>
        public bool TakeOffOnClosed
        {
            get { return _takeOffOnClosed; }
            set
            {
                _takeOffOnClosed = value;
            }
        }

        /// <summary>
        /// Снимается ли флаг при продлении договора, если на продлеваемом есть такой же флаг
        /// </summary>
        public bool TakeOffOnProlongation
        {
            get { return _takeOffOnProlongation; }
            set
            {
                _takeOffOnProlongation = value;
            }
        }

        /// <summary>
        /// Обязателен ли комментарий к устанавливаемому флагу.
        /// </summary>
        public bool RequiredComment { get; set; }

        /// <summary>
        /// Блокируется ли действие при установке флага
        /// </summary>
        public bool IsBlocked
        {
            get { return _isBlocked; }
            set
            {
                _isBlocked = value;
            }
        }

        /// <summary>
        /// Операция заблокированная при установке флага
        /// </summary>
        public int BlockedOperation
        {
            get { return _blockedOperation; }
            set
            {
                _blockedOperation = value;
            }
        }

        /// <summary>
        /// Не используется
        /// </summary>
        public bool NotUsing
        {
            get { return _notUsing; }
            set
            {
                _notUsing = value;
            }
        }

        /// <summary>
        /// Заголовок (если что-то нужно будет переименовывать - сперва надо будет обработать все случаи вызова этого свойства в коде, коих к 25.01.2018 уже очень много.
        /// </summary>
        public string Title
        {
            // Title is the matching key used by SetFlagIfNotExistsByFlagTitle, so renaming a
            // template breaks callers that pass the old title.
            get { return _item.Title; }
            set { _item.Title = value; }
        }

        /// <summary>
        /// Код флага.
        /// </summary>
        public string FlagCode
        {
            get
            {
                return _item.MetaTitle;
            }
            set
            {
                _item.MetaTitle = value;
            }
        }

        /// <summary>
        /// Удаление
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            return DeleteCoreItem(_item);
        }

        public string ColorCode
        {
            get
            {

                return _colorCode;

            }
            set
            {

                _colorCode = value;

            }
        }
    }
}
