/*
 * Body of the operation-history query sent by GetPaymentState: which operation ids to look up and
 * which statuses to include.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DRADELIN.Base.Integration.PaymentOrders.ModuleBank.Models
{
    public class OperationRequest
    {
        [JsonProperty("operations")]
        public List<String> Operations { get; set; }

        /// <summary>
        /// Defaults to six state names taken by nameof, so the strings always match the enum
        /// members; ClarifyRequiredOutcome and Error are not in this list.
        /// </summary>
        [JsonProperty("statuses")]
        public List<String> Statuses { get; set; } = new List<string>()
        {
            nameof(ModuleBankPaymentStates.SendToBank),
            nameof(ModuleBankPaymentStates.Executed),
            nameof(ModuleBankPaymentStates.RejectByBank),
            nameof(ModuleBankPaymentStates.Canceled),
            nameof(ModuleBankPaymentStates.Received),
            nameof(ModuleBankPaymentStates.PayReceived)
        };
    }
}
