/*
 * Input for looking up a promo string for a client; PromoCodeTarget is nullable and stays null
 * when omitted.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
    public class GetPromocodeInfoInputDto: BasicClientInputDto
    {
        [JsonProperty("PromoString")]
        public string PromoString { get; set; }

        [JsonProperty("PromoCodeTarget")]
        public int? PromoCodeTarget { get; set; }

    }
}
