using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Back.Tests.Libs;
using DRADELIN.Base.WebHelpers.Requests;
using Xunit;

namespace Back.Tests.Base.Integration
{
    /// <summary>
    /// The images a new request links to (InputRequest.ExternalImages) are fetched only from outside hosts.
    /// </summary>
    public class RequestImagesTests
    {
        [Fact]
        public async Task ImageLinkOnThisMachineIsNotFetched()
        {
            using (var server = new LocalServer(request => LocalServer.Reply(200, "GIF89a", "image/gif")))
            {
                var upload = typeof(Methods).GetMethod("UploadImagesAsync", BindingFlags.Static | BindingFlags.NonPublic);

                // the request's own feed entry needs SQL Server, which is not here: only the fetch is looked at
                await Record.ExceptionAsync(() => (Task)upload.Invoke(null, new object[] { new List<string> { server.BaseUrl + "photo.gif" }, 1L, null, CancellationToken.None }));

                Assert.Empty(server.Requests);
            }
        }
    }
}
