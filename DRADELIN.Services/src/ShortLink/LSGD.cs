using System;
using OBBELOR.Libs.SimpleHttp;

namespace DRADELIN.Services.ShortLink
{
    /// <summary>
    /// Link shortener: the service answers the short link as plain text for the long one given.
    /// </summary>
    public static class LSGD
    {
        public static string ApiUrl = "https://ls.gd/api/";

        /// <summary>
        /// The short link for url; when the service gives no usable answer the long link is kept,
        /// so the text still carries a working link.
        /// </summary>
        public static string GetShortLink(string url)
        {
            var request = new SimpleRequest(ApiUrl.TrimEnd('/') + "/?url=" + Uri.EscapeDataString(url ?? ""), HttpMetod.GET, null, 15000);
            var response = request.Execute();
            var shortUrl = response?.ResultHtml?.Trim();
            return string.IsNullOrEmpty(shortUrl) || !shortUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? url : shortUrl;
        }
    }
}
