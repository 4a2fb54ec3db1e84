/*
 * Sends one message through each SMS provider that SmsProvidersService creates, against a local
 * HTTP listener. Each test checks both the request the listener records and how the provider reads
 * the reply. Every provider's endpoint is a static (ServiceUrl, SendUrl or the library's BaseUrl),
 * and each test overwrites it before sending. A successful reply comes back as the reply text or
 * the message id. A reply the provider treats as a refusal raises SmsDeliveryFailedException, with
 * a message built from the reply.
 */
using System;
using System.Text;
using Back.Tests.Libs;
using Newtonsoft.Json.Linq;
using SmsService;
using SmsService.Bytehand;
using Xunit;

namespace Back.Tests.Sms
{
    /// <summary>One provider per protocol of the gateways, each pointed at a listener on 127.0.0.1.</summary>
    public class SmsProvidersTests
    {
        private static readonly SmsProvidersService Providers = new SmsProvidersService();

        [Fact]
        public void SmsIntelSendsItsQueryAndAcceptsCodeOne()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(200, "{\"code\":1,\"descr\":\"ok\"}")))
            {
                // The format fields {0} to {3} receive login, password, text and number in that
                // order, as the asserted query shows.
                SmsIntelProvider.ServiceUrl = server.BaseUrl + "lcabApi/sendSms.php?login={0}&password={1}&txt={2}&to={3}";

                var reply = Providers.CreateSmsIntelProvider("user", "pw").SendSms("79001234567", "Привет", "SENDER");

                Assert.Equal("{\"code\":1,\"descr\":\"ok\"}", reply);
                // The query is unescaped before the comparison, so the check covers the values and
                // their order, not how the Cyrillic text was encoded.
                var query = Uri.UnescapeDataString(server.Requests[0].PathAndQuery);
                Assert.Equal("/lcabApi/sendSms.php?login=user&password=pw&txt=Привет&to=79001234567", query);
            }
        }

        [Fact]
        public void SmscReadsItsWindows1251ReplyAndRefusesAnError()
        {
            var cp1251 = Encoding.GetEncoding(1251);
            // The reply is encoded in code page 1251, so the provider must decode it with that
            // page to reproduce the Cyrillic error text exactly.
            using (var server = new LocalServer(r => LocalServer.Reply(200, "ERROR = 2 (неверный пароль)", "text/plain", cp1251)))
            {
                SmsCRuProvider.ServiceUrl = server.BaseUrl + "sys/send.php?login={0}&psw={1}&phones={2}&mes={3}&sender={4}";

                var error = Assert.Throws<SmsDeliveryFailedException>(() =>
                    Providers.CreateSmsCRuProvider("user", "bad").SendSms("79001234567", "Тест", "S"));

                Assert.Equal("ERROR = 2 (неверный пароль)", error.Message);
                // The message is percent-encoded from its code page 1251 bytes, one byte per
                // letter. The query is lowercased here because hex digits may come in either case.
                Assert.Contains("mes=%d2%e5%f1%f2", server.Requests[0].PathAndQuery.ToLowerInvariant());
            }
        }

        [Fact]
        public void BytehandPostsJsonWithItsKeyAndAcceptsCreated()
        {
            // A reply whose result is created counts as success and is returned as raw text.
            using (var server = new LocalServer(r => LocalServer.Reply(200, "{\"result\":\"created\",\"id\":\"77\",\"count\":1}", "application/json")))
            {
                BytehandProvider.SendUrl = server.BaseUrl + "v2/sms/messages";

                var reply = Providers.CreateBytehandProvider("key-1").SendSms("79001234567", "Текст", "SENDER");

                Assert.Contains("\"created\"", reply);
                var seen = server.Requests[0];
                Assert.Equal("POST", seen.Method);
                Assert.Equal("key-1", seen.Headers["X-Service-Key"]);
                var body = JObject.Parse(seen.Body);
                Assert.Equal("SENDER", (string)body["sender"]);
                Assert.Equal("79001234567", (string)body["receiver"]);
                Assert.Equal("Текст", (string)body["text"]);
            }
        }

        [Fact]
        public void BytehandTurnsAnErrorReplyIntoADeliveryFailure()
        {
            // An error result becomes an exception whose message is the message field followed by
            // id and error in parentheses: bad sender, 7 and 400 give bad sender (7, 400).
            using (var server = new LocalServer(r => LocalServer.Reply(400, "{\"result\":\"error\",\"id\":\"7\",\"message\":\"bad sender\",\"error\":\"400\"}", "application/json")))
            {
                BytehandProvider.SendUrl = server.BaseUrl + "v2/sms/messages";

                var error = Assert.Throws<SmsDeliveryFailedException>(() =>
                    Providers.CreateBytehandProvider("key-1").SendSms("79001234567", "Текст", "X"));

                Assert.Equal("bad sender (7, 400)", error.Message);
            }
        }

        [Fact]
        public void SmsRuSendsThroughTheLibraryClientAndGivesTheMessageId()
        {
            const string reply = "{\"status\":\"OK\",\"status_code\":100,\"sms\":{\"79001234567\":{\"status\":\"OK\",\"status_code\":100,\"sms_id\":\"000-111\"}},\"balance\":10}";
            using (var server = new LocalServer(r => LocalServer.Reply(200, reply, "application/json")))
            {
                // This provider sends through the library's Sms client, so the library's static
                // BaseUrl is the one redirected.
                OBBELOR.Libs.Services.Sms.Sms.BaseUrl = server.BaseUrl;

                var id = Providers.CreateSmsRuProvider("api-key").SendSms("79001234567", "Код 1234", "SENDER");

                // The id is taken from the number's own entry in the sms object, not from the
                // top-level status.
                Assert.Equal("000-111", id);
                // Plus signs are turned back into spaces before unescaping, because form encoding
                // writes the space in the message that way.
                var query = Uri.UnescapeDataString(server.Requests[0].PathAndQuery.Replace('+', ' '));
                Assert.Equal("/sms/send?api_id=api-key&to=79001234567&msg=Код 1234&json=1&from=SENDER", query);
            }
        }

        [Fact]
        public void SmsRuRefusalBecomesADeliveryFailure()
        {
            // The overall status is OK, but the number's own entry has status ERROR. That entry
            // decides the outcome, giving 207: no route.
            const string reply = "{\"status\":\"OK\",\"status_code\":100,\"sms\":{\"79001234567\":{\"status\":\"ERROR\",\"status_code\":207,\"status_text\":\"no route\"}}}";
            using (var server = new LocalServer(r => LocalServer.Reply(200, reply, "application/json")))
            {
                OBBELOR.Libs.Services.Sms.Sms.BaseUrl = server.BaseUrl;

                var error = Assert.Throws<SmsDeliveryFailedException>(() =>
                    Providers.CreateSmsRuProvider("api-key").SendSms("79001234567", "Код", ""));

                Assert.Equal("207: no route", error.Message);
            }
        }
    }
}
