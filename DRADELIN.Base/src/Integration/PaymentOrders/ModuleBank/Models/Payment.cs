/*
 * Payment-order data sent to the bank inside PaymentRequest, filled by MakeRequestObject from a
 * fine and its payment order. Property names equal their JSON names except for ExternalId.
 */
using System;
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank.Models
{
    public class Payment
    {
        /// <summary>
        /// Filled with the fine's Id, not with a number of the payment order.
        /// </summary>
        [JsonProperty("Number")]
        public Int64 Number { get; set; }

        [JsonProperty("Date")]
        public DateTime Date { get; set; }

        [JsonProperty("Sum")]
        public decimal Sum { get; set; }
        [JsonProperty("PayerAccount")]
        public String PayerAccount { get; set; }

        [JsonProperty("RecipientName")]
        public String RecipientName { get; set; }

        [JsonProperty("RecipientINN")]
        public String RecipientINN { get; set; }

        [JsonProperty("RecipientKPP")]
        public String RecipientKPP { get; set; }

        [JsonProperty("RecipientAccount")]
        public String RecipientAccount { get; set; }

        [JsonProperty("RecipientBankBik")]
        public String RecipientBankBik { get; set; }

        [JsonProperty("RecipientBankCorrAccount")]
        public String RecipientBankCorrAccount { get; set; }

        [JsonProperty("PaymentPurpose")]
        public String PaymentPurpose { get; set; }

        /// <summary>
        /// Serialized as TypeIndicator, so the order's ExternalNumber travels in that field of the
        /// payment object, separate from the TypeIndicator sent in PaymentRequest.Parameters.
        /// </summary>
        [JsonProperty("TypeIndicator")]
        public String ExternalId { get; set; }
    }
}
