/*
 * Tests the clients for outside services by pointing each one at a local test server on 127.0.0.1.
 * The DaData, TKB, Avtoteka and Telegram tests each start a LocalServer whose reply function
 * answers by request path, and point the client at it through a static URL setting or a
 * constructor argument. They then call the client and check two things: what the client returned
 * or threw, and the requests the server recorded (method, path, headers and body). The NBKI tests
 * use no server: they pass reply bytes straight to the service's translation methods. The static
 * URL settings stay set after a test ends, so every test sets its own before calling.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Back.Tests.Libs;
using DRADELIN.Services.DaData;
using DRADELIN.Services.Nbki;
using DRADELIN.Services.Nbki.DataModel;
using DRADELIN.Services.PaymentServices.TKB;
using DRADELIN.Services.Telegram;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Back.Tests.Services
{
    /// <summary>Outside-service clients of DRADELIN.Services, each pointed through its own settings at a listener on 127.0.0.1.</summary>
    public class DaDataApiTests
    {
        /// <summary>
        /// Deserialization target for one element of the cleaning reply; the property names are
        /// lowercase to match the JSON keys. The reply's "source" key has no property here.
        /// </summary>
        public class CleanAddress
        {
            public string result { get; set; }
            public string okato { get; set; }
        }

        [Fact]
        public void CleansAnAddressWithItsKeysAndReadsTheFirstAnswer()
        {
            // Every request gets a 200 with a one-element JSON array, and ExecuteSingleRequest is
            // expected to return that first element.
            using (var server = new LocalServer(r => LocalServer.Reply(200,
                "[{\"source\":\"мск сухонская 11\",\"result\":\"г Москва, ул Сухонская, д 11\",\"okato\":\"45280583000\"}]", "application/json")))
            {
                // The operation path is added after this base, which is why the recorded path ends
                // up as /api/v1/clean/address.
                Config.ApiUrl = server.BaseUrl + "api/v1/";

                // The last two arguments are the key and the secret. They come back as the "Token
                // tok" Authorization header and the X-Secret header.
                var address = Api.ExecuteSingleRequest<CleanAddress>("мск сухонская 11", Api.OperationTypes.Address, out var error, "tok", "sec");

                // On success the error comes back as an empty string, not null.
                Assert.Equal("", error);
                Assert.Equal("г Москва, ул Сухонская, д 11", address.result);
                Assert.Equal("45280583000", address.okato);
                var seen = server.Requests[0];
                Assert.Equal("POST /api/v1/clean/address", seen.Method + " " + seen.PathAndQuery);
                Assert.Equal("Token tok", seen.Headers["Authorization"]);
                Assert.Equal("sec", seen.Headers["X-Secret"]);
                // The query is sent as a JSON array holding just the one input string.
                Assert.Equal("[\"мск сухонская 11\"]", seen.Body);
            }
        }

        [Fact]
        public void ARefusedRequestGivesNoResultAndItsError()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(403, "{\"detail\":\"Forbidden\"}", "application/json")))
            {
                // The base URL here has no api/v1, so the recorded path shows only the segment
                // chosen by the operation type: Fio maps to clean/name.
                Config.ApiUrl = server.BaseUrl;

                var address = Api.ExecuteSingleRequest<CleanAddress>("Иванов Иван", Api.OperationTypes.Fio, out var error, "bad", "bad");

                // On a refused request there is no result, and the error text carries the HTTP
                // status code.
                Assert.Null(address);
                Assert.Contains("403", error);
                Assert.Equal("/clean/name", server.Requests[0].PathAndQuery);
            }
        }
    }

    public class TkbPayoutTests
    {
        /// <summary>
        /// Computes the signature the test expects: HMAC-SHA1 of the UTF-8 body, keyed with the
        /// UTF-8 key, then Base64-encoded. The assertions compare it with the TCB-Header-Sign
        /// header.
        /// </summary>
        private static string Sign(string body, string key)
        {
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(body)));
        }

        /// <summary>
        /// A fake bank. The credit path gets a fixed acceptance (ExtId ord-7, OrderId 55), and
        /// every other path, meaning the order-state query, gets stateReply.
        /// </summary>
        private static LocalServer Bank(string stateReply)
        {
            return new LocalServer(r => r.PathAndQuery == "/api/v1/card/unregistered/credit"
                ? LocalServer.Reply(200, "{\"ExtId\":\"ord-7\",\"OrderId\":55}", "application/json")
                : LocalServer.Reply(200, stateReply, "application/json"));
        }

        [Fact]
        public void PaysOutToACardSignedAndReadsTheFinalState()
        {
            // State 0 is the state that ends the payout, so only one state request is needed.
            using (var server = Bank("{\"OrderInfo\":{\"ExtId\":\"ord-7\",\"OrderID\":55,\"State\":0,\"StateDescription\":\"Исполнен\",\"Amount\":150050}}"))
            {
                var service = new TKBTerminalService(server.BaseUrl, "login-1", "key-1");

                // The amount 150050 passes through unchanged: it is sent as Amount in the credit
                // body and comes back as OrderInfo.Amount.
                var result = service.ProcessPayment("ord-7", "4276000011112222", 150050, out var request, out var response, out var debug);

                Assert.Equal(55, result.OrderInfo.OrderID);
                Assert.Equal(150050, result.OrderInfo.Amount);
                Assert.Equal("", result.OrderInfo.StateDescription);
                // Exactly two requests: the credit, then a single state query.
                Assert.Equal(2, server.Requests.Count);

                var credit = server.Requests[0];
                var body = JObject.Parse(credit.Body);
                Assert.Equal("ord-7", (string)body["ExtId"]);
                Assert.Equal(150050, (long)body["Amount"]);
                Assert.Equal("4276000011112222", (string)body["CardInfo"]["CardNumber"]);
                Assert.Equal("login-1", credit.Headers["TCB-Header-Login"]);
                // The signature covers the body exactly as sent, so any change to serialization
                // would change the header.
                Assert.Equal(Sign(credit.Body, "key-1"), credit.Headers["TCB-Header-Sign"]);

                var state = server.Requests[1];
                Assert.Equal("/api/v1/order/state", state.PathAndQuery);
                // The state query names the order as "ExtID" with a capital D, while the credit
                // body uses "ExtId".
                Assert.Equal("ord-7", (string)JObject.Parse(state.Body)["ExtID"]);
                Assert.Equal(Sign(state.Body, "key-1"), state.Headers["TCB-Header-Sign"]);
                // The request out-parameter holds the last request made, which is the state query.
                Assert.Contains("/api/v1/order/state", request);
            }
        }

        [Fact]
        public void AnErrorStateEndsThePayoutWithTheBanksMessage()
        {
            using (var server = Bank("{\"OrderInfo\":{\"ExtId\":\"ord-8\",\"OrderID\":56,\"State\":6},\"ErrorInfo\":{\"ErrorCode\":12,\"ErrorMessage\":\"Карта заблокирована\"}}"))
            {
                var service = new TKBTerminalService(server.BaseUrl, "login-1", "key-1");

                // Assert.Throws needs the exact type System.Exception, not a subclass. State 6
                // with ErrorInfo ends the payout by throwing.
                var error = Assert.Throws<Exception>(() =>
                    service.ProcessPayment("ord-8", "4276000011112222", 100, out _, out _, out _));

                // The exception message is the bank's ErrorMessage, taken verbatim.
                Assert.Equal("Карта заблокирована", error.Message);
            }
        }
    }

    public class NbkiReplyTests
    {
        /// <summary>
        /// The URLs point to port 1, but these tests only call the translation methods, so nothing
        /// is sent over the network.
        /// </summary>
        private static readonly Service Nbki = new Service(new Core(), "http://127.0.0.1:1/", "http://127.0.0.1:1/");

        /// <summary>
        /// Wraps a report in product/preply and encodes it as windows-1251, matching the encoding
        /// named in its XML declaration.
        /// </summary>
        private static byte[] Reply(string report)
        {
            return Encoding.GetEncoding(1251).GetBytes("<?xml version=\"1.0\" encoding=\"windows-1251\"?><product><preply>" + report + "</preply></product>");
        }

        [Fact]
        public void ReadsTheCreditHistoryAndTotalsAccountsWithoutTheBureausCalculations()
        {
            // Two accounts with balances 1000 and 200, and the second is closed ("Счет закрыт").
            // The counts and sums are therefore 2 accounts in total, 1 open, and a balance of
            // 1200.
            var history = Nbki.MakeCreditHistoryResult(Reply("<report>"
                + "<PersonReply><name1>Иванов</name1><first>Иван</first><paternal>Петрович</paternal><birthDt>1980-05-01</birthDt></PersonReply>"
                + "<AccountReply><acctTypeText>Кредит</acctTypeText><currencyCode>RUB</currencyCode><curBalanceAmt>1000</curBalanceAmt><accountRatingText>Активный</accountRatingText></AccountReply>"
                + "<AccountReply><currencyCode>RUB</currencyCode><curBalanceAmt>200</curBalanceAmt><accountRatingText>Счет закрыт</accountRatingText></AccountReply>"
                + "<inqControlNum>77</inqControlNum></report>"));

            // The full name joins name1, first and paternal with single spaces.
            Assert.Equal("Иванов Иван Петрович", history.PersonDatas[0].Fio);
            Assert.True(history.PersonDatas[0].IsMain);
            Assert.Equal(new DateTime(1980, 5, 1), history.PersonDatas[0].BirthDate);
            Assert.Equal(2, history.AggregationData.AccountsTotal);
            Assert.Equal(1, history.AggregationData.AccountsOpened);
            Assert.Equal("Кредит", history.AccountDatas[0].Type);
            // The balance total includes the closed account: 1000 + 200 = 1200. The same sum
            // appears per currency under the RUB key.
            Assert.Equal(1200m, history.AggregationData.BalanceTotalBalance);
            Assert.Equal(1200m, history.AggregationData.TotalBalance["RUB"]);
        }

        [Fact]
        public void AnErrorOfTheBureauStopsTheTranslation()
        {
            var error = Assert.Throws<NbkiResponseException>(() =>
                Nbki.MakeCreditHistoryResult(Reply("<err><Text>Неверный пароль</Text></err><err><Text>Запрос отклонен</Text></err>")));

            // The message is each err Text followed by Environment.NewLine, in reply order.
            Assert.Equal("Неверный пароль" + Environment.NewLine + "Запрос отклонен" + Environment.NewLine, error.Message);
        }

        [Fact]
        public void ReadsTheQuickCheckReplyWithItsPayments()
        {
            // This reply is UTF-8, unlike the windows-1251 credit history reply.
            var result = Nbki.MakeQBCHResult(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><Response><Info><ResponseData>"
                + "<Responsibilities><Data><Payments><Payment><ContractId>К-1</ContractId><PaymentInner><Currency>RUB</Currency>"
                + "<DatePayment>2026-01-15T00:00:00</DatePayment><Value>1500.5</Value></PaymentInner></Payment></Payments></Data></Responsibilities>"
                + "</ResponseData></Info></Response>"));

            var payment = Assert.Single(result.Payments);
            Assert.Equal("К-1", payment.ContractId);
            Assert.Equal(new DateTime(2026, 1, 15), payment.DatePayment);
            Assert.Equal(1500.5, payment.Value);
            // A reply with no prohibitions gives an empty collection, not null.
            Assert.Empty(result.Prohibitions);
        }
    }

    public class AvtotekaServiceTests
    {
        [Fact]
        public async Task SendsTheFetchedTokenWithTheReportRequest()
        {
            // /token/ answers with an access token; the report request gets an error object, so
            // the call ends in an exception after its request has been recorded.
            using (var server = new LocalServer(r => r.PathAndQuery == "/token/"
                ? LocalServer.Reply(200, "{\"access_token\":\"tok-1\"}", "application/json")
                : LocalServer.Reply(200, "{\"error\":{\"message\":\"no\"}}", "application/json")))
            {
                // The trailing slash is trimmed from the base URL, because the client's paths,
                // such as /token/, start with a slash.
                DRADELIN.Services.Avtoteka.Service.ServiceUrl = server.BaseUrl.TrimEnd('/');

                // The error reply makes the call throw, but the only point of the call here is to
                // have the report request sent.
                await Assert.ThrowsAsync<Exception>(() => new DRADELIN.Services.Avtoteka.Service("id", "sec").MakeCheckAutoRequestAsync("VIN1", CancellationToken.None));

                // Request 0 fetched the token and request 1 is the report. TryGetValue leaves auth
                // null if the header is missing, so the assertion fails cleanly instead of
                // throwing.
                server.Requests[1].Headers.TryGetValue("Authorization", out var auth);
                Assert.Equal("Bearer tok-1", auth);
            }
        }
    }

    public class TelegramServiceTests
    {
        [Fact]
        public void SendsTheMessageToItsChatAndRefusesWhatTheBotApiRefuses()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(400, "{\"ok\":false,\"error_code\":400,\"description\":\"Bad Request: chat not found\"}", "application/json")))
            {
                TelegramService.ApiUrl = server.BaseUrl;
                // The arguments are the bot name, the bot token and the chat id; the token ends up
                // in the path after "bot".
                var service = new TelegramService("notices_bot", "123:abc", "-1001");

                // A 400 from the bot API surfaces as a plain Exception whose message includes the
                // API's description.
                var error = Assert.Throws<Exception>(() => service.SendMessage("Новая заявка", out var request, out var response, out var transportError));

                Assert.Contains("Bad Request: chat not found", error.Message);
                var seen = server.Requests[0];
                Assert.Equal("POST /bot123:abc/sendMessage", seen.Method + " " + seen.PathAndQuery);
                var body = JObject.Parse(seen.Body);
                Assert.Equal("-1001", (string)body["chat_id"]);
                Assert.Equal("Новая заявка", (string)body["text"]);
            }
        }
    }
}
