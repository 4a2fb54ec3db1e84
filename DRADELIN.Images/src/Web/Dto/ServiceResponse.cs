/*
 * Common JSON envelope with "state" and "error", both empty by default; Uploader treats state "1"
 * with an empty error as success.
 */
using Newtonsoft.Json;

namespace DRADELIN.Images.Web.Dto
{
    public class ServiceResponse
    {
        [JsonProperty("state")]
        public string State = "";

        [JsonProperty("error")]
        public string Error = "";
    }
}
