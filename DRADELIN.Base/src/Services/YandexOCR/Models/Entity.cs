/*
 * Holds one named field from a document: Name identifies it and Text holds its value.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.YandexOCR.Models
{
    public class Entity
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
