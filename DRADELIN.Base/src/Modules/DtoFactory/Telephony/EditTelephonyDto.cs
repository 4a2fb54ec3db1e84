/*
 * Builds the edit form for a phone call, with call details, subject and result fields, client
 * panels, the client's phones as JSON and reminder fields. The constructor first lets the base
 * build the shared call view, then replaces its window title. It loads the client once through
 * ClientItemsFactory and passes that object, or null, to each ClientDtoFactory panel builder.
 * Builders that take an id get -1 when there is no client. The reminder fields come last, from
 * CommonDtoBlock and the user profile.
 */
using System;
using System.Drawing;
using System.Linq;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Modules.DtoFactory.Clients;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Extensions;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Controls;

namespace DRADELIN.Base.Modules.DtoFactory.Telephony
{
    /// <summary>
    /// DTO редактирования телефонного звонка
    /// </summary>
    public class EditTelephonyDto : BaseTelephonyDto
    {
        #region Полня формы

        public string ClientPhonesJson { get; set; } = "";

        /// <summary>
        /// Клиент
        /// </summary>
        public BaseObjectProxy Client { get; set; }

        #region Информация о звонке
        /// <summary>
        /// Информация о звонке
        /// </summary>
        public GroupViewDto CallInfo { get; set; }

        /// <summary>
        /// Доп. инфо
        /// </summary>
        public AsyncBlockDto AdditionalInfo { get; set; }

        /// <summary>
        /// Предмет разговора
        /// </summary>
        public FilterFieldDto CallSubject { get; set; }

        /// <summary>
        /// Результат разговора
        /// </summary>
        public FilterFieldDto Comment { get; set; }
        #endregion
        #region Клиентская информация
        /// <summary>
        /// Текущий баланс клиента
        /// </summary>
        public FieldViewDto ClientBalancePanel { get; set; } = new FieldViewDto();

        /// <summary>
        /// Дебиторка клиента
        /// </summary>
        public FieldViewDto ClientDebetPanel { get; set; } = new FieldViewDto();

        /// <summary>
        /// Основной расчётный счёт
        /// </summary>
        public AsyncBlockDto PrimaryCurrentClientAccount { get; set; }

        /// <summary>
        /// Скидка
        /// </summary>
        public GroupViewDto ClientDiscountGroup { get; set; } = new GroupViewDto();

        /// <summary>
        /// Характеристика клиента
        /// </summary>
        public FieldViewDto ClientComment { get; set; }
        /// <summary>
        /// Метрики
        /// </summary>
        public AsyncBlockDto PrimaryClientMetrics { get; set; }

        #region Напоминание
        /// <summary>
        /// Время напоминания
        /// </summary>
        public FilterFieldDto TimeReminderField { get; set; }

        /// <summary>
        /// Получатель напоминания
        /// </summary>
        public FilterFieldDto RecipientReminderField { get; set; }
        #endregion
        
        #endregion

        #endregion

        /// <summary>
        /// Leaves every form field at its initializer: ClientPhonesJson is empty, the balance, debt
        /// and discount holders are new empty objects, and all other members stay null.
        /// </summary>
        public EditTelephonyDto()
        {

        }

