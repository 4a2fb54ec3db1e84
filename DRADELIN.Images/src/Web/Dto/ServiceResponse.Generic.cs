/*
 * Adds a typed payload to the base envelope, serialized under the JSON key "data".
 */
using Newtonsoft.Json;

namespace DRADELIN.Images.Web.Dto
{
    public class ServiceResponse<T> : ServiceResponse
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
