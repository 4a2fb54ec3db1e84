/*
 * Describes a messaging channel as string fields, plus three computed properties that
 * Newtonsoft.Json skips when serializing. Every string except id starts empty. Whether type is
 * empty decides which fields are read: an empty type uses state and transport, otherwise status,
 * the ChannelType mapping of type, and identifier. ChannelState passes the chosen string to
 * WazzupUtils.GetChannelState, and ChannelName appends a transport label to plainId or identifier.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class ChannelInfo
    {
        /// <summary>
        /// Unlike the other strings, id has no initializer and stays null until set.
        /// </summary>
        public string id { get; set; }

        public string channelId { get; set; } = "";

        public string state { get; set; } = "";

        public string type { get; set; } = "";

        public string transport { get; set; } = "";

        public string plainId { get; set; } = "";



        public string login { get; set; } = "";

        public string avatar { get; set; } = "";

        public string exteranlId { get; set; } = "";

        public string status { get; set; } = "";

        public string identifier { get; set; } = "";

        public string url { get; set; } = "";


        [Newtonsoft.Json.JsonIgnore]
        public ChannelState ChannelState
        {
            get
            {
                // A null or empty type maps state; any other type maps status instead, so only one
                // of the two fields is ever consulted.
                if (string.IsNullOrEmpty(type))
                {
                    return WazzupUtils.GetChannelState(state);
                }

                return WazzupUtils.GetChannelState(status);
            }
        }


        /// <summary>
        /// Excluded from JSON and defaults to zero until assigned.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public long SortIndex { get; set; }


        [Newtonsoft.Json.JsonIgnore]
        public Umnico.Classes.ChannelType ChannelType
        {
            get { return Umnico.Classes.UmnicoUtils.GetChannelType(type); }
        }


        [Newtonsoft.Json.JsonIgnore]
        public string ChannelName
        {
            get
            {
                string transportTyp = "";
                string identifierStr = "";


                if (string.IsNullOrEmpty(type))
                {
                    // The comparisons are ordinal and case-sensitive, so a transport that matches
                    // none of these constants exactly gets no label. For example, transport "wapi"
                    // with plainId "123" yields "123 (WhatsApp)".
                    if (transport == WazzupSettings.ChanellTransportWhatsApp 
                        || transport == WazzupSettings.ChanellTransportWhatsAppBusiness
                        || transport == Teletype.Settings.ChannelTypeWhatsApp
                        || transport == Teletype.Settings.ChannelTypeWhatsAppBusiness)
                    {
                        transportTyp = " (WhatsApp)";
                    }
                    else if (transport == WazzupSettings.ChanellTransportAvito
                          || transport == Teletype.Settings.ChannelTypeAvito)
                    {
                        transportTyp = " (Avito)";
                    }
                    else if (transport == WazzupSettings.ChanellTransportTelegram
                        || transport == Teletype.Settings.ChannelTypeTelegram)
                    {
                        transportTyp = " (Telegram)";
                    }

                    // When no transport matched, the result is plainId alone.
                    identifierStr = this.plainId + transportTyp;
                }
                else
                {
                    // Only whatsapp2 and telegram get a label; any other channel type returns
                    // identifier with nothing appended.
                    if (ChannelType == Umnico.Classes.ChannelType.whatsapp2)
                    {
                        transportTyp = " (WhatsApp)";
                    }
                    else if (ChannelType == Umnico.Classes.ChannelType.telegram)
                    {
                        transportTyp = " (Telegram)";
                    }

                    identifierStr = this.identifier + transportTyp;
                }

                return identifierStr;
            }
        }
    }
}
