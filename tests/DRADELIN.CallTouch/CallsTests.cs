/*
 * Drives the CallTouch API client against a LocalServer that answers with JSON, checking how pages
 * of the call log are read, how dates are parsed and sent, and how an order id is taken from the
 * reply. API.ApiUrl and API.ApiToken are static, so each test points them at its own server before
 * calling.
 */
using System;
using Back.Tests.Libs;
using DRADELIN.CallTouch;
using Xunit;

namespace Back.Tests.CallTouch
{
    public class CallsTests
    {
        [Fact]
        public void GetCallsReadsEveryPageOfTheCallLog()
        {
            using (var server = new LocalServer(r =>
            {
                // The server picks its reply from the query, so page 1 gives callId 101 and page 2
                // gives 102, and pageTotal 2 makes the client ask twice.
                var page = r.PathAndQuery.Contains("page=2") ? 2 : 1;
                return LocalServer.Reply(200, "{\"page\":" + page + ",\"pageTotal\":2,\"records\":[{\"callId\":" + (100 + page)
                    + ",\"callerNumber\":\"7900000000" + page + "\",\"date\":\"05/03/2024 14:07:0" + page + "\",\"duration\":35,\"source\":\"yandex\"}]}", "application/json");
            }))
            {
                API.ApiUrl = server.BaseUrl;
                API.ApiToken = "key";

                var calls = API.Calls.GetCalls("site1", new DateTime(2024, 3, 1), new DateTime(2024, 3, 5), out var error);

                Assert.Equal("", error);
                Assert.Equal(2, calls.Count);
                Assert.Equal("101", calls[0].callId);
                Assert.Equal("79000000002", calls[1].callerNumber);
                Assert.Equal("35", calls[0].duration);
                // The date "05/03/2024 14:07:01" of page 1 is read day first, as 5 March.
                Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 1), calls[0].CallTime);
                // The token goes as clientApiId, dates are written day/month/year, and the first
                // request asks for page 1 with limit 500.
                Assert.Equal("/calls-service/RestAPI/site1/calls-diary/calls?clientApiId=key&dateFrom=01/03/2024&dateTo=05/03/2024&page=1&limit=500", server.Requests[0].PathAndQuery);
            }
        }

        [Fact]
        public void AddOrderReadsTheOrderIdOfTheReply()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(200, "{\"orderId\":555}", "application/json")))
            {
                API.ApiUrl = server.BaseUrl;
                API.ApiToken = "key";

                // The reply carries orderId as the number 555, and AddOrder returns it as an int.
                var id = API.Orders.AddOrder("A-1", "79001234567", new DateTime(2024, 3, 5, 10, 45, 19), API.Orders.OrderStates.PENDING);

                Assert.Equal(555, id);
                Assert.Contains("orderNumber=A-1", server.Requests[0].PathAndQuery);
            }
        }
    }
}
