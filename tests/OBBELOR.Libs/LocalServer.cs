/*
 * Runs an HttpListener on a loopback port, on a background thread, for tests. The constructor
 * picks a free port, starts listening and launches Serve. Serve takes one request at a time,
 * records it in Requests and answers with the tuple the handler returns. Reply builds that tuple
 * of status, content type with charset and encoded body; Dispose closes the listener, which makes
 * the waiting GetContext throw and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Back.Tests.Libs
{
    /// <summary>
    /// A listener on 127.0.0.1 at a free port. Each request is recorded (method, path and query,
    /// headers, body) and answered with the status, content type and body the handler gives.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        public sealed class Seen
        {
            public string Method;
            public string PathAndQuery;
            public NameValueHeaders Headers;
            public string Body;
        }

        /// <summary>
        /// Header names compare ignoring case, so a test can look up "Content-Type" however the
        /// client spelled it.
        /// </summary>
        public sealed class NameValueHeaders : Dictionary<string, string>
        {
            public NameValueHeaders() : base(StringComparer.OrdinalIgnoreCase) { }
        }

        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Returns status code, Content-Type value and body bytes, in that order.
        /// </summary>
        private readonly Func<Seen, Tuple<int, string, byte[]>> _handler;

        /// <summary>
        /// The server thread fills this under a lock on the list itself. A request is recorded
        /// before its answer is written, so once a client call returns, its request is already
        /// here.
        /// </summary>
        public List<Seen> Requests { get; } = new List<Seen>();

        public string BaseUrl { get; }

        public LocalServer(Func<Seen, Tuple<int, string, byte[]>> handler)
        {
            _handler = handler;
            BaseUrl = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // A background thread cannot keep the test process alive if a server is never
            // disposed.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>A reply of status with body in encoding (UTF-8 when null), named in its content type.</summary>
        public static Tuple<int, string, byte[]> Reply(int status, string body, string contentType = "text/plain", Encoding encoding = null)
        {
            encoding = encoding ?? Encoding.UTF8;
            // The charset named is the encoding's web name, such as "utf-8" or "windows-1251", so
            // clients decode the bytes as they were encoded.
            return Tuple.Create(status, contentType + "; charset=" + encoding.WebName, encoding.GetBytes(body));
        }

        /// <summary>A port on 127.0.0.1 that nothing listens on (just freed).</summary>
        public static int FreePort()
        {
            // Binding to port 0 lets the operating system pick an unused port; stopping the probe
            // frees it for the caller.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Any exception from GetContext, including the one raised when Dispose closes the
                // listener, ends the thread.
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }

                var seen = new Seen
                {
                    Method = context.Request.HttpMethod,
                    PathAndQuery = context.Request.Url.PathAndQuery,
                    Headers = new NameValueHeaders()
                };
                foreach (string name in context.Request.Headers.AllKeys)
                    seen.Headers[name] = context.Request.Headers[name];
                // The request body is always read as UTF-8, whatever charset the request names.
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    seen.Body = reader.ReadToEnd();
                lock (Requests)
                    Requests.Add(seen);

                // The handler runs on the server thread after the request is recorded, so it can
                // base its answer on the Seen it receives.
                var answer = _handler(seen);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentType = answer.Item2;
                // Setting the length before writing sends the body with a fixed Content-Length
                // rather than in chunks.
                context.Response.ContentLength64 = answer.Item3.Length;
                context.Response.OutputStream.Write(answer.Item3, 0, answer.Item3.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
