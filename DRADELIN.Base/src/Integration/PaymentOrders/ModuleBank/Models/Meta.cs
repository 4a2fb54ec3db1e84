/*
 * Company id plus app credentials as JSON; the attributes rename AppCode and AppSecret to clientId
 * and clientSecret on the wire.
 */
using System;
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank.Models
{
    public class Meta
    {
        [JsonProperty("companyId")]
        public long CompanyId { get; set; }

        [JsonProperty("clientId")]
        public String AppCode { get; set; }

        [JsonProperty("clientSecret")]
        public String AppSecret { get; set; }
    }
}
