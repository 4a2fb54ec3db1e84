/*
 * Carries a raw OKB reply; Succceded is true only when Error is null and Body has text, and it is
 * left out of JSON.
 */
using DRADELIN.Base.Common;
using Newtonsoft.Json;

namespace DRADELIN.Base.Okb
{
    public class OkbResponse
    {
        public string Body { get; set; }
        public string Error { get; set; }
        [JsonIgnore]
        public bool Succceded
        {
            get
            {
                return Error == null && !string.IsNullOrEmpty(Body);
            }
        }
    }
}
