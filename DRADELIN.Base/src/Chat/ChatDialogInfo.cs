/*
 * Represents a chat dialog as a SmartTask and adds its own chat columns to the base task's load,
 * insert and update steps. ContractId, RequestId and FilialId are not stored separately: they read
 * and write the base Object1, Object2 and Object3 slots. ToDto turns a dialog into a display
 * record with three labels. The client label depends on the caller's personal-data access level.
 * The unread label comes from an UnreadShortInfo and its age. The info label joins a line marker,
 * taken from the channel of the first enabled messenger integration, with the formatted EndTime.
 */
using System;
using System.Linq;

using System.Threading.Tasks;
using System.Data;
using System.Data.SqlClient;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Integration.Wazzup24.Classes;
using DRADELIN.Base.Integration.Wazzup24;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils;
using Task = OBBELOR.Libs.Services.Tasks.Task;

namespace DRADELIN.Base.Chat
{
    public class ChatDialogInfo : SmartTask, IBaseObject, IBaseObject<long>
    {

        /// <summary>
        /// The empty-string defaults keep these values non-null before loading.
        /// LoadAdditionalFields uses ToString, so a database NULL also ends up as an empty string.
        /// </summary>
        public string DialogClientFio { get; set; } = "";
        public string Channel { get; set; } = "";
        public string ChannelId { get; set; } = "";
        public string ClientAccount { get; set; } = "";
        public string ClientUsername { get; set; } = "";
        public string ExternalCode { get; set; } = "";



        #region конструкторы

        public ChatDialogInfo() : base() { }

        public ChatDialogInfo(long id) : base(id) { }

        public ChatDialogInfo(long id, IDbTransaction transaction) : base(id, transaction) { }

        public ChatDialogInfo(Task task) : base(task) { }

        #endregion




