/*
 * Holds one recognition variant for a line: its full text plus its words, bound from JSON by
 * Newtonsoft.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.YandexOCR.Models
{
    public class AlternativeResult
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("words")]
        public List<WordObject> Words { get; set; }
    }
}
