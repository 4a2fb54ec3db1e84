/*
 * Envelope mapped to JSON keys "type", "metadata" and "messageId"; Metadata carries a nested
 * payload as a JSON string, not an object.
 */
using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq
{
    public class AcquiringMetadata
    {
        [JsonProperty("type")]
        public long AcquiringType;

        [JsonProperty("metadata")]
        public string Metadata { get; set; }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }
    }
}
