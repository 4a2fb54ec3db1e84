using System;
using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring.Models
{
    /// <summary>
    /// Ответ от банка после оплаты
    /// </summary>
    public class CallbackResponse
    {
        /// <summary>
        /// Уникальный уникальный идентификатор транзакции
        /// </summary>
        [JsonProperty("transaction")]
        public string Transaction { get; set; }

        /// <summary>
        /// Статус транзакции. success — успешно, reject — незавершена
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Описание транзакции, которое заполнил торговец 
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Сумма для оплаты плюс комиссия
        /// </summary>
        [JsonProperty("amount")]
        public int Amount { get; set; }

        /// <summary>
        /// Комиссия
        /// </summary>
        [JsonProperty("commission")]
        public int Commission { get; set; }

        /// <summary>
        /// Время создания в формате RFC3339
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Holds the metadata sent at checkout. Call TransferParamsToCommonMetadata before using
        /// the shared fields.
        /// </summary>
        [JsonProperty("extra_data")]
        public AlphaKvellAcquiringMetadata Metadata { get; set; }
    }
}
