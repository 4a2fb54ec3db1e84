using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Back.Tests.Finmonitoring
{
    /// <summary>
    /// A listener on 127.0.0.1 at a free port that answers each request with what the handler
    /// gives (status, body) and records the requests it saw as "METHOD path?query body".
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Func<HttpListenerRequest, string, Tuple<int, byte[]>> _handler;
        private readonly Thread _thread;

        public List<string> Requests { get; } = new List<string>();

        public string BaseUrl { get; }

        public LocalHttpServer(Func<HttpListenerRequest, string, Tuple<int, byte[]>> handler)
        {
            _handler = handler;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public static Tuple<int, byte[]> Text(int status, string body) =>
            Tuple.Create(status, Encoding.UTF8.GetBytes(body));

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                lock (Requests)
                    Requests.Add($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} {body}".TrimEnd());

                var answer = _handler(context.Request, body);
                context.Response.StatusCode = answer.Item1;
                context.Response.ContentLength64 = answer.Item2.Length;
                context.Response.OutputStream.Write(answer.Item2, 0, answer.Item2.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
