using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.PaymentInit
{
    /// <summary>
    /// Response to transaction creation; a non-empty Error or an empty UserWebLink both end in an
    /// exception.
    /// </summary>
    public class PaymentInitResponse
    {
        /// <summary>
        /// ID Мандарина
        /// </summary>
        [JsonProperty("id")]

        public string Id { get; set; }

        /// <summary>
        /// Ссылка для завершения оплаты
        /// </summary>
        [JsonProperty("userWebLink")]
        public string UserWebLink { get; set; }

        /// <summary>
        /// Внутренний идентификатор операции для Javascript API 
        /// </summary>
        [JsonProperty("jsOperationId")]
        public string JsOperationId { get; set; }
        /// <summary>
        /// Ошибка из метадаты
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
