/*
 * Generic envelope whose payload sits under the JSON "data" key.
 */
namespace MangoCalls.Uiscom.Api.Dto
{
    using Newtonsoft.Json;

    public class CommonResponseResult<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
