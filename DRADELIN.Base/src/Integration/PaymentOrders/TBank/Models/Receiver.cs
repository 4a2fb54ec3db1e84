/*
 * Payee details that fill the to field of a TBank payment request: who the payee is, its bank and
 * the account to credit. Every property is a string under an explicit lowercase JSON name.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.TBank.Models
{
    public class Receiver
    {
            [JsonProperty("name")]
            public string Name {get; set;}

            [JsonProperty("inn")]
            public string Inn {get; set;}

            [JsonProperty("kpp")]
            public string Kpp {get; set;}

            [JsonProperty("bik")]
            public string Bik {get; set;}

            [JsonProperty("bankName")]
            public string BankName {get; set;}

            [JsonProperty("corrAccountNumber")]
            public string CorrAccountNumber {get; set;}

            [JsonProperty("accountNumber")]
            public string AccountNumber {get; set;}
    }
}
