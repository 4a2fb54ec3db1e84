/*
 * Tax block of a TBank payment request. Kbk, Oktmo and Period have no default and stay null unless
 * set. The other four start with fixed string values, so they are sent filled even when a caller
 * leaves them alone.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.TBank.Models
{
    public class Tax
    {
        [JsonProperty("kbk")]
        public string Kbk { get; set; }

        [JsonProperty("oktmo")]
        public string Oktmo { get; set; }

        [JsonProperty("period")]
        public string Period { get; set; }

        [JsonProperty("payerStatus")]
        public string PayerStatus { get; set; } = "08";

        [JsonProperty("evidence")]
        public string Evidence { get; set; } = "0";

        [JsonProperty("docNumber")]
        public string DocNumber { get; set; } = "0";

        [JsonProperty("docDate")]
        public string DocDate { get; set; } = "0";
    }
}
