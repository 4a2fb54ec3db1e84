/*
 * Serializable description of a recording link with its hash, duration and size, each property
 * marked for JSON.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Telephony
{
    public class RecordingLink
    {
        [JsonProperty]
        public string Link { get; set; }
        [JsonProperty]
        public string Hash { get; set; }
        [JsonProperty]
        public long Duration { get; set; }
        [JsonProperty]
        public long Size { get; set; }
    }
}
