using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.PaymentInit
{
    /// <summary>
    /// Mandarin status notification; ObjectType and Status carry the strings produced by
    /// MandarinExtensions.
    /// </summary>
    public class PaymentInitCallbackResponse
    {
        /// <summary>
        /// Идентификатор торговой точки 
        /// </summary>
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }
        /// <summary>
        /// Тип объекта, по которому отправлено уведомление: transaction/card_binding
        /// </summary>
        [JsonProperty("object_type")]
        public string ObjectType { get; set; }
        /// <summary>
        /// Идентификатор заказа в торговой системе 
        /// </summary>
        [JsonProperty("OrderId")]
        public string OrderId { get; set; }
        /// <summary>
        /// Статус операции.
        /// </summary>
        [JsonProperty("Status")]
        public string Status { get; set; }
        /// <summary>
        /// Метаданные, переданные при регистрации транзакции 
        /// </summary>
        [JsonProperty("metadata")]
        public MandarinMetadata Metadata { get; set; }
        /// <summary>
        /// Код ошибки при статусе «failed».
        /// </summary>
        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }
        /// <summary>
        ///  Описание ошибки при статусе «failed».
        /// </summary>
        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
