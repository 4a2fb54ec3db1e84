using Newtonsoft.Json;

namespace DRADELIN.Services.SmartAnalytics
{
    /// <summary>
    /// The value of one custom field of a deal: the field's id and its value as text.
    /// </summary>
    public class CustomFieldRequest
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
