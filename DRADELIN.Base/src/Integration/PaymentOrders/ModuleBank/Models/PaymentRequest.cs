/*
 * Upload body: the payment plus a parameters object whose default anonymous value sends
 * TypeIndicator as InSigning unless a caller replaces it.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank.Models
{
    public class PaymentRequest
    {
        [JsonProperty("payment")]
        public Payment Payment { get; set; }

        [JsonProperty("parameters")]
        public object Parameters { get; set; } = new
        {
            TypeIndicator = "InSigning"
        };
    }
}