        /// <summary>
        /// Fills the form blocks in the order the numbered comments show. Fields later in CallInfo
        /// reuse the colour chosen for the connection status.
        /// </summary>
        public EditTelephonyDto(PhoneCall item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryEdit, userProfile)
        {
            // Replaces the title set by the base constructor. The new title is the direction
            // string, a semicolon, then the appearance time as day.month.year
            // hours:minutes:seconds. If that time is null, nothing follows the semicolon.
            var title = item.GetDirectionString();
            WindowTitle = $"{title};{item.AppearedOrCreatedDateTime?.ToString("dd.MM.yyyy HH:mm:ss")}";

            FieldViewDto f;

            // A client code of zero or less leaves Client null.
            if (item.ClientCode > 0)
            {
                Client = new BaseObjectProxy(item.ClientCode, BaseObjectTypes.Client, item.ClientName);
            }

            //1. Инфо о звонке
            CallInfo = new GroupViewDto { Code = "CallInfo", GroupType = GroupViewTypes.CallInfo };
            // The icon name is "phone_" followed by whatever GetDirectionAndStatusCode returns for
            // the call.
            f = new FieldViewDto { Code = "DirectionAndStatus", Title = "", Value = "phone_" + item.GetDirectionAndStatusCode(), FieldType = ViewFieldTypes.Icon};
            CallInfo.Fields.Add(f);

            f = new FieldViewDto { Code = "ConnectionStatus", Title = "", Value = "" };
            // Only three statuses have their own text and colour. Every other value, including an
            // unset one, falls to "Не определено" with NotInitialized.
            switch (item.ConnectionStatus)
            {
                case CallConnectionStatus.SuccessfulConnection:
                    f.Value = "Успешное соединение";
                    f.SystemColor = DataValueTypes.Ok;
                break;
                case CallConnectionStatus.MissedCall:
                    f.Value = "Пропущенный звонок";
                    f.SystemColor = DataValueTypes.Error;
                break;
                case CallConnectionStatus.ClientUnavailable:
                    f.Value = "Недозвон";
                    f.SystemColor = DataValueTypes.Warning;
                break;
                default:
                    f.Value = "Не определено";
                    f.SystemColor = DataValueTypes.NotInitialized;
                break;
            }
            // The group takes the status colour, and the TimeAndDuration field below copies it
            // from the group, so the same colour runs through all three.
            CallInfo.SystemColor = f.SystemColor;
            CallInfo.Fields.Add(f);

            f = new FieldViewDto
            {
                Code = "TimeAndDuration",
                Value = (item.AppearedOrCreatedDateTime?.ToString(Config.DefaultTimeMediumFormat) ?? ""),
                FieldType = ViewFieldTypes.SummaryInfo,
            };
            f.SystemColor = CallInfo.SystemColor;
            // For a call that is not missed, the value becomes the connection time and the
            // detailing is TalkDuration as h:mm:ss. For example, 1 h 5 min 7 s shows "1:05:07".
            // Detailing stays empty if either the connect or the disconnect time is missing.
            if (!item.IsMissed)
            {
                f.Value = item.ConnectedDateTime?.ToString(Config.DefaultTimeMediumFormat) ?? "";
                f.Detailing = (item.ConnectedDateTime == null || item.DisconnectedDateTime == null) ? "" : string.Format(@"{0:h\:mm\:ss}", item.TalkDuration);
                CallInfo.Fields.Add(f);
            }
            else
            {
                // A missed call keeps the appearance time as its value and shows a zero duration.
                f.Detailing = "0:00:00";
                CallInfo.Fields.Add(f);

                //Если установлен перезвон, то это перезвонили после пропущенного
                if (item.CallbackCode > 0 || item.ReconnectCode > 0)
                {
                    //если сохранён перезвонивший
                    var reconnectCaption = item.CallbackCode > 0 ? "Перезвон менеджера" : "Повторный вызов";

                    // The manager-callback caption wins when both CallbackCode and ReconnectCode
                    // are positive. Without both dates the Recall field is still added with an
                    // empty value.
                    f = new FieldViewDto { Code = "Recall", Title = reconnectCaption, Value = ""  };
                    if (item.ReconnectDateTime != null && item.AppearedOrCreatedDateTime != null)
                    {
                        var f1 = item.ReconnectDateTime.Value;
                        TimeSpan reconnectTimeSpan = f1 - item.AppearedOrCreatedDateTime.Value.ToUniversalTime();
                        // Spans over 60 seconds go through GetTimeIntervalString. Shorter ones
                        // show only the seconds component, so a 45-second gap reads "45c.".
                        var reconnectTimeSpanStr = reconnectTimeSpan.TotalSeconds > 60 ? DRADELIN.Base.Utils.CommonTools.GetTimeIntervalString(reconnectTimeSpan, true, true, true) : reconnectTimeSpan.Seconds + "c.";

                        // The result is the local reconnect time followed by the elapsed gap, for
                        // example "... (спустя 45c.)".
                        f.Value = item.ReconnectDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) + $" (спустя {reconnectTimeSpanStr})";
                    }
                    CallInfo.Fields.Add(f);
                }
                else if (item.CallDirection != MangoCalls.Common.CallDirections.Out)
                {
                    //Отсутствие реакции
                    f = new FieldViewDto { Code = "Noreaction", Title = "Отсутствие реакции", Value = "" };
                    // Reached only for a missed call that is not outgoing and has no callback or
                    // reconnect code. The waiting time is measured against the current UTC clock,
                    // so it grows each time the form is built.
                    if (item.AppearedOrCreatedDateTime != null)
                    {
                        DateTime curDateTime = DateTime.UtcNow;
                        TimeSpan reconnectTimeSpan = curDateTime - item.AppearedOrCreatedDateTime.Value.ToUniversalTime();
                        var reconnectTimeSpanStr = reconnectTimeSpan.TotalSeconds > 60 ? DRADELIN.Base.Utils.CommonTools.GetTimeIntervalString(reconnectTimeSpan, true, true, true) : reconnectTimeSpan.Seconds + "c.";

                        f.Value = reconnectTimeSpanStr;
                    }
                    CallInfo.Fields.Add(f);
                }
            }

            //--
            f = new FieldViewDto { Code = "LineNumber", Title = "Входящая линия" ,Value = item.LineNumberStr != null && item.LineNumberStr != ""
                                                                                                                                          ? LineNumbersManager.GetAlias(
                                                                                                                                              item.LineNumberStr)
                                                                                         : "Отсутствует", FieldType = ViewFieldTypes.CommentLeader};
            // The line field shows the alias from LineNumbersManager for a non-empty line number,
            // otherwise "Отсутствует".
            CallInfo.Fields.Add(f);

