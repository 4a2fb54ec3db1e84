/*
 * Creates a Mandarin payment transaction and returns the link where the customer completes
 * payment. An X-Auth header is built from the merchant id, the current Unix time in milliseconds
 * and a SHA-256 signature. The metadata, contacts and links are serialized to JSON without null
 * fields and posted to /api/transactions. The body and the response text are handed back through
 * out parameters. The call throws when no response arrives, when the response has an error field,
 * or when it has no link.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.PaymentInit;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring
{
    public class MandarinAcquiringService
    {
        /// <summary>
        /// Address of the service; a setting, so that a run can point it at another host.
        /// </summary>
        public static string ServiceUrl = "https://secure.mandarinpay.com";

        private readonly string _baseUrl = ServiceUrl;

        public string GetRedirectUrlForClientPayment(string merchantId, string secret, MandarinMetadata metadata,
            string phone, out string originalRequest, out string originalResponse,
            string email = "", string callbackUrl = "", string returnUrl = "")
        {
            // Set first so the caller sees empty strings for any value that a later step does not
            // fill.
            originalRequest = "";
            originalResponse = "";

            // The timestamp is fixed here, when the headers are built, just before the request is
            // sent.
            var headers = GenerateHeaders(merchantId, secret);

            var request = new SimpleRequest(_baseUrl + "/api/transactions", HttpMetod.Post,
                null, 2000, "application/json", headers);
            var bodyJson = GetRequestBody(metadata, phone, email, callbackUrl, returnUrl);
            originalRequest = bodyJson;
            var result = request.Execute(bodyJson);

            if (result != null)
            {
                originalResponse = result.ResultHtml;
                var responseObject =
                    JsonConvert.DeserializeObject(result.ResultHtml, typeof(PaymentInitResponse)) as
                        PaymentInitResponse;
                // An error reported by the service takes precedence over checking for the link.
                if (!string.IsNullOrEmpty(responseObject.Error))
                {
                    throw new Exception(responseObject.Error);
                }

                if (string.IsNullOrEmpty(responseObject.UserWebLink))
                    throw new Exception($"Не получена ссылка на оплату от сервиса Мандарин: {result.ResultHtml}");
                else
                    return responseObject.UserWebLink;
            }
            else
            {
                originalResponse = request.OriginalError;
                throw new Exception($"ответ от сервиса не получен: {request.OriginalError}");
            }
        }

        /// <summary>
        /// Hashes "merchantId-timestamp-secret" as UTF-8, but the header lists the parts as
        /// merchantId, signature, timestamp. For merchant "42" and timestamp 1000, the hashed text
        /// is "42-1000-" followed by the secret, and the header is "42-" followed by 64 hex digits,
        /// then "-1000".
        /// </summary>
        private List<KeyValuePair<string, string>> GenerateHeaders(string merchantId, string secret)
        {
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            string signature = "";

            using (HashAlgorithm algorithm = SHA256.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (var b in algorithm.ComputeHash(Encoding.UTF8.GetBytes($"{merchantId}-{timestamp}-{secret}")))
                {
                    // "X2" writes each of the 32 hash bytes as two uppercase hex digits, giving 64
                    // characters.
                    sb.Append(b.ToString("X2"));
                }

                signature = sb.ToString();
            }

            var headers = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("X-Auth", $"{merchantId}-{signature}-{timestamp}")
            };

            return headers;
        }

        /// <summary>
        /// The order id is the metadata's TransactionId. The price is PaymentSum as is, with no
        /// conversion to kopecks, and the whole metadata object goes into the body.
        /// </summary>
        private string GetRequestBody(MandarinMetadata metadata,
            string phone, string email = "", string callbackUrl = "", string returnUrl = "")
        {
            var request = new PaymentInitRequest
            {
                Payment = new Payment
                {
                    Action = "pay",
                    OrderId = metadata.TransactionId,
                    Price = metadata.PaymentSum
                },
                CustomerInfo = new CustomerInfo
                {
                    Email = email,
                    Phone = phone
                },
                Urls = new Urls()
                {
                    Callback = callbackUrl,
                    Return = returnUrl,
                },
                Metadata = metadata
            };

            // Null properties are left out of the JSON, e.g. a null email is omitted. The
            // empty-string defaults are still sent as "".
            var jsonRequest = JsonConvert.SerializeObject(request,
                new JsonSerializerSettings() {NullValueHandling = NullValueHandling.Ignore});
            return jsonRequest;
        }
    }
}
