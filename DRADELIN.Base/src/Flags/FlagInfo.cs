/*
 * Carries one flag as attached to an object, copying display and notification settings from its
 * template and adding who set it, when, and with what comment. FromDto and ConvertToDto move it to
 * and from a compact DTO, and the template cache restores the settings that the DTO omits.
 * SendAddFlagNotification raises a notification for flags newly being set, addressed to the chosen
 * roles, and logs any failure instead of passing it on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.Base.Common.Utils.ViewHelpers;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common;

namespace DRADELIN.Base.Flags
{
    public class FlagInfo
    {
        public FlagInfo()
        {
        }

        /// <summary>
        /// Отображать ли флаг строки списка цветом
        /// </summary>
        public bool IsPrivate;

        /// <summary>
        /// Цвет флага
        /// </summary>
        public string ColorCode = "";

        /// <summary>
        /// Отображать ли строки в списке цветом флага
        /// </summary>
        public bool DrawRowWithFlagColor;

        /// <summary>
        /// Наименование
        /// </summary>
        public string Title = "";

        /// <summary>
        /// Код флага
        /// </summary>
        public string FlagCode = "";

        /// <summary>
        /// Идентификатор шаблона флага
        /// </summary>
        public long TemplateId;

        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment = "";

        /// <summary>
        /// Отправлять ли оповещение
        /// </summary>
        public bool SendNotification;

        /// <summary>
        /// Доступность действия только для ролей
        /// </summary>
        public List<string> SendNotificationsUserRoles = new List<string>();

        /// <summary>
        /// Текст оповещения
        /// </summary>
        public string SendNotificationText = "";

        /// <summary>
        /// Дополнительные филиалы на которых видно отображается флаг
        /// </summary>
        public List<long> AdditionalFilials = new List<long>();

        /// <summary>
        /// Устанавливается ли сейчас флаг
        /// </summary>
        public bool NewFlag;

        /// <summary>
        /// Кто установил флаг
        /// </summary>
        public long UserId;

        /// <summary>
        /// Имя юзера установившего флаг
        /// </summary>
        public string UserName = "";

        /// <summary>
        /// Дата добавления
        /// </summary>
        public DateTime AddingTime = DateTime2.MinSystemDate;

        /// <summary>
        /// Дата отправки оповещения
        /// </summary>
        public DateTime SendNotificationTime = DateTime2.MinSystemDate;

        /// <summary>
        /// A shallow copy: the clone shares the SendNotificationsUserRoles and AdditionalFilials
        /// lists, so changing either list changes it in both objects.
        /// </summary>
        public FlagInfo Clone()
        {
            return new FlagInfo()
            {
                ColorCode = ColorCode,
                IsPrivate = IsPrivate,
                DrawRowWithFlagColor = DrawRowWithFlagColor,
                Title = Title,
                FlagCode = FlagCode,
                TemplateId = TemplateId,

                Comment = Comment,
                SendNotification = SendNotification,
                SendNotificationsUserRoles = SendNotificationsUserRoles,
                SendNotificationText = SendNotificationText,
                SendNotificationTime = SendNotificationTime,
                NewFlag = NewFlag,
                AdditionalFilials = AdditionalFilials,
                OldComment = OldComment,

                UserId = UserId,
                UserName = UserName,
                AddingTime = AddingTime,
            };
        }

        public static FlagInfo FromDto(FlagDto dto)
        {
            var flag = new Flags.FlagInfo();
            DRADELIN.Base.Flags.FlagTemplate tmpFlag;
            // When the template is cached, its settings become the defaults. Otherwise
            // notification, privacy, row colour and branch settings keep their field defaults.
            if (Config.FlagsCache.TryGetValue(dto.TemplateId, out tmpFlag))
            {
                flag = tmpFlag.GetFlagInfo();
            }
            // These eight fields always come from the DTO and override the template values.
            // NewFlag stays false and OldComment stays null.
            flag.ColorCode = dto.Color;
            flag.Title = dto.Title;
            flag.TemplateId = dto.TemplateId;
            flag.FlagCode = dto.Code;
            flag.UserId = dto.UserId;
            flag.UserName = dto.UserName;
            flag.AddingTime = dto.AddingTime;
            flag.Comment = dto.Comment;

            return flag;
        }

        /// <summary>
        /// Старое значение коментария флага, используется при восстановлении мягко удалённых, когда сетится признак нового флага
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string OldComment
        {
            get;
            set;
        }

        public FlagDto ConvertToDto()
        {
            // Only eight fields go into the DTO. After a round trip through FromDto, the remaining
            // settings reflect the template as it is cached at that moment.
            return new FlagDto {Color = ColorCode, Title = Title, TemplateId = TemplateId, Code = FlagCode, UserId = UserId, UserName = UserName, AddingTime = AddingTime, Comment = Comment};
        }

        public override string ToString()
        {
            return this.Title;
        }

        public FlagTemplate GetFlagTemplate()
        {
            // Returns null when the template id is not in the cache.
            FlagTemplate res = null;
            if (Flags.Config.FlagsCache.ContainsKey(this.TemplateId))
            {
                res = Flags.Config.FlagsCache[this.TemplateId];
            }
            return res;
        }

        public void SendAddFlagNotification(long userId, string userName, IBaseObject item, IDbTransaction transaction)
        {
            // A notification is sent only for a flag that is being set now and has notifications
            // enabled.
            if (!SendNotification || !NewFlag)
                return;
            List<string> PossibleUserRoles = new List<string>();
            // A null or empty role list falls through to the else branch, so every role from the
            // factory becomes a recipient.
            if (SendNotificationsUserRoles?.Count > 0)
            {
                PossibleUserRoles.AddRange(SendNotificationsUserRoles);
            }
            else
            {
                // Each role is turned into its string form through StringPresenter built from the
                // role and its Id.
                PossibleUserRoles.AddRange(new UserRoleItemsFactory().GetAll().Select(ur => new StringPresenter<IUserRole>(ur, ur.Id).ToString()).ToList());
            }

            ExceptionsEater.TryCallDefault(() => {
            var notifyManager = new
            NotificationManager(userId, userName, true, new List<string>(),new List<long>(), null);

            notifyManager.UpdateEventNotification(
                null,
                item,
                null,
                string.IsNullOrEmpty(this.SendNotificationText) ? "Установлен новый флаг" : this.SendNotificationText,
                null,
                null,
                PossibleUserRoles,
                SendNotificationTime == DateTime2.MinSystemDate ? DateTime.UtcNow : SendNotificationTime.ToUniversalTime(),
                NotificationEventTypes.TaskFinished,
                transaction
                );
            }, out var exception);
            // If the call reports an exception through its out parameter, it is written to the
            // user log with its message and stack trace, and the method then returns normally. The
            // logger's own error output is ignored.
            if (exception != null)
                UserLogManager.Instance.AddLogActionSafe(UserEventTypes.Error, 
                    UserActionType.None, 
                    "Ошибка при отправке уведомления об установке флага", 
                    null, "", userId, userName, exception.Message, "", exception.StackTrace?.ToString() ?? "", out var err);
            
        }
    }
}
