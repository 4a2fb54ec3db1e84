using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace WelneLin.Libs
{
    /// <summary>
    /// Plain HTTP helper: reads a page as text, or saves a url into a file. Failures give null
    /// (GetData) or false (GetFile) rather than an exception.
    /// </summary>
    public static class HttpEngine
    {
        /// <summary>Timeout of a request when none is given, in milliseconds.</summary>
        public const int DefaultTimeout = 100000;

        public static string GetData(string url)
        {
            return GetData(url, null, null, DefaultTimeout);
        }

        public static string GetData(string url, string post, Dictionary<string, string> headers)
        {
            return GetData(url, post, headers, DefaultTimeout);
        }

        /// <summary>
        /// GET when post is null, else POST of post as a form body. Returns the body decoded with
        /// the reply's charset (UTF-8 when it names none), or null when the request fails or the
        /// server answers with an error status.
        /// </summary>
        public static string GetData(string url, string post, Dictionary<string, string> headers, int timeoutMs)
        {
            try
            {
                var request = CreateRequest(url, headers, timeoutMs);
                if (post != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    var bytes = Encoding.UTF8.GetBytes(post);
                    request.ContentLength = bytes.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(bytes, 0, bytes.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream, GetEncoding(response.ContentType)))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Saves the body of url into path (replacing the file). Returns whether it was saved; a
        /// failed download leaves no file behind.
        /// </summary>
        public static bool GetFile(string url, string path)
        {
            try
            {
                var request = CreateRequest(url, null, DefaultTimeout);
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var file = File.Create(path))
                {
                    stream.CopyTo(file);
                }
                return true;
            }
            catch (Exception)
            {
                try
                {
                    if (File.Exists(path)) File.Delete(path);
                }
                catch (Exception) { }
                return false;
            }
        }

        private static HttpWebRequest CreateRequest(string url, Dictionary<string, string> headers, int timeoutMs)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            if (headers != null)
            {
                foreach (var header in headers)
                    request.Headers[header.Key] = header.Value;
            }
            return request;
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
