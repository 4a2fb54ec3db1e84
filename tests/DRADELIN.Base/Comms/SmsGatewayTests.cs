/*
 * Tests SMS sending by pointing the static gateway URL templates of two providers at a
 * LocalServer, building a send service from an unsaved settings object and reading both the
 * returned reply and the recorded requests. The Ibatele case checks that the provider type alone
 * picks the gateway and how login, password, phone, text and sender fill the template. The refusal
 * case checks that missing credentials or a switched-off module fail with a message before any
 * request is made. The URLs are static, so the test class saves them on construction and puts them
 * back in Dispose.
 */
using System;
using Back.Tests.Libs;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Modules.Configs.Smses;
using DRADELIN.Base.Smses;
using SmsService;
using Xunit;

namespace Back.Tests.Base.Comms
{
    /// <summary>
    /// An SMS goes out through SmsSendService to the gateway chosen in the SMS settings (here a settings object
    /// not yet saved, as the settings screen's test send uses); the gateways are a listener on 127.0.0.1.
    /// </summary>
    public class SmsGatewayTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test and disposes it afterwards, so these copies restore
        /// the static gateway URLs after every test, even one that fails.
        /// </summary>
        private readonly string ibateleUrl = SmsIbateleProvider.ServiceUrl;
        private readonly string aeroUrl = SmsAeroProvider.ServiceUrl;

        public void Dispose()
        {
            SmsIbateleProvider.ServiceUrl = ibateleUrl;
            SmsAeroProvider.ServiceUrl = aeroUrl;
        }

        /// <summary>
        /// Minimal settings object: enabled by default, with every string empty until a test sets
        /// it, so each test names only the provider and credentials it needs.
        /// </summary>
        private sealed class Settings : ISmsesConfig
        {
            public bool Enabled { get; set; } = true;
            public SmsesProviderTypes ProviderType { get; set; }
            public string SmsRuApiKey { get; set; } = "";
            public string SmsAeroLogin { get; set; } = "";
            public string SmsAeroPassword { get; set; } = "";
            public string SmsIbateleLogin { get; set; } = "";
            public string SmsIbatelePassword { get; set; } = "";
            public string SmsSender { get; set; } = "";
            public string AutoSendTime { get; set; } = "";
            public bool SendOnlyAgreeDogovorMessages { get; set; }
            public bool AgreeReklamaMessagesDefaultValue { get; set; }
            public bool AgreeDogovorMessagesDefaultValue { get; set; }
            public bool SendFilialNotificationForNewRequest { get; set; }
            public string TestPhone { get; set; } = "";
        }

        [Fact]
        public void IbateleIsSentThroughItsOwnGatewayWithItsCredentials()
        {
            // The reply differs by path, so the returned text shows which gateway received the
            // send.
            using (var server = new LocalServer(r => LocalServer.Reply(200, r.PathAndQuery.StartsWith("/ibatele") ? "12345,1" : "accepted")))
            {
                // The template's numbered slots get login, password, phone, text and sender in
                // that order, which is why the sender lands in sadr through {4}.
                SmsIbateleProvider.ServiceUrl = server.BaseUrl + "ibatele/sendsms.php?user={0}&pwd={1}&sadr={4}&dadr={2}&text={3}";
                // Aero is also pointed at the listener, so a wrong gateway choice is recorded here
                // instead of leaving the machine.
                SmsAeroProvider.ServiceUrl = server.BaseUrl + "aero/send/?user={0}&password={1}&to={2}&text={3}&from={4}";
                var settings = new Settings { ProviderType = SmsesProviderTypes.SmsIbatele, SmsIbateleLogin = "ib-user", SmsIbatelePassword = "ib-pw" };

                var reply = SmsSendService.CreateTempInstanceFromConfig(settings).SendSms("79001234567", "Код 1234", "LOMBARD");

                Assert.Equal("12345,1", reply);
                // The query is decoded and '+' is turned back into a space, because the text
                // contains a space that may arrive form-encoded.
                Assert.Equal("/ibatele/sendsms.php?user=ib-user&pwd=ib-pw&sadr=LOMBARD&dadr=79001234567&text=Код 1234",
                    Uri.UnescapeDataString(server.Requests[0].PathAndQuery.Replace('+', ' ')));
            }
        }

        [Fact]
        public void NothingIsSentWhenSwitchedOffOrWithoutCredentials()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(200, "accepted")))
            {
                SmsAeroProvider.ServiceUrl = server.BaseUrl + "aero/send/?user={0}&password={1}&to={2}&text={3}&from={4}";
                // A login without a password counts as missing credentials.
                var settings = new Settings { ProviderType = SmsesProviderTypes.SmsAero, SmsAeroLogin = "user" };
                var service = SmsSendService.CreateTempInstanceFromConfig(settings);

                var error = Assert.Throws<SimpleErrorMessageException>(() => service.SendSms("79001234567", "текст", "S"));
                Assert.Contains("smsaero.ru", error.Message);

                // The same settings object is changed after the service was created; the
                // switched-off message shows that the service reads it at send time.
                settings.SmsAeroPassword = "pw";
                settings.Enabled = false;
                error = Assert.Throws<SimpleErrorMessageException>(() => service.SendSms("79001234567", "текст", "S"));
                Assert.Equal("Модуль смс выключен", error.Message);
                // Neither refusal reached the gateway.
                Assert.Empty(server.Requests);
            }
        }
    }
}
