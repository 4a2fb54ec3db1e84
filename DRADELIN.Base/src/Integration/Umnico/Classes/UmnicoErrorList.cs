/*
 * Receives a JSON "errors" array; it stays empty when the key is absent.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.Umnico.Classes
{
    public class UmnicoErrorList
    {
        [JsonProperty("errors")]
        public string[] errors = new string[0];
    }
}
