/*
 * JSON model of a user with a confirmation flag, role and linked sources. Every string and array
 * starts non-null, so keys absent from the payload read as empty values rather than null.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class UmnicoUser
    {
        /// <summary>
        /// Bound to the "confirmed" key.
        /// </summary>
        [JsonProperty("confirmed")]
        public bool Comfirmed { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; } = "";

        [JsonProperty("name")]
        public string Name { get; set; } = "";

        [JsonProperty("login")]
        public string Login { get; set; } = "";

        [JsonProperty("source")]
        public UmnicoUserSource[] Source { get; set; } = new UmnicoUserSource[0];

        [JsonProperty("role")]
        public string Role { get; set; } = "";
    }

    /// <summary>
    /// One element of a user's "source" array, holding its id and saId.
    /// </summary>
    public class UmnicoUserSource
    {
        [JsonProperty("id")]
        public string Id { get; set; } = "";

        [JsonProperty("saId")]
        public string SaId { get; set; } = "";
    }
}
