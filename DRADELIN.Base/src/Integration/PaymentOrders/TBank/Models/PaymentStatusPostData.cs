/*
 * Status callback body for a payment. Its meta block is typed as TBankMeta, unlike the untyped
 * meta of the request and the status response.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.TBank.Models
{
    public class PaymentStatusPostData
    {
        [JsonProperty("paymentId")]
        public string PaymentId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("meta")]
        public TBankMeta Meta { get; set; }
    }
}
