/*
 * Builds a GET address for the PayAnyWay assistant page and returns the response body as the
 * payment link. The address carries the merchant id, the amount in rubles, the transaction id and
 * the metadata serialized as JSON in MNT_CUSTOM2. The request text and the response text come back
 * through out parameters. A reply that is an HTML page counts as an error, and the text of its
 * error hint goes into the exception.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MonetaAcquiring
{
    public class MonetaAcquiringService
    {
        /// <summary>
        /// Address of the service; a setting, so that a run can point it at another host.
        /// </summary>
        public static string ServiceUrl = "https://www.payanyway.ru";

        private readonly string _baseUrl = ServiceUrl;

        public string GetRedirectUrlForClientPayment(string merchantId, string secret, MonetaMetadata metadata,
            string phone, out string originalRequest, out string originalResponse,
            string email = "", string callbackUrlToken = "", string returnUrl = "")
        {
            originalRequest = "";
            originalResponse = "";

            var headers = GenerateHeaders(merchantId, secret);

            // callbackUrlToken is inserted unescaped between "MNT_CUSTOM1=&" and "MNT_CUSTOM2=",
            // so it must be empty or end with "&". With sum 150.5, transaction "T1" and an empty
            // token, the address ends
            // "MNT_AMOUNT=150.5&MNT_CURRENCY_CODE=RUB&MNT_TRANSACTION_ID=T1&MNT_CUSTOM1=&MNT_CUSTOM2="
            // followed by the escaped JSON.
            var requestUrl = _baseUrl + $"/assistant.htm?MNT_ID={merchantId}&MNT_AMOUNT={metadata.PaymentSum}"
                           + "&MNT_CURRENCY_CODE=RUB&MNT_TRANSACTION_ID=" + metadata.TransactionId
                           + "&MNT_CUSTOM1=&" + callbackUrlToken +
                           "MNT_CUSTOM2=" + Uri.EscapeDataString(JsonConvert.SerializeObject(metadata));


            var request = new SimpleRequest(requestUrl, HttpMetod.Get);
            originalRequest = requestUrl;

            var result = request.Execute();

            if (result != null)
            {
                originalResponse = result.ResultHtml;
                // Only a body starting exactly with "<!DOCTYPE html>" is treated as an error page.
                // Any other body is returned unchanged as the link.
                if (result.ResultHtml.StartsWith("<!DOCTYPE html>"))
                {
                    string temp = result.ResultHtml;
                    // Keeps the text from the error hint's opening tag up to the next closing div,
                    // so the message includes that opening tag.
                    temp = temp.Substring(temp.IndexOf("<div class=\"zf-hint zf-hint_global error\">"));
                    temp = temp.Substring(0, temp.IndexOf("</div>"));
                    throw new Exception($"Не получена ссылка на оплату от сервиса moneta.ru: {temp}");
                }
                return result.ResultHtml;
            }
            else
            {
                originalResponse = request.OriginalError;
                throw new Exception($"ответ от сервиса не получен: {request.OriginalError}");
            }
        }

        /// <summary>
        /// Signs "merchantId-timestamp-secret" with SHA-256 as uppercase hex and returns one X-Auth
        /// header of the form merchantId-signature-timestamp.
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
    }
}
