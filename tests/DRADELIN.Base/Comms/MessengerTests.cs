/*
 * Sends chat messages through ChatManager.SendMessageInternal with one messenger switched on in
 * IntegrationConfig, each messenger's API being a local listener. Every test calls the manager's
 * Init first, which reads the channel list, then sends and checks the paths, auth headers, bodies
 * and the returned message id. The enable flags, the Wazzup24 API version and the three managers'
 * ApiUrl values are static, so they are saved into the saved array when the test instance is built
 * and restored by Dispose in the same index order. Init also leaves channel state on the static
 * managers, such as the chosen channel id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Back.Tests.Libs;
using DRADELIN.Base.Chat;
using Newtonsoft.Json.Linq;
using Xunit;
using IntegrationConfig = DRADELIN.Base.Integration.Config;
using Teletype = DRADELIN.Base.Integration.Teletype.Manager;
using Umnico = DRADELIN.Base.Integration.Umnico.Manager;
using Wazzup = DRADELIN.Base.Integration.Wazzup24.Manager;

namespace Back.Tests.Base.Comms
{
    /// <summary>
    /// A chat message goes out through ChatManager to the messenger switched on in the settings (Wazzup24,
    /// Teletype or Umnico); each messenger API here is a listener on 127.0.0.1.
    /// </summary>
    public class MessengerTests : IDisposable
    {
        /// <summary>
        /// The index order here must match the order Dispose writes the values back.
        /// </summary>
        private readonly string[] saved = { IntegrationConfig.Wazzap24_Enabled, IntegrationConfig.Wazzup24_ApiVersion, IntegrationConfig.Teletype_Enabled, IntegrationConfig.Umnico_Enabled, Wazzup.ApiUrl, Teletype.ApiUrl, Umnico.ApiUrl };
        private readonly ChatManager chat = new ChatManager(5, "Оператор", new List<long>());

        public void Dispose()
        {
            IntegrationConfig.Wazzap24_Enabled = saved[0];
            IntegrationConfig.Wazzup24_ApiVersion = saved[1];
            IntegrationConfig.Teletype_Enabled = saved[2];
            IntegrationConfig.Umnico_Enabled = saved[3];
            Wazzup.ApiUrl = saved[4];
            Teletype.ApiUrl = saved[5];
            Umnico.ApiUrl = saved[6];
        }

        /// <summary>
        /// Flags are the strings "1" and "0". Exactly one "1" picks the messenger that
        /// SendMessageInternal uses.
        /// </summary>
        private static void Enable(string wazzup, string teletype, string umnico)
        {
            IntegrationConfig.Wazzap24_Enabled = wazzup;
            IntegrationConfig.Teletype_Enabled = teletype;
            IntegrationConfig.Umnico_Enabled = umnico;
        }

        [Fact]
        public void WazzupLoadsItsChannelsAndSendsOnTheWhatsAppOne()
        {
            // Of the three channels, Init must skip the Telegram one and the disabled WhatsApp
            // one, and pick wa-1 as the active WhatsApp channel.
            const string channels = "[{\"channelId\":\"tg-1\",\"transport\":\"tgapi\",\"state\":\"active\"},{\"channelId\":\"wa-off\",\"transport\":\"whatsapp\",\"state\":\"disabled\"}," +
                                    "{\"channelId\":\"wa-1\",\"transport\":\"whatsapp\",\"state\":\"active\",\"plainId\":\"79001234567\"}]";
            // GET requests get the channel list; the send, a POST, gets 201 with the message id.
            using (var server = new LocalServer(r => r.Method == "GET"
                ? LocalServer.Reply(200, channels, "application/json")
                : LocalServer.Reply(201, "{\"messageId\":\"m-1\"}", "application/json")))
            {
                Enable("1", "0", "0");
                IntegrationConfig.Wazzup24_ApiVersion = "2";
                Wazzup.ApiUrl = server.BaseUrl;
                Wazzup.Init("key-1");

                // No channel id is given, so the message goes on the WhatsApp channel chosen by
                // Init. The posted out parameter returns the exact JSON body that was sent.
                var id = chat.SendMessageInternal("79161234567", 1, "Иван", "", 5, "Добрый день", out _, out var posted);

                Assert.Equal("m-1", id);
                Assert.Equal("wa-1", Wazzup.WazzupChannelId);
                // The configured API version "2" becomes the /v2/ path prefix.
                Assert.Equal("GET /v2/channels", server.Requests[0].Method + " " + server.Requests[0].PathAndQuery);
                // Version 2 sends the key as Basic auth; the version 3 test expects Bearer.
                Assert.Equal("Basic key-1", server.Requests[0].Headers["Authorization"]);
                Assert.Equal("POST /v2/send_message", server.Requests[1].Method + " " + server.Requests[1].PathAndQuery);
                Assert.Equal(posted, server.Requests[1].Body);
                var body = JObject.Parse(posted);
                Assert.Equal("wa-1", (string)body["channelId"]);
                Assert.Equal("whatsapp", (string)body["chatType"]);
                Assert.Equal("79161234567", (string)body["chatId"]);
                Assert.Equal("Добрый день", (string)body["text"]);
                Assert.Equal("Иван", (string)body["username"]);
                // Version 2 sends no crmUserId; under version 3 the fifth argument goes out as
                // crmUserId.
                Assert.Null(body["crmUserId"]);
            }
        }

        [Fact]
        public void WazzupV3SendsAsTheEmployeeAndARefusalThrowsTheServiceErrors()
        {
            using (var server = new LocalServer(r => r.Method == "GET"
                ? LocalServer.Reply(200, "[{\"channelId\":\"tg-1\",\"transport\":\"tgapi\",\"state\":\"active\"},{\"channelId\":\"wa-1\",\"transport\":\"whatsapp\",\"state\":\"active\"}]", "application/json")
                : LocalServer.Reply(400, "{\"errors\":[{\"code\":\"400\",\"description\":\"chat not found\"}]}", "application/json")))
            {
                Enable("1", "0", "0");
                IntegrationConfig.Wazzup24_ApiVersion = "3";
                Wazzup.ApiUrl = server.BaseUrl;
                Wazzup.Init("key-3");

                // Channel tg-1 is named explicitly, so chatType comes from that channel's tgapi
                // transport as telegram. The 400 reply's errors list becomes the exception text,
                // with each error written as code:description.
                var error = Assert.Throws<Exception>(() => chat.SendMessageInternal("@client", 1, "", "tg-1", 7, "Привет", out _, out _));

                Assert.Equal("оригинальная ошибка: 400:chat not found", error.Message);
                Assert.Equal("/v3/channels", server.Requests[0].PathAndQuery);
                Assert.Equal("Bearer key-3", server.Requests[1].Headers["Authorization"]);
                Assert.Equal("/v3/message", server.Requests[1].PathAndQuery);
                var body = JObject.Parse(server.Requests[1].Body);
                Assert.Equal("telegram", (string)body["chatType"]);
                Assert.Equal("7", (string)body["crmUserId"]);
            }
        }

        /// <summary>The Teletype channel list: one active WhatsApp channel.</summary>
        private const string TeletypeChannels =
            "{\"success\":true,\"data\":{\"totalItems\":1,\"items\":[{\"id\":\"ch-1\",\"type\":\"whatsapp_teletype\",\"state\":\"active\",\"source\":{\"phone\":\"79001234567\"}}]}}";

        [Fact]
        public void TeletypeSendsToTheDialogWithItsTokenAndAnErrorListThrows()
        {
            // The channel list is served on /api/channels. A send whose form body starts with
            // dialogId=closed gets success false with an errors list; any other send gets success
            // with id msg-7.
            using (var server = new LocalServer(r =>
                r.PathAndQuery.StartsWith("/api/channels")
                    ? LocalServer.Reply(200, TeletypeChannels, "application/json")
                    : r.Body.StartsWith("dialogId=closed")
                        ? LocalServer.Reply(200, "{\"success\":false,\"errors\":[{\"code\":3,\"message\":\"dialog is closed\"}]}", "application/json")
                        : LocalServer.Reply(200, "{\"success\":true,\"data\":{\"ids\":[\"msg-7\"]}}", "application/json")))
            {
                Enable("0", "1", "0");
                // The base address has no trailing slash, yet requests reach /api/channels, so the
                // manager adds the separator itself.
                Teletype.ApiUrl = server.BaseUrl + "api";
                Teletype.Init("tok");

                // For Teletype the recipient is a dialog id, sent as dialogId.
                var id = chat.SendMessageInternal("dlg-1", 1, "", "", 5, "Ваш платеж получен", out _, out var posted);

                Assert.Equal("msg-7", id);
                Assert.Equal("ch-1", Teletype.Chanells.Single().channelId);
                Assert.Equal("/api/channels?token=tok", server.Requests[0].PathAndQuery);
                Assert.Equal("POST /api/message/send?token=tok", server.Requests[1].Method + " " + server.Requests[1].PathAndQuery);
                var form = HttpUtility.ParseQueryString(server.Requests[1].Body);
                // The body is a URL-encoded form with exactly two fields, dialogId and text, and
                // the token is sent in the query.
                Assert.Equal(2, form.Count);
                Assert.Equal("dlg-1", form["dialogId"]);
                Assert.Equal("Ваш платеж получен", form["text"]);

                // Even with status 200, success false and an errors list make the send throw with
                // the error message in its text.
                var error = Assert.Throws<Exception>(() => chat.SendMessageInternal("closed", 1, "", "", 5, "текст", out _, out _));
                Assert.Contains("dialog is closed", error.Message);
            }
        }

        [Fact]
        public void TeletypeOpensTheDialogForAPhoneWithItsPlus()
        {
            using (var server = new LocalServer(r =>
                r.PathAndQuery.StartsWith("/api/channels")
                    ? LocalServer.Reply(200, TeletypeChannels, "application/json")
                    : LocalServer.Reply(200, "{\"success\":true,\"data\":{\"id\":\"dlg-9\"}}", "application/json")))
            {
                // Only the manager is called here, without ChatManager, so the enable flags are
                // not set.
                Teletype.ApiUrl = server.BaseUrl + "api";
                Teletype.Init("tok");

                // On success the error out parameter is null and the result is the new dialog id
                // from the reply.
                var id = Teletype.InitDialog("ch-1", "+79161234567", out _, out var error, out _);

                Assert.Null(error);
                Assert.Equal("dlg-9", id);
                var create = server.Requests.Last();
                Assert.Equal("POST /api/dialog/create?token=tok", create.Method + " " + create.PathAndQuery);
                // ParseQueryString decodes an unencoded plus as a space, so the body must encode
                // the plus for "+79161234567" to survive.
                Assert.Equal("+79161234567", HttpUtility.ParseQueryString(create.Body)["clientPhone"]);
            }
        }

        [Fact]
        public void UmnicoPostsValidJsonOnItsWhatsAppChannel()
        {
            // The active channel typed whatsapp2, id 42, is the one chosen for WhatsApp; the
            // Telegram one is skipped.
            using (var server = new LocalServer(r => r.Method == "GET"
                ? LocalServer.Reply(200, "[{\"id\":\"41\",\"type\":\"telegram\",\"status\":\"active\"},{\"id\":\"42\",\"type\":\"whatsapp2\",\"status\":\"active\",\"identifier\":\"79001234567\"}]", "application/json")
                : LocalServer.Reply(200, "[{\"messageId\":\"u-1\"},{\"messageId\":\"u-2\"}]", "application/json")))
            {
                Enable("0", "0", "1");
                Umnico.ApiUrl = server.BaseUrl + "v1.3";
                Umnico.Init("tok-u");
                // The quotes, CRLF and backslash must be escaped in the posted JSON, or
                // JObject.Parse fails or the text does not round-trip.
                const string text = "Сумма \"100\" руб.\r\nC:\\чек";

                var id = chat.SendMessageInternal("79161234567", 1, "", "", 5, text, out _, out _);

                Assert.Equal("u-2", id);
                Assert.Equal("42", Umnico.WhatsappChannelId);
                Assert.Equal("GET /v1.3/integrations", server.Requests[0].Method + " " + server.Requests[0].PathAndQuery);
                Assert.Equal("Bearer tok-u", server.Requests[1].Headers["Authorization"]);
                Assert.Equal("/v1.3/messaging/post", server.Requests[1].PathAndQuery);
                var body = JObject.Parse(server.Requests[1].Body);
                Assert.Equal(text, (string)body["message"]["text"]);
                // The channel id "42" from the list is sent as the number 42 in saId.
                Assert.Equal(42, (int)body["saId"]);
                Assert.Equal("79161234567", (string)body["destination"]);
            }
        }
    }
}
