/*
 * Tests SimpleRequest and HttpEngine against a loopback LocalServer, checking both what the server
 * recorded and what the client returned. Success, an error status and a refused connection are
 * each covered. SimpleRequest returns null on both failures but keeps the response body and error
 * text, or the exception, on its properties. HttpEngine returns null or false and writes no file.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using OBBELOR.Libs.SimpleHttp;
using WelneLin.Libs;
using Xunit;

namespace Back.Tests.Libs
{
    public class SimpleHttpTests
    {
        [Fact]
        public void SimpleRequestPostsBodyWithHeadersAndReadsReply()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(200, "{\"ok\":\"да\"}", "application/json")))
            {
                // The extra header list is expected to reach the server unchanged, and the content
                // type to begin the Content-Type header, which may also carry a charset.
                var request = new SimpleRequest(server.BaseUrl + "api", HttpMetod.POST, null, 5000, "application/json",
                    new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("X-Service-Key", "k1") });
                var response = request.Execute("{\"a\":1}");

                Assert.NotNull(response);
                Assert.Equal(HttpStatusCode.OK, response.Response.StatusCode);
                // The Cyrillic reply checks that the body is decoded with the charset the server
                // names, UTF-8 here.
                Assert.Equal("{\"ok\":\"да\"}", response.ResultHtml);
                var seen = server.Requests[0];
                Assert.Equal("POST", seen.Method);
                Assert.Equal("/api", seen.PathAndQuery);
                Assert.Equal("{\"a\":1}", seen.Body);
                Assert.Equal("k1", seen.Headers["X-Service-Key"]);
                Assert.StartsWith("application/json", seen.Headers["Content-Type"]);
            }
        }

        [Fact]
        public void SimpleRequestGivesNullAndKeepsTheBodyOfAnErrorStatus()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(400, "{\"error\":\"bad\"}")))
            {
                var request = new SimpleRequest(server.BaseUrl + "x?a=1", HttpMetod.GET);
                var response = request.Execute();

                // A 400 status makes Execute return null, yet OriginalResponse still holds the
                // reply body.
                Assert.Null(response);
                Assert.Equal("GET", server.Requests[0].Method);
                Assert.Equal("/x?a=1", server.Requests[0].PathAndQuery);
                Assert.Equal("{\"error\":\"bad\"}", request.OriginalResponse);
                Assert.False(string.IsNullOrEmpty(request.OriginalError));
            }
        }

        [Fact]
        public void SimpleRequestToARefusedPortGivesNullWithTheError()
        {
            // Nothing listens on this port, so the connection is refused: OriginalException is set
            // and OriginalResponse stays null.
            var request = new SimpleRequest("http://127.0.0.1:" + LocalServer.FreePort() + "/", HttpMetod.GET, null, 5000);

            Assert.Null(request.Execute());
            Assert.NotNull(request.OriginalException);
            Assert.Null(request.OriginalResponse);
        }

        [Fact]
        public void HttpEngineGetsAndPostsText()
        {
            // The reply echoes the method and body and is encoded in Windows-1251. The Cyrillic
            // letter coming back intact shows that HttpEngine posts in UTF-8, which the server
            // reads, and decodes by the charset of the reply.
            using (var server = new LocalServer(r => LocalServer.Reply(200, r.Method + ":" + r.Body, "text/plain", Encoding.GetEncoding(1251))))
            {
                Assert.Equal("GET:", HttpEngine.GetData(server.BaseUrl + "page"));
                Assert.Equal("POST:a=б", HttpEngine.GetData(server.BaseUrl + "form", "a=б", new Dictionary<string, string> { { "X-Test", "1" } }, 5000));
                // Requests[1] is the POST, the second call made on this server.
                Assert.Equal("1", server.Requests[1].Headers["X-Test"]);
            }
        }

        [Fact]
        public void HttpEngineGivesNullOrFalseWhenRefused()
        {
            var url = "http://127.0.0.1:" + LocalServer.FreePort() + "/file";
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Assert.Null(HttpEngine.GetData(url, null, null, 5000));
            Assert.False(HttpEngine.GetFile(url, path));
            // A failed download must leave no file, not even an empty one, at the target path.
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void HttpEngineSavesAFile()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(200, "содержимое")))
            {
                var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                try
                {
                    Assert.True(HttpEngine.GetFile(server.BaseUrl + "doc", path));
                    // Reply encodes in UTF-8 by default, so the saved file must hold the received
                    // bytes unchanged.
                    Assert.Equal("содержимое", File.ReadAllText(path, Encoding.UTF8));
                }
                finally
                {
                    // Runs even when an assertion fails; File.Delete does nothing if the file is
                    // absent.
                    File.Delete(path);
                }
            }
        }
    }
}
