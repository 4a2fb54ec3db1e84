using System;
using System.Collections.Generic;
using Back.Tests.Libs;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Requests;
using Tortalor.Aquilon2.Core;
using Xunit;

namespace Back.Tests.Base.Integration
{
    /// <summary>
    /// A request's state goes to the lead partner as a postback with a status; the partner is a listener on 127.0.0.1.
    /// </summary>
    public class VbrTests : IDisposable
    {
        private readonly string apiUrl = Vbr.ApiUrl;
        private readonly string client = Vbr.Client;

        public void Dispose()
        {
            Vbr.ApiUrl = apiUrl;
            Vbr.Client = client;
        }

        [Fact]
        public void ASuccessfulRequestIsReportedWithAStatus()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(200, "")))
            {
                Vbr.ApiUrl = server.BaseUrl;
                Vbr.Client = "key-1";
                // Property 27 is the working state; the session id is read by its alias.
                var item = new Item { ID = 12, Properties = new Dictionary<long, Property> { { 27, new IntegerProperty { ID = 27 } }, { 1, new StringProperty { ID = 1, Alias = "SessionId" } } } };
                var request = new Request(item) { SessionId = "s-1", WorkingState = RequestWorkingState.Success };

                Vbr.SetRequestState(request);

                Assert.Equal("/key-1?id=s-1&clientorderid=12&status=ApprovedRequest&amount=2500", server.Requests[0].PathAndQuery);
            }
        }
    }
}
