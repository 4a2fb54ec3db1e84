namespace MangoCalls.Mirerel.Api
{
    /// <summary>
    /// Connection settings of the cloud PBX REST API: its base URL (including the API version
    /// path), the API token and the subscriber number calls are made from.
    /// </summary>
    public class MirerelSettings
    {
        public string BaseUrl { get; set; }
        public string Token { get; set; }
        public string UserNumber { get; set; }
    }
}
