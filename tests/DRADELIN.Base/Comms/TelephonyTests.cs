/*
 * Checks three things: how a stored call gets its recording download link, how a call record's
 * state text is read, and how VatsClient treats an unknown event type. The link tests point the
 * static IPClient.Settings at a LocalServer and then read the requests it received. Because those
 * settings are shared static state, the field keeps the previous value and Dispose restores it
 * after each test. MirerelCall builds a call whose recording carries only a provider type and a
 * link path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Back.Tests.Libs;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Interaction.Vats;
using MangoCalls;
using MangoCalls.Dto;
using Xunit;

namespace Back.Tests.Base.Comms
{
    /// <summary>
    /// A stored call gives the link to its talk recording: for a Mirerel call the PBX API is asked for it (a
    /// listener on 127.0.0.1 here); the telephony events reach VatsClient, which refuses an event it doesn't know.
    /// </summary>
    public class TelephonyTests : IDisposable
    {
        /// <summary>
        /// Captured when xUnit creates the class instance for a test, before the test body replaces
        /// the settings.
        /// </summary>
        private readonly IPClientSettings settings = IPClient.Settings;

        public void Dispose()
        {
            IPClient.Settings = settings;
        }

        private static PhoneCall MirerelCall(string link) => new PhoneCall
        {
            Recording = new TalkRecordingData { ProviderType = TelephonyProvider.Mirerel, ExternalReference = new RecordingLink { Link = link } }
        };

        [Fact]
        public void AMirerelCallsRecordingLinkIsAskedOfThePbx()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(200, "{\"url\":\"http://files.example/rec-1.mp3\",\"fileSize\":10}", "application/json")))
            {
                // The link path is appended to this URL. "v1" plus "/records/trk-1/..." gives the
                // request path "/v1/records/trk-1/...". The token travels in a header, not in the
                // URL.
                IPClient.Settings = new IPClientSettings { MirerelUrl = server.BaseUrl + "v1", MirerelToken = "pbx-tok" };

                var link = MirerelCall("/records/trk-1/79001112233@pbx.example/reference").GetLinkForDownload();

                Assert.Equal("http://files.example/rec-1.mp3", link);
                Assert.Equal("/v1/records/trk-1/79001112233@pbx.example/reference", server.Requests[0].PathAndQuery);
                Assert.Equal("pbx-tok", server.Requests[0].Headers["X-MPBX-API-AUTH-TOKEN"]);
            }
        }

        [Fact]
        public void ARecordingLinkFailsWithoutALinkPartWhenThePbxRefusesOrWithoutSettings()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(404, "")))
            {
                IPClient.Settings = new IPClientSettings { MirerelUrl = server.BaseUrl + "v1", MirerelToken = "pbx-tok" };

                // An empty link fails before any request is sent, so the server log is still
                // empty.
                var error = Assert.Throws<Exception>(() => MirerelCall("").GetLinkForDownload());
                Assert.StartsWith("Ошибка получения ссылки на скачивание записи разговора: Не найдена ссылка на запись звонка", error.Message);
                Assert.Empty(server.Requests);

                // With a link, the server's 404 becomes an exception that wraps the
                // provider-specific error in the same outer prefix.
                error = Assert.Throws<Exception>(() => MirerelCall("/records/trk-2/79001112233@pbx.example/reference").GetLinkForDownload());
                Assert.StartsWith("Ошибка получения ссылки на скачивание записи разговора: Ошибка получения ссылки на скачивание записи разговора Mirerel", error.Message);
                Assert.NotEmpty(server.Requests);

                // With no settings at all, the error is raised without the download-link prefix.
                IPClient.Settings = null;
                error = Assert.Throws<Exception>(() => MirerelCall("/records/trk-3/1@pbx.example/reference").GetLinkForDownload());
                Assert.Equal("Не удалось получить настройки телефонии", error.Message);
            }
        }

        [Fact]
        public void AHeldCallStaysConnected()
        {
            Assert.Equal(CallState.Connected, new CallRecord { CallState = "OnHold" }.GetCallState());
        }

        [Fact]
        public async Task AnEventOfUnknownTypeIsRefused()
        {
            // Type is a value cast from an arbitrary number; the client has no handler for it and
            // fails with NotSupportedException.
            var unknown = new MangoEvent { Type = (MangoEventType)99, JsonValue = "{}" };

            await Assert.ThrowsAsync<NotSupportedException>(() => new VatsClient().ProcessTelephonyMessageAsync(unknown, CancellationToken.None));
        }
    }
}
