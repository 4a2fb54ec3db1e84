/*
 * Binds a JSON vertices array to the corner points of a recognized region.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.YandexOCR.Models
{
    public class BoundingBox
    {
        [JsonProperty("vertices")]
        public List<Verticle> Vertices { get; set; }
    }
}
