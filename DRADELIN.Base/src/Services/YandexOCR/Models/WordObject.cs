/*
 * Holds one recognized word with its box and text, and an optional entity index that stays null
 * when the JSON omits it.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.YandexOCR.Models
{
    public class WordObject
    {
        [JsonProperty("bounding_box")]
        public BoundingBox BoundingBox { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("entity_index")]
        public long? EntityIndex { get; set; }
    }
}
