using System.Collections.Generic;

namespace DRADELIN.Base.WebHelpers.Requests
{
    /// <summary>
    /// A new request as a site, a bot or the API sends it (Methods.AddRequest). Fields holds step
    /// values by field code.
    /// </summary>
    public class InputRequest
    {
        public long DealTypeId { get; set; }

        public long ClientId { get; set; }

        public string ClientName { get; set; } = "";

        public string ClientPhone { get; set; } = "";

        public string ClientMail { get; set; } = "";

        public string TelegramAccount { get; set; } = "";

        public string ClientComment { get; set; } = "";

        public long FilialId { get; set; }

        /// <summary> City of the filial, used when FilialId is not given </summary>
        public string FilialCity { get; set; } = "";

        public List<long> AdditionalFilials { get; set; } = new List<long>();

        public string City { get; set; } = "";

        /// <summary> UTC offset of the client's city; -100 when unknown </summary>
        public int CityTimeZone { get; set; } = -100;

        public string PartnerCode { get; set; } = "";

        public string PromoCode { get; set; } = "";

        public string Source { get; set; } = "";

        public string SourceDetails { get; set; } = "";

        public string SessionId { get; set; } = "";

        public string AdvertClientId_1 { get; set; } = "";

        public string AdvertClientId_2 { get; set; } = "";

        public string RefUrl { get; set; } = "";

        public string PledgeItem { get; set; } = "";

        /// <summary> Desired sum, written into the "желаемая-сумма" sales-step field </summary>
        public string ClientSum { get; set; } = "";

        public string Utm_source { get; set; } = "";

        public string Utm_medium { get; set; } = "";

        public string Utm_campaign { get; set; } = "";

        public string Utm_term { get; set; } = "";

        public string Utm_content { get; set; } = "";

        public string Utm_device_type { get; set; } = "";

        public string Utm_position_type { get; set; } = "";

        public string Utm_region_name { get; set; } = "";

        public List<KeyValuePair<string, object>> Fields { get; set; } = new List<KeyValuePair<string, object>>();

        /// <summary> Links of images to upload to the request </summary>
        public List<string> ExternalImages { get; set; } = new List<string>();
    }
}