            //2. Доп. инфо
            AdditionalInfo = new TelephonyDtoFactory().GetCallAdditionalInfoAtEditBlock(item.Id);

            // The combobox offers every CallSubject value except Unknown, each stored as its
            // integer in string form. The default is "1", and the current value starts from the
            // call's saved subject.
            CallSubject = new FilterFieldDto
            {
                FieldId = "CallSubject",
                FieldTitle = "Предмет разговора",
                FieldType = FilterFieldTypes.Combobox,
                DefaultValue = 1.ToString(),
                CurrentValue =
                    ((int)item.CallSubject).ToString(),
                Values =
                    Enum.GetValues(typeof(CallSubject)).Cast<CallSubject>().Where(x => x != DRADELIN.Base.Telephony.CallSubject.Unknown)
                        .Select(x => new FilterFieldValueDto { Title = x.ToBaseViewRepresentation(), Value = ((int)x).ToString() })
                        .ToList(),
                SubItems = new System.Collections.Generic.List<FilterFieldDto>()
            };
            // A linked request overrides the saved subject with Buyout. Failing that, a linked
            // contract sets Buy. A request wins when both codes are positive.
            if (item.RequestCode > 0)
            {
                CallSubject.CurrentValue = ((int)DRADELIN.Base.Telephony.CallSubject.Buyout).ToString();
            }
            else if (item.ContractCode > 0)
            {
                CallSubject.CurrentValue = ((int)DRADELIN.Base.Telephony.CallSubject.Buy).ToString();
            }


            //3. Результат разговора
            Comment = new FilterFieldDto
            {
                FieldId = "txtComment",
                FieldTitle = "Результат разговора",
                FieldType = FilterFieldTypes.Text,
                CurrentValue = item.Comment
            };

            //4. Клиентская информация
            var clientItemsFactory = new ClientItemsFactory();
            var clientDtoFactory = new ClientDtoFactory();

            // The client is fetched only for a positive ClientCode. Otherwise null goes to each
            // panel builder below.
            var clientInfo = item.ClientCode > 0 ? clientItemsFactory.GetById(item.ClientCode) : null;

            ClientBalancePanel = clientDtoFactory.GetCurrentBalancePanel(clientInfo);
            ClientDebetPanel = clientDtoFactory.GetDebitPanel(clientInfo);
            // The account block is always built by id first. When the SplitClientAccountForCompany
            // setting is anything other than "1" and a client exists, the block is rebuilt from
            // the client object, reusing the first block's Code. So the id-based call is still
            // needed in that case.
            PrimaryCurrentClientAccount = clientDtoFactory.GetPrimaryCurrentClientAccountAsyncBlockInfo(clientInfo?.ID ?? -1);
            if (Money.Config.SplitClientAccountForCompany != "1" && clientInfo != null)
            {
                PrimaryCurrentClientAccount = clientDtoFactory.GetAsyncBlockInfo(clientInfo, PrimaryCurrentClientAccount.Code, userProfile);
            }
            ClientDiscountGroup = clientDtoFactory.GetDiscountGroup(clientInfo);
            ClientComment = new FieldViewDto
            {
                Code = "CommentAboutClient",
                Title = "Характеристика клиента",
                FieldType = ViewFieldTypes.Comment,
                Value = clientInfo?.Comment ?? "",
                SystemColor = DataValueTypes.System
            };
            // Detailing reads "Изменён: ", then the local modification time and ", " only when the
            // stored date is later than MinSystemDate, then the user name. With no modifying user
            // id it stays unset.
            if (clientInfo != null && clientInfo.CommentModifiedByUserId > 0)
            {
                ClientComment.Detailing = "Изменён: ";
                if (clientInfo.CommentModifiedDateUtc > OBBELOR.Libs.DateTime2.MinSystemDate)
                {
                    ClientComment.Detailing += clientInfo.CommentModifiedDateUtc.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) + ", ";
                }
                ClientComment.Detailing += clientInfo.CommentModifiedByUserName;
            }
            // Uses the same -1 id rule as the account block when there is no client.
            PrimaryClientMetrics = clientDtoFactory.GetPrimaryClientAsyncBlockInfo(clientInfo?.ID ?? -1);

            // The phones are converted at the Full permission level and serialized with the
            // configured date settings. Without a client the JSON is an empty string.
            var phonesStr = clientInfo != null
                ? clientInfo.Phones.ToDto(DRADELIN.Base.UserRoles.RoleModuleSettings.CommonPermitionLevels.Full).Serialize(
                    Config.JsonDateFormatSettings)
                : null;
            ClientPhonesJson = phonesStr ?? "";

            //5. Напоминание
            CommonDtoBlock.SetReminderFilterFields(userProfile, out var timeField, out var recipientField);

            // Both reminder fields come from CommonDtoBlock, which fills them from the current
            // user profile.
            TimeReminderField = timeField;
            RecipientReminderField = recipientField;
        }



    }
}
