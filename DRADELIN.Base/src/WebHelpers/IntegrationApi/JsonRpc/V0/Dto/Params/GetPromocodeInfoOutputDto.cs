/*
 * Describes a looked-up promo code. Its defaults describe no valid code: ID -1, IsValid false,
 * type None, empty strings and DateTime2.MinSystemDate for ValidTo, while Target and Value start
 * at 0. PromoCodeError starts empty here, but null in ApplyPromocodeOutputDto.
 */
using System;
using OBBELOR.Libs;
using Newtonsoft.Json;
using DRADELIN.Base.Money.PromoCode;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
    public class GetPromocodeInfoOutputDto
    {
        [JsonProperty("PromoCodeError")]
        public string PromoCodeError { get; set; } = "";

        [JsonProperty("ID")]
        public long ID { get; set; } = -1;

        [JsonProperty("IsValid")]
        public bool IsValid { get; set; } = false;

        [JsonProperty("PromoString")]
        public string PromoString { get; set; } = "";
         
        [JsonProperty("PromoCodeType")]
        public PromoCodeType PromoCodeType { get; set; } = PromoCodeType.None;

        [JsonProperty("Description")]
        public string Description { get; set; } = "";                                 

        [JsonProperty("ValidTo")]
        public DateTime ValidTo { get; set; } = DateTime2.MinSystemDate; 

        [JsonProperty("Target")]
        public long Target { get; set; }

        [JsonProperty("Value")]
        public double Value { get; set; }

        /// <summary>
        /// Kept independent of ValidTo by this class, so ValidTo can hold any date while this flag
        /// is true.
        /// </summary>
        [JsonProperty("IsValidIndefinitely")]
        public bool IsValidIndefinitely { get; set; } = false;

    }
}
