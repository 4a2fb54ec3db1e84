/*
 * JSON body of a payment request in the TBank models. Payer, receiver and tax details sit in
 * nested objects beside the purpose, amount and document fields, and meta is left as a free-form
 * object.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.TBank.Models
{
    public class PaymentRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("from")]
        public Payer From { get; set; }

        [JsonProperty("to")]
        public Receiver To { get; set; }

        [JsonProperty("tax")]
        public Tax Tax { get; set; }

        [JsonProperty("purpose")]
        public string Purpose { get; set; }

        [JsonProperty("documentNumber")]
        public string DocumentNumber { get; set; }

        [JsonProperty("executionOrder")]
        public int? ExecutionOrder { get; set; }

        /// <summary>
        /// Declared as int, so only whole values can be carried here.
        /// </summary>
        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("dueDate")]
        public string DueDate { get; set; }

        [JsonProperty("revenueTypeCode")]
        public string RevenueTypeCode { get; set; }

        [JsonProperty("collectionAmount")]
        public string CollectionAmount { get; set; }

        [JsonProperty("meta")]
        public object Meta { get; set; }

        /// <summary>
        /// Defaults to the string "0", so the field is sent filled when a caller does not set it.
        /// </summary>
        [JsonProperty("uin")]
        public string Uin { get; set; } = "0";
    }
}