        /// <summary>
        /// The caller supplies both the access level, which decides whether the raw ClientAccount
        /// may be shown, and the unread summary, which may be null.
        /// </summary>
        public ChatDialogInfoDto ToDto(CommonPermitionLevels personalDataAccessLevel, UnreadShortInfo unreadMetaInfo)
        {
            ChatDialogInfoDto ret = new ChatDialogInfoDto();

            ret.DialogId = Id;
            ret.ChangedReason = ChangedReason;
            ret.DialogClientId = DialogClientId;
            ret.DialogClientFio = this.DialogClientFio;

            ret.Channel = Channel;
            ret.ChannelId = ChannelId;

            ret.IsFinihed = IsFinihed;
            ret.ContractId = ContractId;
            ret.RequestId = RequestId;
            ret.FilialId = FilialId;

            ret.EmployeeId = EmployeeId;
            ret.EmployeeTitle = EmployeeTitle;

            // LastMessageTime and the time shown in LabelInfo both come from EndTime.
            ret.LastMessageTime = EndTime;


            // AlreadyExists is always false when the record is built here.
            ret.AlreadyExists = false;

            // The client label falls back in order: the client's full name, then ClientAccount if
            // access is Full, then "неизвестно". For example, an empty name with Full access and
            // account "user1" gives "user1". With any other access level it gives "неизвестно".
            ret.LabelClient = this.DialogClientFio;
            if (string.IsNullOrEmpty(ret.LabelClient))
            {
                ret.LabelClient = "неизвестно";
                if (personalDataAccessLevel == CommonPermitionLevels.Full && !string.IsNullOrEmpty(ClientAccount))
                {
                    ret.LabelClient = ClientAccount;
                }
            }

            ret.UnreadMetaInfo = unreadMetaInfo;
            // The unread label is built only when the count is positive, and the age format
            // depends on the time since CreationTime. For Count 3: 45 minutes gives "+3, 45 м.";
            // 90 minutes gives "+3, 1 ч. 30 м."; 2 days 5 hours gives "+3, 2 д. 5 ч.".
            if (unreadMetaInfo != null && unreadMetaInfo.Count > 0)
            {
                ret.LabelUnread = "+" + unreadMetaInfo.Count.ToString();

                // The age is measured against local time, so CreationTime is compared as a local
                // value.
                TimeSpan diff = DateTime.Now - unreadMetaInfo.CreationTime;
                if (diff.TotalMinutes > 60)
                {
                    if (diff.TotalMinutes > 24 * 60)
                    {
                        ret.LabelUnread += ", " + diff.Days.ToString() + " д. " + diff.Hours.ToString() + " ч.";
                    }
                    else
                    {
                        ret.LabelUnread += ", " + diff.Hours.ToString() + " ч. " + diff.Minutes.ToString() + " м.";
                    }
                }
                else
                {
                    ret.LabelUnread += ", " + diff.Minutes.ToString() + " м.";
                }

            }

            string lineType = "";
            ChannelInfo chanell = null;
            // Only one integration is consulted, the first whose flag equals the string "1",
            // checked in the order Wazzup24, Teletype, Umnico. Umnico channels are matched on id
            // rather than channelId.
            if (Integration.Config.Wazzap24_Enabled == "1")
            {
                chanell = Manager.Chanells.FirstOrDefault((x) => x.channelId == ChannelId);
            }
            else if (Integration.Config.Teletype_Enabled == "1")
            {
                chanell = Integration.Teletype.Manager.Chanells.FirstOrDefault((x) => x.channelId == ChannelId);
            }
            else if (Integration.Config.Umnico_Enabled == "1")
            {
                chanell = Integration.Umnico.Manager.Chanells.FirstOrDefault((x) => x.id == ChannelId);
            }
            Telephony.LineNumberAlias alias = null;
            if (chanell != null)
            {
                // The alias search type is WhatsApp or Telegram depending on the channel
                // transport, and Unknown for anything else. An alias matches when its LineNumber
                // equals either the channel's plainId or its identifier.
                if (Telephony.LineNumbersManager.Aliases != null)
                {
                    var searchType = Telephony.TypeLineNumberAlias.Unknown;
                    if (chanell.transport == WazzupSettings.ChanellTransportWhatsApp ||
                        chanell.transport == WazzupSettings.ChanellTransportWhatsAppBusiness ||
                        chanell.transport == Integration.Teletype.Settings.ChannelTypeWhatsApp ||
                        chanell.transport == Integration.Teletype.Settings.ChannelTypeWhatsAppBusiness ||
                        chanell.ChannelType == Integration.Umnico.Classes.ChannelType.whatsapp2
                        )
                    {
                        searchType = Telephony.TypeLineNumberAlias.MessangerWhatsapp;
                    }
                    else if (chanell.transport == WazzupSettings.ChanellTransportTelegram ||
                        chanell.transport == Integration.Teletype.Settings.ChannelTypeTelegram ||
                        chanell.ChannelType == Integration.Umnico.Classes.ChannelType.telegram
                        )
                    {
                        searchType = Telephony.TypeLineNumberAlias.MessangerTelegram;
                    }
                    alias = Telephony.LineNumbersManager.Aliases.FirstOrDefault((x) => x.TypeLineNumber == searchType &&
                        (x.LineNumber == chanell.plainId || x.LineNumber == chanell.identifier));
                }

                if (alias != null)
                {
                    // A configured short alias wins over any label derived from the channel
                    // itself.
                    lineType = alias.ShortAlias;
                    if (string.IsNullOrEmpty(lineType))
                    {
                        // Without a short alias the first 7 characters of the line number are
                        // used. A shorter number is used whole.
                        lineType = alias.LineNumber.Substring(0, Math.Min(7, alias.LineNumber.Length));
                    }
                }
                else
                {
                    // With no alias, the line marker is the last two characters of plainId
                    // (Wazzup24) or of identifier (Umnico); under Teletype it stays empty. For
                    // example, plainId "79991234567" gives "67", and a WhatsApp transport makes
                    // that "67 Wh".
                    string state = "";
                    if (Integration.Config.Wazzap24_Enabled == "1")
                    {
                        lineType = chanell.plainId.Substring(chanell.plainId.Length - 2, 2);
                        state = chanell.state;
                        
                    }
                    else if (Integration.Config.Umnico_Enabled == "1")
                    {
                        lineType = chanell.identifier.Substring(chanell.identifier.Length - 2, 2);
                        state = chanell.status;
                    }

                    if (chanell.transport == WazzupSettings.ChanellTransportWhatsApp ||
                        chanell.transport == WazzupSettings.ChanellTransportWhatsAppBusiness ||
                        chanell.transport == Integration.Teletype.Settings.ChannelTypeWhatsApp ||
                        chanell.transport == Integration.Teletype.Settings.ChannelTypeWhatsAppBusiness ||
                        chanell.ChannelType == Integration.Umnico.Classes.ChannelType.whatsapp2
                        )
                    {
                        lineType += " Wh";
                    }
                    else if (chanell.transport == WazzupSettings.ChanellTransportTelegram ||
                        chanell.transport == Integration.Teletype.Settings.ChannelTypeTelegram ||
                        chanell.ChannelType == Integration.Umnico.Classes.ChannelType.telegram
                        )
                    {
                        lineType += " Tg";
                    }
                    else if (chanell.transport == WazzupSettings.ChanellTransportAvito || chanell.transport == Integration.Teletype.Settings.ChannelTypeAvito)
                    {
                        lineType += " Av";
                    }
                    // The state check runs after the suffix, so an inactive channel replaces the
                    // whole marker with "не активен". Teletype passes an empty state here.
                    if (WazzupUtils.GetChannelState(state) != ChannelState.active)
                    {
                        lineType = "не активен";
                    }
                }
                

            }

            // The separator is added only when a marker exists. For example, the result is "67 Wh,
            // " followed by EndTime, or just the EndTime when there is no channel.
            if (!string.IsNullOrEmpty(lineType))
            {
                lineType += ", ";
            }
            ret.LabelInfo = lineType + this.EndTime.ToString(Config.NotYearTimeMediumFormat);

            return ret;
        }

