/*
 * Models one message from a Wazzup24 v3 webhook, split across three partial declarations of the
 * same class: an echo flag, a read status derived from the raw status string, and the JSON-bound
 * fields with two slots for local phone and client records. StatusType converts status into the
 * shared ReadStatusTypes enum, and HookMessagesResultV3 collects these messages.
 */
using System;

namespace DRADELIN.Base.Integration.Wazzup24.Classes.v3
{
    public partial class InputMessageV3
    {
            public bool isEcho { get; set; }
    }

    public partial class InputMessageV3
    {
            /// <summary>
            /// Computed on each read; it has no JsonIgnore, so Newtonsoft.Json writes it on
            /// serialization, but reading JSON cannot set it.
            /// </summary>
            public DRADELIN.Base.Chat.ReadStatusTypes StatusType
            {
                get
                {
                    // Matching is exact and case-sensitive: Read or an empty status gives None.
                    // This mapping accepts inbound and delivered, while InputStatusV3 expects
                    // received for the delivered state.
                    switch (this.status)
                    {
                        case "sent": return DRADELIN.Base.Chat.ReadStatusTypes.Sent;
                        case "delivered": return DRADELIN.Base.Chat.ReadStatusTypes.Delivered;
                        case "read": return DRADELIN.Base.Chat.ReadStatusTypes.Read;
                        case "inbound": return DRADELIN.Base.Chat.ReadStatusTypes.Inbound;
                        default: return DRADELIN.Base.Chat.ReadStatusTypes.None;
                    }
                }
            }
    }

    public partial class InputMessageV3
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.v3.InputMessageV3
        public string messageId { get; set; } = "";

        /// <summary>
        /// Keeps the library's minimum system date when the JSON omits the field.
        /// </summary>
        public DateTime dateTime { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        public string channelId { get; set; } = "";

        public string chatType { get; set; } = "";

        public string chatId { get; set; } = "";

        public string avitoProfileId { get; set; } = "";

        public string type { get; set; } = "";

        public string text { get; set; } = "";

        public string status { get; set; } = "";

        public string authorName { get; set; } = "";

        public int authorType { get; set; } = -1;

        public string contentUri { get; set; } = "";

        public InputMessageContact contact { get; set; } = new InputMessageContact();

        public Advert advert { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        private DRADELIN.Base.Classes.PhoneInfo _phoneInfo;

        private DRADELIN.Base.Clients.ClientInfo _client;


            [Newtonsoft.Json.JsonIgnore]
            public DRADELIN.Base.Classes.PhoneInfo PhoneInfo
            {
                get
                {
                    return _phoneInfo;
                }
                set
                {
                    _phoneInfo = value;
                }
            }

            /// <summary>
            /// Unlike PhoneInfo, not marked JsonIgnore, so Newtonsoft.Json serializes it under the
            /// name Client.
            /// </summary>
            public Base.Clients.ClientInfo Client
            {
                get
                {
                    return _client;
                }
                set
                {
                    _client = value;
                }
            }
    }
}
