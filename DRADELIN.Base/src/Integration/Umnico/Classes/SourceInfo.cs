/*
 * Describes an Umnico source or account connection with its raw type string and a typed SourceType
 * derived from it; every string defaults to empty.
 */
using Newtonsoft.Json;
using DRADELIN.Base.Chat;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class SourceInfo
    {
        public string id { get; set; } = "";
        public string realId { get; set; } = "";
        public string name { get; set; } = "";
        public string type { get; set; } = "";
        public string saId { get; set; } = "";
        public string sender { get; set; } = "";
        public string token { get; set; } = "";
        public string identifier { get; set; } = "";
        public string expires { get; set; } = "";

        /// <summary>
        /// Ignored by JSON and recomputed through UmnicoUtils.GetSourceType on every access, so
        /// changing type changes it.
        /// </summary>
        [JsonIgnore]
        public SourceType SourceType
        {
            get
            {
                return UmnicoUtils.GetSourceType(this.type);
            }
        }
    }
}
