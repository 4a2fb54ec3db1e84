/*
 * Transport names for Umnico chat channels; the WhatsApp name is whatsapp2, and both static
 * properties return the same constants.
 */
using DRADELIN.Base.Chat;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class UmnicoSettings
    {
        public const string MessageChatTypeWhatsApp = "whatsapp2";
        public const string MessageChatTypeTelegram = "telegram";

        public static string ChanellTransportWhatsApp { get => MessageChatTypeWhatsApp; }
        public static string ChanellTransportTelegram { get => MessageChatTypeTelegram; }
    }
}
