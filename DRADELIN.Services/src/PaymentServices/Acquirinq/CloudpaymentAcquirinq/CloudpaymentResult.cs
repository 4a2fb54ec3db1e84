/*
 * Outcome of a CloudPayments transaction as read from JSON: a success flag, a message, a numeric
 * code and the payer's email.
 */
using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.CloudpaymentAcquirinq
{
    public class CloudpaymentResult
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("code")]
        public long Code { get; set; }

        [JsonProperty("email")]
        public string ClientEmail { get; set; }
    }
}
