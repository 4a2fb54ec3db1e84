/*
 * One status record read back from the operation-history call; GetPaymentState uses only Status,
 * matching it against ModuleBankPaymentStates names.
 */
using Newtonsoft.Json;
using System;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank.Models
{
    public class OperationResponse
    {
        [JsonProperty("status")]
        public String Status { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        [JsonProperty("executed")]
        public DateTime Executed { get; set; }
    }
}
