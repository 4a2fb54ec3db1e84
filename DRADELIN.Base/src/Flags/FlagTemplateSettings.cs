using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Transactions;

namespace DRADELIN.Base.Flags
{
    /// <summary>
    /// Настройка флага
    /// </summary>
    public class FlagTemplateSettings
    {
        /// <summary>
        /// Цвет строки с флагом
        /// </summary>
        public string ColorCode { get; set; } = string.Empty;

        /// <summary>
        /// Снять при пролонгации
        /// </summary>
        public bool TakeOffOnProlongation { get; set; }

        /// <summary>
        /// Снять при закрытии
        /// </summary>
        public bool TakeOffOnClosed { get; set; }

        /// <summary>
        /// Блокирует операцию <para />
        /// 0 - No <br />
        /// 1 - Yes <br />
        /// 2 - Yes(if working) <br />
        /// 3 - Yes(if not working) <br />
        /// 4 - Yes(if status)
        /// </summary>
        public int BlockedOperation { get; set; } = -1;

        /// <summary>
        /// Роли, для которых доступен флаг
        /// </summary>
        public List<string> EnabledForRoles { get; set; } = new List<string>();

        /// <summary>
        /// Доступен только системе
        /// </summary>
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Блокируемый/разблокируемый
        /// </summary>
        public bool IsBlocked { get; set; }

        /// <summary>
        /// No description is given for this setting; it is kept as it stands.
        /// </summary>
        public bool NotUsing { get; set; }

        /// <summary>
        /// Требовать написание комментария при снятии
        /// </summary>
        public bool RequiredComment { get; set; }

        /// <summary>
        /// Перекрашивать строку в таблице цветом флага
        /// </summary>
        public bool DrawRowWithFlagColor { get; set; }

        /// <summary>
        /// Отправлять уведомление при создании флага
        /// </summary>
        public bool SendNotification { get; set; }

        /// <summary>
        /// В каких ролях пользователям отправлять уведомления
        /// </summary>
        public List<string> SendNotificationsUserRoles { get; set; } = new List<string>();

        /// <summary>
        /// Дополнительные филиалы для рассылки
        /// </summary>
        public List<long> AdditionalFilials { get; set; } = new List<long>();

        /// <summary>
        /// Текст уведомления
        /// </summary>
        public string SendNotificationText { get; set; } = "";

    }
}
