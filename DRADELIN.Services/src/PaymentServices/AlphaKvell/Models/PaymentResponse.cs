/*
 * Shapes of the API's replies: PaymentResponse wraps an order and a status string from the payout
 * post, and PaymentResponseOrder is the order read back by the status polls.
 */
using Newtonsoft.Json;
using System;

namespace DRADELIN.Services.PaymentServices.AlphaKvell.Models
{
    public class PaymentResponse
    {
        [JsonProperty("order")]
        public PaymentResponseOrder Order { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class PaymentResponseOrder
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("status")]
        public string StatusString { get; set; }

        /// <summary>
        /// Excluded from JSON; ProcessPayment fills it from StatusString only once the status is
        /// final, so otherwise it holds the enum's default value.
        /// </summary>
        [JsonIgnore]
        public PaymentState Status { get; set; }

        [JsonProperty("transaction")]
        public string TransactionId { get; set; }

        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("commission")]
        public int Commission { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }
    }
}
