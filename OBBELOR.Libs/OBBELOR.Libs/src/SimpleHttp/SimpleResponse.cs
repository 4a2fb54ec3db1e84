using System.Net;

namespace OBBELOR.Libs.SimpleHttp
{
    /// <summary>
    /// A reply read by SimpleRequest: the (already read and closed) web response, whose status,
    /// headers and cookies stay readable, and its body as text.
    /// </summary>
    public class SimpleResponse
    {
        public SimpleResponse(HttpWebResponse response, string resultHtml)
        {
            Response = response;
            ResultHtml = resultHtml;
        }

        public HttpWebResponse Response { get; }

        public string ResultHtml { get; }

        /// <summary>Adds the cookies the server set in this reply to container.</summary>
        public void AppendCookies(CookieContainer container)
        {
            if (container == null || Response == null || Response.Cookies == null)
                return;
            container.Add(Response.Cookies);
        }
    }
}
