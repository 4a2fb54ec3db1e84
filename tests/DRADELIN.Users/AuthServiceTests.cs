using System;
using System.Web;
using Back.Tests.Libs;
using DRADELIN.Users;
using Newtonsoft.Json;
using Xunit;
using AuthApi = DRADELIN.Users.InterOp.Api;

namespace Back.Tests.Users
{
    /// <summary>
    /// The client of DRADELIN.Users.InterOp against the auth handler of DRADELIN.Users, served on 127.0.0.1.
    /// </summary>
    public class AuthServiceTests : IDisposable
    {
        private readonly LocalServer _server = new LocalServer(r => LocalServer.Reply(200,
            JsonConvert.SerializeObject(AuthHandler.ProcessRequest(HttpRuntime.Cache, HttpUtility.ParseQueryString(new Uri("http://h" + r.PathAndQuery).Query), "127.0.0.1")),
            "application/json"));

        public void Dispose()
        {
            _server.Dispose();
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
            AuthApi.Init(_server.BaseUrl.Substring("http://".Length).TrimEnd('/'), client.ApiKey.ToString(), "7", "Иванов");

            string error;
            Assert.True(AuthApi.Ping(out error), error);
            Assert.True(AuthApi.CheckConnection(_server.BaseUrl, client.ApiKey.ToString(), out error), error);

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
            AuthApi.Init(_server.BaseUrl, owner.ApiKey.ToString(), "1", "a");
            Guid token = AuthApi.CreateToken("", "", out error);
            Assert.NotEqual(Guid.Empty, token);

            AuthApi.Init(_server.BaseUrl, other.ApiKey.ToString(), "1", "a");
            Assert.False(AuthApi.CheckToken(token, out error));

            // Not cached, and the database can't be reached: the service answers state 0 with its error.
            AuthApi.Init(_server.BaseUrl, Guid.NewGuid().ToString(), "1", "a");
            Assert.Equal(Guid.Empty, AuthApi.CreateToken("1", "a", out error));
            Assert.NotEqual("", error);
            Assert.False(AuthApi.Ping(out error));
        }
    }
}
