/*
 * Transport strings that Manager.InitDefaultChannel compares with each channel's transport, trying
 * ChannelTypeWhatsApp first and ChannelTypeTelegram last.
 */
namespace DRADELIN.Base.Integration.Teletype
{
    public class Settings
    {
        public static string ChannelTypeTelegram = "telegram";
        public static string ChannelTypeWhatsApp = "whatsapp_teletype";
        public static string ChannelTypeWhatsAppBusiness = "whatsapp_edna";
        public static string ChannelTypeAvito = "avito";
    }
}
