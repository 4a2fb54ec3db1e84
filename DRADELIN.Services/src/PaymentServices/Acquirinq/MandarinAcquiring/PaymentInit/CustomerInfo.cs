using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.PaymentInit
{
    /// <summary>
    /// Buyer contact data in the Mandarin request; phone is required by the caller's signature.
    /// </summary>
    public class CustomerInfo
    {
        /// <summary>
        /// Электронная почта, используется как контактная информация о еказываемой услуге 
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }
        /// <summary>
        /// Контактный номер телефона 
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }
    }
}
