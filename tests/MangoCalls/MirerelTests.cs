/*
 * Tests the Mirerel telephony provider in two ways. First, it converts pushed subscription events
 * into call records and summaries. Second, it runs MirerelApiManager's HTTP calls against a
 * LocalServer. Received builds a fresh incoming-call event each time, and each conversion test
 * changes its event type and time to reach another conversion case.
 */
using System;
using MangoCalls;
using MangoCalls.Common;
using MangoCalls.Mirerel;
using MangoCalls.Mirerel.Api;
using MangoCalls.Model;
using DRADELIN.Phone;
using Back.Tests.Libs;
using Xunit;

namespace Back.Tests.MangoCalls
{
    public class MirerelTests
    {
        /// <summary>
        /// Returns a new event on every call, so a test's changes never reach another test. The
        /// TargetId is the receiving subscriber's address with a domain after "@".
        /// </summary>
        private static SubscriptionEvent Received() => new SubscriptionEvent
        {
            SubscriptionId = "sub-1",
            TargetId = "79001112233@pbx.example",
            EventData = new EventData
            {
                Type = "xsi:CallReceivedEvent",
                Call = new Call
                {
                    CallId = "callhalf-1",
                    ExtTrackingId = "trk-1",
                    Personality = "Terminator",
                    RemoteParty = new RemoteParty { Address = new Address { CountryCode = "7", Text = "tel:+79161234567" } },
                    StartTime = "1700000000123"
                }
            }
        };

        [Fact]
        public void PushedReceivedEventBecomesIncomingCallRecord()
        {
            var record = Received().ConvertToCallRecord();

            Assert.Equal(CallDirections.In, record.Direction);
            Assert.Equal("Appeared", record.CallState);
            // StartTime is in milliseconds and the record keeps whole seconds: 1700000000123
            // becomes 1700000000.
            Assert.Equal("1700000000", record.TimestampString);
            // The call id comes from ExtTrackingId, and the entry id comes from the call-half id
            // CallId.
            Assert.Equal("trk-1", record.CallIdString);
            Assert.Equal("callhalf-1", record.EntryIdString);
            Assert.Equal("sub-1", record.ApiKey);
            Assert.Equal(ProviderType.Mirerel, record.ProviderType);
            Assert.Equal("tel:+79161234567", record.PhoneFrom.OriginalNumber);
            // The receiving number is the TargetId without its "@" domain.
            Assert.Equal("79001112233", record.PhoneTo.NumberExtension);
            Assert.Equal("79001112233", record.UserExtension);
            Assert.False(record.IsInner);
            // The cleared external number drops the "tel:+" prefix of the remote party's address.
            Assert.Equal("79161234567", record.ExternalNumber.ToClearingNumber());
        }

        [Fact]
        public void UnsupportedEventGivesNoRecord()
        {
            var pushed = Received();
            pushed.EventData.Type = "xsi:CallUpdatedEvent";

            // An event type the conversion does not handle gives null rather than a record.
            Assert.Null(pushed.ConvertToCallRecord());
        }

        [Fact]
        public void HeldEventBecomesAnOnHoldRecord()
        {
            var held = Received();
            held.EventData.Type = "xsi:CallHeldEvent";
            held.EventData.Call.HeldTime = "1700000030000";

            Assert.Equal("OnHold", held.ConvertToCallRecord().CallState);
        }

        [Fact]
        public void IncomingReleaseSummaryKeepsTheReceiverAsToNumber()
        {
            var released = Received();
            released.EventData.Type = "xsi:CallReleasedEvent";
            released.EventData.Call.ReleaseTime = "1700000060000";

            var summary = released.ConvertToCallSummary();

            Assert.Equal("tel:+79161234567", summary.From.OriginalNumber);
            // In an incoming release summary, From is the remote party and To is the subscriber
            // number without its domain.
            Assert.Equal("79001112233", summary.To.OriginalNumber);
        }

        [Theory]
        [InlineData("79161234567", "79161234567")]
        [InlineData("+79161234567", "%2B79161234567")]
        public void MakeCallPostsToSubscriberWithToken(string number, string sentNumber)
        {
            // The server answers 200 only when X-MPBX-API-AUTH-TOKEN equals "tok" and 401
            // otherwise, so a successful call proves the token header was sent.
            using (var server = new LocalServer(request =>
                LocalServer.Reply(request.Headers.TryGetValue("X-MPBX-API-AUTH-TOKEN", out var token) && token == "tok" ? 200 : 401, "")))
            {
                var manager = new MirerelApiManager(new MirerelSettings { BaseUrl = server.BaseUrl + "v1", Token = "tok", UserNumber = "9001112233" });

                var result = manager.MakeCall(number);

                Assert.True(result.Item1);
                Assert.Null(result.Item2);
                // The subscriber number goes into the path, and a leading "+" in the dialed number
                // is percent-encoded as %2B in the query.
                Assert.Equal("POST /v1/abonents/9001112233/call?phoneNumber=" + sentNumber, server.Requests[0].Method + " " + server.Requests[0].PathAndQuery);
            }
        }

        [Fact]
        public void RecordLinkIsRetriedWithBareNumber()
        {
            // Only the path with the bare number 9001112233 answers with a link; every other path
            // gets 404.
            using (var server = new LocalServer(request =>
                request.PathAndQuery == "/v1/records/trk-1/9001112233/reference"
                    ? LocalServer.Reply(200, "{\"url\":\"http://files.example/rec.mp3\",\"fileSize\":10}")
                    : LocalServer.Reply(404, "")))
            {
                var manager = new MirerelApiManager(new MirerelSettings { BaseUrl = server.BaseUrl + "v1", Token = "tok" });

                var link = manager.GetRecordGlobalLink("/records/trk-1/79001112233@pbx.example/reference");

                Assert.Equal("http://files.example/rec.mp3", link);
                Assert.Equal(2, server.Requests.Count);
            }
        }
    }
}
