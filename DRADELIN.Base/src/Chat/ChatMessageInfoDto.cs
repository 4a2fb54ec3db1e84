/*
 * Flat transfer copy of a chat message, filled by ChatMessageInfo.ToDto; strings start empty and
 * CreationTime starts at DateTime2.MinSystemDate.
 */
using DRADELIN.Base.Events;
using System;
using OBBELOR.Libs;

namespace DRADELIN.Base.Chat
{
    public class ChatMessageInfoDto
    {
        public String ChannelId { get; set; } = "";
        public String MessageId { get; set; } = "";
        public String MessageText { get; set; } = "";
        public String DialogClientFio { get; set; } = "";
        public DateTime CreationTime { get; set; } = DateTime2.MinSystemDate;
        public Int64 Id { get; set; }
        public Int64 DialogId { get; set; }
        public Int64 DialogClientId { get; set; }
        public Boolean IsUnread { get; set; }
        public EventSlaveObjectType MessageType { get; set; }
        public ReadStatusTypes ReadStatus { get; set; }
        public Int64 FilialId { get; set; }
        /// <summary>
        /// A plain stored flag here, unlike the computed property on ChatMessageInfo, so it holds
        /// whatever value was copied in.
        /// </summary>
        public Boolean IsClientMessage { get; set; }
        public String OwnerTitle { get; set; } = "";
        public Int64 OwnerId { get; set; }
    }
}
