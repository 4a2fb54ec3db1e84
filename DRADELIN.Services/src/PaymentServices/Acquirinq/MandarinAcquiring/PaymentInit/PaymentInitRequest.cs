/*
 * Shapes the JSON body that creates a Mandarin transaction: the payment, the customer's contacts,
 * the callback and return links, and the user metadata.
 */
using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.PaymentInit
{
    public class PaymentInitRequest
    {

        [JsonProperty("payment")]
        public Payment Payment { get; set; }

        [JsonProperty("customerInfo")]
        public CustomerInfo CustomerInfo { get; set; }

        [JsonProperty("urls")]
        public Urls Urls { get; set; }
        /// <summary>
        /// Пользовательские данные
        /// </summary>
        [JsonProperty("metadata")]
        public MandarinMetadata Metadata { get; set; }
    }
}
