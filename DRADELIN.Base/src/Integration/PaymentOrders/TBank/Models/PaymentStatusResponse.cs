/*
 * Reply to a payment status query: the status text and an error message. Meta is kept as a plain
 * object, so its contents are not bound to any class.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.TBank.Models
{
    public class PaymentStatusResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("meta")]
        public object Meta { get; set; }
    }
}
