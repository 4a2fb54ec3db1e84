/*
 * Body of the payout post, serialized with snake_case keys; ProcessPayment fills amount, card,
 * description, transaction, extra_data and fiscal_data.
 */
using Newtonsoft.Json;
using System;
using DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring;
using DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring.Models;

namespace DRADELIN.Services.PaymentServices.AlphaKvell.Models
{
    public class PaymentRequest
    {
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("recipient_pan")]
        public string CardNumber { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("transaction")]
        public string TransactionId { get; set; }

        /// <summary>
        /// Non-nullable and not set by ProcessPayment, so there it keeps the default DateTime
        /// value.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Not set by ProcessPayment, so there it stays null.
        /// </summary>
        [JsonProperty("customer")]
        public string CustomerInfo { get; set; }

        [JsonProperty("extra_data")]
        public AlphaKvellAcquiringMetadata ExtraData { get; set; }

        [JsonProperty("fiscal_data")]
        public FiscalData FiscalData { get; set; }
    }
}
