/*
 * Asks the Kvell checkout service for a payment page and returns its full address. The amount is
 * converted to kopecks and signed with SHA-256. The body is posted form-encoded and carries the
 * signature, the metadata and one fiscal receipt item. The request text and the response text come
 * back through out parameters for logging. Failures are raised as exceptions: no response at all,
 * an empty body, or a body reporting that the signature failed to verify.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring.Models;
using DRADELIN.Services.PaymentServices.AlphaKvell;

namespace DRADELIN.Services.PaymentServices.Acquirinq.AlphaKvellAcquiring
{
    public class AlphaKvellAcquiringService
    {
        /// <summary>
        /// Address of the service; a setting, so that a run can point it at another host.
        /// </summary>
        public static string ServiceUrl = "https://pay.kvell.group";

        /// <summary>
        /// Copied from ServiceUrl when the instance is created, so changing ServiceUrl later
        /// affects only new instances.
        /// </summary>
        private string _baseUrl = ServiceUrl;
        private string _baseUrlStage = "https://pay.stage.kvell.group";

        public string GetRedirectUrlForClientPayment(string merchantId, string secret, AlphaKvellAcquiringMetadata metadata,
            string phone, string description, int nds, out string originalRequest, out string originalResponse,
            string email = "", string companyEmail = "", string callbackUrl = "", string returnUrl = "")
        {
            var serviceUrl = _baseUrl + "/checkout";

            // Kopecks are the unit used in the signature, the form and the receipt. For example,
            // 1234.567 becomes 123456.7, which rounds to 123457.
            var paymentAmountKop = (long)Math.Round(metadata.PaymentSum * 100);

            // This must come before metadata.Serialize() below, so that extra_data carries the
            // Acquiring operation.
            metadata.operation = Operations.Acquiring;
            // The signed string joins the parts with no separators. For merchant "m1", transaction
            // "t7" and 10050 kopecks it begins "m1t710050", followed by the secret.
            var sign = AlphaKvellTerminalService.ComputeSha256Hash(string.Format("{0}{1}{2}{3}", merchantId, metadata.TransactionId, paymentAmountKop, secret));

            // The whole payment is one receipt line whose price and sum both equal the full
            // amount, with quantity left at its default of 1.
            var fiscalData = new FiscalData()
            {
                Items = new List<FiscalItem>
                    {
                        new FiscalItem
                        {
                            Name = description,
                            Price = paymentAmountKop,
                            Sum = paymentAmountKop,
                            NDS = nds
                        }
                    },
                Client = new Client
                {
                    Email = email,
                    Phone = phone
                },
                Company = new Company
                {
                    Email = companyEmail
                }
            };

            // Free-text values are URL-escaped, and a null becomes empty. callbackUrl is used for
            // both success_url and fail_url.
            string bodyData = $"api_key={merchantId}&signature={sign}&amount={paymentAmountKop}&description={Uri.EscapeDataString(description ?? "")}&transaction={metadata.TransactionId}" +
                $"&success_url={Uri.EscapeDataString(callbackUrl ?? "")}&fail_url={Uri.EscapeDataString(callbackUrl ?? "")}&extra_data={Uri.EscapeDataString(metadata.Serialize() ?? "")}&fiscal_data={Uri.EscapeDataString(fiscalData.Serialize() ?? "")}&auto_return=0";


            originalRequest = $"REQUEST {nameof(AlphaKvellAcquiringService)}.{nameof(GetRedirectUrlForClientPayment)}\r\n{bodyData}";

            var request = new SimpleRequest(serviceUrl, HttpMetod.Post, userContentType: "application/x-www-form-urlencoded");

            var result = request.Execute(bodyData);

            // With no parsed result, the log falls back to the raw response kept by the request.
            originalResponse = $"RESPONSE {nameof(AlphaKvellAcquiringService)}.{nameof(GetRedirectUrlForClientPayment)}"
                + (result != null ? result.ResultHtml : request.OriginalResponse);

            if (result != null)
            {
                if (string.IsNullOrEmpty(result.ResultHtml))
                    throw new Exception($"Не получена ссылка на оплату от сервиса Kvell: {request.OriginalResponse}");
                else if (result.ResultHtml.Contains("Не удалось верифицировать уникальную подпись"))
                    throw new Exception($"Не получена ссылка на оплату от сервиса Kvell: Не удалось верифицировать уникальную подпись\r\n{request.OriginalResponse}");

                // The body is taken as a path and joined to the base address, e.g. "/pay/abc"
                // gives the base URL followed by "/pay/abc".
                return _baseUrl + result.ResultHtml;
            }
            else
            {
                throw new Exception($"ответ от сервиса не получен: {request.OriginalError}");
            }
        }


    }
}
