/*
 * Result of applying a promo code; PromoCodeError has no initializer, so it stays null unless set.
 */
using Newtonsoft.Json;
using DRADELIN.Base.Money.PromoCode;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
    public class ApplyPromocodeOutputDto
    {
        [JsonProperty("PromoCodeError")]
        public string PromoCodeError { get; set; }
    }
}
