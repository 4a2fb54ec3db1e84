/*
 * Input for applying a promo string for a client; FilialId and CompanyId default to -1 when the
 * JSON omits them.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
    public class ApplyPromocodeInputDto : BasicClientInputDto
    {
        [JsonProperty("PromoString")]
        public string PromoString { get; set; }

        [JsonProperty("FilialId")]
        public long FilialId { get; set; } = -1;

        [JsonProperty("CompanyId")]
        public long CompanyId { get; set; } = -1;
    }
}