        #region KORM
        protected override string GetTableName()
        {
            // Reads and writes for this type go to the table named by ChatDialogsFactory.
            return ChatDialogsFactory.TableName;
        }
        #endregion KORM

        #region IBaseObject
        public long BaseObjectId
        {
            get { return Id; }
        }

        public DateTime BaseObjectDate
        {
            get { return CreationTime; }
        }

        public virtual BaseObjectTypes BaseObjectType
        {
            get { return BaseObjectTypes.ChatDialog; }
        
        }

        /// <summary>
        /// The display name of the base object is its creation time in the default medium format.
        /// </summary>
        public string BaseObjectName
        {
            get { return CreationTime.ToString(Config.DefaultTimeMediumFormat); }
        }
        #endregion IBaseObject

        public ChangedDialogReasonTypes ChangedReason { get; set; }

        public long DialogClientId { get; set; }

        public bool IsFinihed { get; set; }

        /// <summary>
        /// ContractId is an alias of Object1, so setting either one changes the other. RequestId
        /// and FilialId work the same way with Object2 and Object3.
        /// </summary>
        public long ContractId
        {
            set { Object1 = value; }
            get { return Object1; }
        }

        public long RequestId
        {
            set { Object2 = value; }
            get { return Object2; }
        }

        public long FilialId
        {
            set { Object3 = value; }
            get { return Object3; }
        }



        /// <summary>
        /// Reads the chat columns after the base task fields. DialogClientId and IsFinihed go
        /// through Convert, so those columns need non-NULL values.
        /// </summary>
        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            Channel = reader["Channel"].ToString();
            ClientAccount = reader["ClientAccount"].ToString();
            DialogClientId = Convert.ToInt64(reader["DialogClientId"]);
            DialogClientFio = reader["DialogClientFio"].ToString();
            IsFinihed = Convert.ToBoolean(reader["IsFinihed"]);
            ChannelId = reader["ChannelId"].ToString();
            ClientUsername = reader["ClientUsername"].ToString();
            ExternalCode = reader["ExternalCode"].ToString();
        }

        /// <summary>
        /// Insert and update bind the same eight parameters. The names must match the column
        /// parameters used in the base class's SQL, so changes to one method must be repeated in
        /// the other.
        /// </summary>
        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@Channel", Channel);
            cmd.Parameters.AddWithValue("@ClientAccount", ClientAccount);
            cmd.Parameters.AddWithValue("@DialogClientId", DialogClientId);
            cmd.Parameters.AddWithValue("@DialogClientFio", DialogClientFio);
            cmd.Parameters.AddWithValue("@IsFinihed", IsFinihed);
            cmd.Parameters.AddWithValue("@ChannelId", ChannelId);
            cmd.Parameters.AddWithValue("@ClientUsername", ClientUsername);
            cmd.Parameters.AddWithValue("@ExternalCode", ExternalCode);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);

            cmd.Parameters.AddWithValue("@Channel", Channel);
            cmd.Parameters.AddWithValue("@ClientAccount", ClientAccount);
            cmd.Parameters.AddWithValue("@DialogClientId", DialogClientId);
            cmd.Parameters.AddWithValue("@DialogClientFio", DialogClientFio);
            cmd.Parameters.AddWithValue("@IsFinihed", IsFinihed);
            cmd.Parameters.AddWithValue("@ChannelId", ChannelId);
            cmd.Parameters.AddWithValue("@ClientUsername", ClientUsername);
            cmd.Parameters.AddWithValue("@ExternalCode", ExternalCode);
        }
    }



}
