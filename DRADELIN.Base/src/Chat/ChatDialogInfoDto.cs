/*
 * Carries one chat dialog's display data as plain settable properties with no logic of its own;
 * text fields start empty, ContractId, RequestId, FilialId and EmployeeId start at -1, and
 * LastMessageTime starts at DateTime2.MinSystemDate, so a field that was never filled can be told
 * apart from a real value.
 */
using OBBELOR.Libs;
using System;

namespace DRADELIN.Base.Chat
{
    public class ChatDialogInfoDto
    {
        public String DialogClientFio { get; set; } = "";
        public String Channel { get; set; } = "";
        public String ChannelId { get; set; } = "";

        public String ClientAccount { get; set; } = "";
        public String ClientUsername { get; set; } = "";

        public Int64 ContractId { get; set; } = -1;
        public Int64 RequestId { get; set; } = -1;
        public Int64 FilialId { get; set; } = -1;
        public Int64 EmployeeId { get; set; } = -1;
        public String EmployeeTitle { get; set; } = "";

        public String LabelClient { get; set; } = "";

        /// <summary>
        /// счетчик непрочитанных (больше 50 -> 51+)
        /// </summary>
        public String LabelUnread { get; set; } = "";

        /// <summary>
        /// общее кол-во сообщений
        /// </summary>
        public String LabelInfo { get; set; } = "";

        public DateTime LastMessageTime { get; set; } = DateTime2.MinSystemDate;

        public Int64 DialogId { get; set; }
        public ChangedDialogReasonTypes ChangedReason { get; set; }
        public Int64 DialogClientId { get; set; }
        public Boolean IsFinihed { get; set; }
        /// <summary>
        /// Reference-typed and given no initializer, so it stays null unless a caller sets it.
        /// </summary>
        public UnreadShortInfo UnreadMetaInfo { get; set; }
        public Boolean AlreadyExists { get; set; }
    }
}
