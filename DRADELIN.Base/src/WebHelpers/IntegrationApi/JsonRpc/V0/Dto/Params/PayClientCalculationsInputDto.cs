/*
 * Parameter object for a JSON-RPC payment call, mapped by Newtonsoft.Json property names. It
 * carries the client integration id, the calculation ids, amounts, source codes, default ids and a
 * client token.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Clients;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
    public class PayClientCalculationsInputDto
    {
        [JsonProperty("ClientIntegrationId")]
        public string ClientIntegrationId { get; set; }

        [JsonProperty("Calculations")]
        public IEnumerable<long> Calculations
        {
            get
            {
                // Returns the backing list itself, not a copy.
                return _calculations;
            }
            set
            {
                // The setter copies the given ids into the private list instead of keeping the
                // caller's sequence; a null value leaves the list empty.
                _calculations.Clear();
                _calculations.AddRange(value ?? Enumerable.Empty<long>());
            }
        }

        [JsonProperty("Sum")]
        public decimal? Sum { get; set; }

        [JsonProperty("SourceCode")]
        public long? SourceCode { get; set; }

        [JsonProperty("ExternalSource")]
        public string ExternalSource { get; set; }

        [JsonProperty("ExternalSourceTransactionCode")]
        public string ExternalSourceTransactionCode { get; set; }

        [JsonProperty("CommissionPercent")]
        public decimal? CommissionPercent { get; set; }

        [JsonProperty("DefaultFilialId")]
        public long? DefaultFilialId { get; set; }

        [JsonProperty("DefaultCompanyId")]
        public long? DefaultCompanyId { get; set; }

        [JsonProperty("ContractId")]
        public long? ContractId { get; set; }

        [JsonProperty("TokenInfo")]
        public ClientServiceToken TokenInfo { get; set; }

        /// <summary>
        /// Readonly and never null; JsonIgnore keeps it out of serialization, which goes through
        /// the Calculations property instead.
        /// </summary>
        [JsonIgnore]
        private readonly List<long> _calculations = new List<long>();
    }
}
