/*
 * Pairs a CloudPayments transaction's outcome with the options it was started with, read from JSON
 * "result" and "options".
 */
using Newtonsoft.Json;


namespace DRADELIN.Services.PaymentServices.Acquirinq.CloudpaymentAcquirinq
{
    public class CloudpaymentResponse
    {
        [JsonProperty("result")]
        public CloudpaymentResult TransactionResult { get; set; }

        [JsonProperty("options")]
        public CloudpaymentOptions TransactionOptions { get; set; }
    }
}
