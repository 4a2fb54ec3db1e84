/*
 * Builds a compact, display-ready description of one phone call from a PhoneCall and the viewing
 * user's profile, as coded fields and groups for a view layer to render. All the work happens in
 * the parameterized constructor. After the base constructor runs with the LiteView type, it fills
 * the CallInfo group, then a group of primary values (FilialName, line, employee). It then
 * requests an additional-info block from TelephonyDtoFactory and, for connected calls only, adds a
 * call-subject field. The colour picked from the connection status is reused by the time field, so
 * that step must come first.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Extensions;
using DRADELIN.Base.Utils;


namespace DRADELIN.Base.Modules.DtoFactory.Telephony
{
    /// <summary>
    /// CallInfo, AdditionalInfo and CallSubject are set only by the parameterized constructor and
    /// stay null after the parameterless one, while LiteViewBlockGroups starts empty.
    /// </summary>
    public class LiteViewTelephonyDto : BaseTelephonyDto
    {
        public List<GroupViewDto> LiteViewBlockGroups { get; set; } = new List<GroupViewDto>();

        public LiteViewTelephonyDto(){}

        public LiteViewTelephonyDto(PhoneCall item, UserProfileDto userProfile) : base(item, DtoObjectViewType.LiteView, userProfile)
        {
            this.LiteViewBlockGroups = new List<GroupViewDto>();
            // modg and modf are reused cursors: each field or group is built into them and added
            // before the variable is reassigned.
            GroupViewDto modg = null;
            FieldViewDto modf = null;

            this.CallInfo = new GroupViewDto{Code = "CallInfo", GroupType = GroupViewTypes.CallInfo};

                modf = new FieldViewDto{Code = "DirectionAndStatus", Title = "", Value = "phone_" + item.GetDirectionAndStatusCode(), FieldType = ViewFieldTypes.Icon};
                this.CallInfo.Fields.Add(modf);

                modf = new FieldViewDto{Code = "ConnectionStatus", Title = "", Value = ""};
                // Each status maps to a label, a colour and a group Detailing flag: "1" for a
                // successful connection, "0" for missed or unreachable, and an empty string for
                // any other status.
                switch (item.ConnectionStatus)
                {
                case CallConnectionStatus.SuccessfulConnection: modf.Value = "Успешное соединение"; modf.SystemColor = Controls.DataValueTypes.Success; this.CallInfo.Detailing = "1"; break;
                case CallConnectionStatus.MissedCall: modf.Value = "Пропущенный звонок"; modf.SystemColor = Controls.DataValueTypes.Error; this.CallInfo.Detailing = "0"; break;
                case CallConnectionStatus.ClientUnavailable: modf.Value = "Недозвон"; modf.SystemColor = Controls.DataValueTypes.Warning; this.CallInfo.Detailing = "0"; break;
                default: modf.Value = "Не определено"; modf.SystemColor = Controls.DataValueTypes.Regular; this.CallInfo.Detailing = ""; break;
                }
                this.CallInfo.Fields.Add(modf);
                // The colour is saved because modf is replaced next; the time field and the whole
                // CallInfo group both take it.
                var color = modf.SystemColor;
                this.CallInfo.SystemColor = modf.SystemColor;


                // The value starts as the appearance or creation time, or an empty string when
                // that is null; it is overwritten below for calls that were not missed.
                modf = new FieldViewDto{Code = "TimeAndDuration", Value = item.AppearedOrCreatedDateTime?.ToString(Config.DefaultTimeMediumFormat) ?? "", FieldType = ViewFieldTypes.SummaryInfo}; modf.SystemColor = color;
                if (!item.IsMissed)
                {
                    modf.Value = item.ConnectedDateTime?.ToString(Config.DefaultTimeMediumFormat) ?? "";
                    // Duration is filled only when both connection and disconnection times exist;
                    // a TalkDuration of 75 seconds formats as "0:01:15".
                    modf.Detailing = (item.ConnectedDateTime == null || item.DisconnectedDateTime == null) ? "" : string.Format("{0:h\\:mm\\:ss}", item.TalkDuration);
                    
                    this.CallInfo.Fields.Add(modf);
                }
                else
                {
                    modf.Detailing = "0:00:00";
                    this.CallInfo.Fields.Add(modf);
                    
                    // A follow-up line appears when a callback or reconnect exists; if both codes
                    // are positive, the callback title wins.
                    if (item.CallbackCode > 0 || item.ReconnectCode > 0)
                    {
                        modf = new FieldViewDto{Code = "Additional", Title = (item.CallbackCode > 0) ? "Перезвон менеджера" : "Повторный вызов", Value = ""};
                        if (item.ReconnectDateTime != null && item.AppearedOrCreatedDateTime != null)
                        {
                            TimeSpan apptime = (item.ReconnectDateTime.Value) - (item.AppearedOrCreatedDateTime.Value.ToUniversalTime());
                            // Up to 60 seconds the interval is shown as whole seconds, so 45
                            // seconds gives "45c."; longer spans go through
                            // CommonTools.GetTimeIntervalString.
                            string stime = (apptime.TotalSeconds > 60) ? CommonTools.GetTimeIntervalString(apptime, true, true, true) : apptime.Seconds + "c.";
                            modf.Value = item.ReconnectDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) + " (спустя " + stime + ")";
                        }
                        this.CallInfo.Fields.Add(modf);
                    }
                    else
                    {
                        // Without a follow-up, a call whose direction is not InOut gets a line
                        // measuring time from its appearance to the current UTC time.
                        if (item.CallDirection != MangoCalls.Common.CallDirections.InOut)
                        {
                            modf = new FieldViewDto{Code = "Additional", Title = "Отсутствие реакции", Value = ""};
                            if (item.AppearedOrCreatedDateTime != null)
                            {
                                TimeSpan apptime = DateTime.UtcNow - (item.AppearedOrCreatedDateTime.Value.ToUniversalTime());
                                string stime = (apptime.TotalSeconds > 60) ? CommonTools.GetTimeIntervalString(apptime, true, true, true) : apptime.Seconds + "c.";
                                modf.Value = stime;
                            }
                            this.CallInfo.Fields.Add(modf);
                        }
                    }
                }
                

                modf = new FieldViewDto{Code = "Link", Title = "", Value = ""};
                // The link field is always added, but it holds a handler URL only when the
                // recording has an id; a null profile leaves the token empty, since string.Format
                // writes null as empty.
                if (!String.IsNullOrEmpty(item.Recording.RecordingId))
                    modf.Value = string.Format("handlers/callanalysis.ashx?token={0}&operation=getLink&callid={1}", userProfile?.CurrentUserToken, item.Id);
                this.CallInfo.Fields.Add(modf);


            modg = new GroupViewDto{Title = "Данные звонка", Code = "PrimaryValues"};
            this.LiteViewBlockGroups.Add(modg);
                modf = new FieldViewDto{Code = "FilialName", Title = "Филиал", Value = item.FilialName};
                modg.Fields.Add(modf);

                modf = new FieldViewDto{Code = "LineNumber", Title = "Входящая линия", Value = "-"};
                if (!string.IsNullOrEmpty(item.LineNumberStr))            
                    modf.Value = LineNumbersManager.GetAlias(item.LineNumberStr);
                modg.Fields.Add(modf);
            
                modf = new FieldViewDto{Code = "UserName", Title = "Сотрудник", Value = item.UserName, SystemColor = Controls.DataValueTypes.Info};
                modg.Fields.Add(modf);


            // Only an asynchronous block keyed by call id is requested here; its content is not
            // built in this constructor.
            this.AdditionalInfo = new TelephonyDtoFactory().GetCallAdditionalInfoBlock(item.Id);

            // CallSubject stays null unless the connection succeeded; an empty subject string
            // swaps in a fallback title with Warning colour.
            if (item.ConnectionStatus == CallConnectionStatus.SuccessfulConnection)
            {   
                this.CallSubject = new FieldViewDto{Code = "CallSubject", Title = item.CallSubjectStr, Value = item.Comment, FieldType = ViewFieldTypes.Comment};
                if (String.IsNullOrEmpty(item.CallSubjectStr)) { this.CallSubject.Title = "Предмет разговора не определен"; this.CallSubject.SystemColor = Controls.DataValueTypes.Warning; }
            }
        }

        /// <summary>
        /// Информация о звонке
        /// </summary>
        public GroupViewDto CallInfo { get; set; }

        /// <summary>
        /// Дополнительная информация
        /// </summary>
        public AsyncBlockDto AdditionalInfo { get; set; }

        /// <summary>
        /// Предмет звонка
        /// </summary>
        public FieldViewDto CallSubject { get; set; }
    }
}
