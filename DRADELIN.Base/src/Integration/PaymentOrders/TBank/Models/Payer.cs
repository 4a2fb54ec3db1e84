/*
 * Payer account number, used as From in a TBank payment request.
 */
using Newtonsoft.Json;


namespace DRADELIN.Base.Integration.PaymentOrders.TBank.Models
{
    public class Payer
    {
        [JsonProperty("accountNumber")]
        public string AccountNumber { get; set; }
    }
}
