/*
 * Tests the static Processor client of the online cash service against a local listener: a token
 * request, a receipt posted to a group's operation, then its report read. The handler picks a
 * reply by request: a getToken path gets a token, a POST gets status wait, and anything else gets
 * a done report with its payload. Processor.ApiUrl is static, so each test instance saves it when
 * constructed and Dispose puts it back. The second test checks the error path: a refused login
 * throws with the service text, and an empty token throws before any request is made.
 */
using System;
using System.Collections.Generic;
using Back.Tests.Libs;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Integration.AtolOnline;
using DRADELIN.Base.Integration.AtolOnline.Classes;
using DRADELIN.Base.Money;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Back.Tests.Base.Comms
{
    /// <summary>
    /// A receipt goes to the online cash service: a token for the login, the receipt posted to the group's
    /// operation, then its fiscal report read; the service is a listener on 127.0.0.1.
    /// </summary>
    public class AtolOnlineTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the address is captured before the test
        /// changes it and restored after.
        /// </summary>
        private readonly string apiUrl = Processor.ApiUrl;

        public void Dispose()
        {
            Processor.ApiUrl = apiUrl;
        }

        [Fact]
        public void AReceiptIsRegisteredAndItsFiscalReportRead()
        {
            using (var server = new LocalServer(r => LocalServer.Reply(200,
                r.PathAndQuery.Contains("getToken") ? "{\"error\":null,\"token\":\"tk-1\",\"timestamp\":\"13.12.2026 19:20:00\"}"
                : r.Method == "POST" ? "{\"uuid\":\"u-1\",\"status\":\"wait\",\"error\":null,\"timestamp\":\"13.12.2026 19:20:01\"}"
                : "{\"uuid\":\"u-1\",\"status\":\"done\",\"error\":null,\"payload\":{\"total\":1200.5,\"fiscal_receipt_number\":7,\"fn_number\":\"9999078900001\"},\"timestamp\":\"13.12.2026 19:20:05\"}",
                "application/json")))
            {
                Processor.ApiUrl = server.BaseUrl + "possystem/v4/";
                var company = new Company { CompanyMail = "shop@example.org", InnKPP = "7707083893/770701001", TaxModel = TaxModels.UsnIncome };
                // The position sum is 600.25 × 2 = 1200.50, which must come back as the item sum,
                // the receipt total and the payment sum.
                var item = new AtolPriceItem(VatTypes.Vats120, PaymentObjectTypes.service) { name = "Услуга", price = 600.25, quantity = 2 };
                // Bank as the transfer type comes out as payment type 1 in the posted JSON. The
                // company's mail is sent as the client e-mail.
                var receipt = new AtolReceipt(MoneyTransferTypes.Bank, "https://shop.example.org", company, null, new List<AtolPriceItem> { item });

                var token = Processor.GetToken("login", "pass", out _, out _);
                // The operation type becomes the path segment, so SellRefund is posted to
                // sell_refund. The token from the first call is passed as a query parameter.
                var uuid = Processor.PrintDocument(token, "grp-1", OperationTypes.SellRefund, new AtolPrintObject("ext-1", receipt, new DateTime(2026, 12, 13)), out _, out _);
                var report = Processor.GetPrintResultRequestResult(token, "grp-1", uuid, out _, out _);

                Assert.Equal("/possystem/v4/getToken?login=login&pass=pass", server.Requests[0].PathAndQuery);
                Assert.Equal("/possystem/v4/grp-1/sell_refund?token=tk-1", server.Requests[1].PathAndQuery);
                Assert.Equal("/possystem/v4/grp-1/report/u-1?token=tk-1", server.Requests[2].PathAndQuery);
                var sent = JObject.Parse(server.Requests[1].Body);
                Assert.Equal("ext-1", (string)sent["external_id"]);
                // InnKPP is split at the slash and only the INN part is sent.
                Assert.Equal("7707083893", (string)sent["receipt"]["company"]["inn"]);
                Assert.Equal("usn_income", (string)sent["receipt"]["company"]["sno"]);
                Assert.Equal("https://shop.example.org", (string)sent["receipt"]["company"]["payment_address"]);
                Assert.Equal("shop@example.org", (string)sent["receipt"]["client"]["email"]);
                Assert.Equal(1200.5, (double)sent["receipt"]["items"][0]["sum"]);
                Assert.Equal("service", (string)sent["receipt"]["items"][0]["payment_object"]);
                Assert.Equal(1200.5, (double)sent["receipt"]["total"]);
                Assert.Equal(1, (int)sent["receipt"]["payments"][0]["type"]);
                Assert.Equal(1200.5, (double)sent["receipt"]["payments"][0]["sum"]);
                Assert.Equal("vat120", (string)sent["receipt"]["vats"][0]["type"]);
                // The vat120 amount is the tax inside the sum: 1200.50 × 20 / 120 = 200.0833,
                // rounded to 200.08.
                Assert.Equal(200.08, (double)sent["receipt"]["vats"][0]["sum"]);
                Assert.Equal("done", report.status);
                Assert.Equal(7, report.payload.fiscal_receipt_number);
                // The service's day-first timestamp string is parsed into a DateTime.
                Assert.Equal(new DateTime(2026, 12, 13, 19, 20, 5), report.timestamp);
            }
        }

        [Fact]
        public void ARefusedLoginThrowsTheServiceTextAndNoTokenSendsNothing()
        {
            // Every request gets a 401 with an error object whose text is the service's message.
            using (var server = new LocalServer(r => LocalServer.Reply(401,
                "{\"error\":{\"error_id\":\"e-1\",\"code\":12,\"text\":\"Неверный логин или пароль\",\"type\":\"system\"},\"timestamp\":\"13.12.2026 19:20:00\"}", "application/json")))
            {
                Processor.ApiUrl = server.BaseUrl + "possystem/v4/";

                var error = Assert.Throws<Exception>(() => Processor.GetToken("login", "bad", out _, out _));
                // The thrown message is the method name, a dash and the service's error text.
                Assert.Equal("GetToken - Неверный логин или пароль", error.Message);

                // An empty token is refused before any request is sent. Single confirms that only
                // the login request reached the listener.
                error = Assert.Throws<Exception>(() => Processor.PrintDocument("", "grp-1", OperationTypes.Sell, new AtolPrintObject(), out _, out _));
                Assert.Equal("не указан токен доступа", error.Message);
                Assert.Single(server.Requests);
            }
        }
    }
}
