using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace OBBELOR.Libs.SimpleHttp
{
    /// <summary>
    /// One HTTP request built in the constructor (Request may still be adjusted, e.g. client
    /// certificates) and sent by Execute or DownloadFile. A failed request gives null (or false)
    /// and leaves the error text in OriginalError, the exception in OriginalException and, when
    /// the server answered with an error status, its body in OriginalResponse.
    /// </summary>
    public class SimpleRequest
    {
        private readonly HttpMetod _metod;

        /// <param name="url">address of the request</param>
        /// <param name="metod">verb; JsonPost posts JSON</param>
        /// <param name="cookies">container that sends and keeps cookies, or null</param>
        /// <param name="conTimeOut">timeout in milliseconds; -1 waits without limit, 0 keeps the default</param>
        /// <param name="userContentType">content type of the body; empty gives the verb's default</param>
        /// <param name="requestHeaders">extra headers</param>
        /// <param name="referer">Referer header, empty for none</param>
        /// <param name="userAccept">Accept header, empty for none</param>
        /// <param name="usingKeepAlive">keeps the connection open after the reply</param>
        /// <param name="credentials">credentials for the server, or null</param>
        /// <param name="proxy">proxy, or null for the system one</param>
        public SimpleRequest(
            string url,
            HttpMetod metod = HttpMetod.POST,
            CookieContainer cookies = null,
            int conTimeOut = -1,
            string userContentType = "",
            List<KeyValuePair<string, string>> requestHeaders = null,
            string referer = "",
            string userAccept = "",
            bool usingKeepAlive = false,
            ICredentials credentials = null,
            IWebProxy proxy = null)
        {
            Url = url;
            _metod = metod;

            Request = (HttpWebRequest)WebRequest.Create(url);
            Request.Method = GetVerb(metod);
            Request.KeepAlive = usingKeepAlive;
            Request.AllowAutoRedirect = true;
            if (conTimeOut != 0)
            {
                Request.Timeout = conTimeOut;
                Request.ReadWriteTimeout = conTimeOut;
            }
            if (cookies != null)
                Request.CookieContainer = cookies;
            if (!String.IsNullOrEmpty(userContentType))
                Request.ContentType = userContentType;
            else if (metod == HttpMetod.JsonPost)
                Request.ContentType = "application/json; charset=utf-8";
            else if (metod != HttpMetod.GET)
                Request.ContentType = "application/x-www-form-urlencoded";
            if (!String.IsNullOrEmpty(referer))
                Request.Referer = referer;
            if (!String.IsNullOrEmpty(userAccept))
                Request.Accept = userAccept;
            if (credentials != null)
                Request.Credentials = credentials;
            if (proxy != null)
                Request.Proxy = proxy;
            if (requestHeaders != null)
            {
                foreach (var header in requestHeaders)
                    SetHeader(header.Key, header.Value);
            }
        }

        public string Url { get; }

        /// <summary>The request as built; it is sent once, by Execute or DownloadFile.</summary>
        public HttpWebRequest Request { get; }

        public string OriginalError { get; private set; }

        public Exception OriginalException { get; private set; }

        /// <summary>Body of the last reply, also of a reply with an error status.</summary>
        public string OriginalResponse { get; private set; }

        /// <summary>
        /// Sends the request (postData as its body, except for GET) and reads the reply as text in
        /// encoding, or in the reply's charset (UTF-8 when none) when encoding is null. Returns
        /// null when it fails or the server answers with an error status.
        /// </summary>
        public SimpleResponse Execute(string postData = null, Encoding encoding = null)
        {
            OriginalError = null;
            OriginalException = null;
            OriginalResponse = null;
            try
            {
                WriteBody(postData, encoding);
                // Only the body stream is closed: a closed HttpWebResponse no longer gives its
                // status and headers, which the caller reads.
                var response = (HttpWebResponse)Request.GetResponse();
                var text = ReadText(response, encoding);
                OriginalResponse = text;
                return new SimpleResponse(response, text);
            }
            catch (Exception ex)
            {
                Fail(ex, encoding);
                return null;
            }
        }

        /// <summary>
        /// Sends the request and saves the reply's body into fullFileName. Returns whether it was
        /// saved; a failed download leaves no file behind. encoding is that of a body to send.
        /// </summary>
        public bool DownloadFile(string fullFileName, Encoding encoding)
        {
            OriginalError = null;
            OriginalException = null;
            OriginalResponse = null;
            try
            {
                WriteBody(null, encoding);
                using (var response = (HttpWebResponse)Request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var file = File.Create(fullFileName))
                {
                    stream.CopyTo(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                Fail(ex, encoding);
                try
                {
                    if (File.Exists(fullFileName))
                        File.Delete(fullFileName);
                }
                catch (Exception) { }
                return false;
            }
        }

        private void WriteBody(string postData, Encoding encoding)
        {
            if (_metod == HttpMetod.GET)
                return;
            var bytes = (encoding ?? Encoding.UTF8).GetBytes(postData ?? "");
            Request.ContentLength = bytes.Length;
            using (var stream = Request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
        }

        private void Fail(Exception ex, Encoding encoding)
        {
            OriginalException = ex;
            OriginalError = ex.Message;
            var webException = ex as WebException;
            if (webException != null && webException.Response is HttpWebResponse)
            {
                try
                {
                    using (var response = (HttpWebResponse)webException.Response)
                        OriginalResponse = ReadText(response, encoding);
                }
                catch (Exception) { }
            }
        }

        private void SetHeader(string name, string value)
        {
            // The restricted headers have their own properties on HttpWebRequest.
            switch (name.ToLowerInvariant())
            {
                case "content-type": Request.ContentType = value; break;
                case "accept": Request.Accept = value; break;
                case "user-agent": Request.UserAgent = value; break;
                case "referer": Request.Referer = value; break;
                case "connection": if (value != null && value.ToLowerInvariant() == "keep-alive") Request.KeepAlive = true; break;
                default: Request.Headers[name] = value; break;
            }
        }

        private static string GetVerb(HttpMetod metod)
        {
            switch (metod)
            {
                case HttpMetod.GET: return "GET";
                case HttpMetod.PUT: return "PUT";
                case HttpMetod.DELETE: return "DELETE";
                default: return "POST";
            }
        }

        private static string ReadText(HttpWebResponse response, Encoding encoding)
        {
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream, encoding ?? GetEncoding(response.ContentType)))
                return reader.ReadToEnd();
        }

        /// <summary>The charset named in a Content-Type value, UTF-8 when it names none.</summary>
        private static Encoding GetEncoding(string contentType)
        {
            var at = contentType == null ? -1 : contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (at >= 0)
            {
                try
                {
                    var charset = contentType.Substring(at + 8).Split(';')[0].Trim().Trim('"');
                    return Encoding.GetEncoding(charset);
                }
                catch (ArgumentException) { }
            }
            return Encoding.UTF8;
        }
    }
}
