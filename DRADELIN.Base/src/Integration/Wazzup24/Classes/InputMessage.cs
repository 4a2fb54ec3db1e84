/*
 * Models one entry of a Wazzup24 webhook, with raw JSON fields including numeric type and status
 * codes, plus PhoneInfo and Client properties holding local records for the message.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class InputMessage
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.InputMessage
        public string messageId { get; set; } = "";

        public string chatType { get; set; } = "";

        public string chatId { get; set; } = "";

        public string channelId { get; set; } = "";

        public string authorName { get; set; } = "";

        /// <summary>
        /// The -1 defaults on the numeric fields remain when the JSON omits them, so an absent
        /// value can be told apart from an explicit 0.
        /// </summary>
        public int authorType { get; set; } = -1;

        public long dateTime { get; set; } = -1L;

        public int type { get; set; } = -1;

        public int status { get; set; } = -1;

        public string text { get; set; } = "";

        public string content { get; set; } = "";

        /// <summary>
        /// Starts as an empty contact, so it stays non-null unless the JSON sends null explicitly.
        /// </summary>
        public InputMessageContact contact { get; set; } = new InputMessageContact();

        [JsonIgnore]
        private Base.Classes.PhoneInfo _phoneInfo;

        private Base.Clients.ClientInfo _client;

        [JsonIgnore]
        public Base.Classes.PhoneInfo PhoneInfo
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
        /// Not marked JsonIgnore, so Newtonsoft.Json includes it under the name Client when
        /// serializing, unlike PhoneInfo.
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
