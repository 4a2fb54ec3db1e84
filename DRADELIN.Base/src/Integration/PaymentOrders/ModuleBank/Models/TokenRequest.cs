/*
 * Request that trades a temporary code for an access token; TemporaryToken goes out as code and
 * the app credentials as clientId and clientSecret.
 */
using System;
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank.Models
{
    public class TokenRequest
    {
        [JsonProperty("code")]
        public String TemporaryToken { get; set; }

        [JsonProperty("clientId")]
        public String AppCode { get; set; }

        [JsonProperty("clientSecret")]
        public String AppSecret { get; set; }
    }
}
