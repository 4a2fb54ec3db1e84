using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using DRADELIN.Users;
using Newtonsoft.Json;
using Xunit;
using AuthApi = DRADELIN.Users.InterOp.Api;

namespace Back.Tests.Users
{
    /// <summary>
    /// The client of 030 against the auth handler of 029, served by an HttpListener on 127.0.0.1.
    /// </summary>
    public class AuthServiceTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;

        public AuthServiceTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); } catch { return; }
                var res = AuthHandler.ProcessRequest(HttpRuntime.Cache, ctx.Request.QueryString, ctx.Request.RemoteEndPoint.Address.ToString());
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(res));
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static Client CachedClient()
        {
            // The handler takes clients from the cache before the database; SQL Server is not here.
            var client = new Client() { ApiKey = Guid.NewGuid(), ClientType = ClientTypes.Legal };
            DRADELIN.Users.Cache.AddClient(HttpRuntime.Cache, client);
            return client;
        }

        [Fact]
        public void ClientPingsCreatesAndChecksToken()
        {
            var client = CachedClient();
            AuthApi.Init(_url.Substring("http://".Length).TrimEnd('/'), client.ApiKey.ToString(), "7", "Иванов");

            string error;
            Assert.True(AuthApi.Ping(out error), error);
            Assert.True(AuthApi.CheckConnection(_url, client.ApiKey.ToString(), out error), error);

            Guid token = AuthApi.CreateToken(null, null, out error);
            Assert.NotEqual(Guid.Empty, token);
            Assert.Equal("", error);
            Assert.Equal("Иванов", client.Tokens[token.ToString()].ExternalName);

            Assert.True(AuthApi.CheckToken(token, out error));
            Assert.False(AuthApi.CheckToken(Guid.NewGuid(), out error));
            Assert.Equal("", error);
        }

        [Fact]
        public void TokenOfAnotherClientAndUnknownKeyAreRefused()
        {
            var owner = CachedClient();
            var other = CachedClient();
            string error;
            AuthApi.Init(_url, owner.ApiKey.ToString(), "1", "a");
            Guid token = AuthApi.CreateToken("", "", out error);
            Assert.NotEqual(Guid.Empty, token);

            AuthApi.Init(_url, other.ApiKey.ToString(), "1", "a");
            Assert.False(AuthApi.CheckToken(token, out error));

            // Not cached, and the database can't be reached: the service answers state 0 with its error.
            AuthApi.Init(_url, Guid.NewGuid().ToString(), "1", "a");
            Assert.Equal(Guid.Empty, AuthApi.CreateToken("1", "a", out error));
            Assert.NotEqual("", error);
            Assert.False(AuthApi.Ping(out error));
        }
    }
}
