/*
 * Shared payment context serialized under short JSON keys: contract, client, company and filial
 * identifiers, the sum, and data for creating calculations. String properties start as empty
 * strings, so a fresh instance serializes them as "" rather than null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace DRADELIN.Services.PaymentServices.Acquirinq
{
    public class CommonMetadata
    {
        [JsonProperty("contractId")]
        public long ContractId { get; set; }

        [JsonProperty("paymentSum")]
        public decimal PaymentSum { get; set; }

        [JsonProperty("clientId")]
        public long ClientId { get; set; }

        [JsonProperty("transactionId")]
        public string TransactionId { get; set; } = "";

        [JsonProperty("contractNumber")]
        public string ContractNumber { get; set; } = "";

        [JsonProperty("clientName")]
        public string ClientName { get; set; } = "";

        [JsonProperty("companyId")]
        public long CompanyId { get; set; }

        [JsonProperty("filialId")]
        public long FilialId { get; set; }

        /// <summary>
        /// MaxLength only limits values where DataAnnotations validation runs; Newtonsoft
        /// serialization ignores it.
        /// </summary>
        [JsonProperty("calculationCodes")]
        [MaxLength(512)]
        public string CalculationCodes { get; set; } = "";

        [JsonProperty("addCalcOperCode")]
        public string CreateCalculationsOperationCode { get; set; } = "";

        [JsonProperty("addCalcOperDate")]
        public string CreateCalculationsOperationDate { get; set; } = "";

        [JsonProperty("addCalcAddInfo")]
        public string CreateCalculationsAdditionalInfo { get; set; } = "";

        /// <summary>
        /// Serialized as "paymentSourceId", not "sourceId".
        /// </summary>
        [JsonProperty("paymentSourceId")]
        public long SourceId { get; set; }
    }
}
