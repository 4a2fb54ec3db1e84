/*
 * Checks that IPClient.RedirectCallMango posts a route command to a local HTTP listener and signs
 * it. The listener answers result 1000 only for the route path, so a true return also proves the
 * path. The test then parses the form body and recomputes the signature as the SHA-256 of key,
 * json text and salt joined in that order.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using MangoCalls;
using Back.Tests.Libs;
using Xunit;

namespace Back.Tests.MangoCalls
{
    public class IPClientTests
    {
        [Fact]
        public void RedirectSendsSignedRouteCommand()
        {
            using (var server = new LocalServer(request =>
                LocalServer.Reply(200, request.PathAndQuery == "/vpbx/commands/route" ? "{\"result\":1000}" : "{\"result\":4001}")))
            {
                // Settings is static, so this assignment points every later IPClient call at the
                // listener until another test changes it.
                IPClient.Settings = new IPClientSettings { MangoUrl = server.BaseUrl + "vpbx/", MangoKey = "key", MangoSign = "salt" };

                Assert.True(IPClient.RedirectCallMango(new CallRecord { CallIdString = "c-1" }, "202", out var error), error);

                var form = HttpUtility.ParseQueryString(server.Requests[0].Body);
                Assert.Equal("key", form["vpbx_api_key"]);
                Assert.Contains("\"call_id\":\"c-1\"", form["json"]);
                Assert.Contains("\"to_number\":\"202\"", form["json"]);
                using (var sha = SHA256.Create())
                {
                    // Each hash byte becomes two lowercase hex digits, so the 32-byte hash gives a
                    // 64-character string that must equal the sign field.
                    var sign = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes("key" + form["json"] + "salt")).Select(b => b.ToString("x2")));
                    Assert.Equal(sign, form["sign"]);
                }
            }
        }
    }
}
