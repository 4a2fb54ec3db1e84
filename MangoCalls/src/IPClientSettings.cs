namespace MangoCalls
{
    /// <summary>
    /// Settings of the cloud PBX APIs that IPClient calls: for Mango the API address (ending with
    /// "/"), the API key and the salt that signs requests; for Mirerel the REST address and token.
    /// </summary>
    public class IPClientSettings
    {
        public string MangoUrl { get; set; }
        public string MangoKey { get; set; }
        public string MangoSign { get; set; }
        public string MirerelUrl { get; set; }
        public string MirerelToken { get; set; }
    }
}
