/*
 * JSON shape of a TBank error reply. ErrorDetails is typed object, so Newtonsoft stores whatever
 * JSON token arrives there without a fixed type.
 */
using Newtonsoft.Json;


namespace DRADELIN.Base.Integration.PaymentOrders.TBank.Models
{
    public class ErrorResponse
    {
        [JsonProperty("errorId")]
        public string ErrorId { get; set; }
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
        [JsonProperty("errorDetails")]
        public object ErrorDetails { get; set; }
    }
}
