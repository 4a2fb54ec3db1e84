using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.CloudpaymentAcquirinq
{
    /// <summary>
    /// CloudPayments widget options; property names differ from the JSON names set by the
    /// attributes.
    /// </summary>
    public class CloudpaymentOptions
    {
        /// <summary>
        /// Идентификатор пользователя в системе.
        /// </summary>
        [JsonProperty("accountId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Сумма платежа (обязательное поле)
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Валюта, в которой проводится платёж. 
        /// </summary>
        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Описание (назначение) платежа на русском языке. Будет отображаться на всех странице взаимодействия с клиентом 
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Метод платежа 
        /// </summary>
        [JsonProperty("data")]
        public CloudpaymentMetadata Metadata { get; set; }

        /// <summary>
        /// Email держателя карты для отправки извещения
        /// </summary>
        [JsonProperty("email")]
        public string ClientEmail { get; set; }

        /// <summary>
        /// Номер заказа в вашей системе
        /// </summary>
        [JsonProperty("invoiceId")]
        public string InvoiceId { get; set; }

        /// <summary>
        /// Ваш идентификатор сайта в системе CloudPayments
        /// </summary>
        [JsonProperty("publicId")]
        public string StoreId { get; set; }

    }
}
