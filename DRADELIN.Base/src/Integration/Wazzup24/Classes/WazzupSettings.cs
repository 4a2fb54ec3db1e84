/*
 * Exposes fixed transport and message chat-type strings as static read-only properties.
 * ChannelInfo.ChannelName compares transport against the transport values. The message chat types
 * reuse the transport values for WhatsApp, WhatsApp Business and Avito. The Telegram chat type is
 * "telegram", which differs from the Telegram transport value "tgapi".
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class WazzupSettings
    {
        public static string ChanellTransportWhatsApp
        {
            get { return "whatsapp"; }
        }


        public static string ChanellTransportWhatsAppBusiness
        {
            get { return "wapi"; }
        }


        public static string ChanellTransportTelegram
        {
            get { return "tgapi"; }
        }


        public static string ChanellTransportAvito
        {
            get { return "avito"; }
        }


        public static string MessageChatTypeWhatsApp
        {
            get { return ChanellTransportWhatsApp; }
        }


        public static string MessageChatTypeWhatsAppBusiness
        {
            get { return ChanellTransportWhatsAppBusiness; }
        }


        public static string MessageChatTypeTelegram
        {
            get { return "telegram"; }
        }


        public static string MessageChatTypeAvito
        {
            get { return ChanellTransportAvito; }
        }
    }
}
