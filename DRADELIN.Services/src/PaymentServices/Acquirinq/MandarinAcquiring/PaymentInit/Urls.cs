using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.PaymentInit
{
    /// <summary>
    /// Callback receives status notifications; Return is where the buyer is sent back after paying.
    /// </summary>
    public class Urls
    {
        /// <summary>
        /// Ссылка, по которой отправляется уведомление об изменении статуса операции
        /// </summary>
        [JsonProperty("callback")]
        public string Callback { get; set; }
        /// <summary>
        /// Ссылка на ресурс торговой точки, на который необходимо вернуть покупателя
        /// после оплаты ему ссылке на проведение платежа. Если параметр не передан,
        /// то будет использована урл торговой точки, указанный в личном кабинете
        /// </summary>
        [JsonProperty("return")]
        public string Return { get; set; }
    }
}
