/*
 * Token exchange reply: the access token, or an error text in Error.
 */
using System;
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank.Models
{
    public class TokenResponse
    {
        [JsonProperty("accessToken")]
        public String AccessToken { get; set; }

        [JsonProperty("error")]
        public String Error { get; set; }
    }
}
