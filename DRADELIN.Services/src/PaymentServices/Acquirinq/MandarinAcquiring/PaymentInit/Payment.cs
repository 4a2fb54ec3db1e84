using System;
using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.PaymentInit
{
    /// <summary>
    /// Price is in currency units as a decimal, unlike the Kvell fiscal items, which use kopecks.
    /// </summary>
    public class Payment
    {
        /// <summary>
        /// (single) — списание денег указанного покупателя
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; }
        /// <summary>
        /// Уникальный идентификатор заказа в торговой системе
        /// </summary>
        [JsonProperty("orderId")]
        public string OrderId { get; set; }
        /// <summary>
        /// Стоимость оформленного заказа
        /// </summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }
    }
}
