/*
 * Deserialization model of one webhook message. The lower-case properties bind to the same-named
 * JSON keys, while PhoneInfo and Client are marked JsonIgnore and are filled only by code after
 * parsing.
 */
using Newtonsoft.Json;

using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Integration.Wazzup24.Classes;

namespace DRADELIN.Base.Integration.Umnico.Classes
{

    public class WebhookMessageInfo
    {
        [JsonIgnore()]
        private PhoneInfo _phoneInfo = null;

        [JsonIgnore()]
        private ClientInfo _client = null;

        /// <summary>
        /// Kept as the raw string from the payload; nothing here parses it.
        /// </summary>
        public string datetime { get; set; }

        public string customId { get; set; } = "";

        public ChannelInfo sa { get; set; }

        public string messageId { get; set; } = "";

        public bool incoming { get; set; }

        public MessageInfo message { get; set; }

        public SenderInfo sender { get; set; }

        public SourceInfo source { get; set; }

        [JsonIgnore()]
        public PhoneInfo PhoneInfo
        {
            get => _phoneInfo;
            set => _phoneInfo = value;
        }

        [JsonIgnore()]
        public ClientInfo Client
        {
            get => _client;
            set => _client = value;
        }

    }
}
