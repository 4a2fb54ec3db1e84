/*
 * Holds the web session, UTM tags, advertising client ids and referrer for a tracked call.
 * CallTrakingMetaInfo stores it as JSON, and every property starts as null.
 */
namespace DRADELIN.Base.Telephony.CallTraking
{
    public class MetaInfoObject
    {
        public string SessionId { get; set; }
        public string Utm_source { get; set; }
        public string Utm_medium { get; set; }
        public string Utm_campaign { get; set; }
        public string Utm_content { get; set; }
        public string Utm_term { get; set; }
        public string Utm_position_type { get; set; }
        public string Utm_device_type { get; set; }
        public string Utm_region_name { get; set; }

        public string AdvertClientId_1 { get; set; }
        public string AdvertClientId_2 { get; set; }

        public string RefUrl { get; set; }
    }
}
