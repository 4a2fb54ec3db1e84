namespace MangoCalls.Uiscom.Api.Dto.Main
{
    using Newtonsoft.Json;

    /// <summary>
    /// Error object of a provider reply, as found under its "error" key.
    /// </summary>
    public class CommonError
    {
        [JsonProperty("code")]
        public long Code { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
