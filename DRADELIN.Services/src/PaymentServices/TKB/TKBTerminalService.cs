/*
 * Pays money to a card through the TKB API, then polls the order state endpoint until the order
 * leaves the in-progress state, and returns the last state reply. Each JSON body is signed with
 * HMAC-SHA1 under the sign key, and the signature is sent in a header together with the login.
 * Polling blocks the calling thread for 60 seconds between tries and allows ten tries in all. An
 * empty reply and an InProgress state each use up one try. The out parameters carry the request
 * log, the last raw reply and the collected polling errors.
 */
namespace DRADELIN.Services.PaymentServices.TKB
{
    using OBBELOR.Libs.SimpleHttp;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using DRADELIN.Base.Common.Utils.Json;
    using DRADELIN.Base.Common.Utils.String;

    public class TKBTerminalService
    {
        private string _baseUrl;
        private string _login;
        private string _signKey;
        public TKBTerminalService(string baseUrl, string login, string signKey)
        {
            _baseUrl = baseUrl;
            _login = login;
            _signKey = signKey;
        }

        /// <summary>
        /// Throws when the credit call returns no body, when the state is Error, or when the tries
        /// run out. Otherwise it returns the first state reply that is not InProgress.
        /// </summary>
        public PaymentStatusResponse ProcessPayment(string orderId, string cardNumber, long amounInKop, out string originalRequest, out string originalResponse, out string debugInfo)
        {
            debugInfo = "ProcessPayment";
            originalRequest = "";
            originalResponse = "";
            string currentStatus = "";
            string debugInfoS = "";
            string elog = "";
            string response = "";
            PaymentStatusResponse pRes = null;

            PaymentRequest pr = new PaymentRequest()
            {
                ExtId = orderId,
                Amount = amounInKop,
                CardInfo = new CardInfo()
                {
                    CardNumber = cardNumber
                }
            };

            string url = UriUtils.UriCombine(_baseUrl, "/api/v1/card/unregistered/credit");
            string strReq = pr.Serialize();
            // The string that is signed is the same string that is sent later, so the body and the
            // signature always match.
            string sign = CalculateHmacSha1(strReq, _signKey);

            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("TCB-Header-Login", _login),
                new KeyValuePair<string, string>("TCB-Header-Sign", sign)
            };

            elog = url + "\r\nHeaders: TCB-Header-Login:" + _login + ";TCB-Header-Sign:" + sign + "\r\n" + strReq;

            SimpleRequest sr = new SimpleRequest(url, HttpMetod.POST, null, -1, "application/json", headers);
            SimpleResponse simpleResponse = sr.Execute(strReq, null);

            // Starts as the raw credit reply; it is replaced by each state reply that has a body.
            response = sr.OriginalResponse;

            // The message comes from the caught exception when there is one, and otherwise from
            // OriginalError.
            if (string.IsNullOrEmpty(simpleResponse?.ResultHtml))
            {
                throw new Exception(sr.OriginalException != null ? sr.OriginalException.Message : sr.OriginalError);
            }

            PaymentResponse pRespost = simpleResponse.ResultHtml.Deserialize<PaymentResponse>();

            //Получение статуса платежа
            url = UriUtils.UriCombine(_baseUrl, "/api/v1/order/state");
            // The state query uses the ExtId sent back by the server, not the orderId passed in.
            string strReqStatus = new PaymentStatusRequest() { ExtID = pRespost.ExtId }.Serialize();
            sign = CalculateHmacSha1(strReqStatus, _signKey);
            headers = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("TCB-Header-Login", _login),
                new KeyValuePair<string, string>("TCB-Header-Sign", sign)
            };
            SimpleRequest srStatus = new SimpleRequest(url, HttpMetod.POST, null, -1, "application/json", headers);

            // Replaces the credit-call log, so originalRequest ends up describing the state
            // request.
            elog = url + "\r\nHeaders: TCB-Header-Login:" + _login + ";TCB-Header-Sign:" + sign + "\r\n" + strReqStatus;

            // Ten tries with 60 s sleeps means up to about ten minutes of blocking. The check at
            // the top of the loop throws on the eleventh pass.
            bool isCompleted = false;
            int maxSleepInSec = 60;
            int maxIterations = 10;
            PaymentState state = PaymentState.Unknown;
            while (!isCompleted)
            {
                if (maxIterations == 0)
                {
                    throw new Exception("Превышено количество попыток получения статуса платежа");
                }

                SimpleResponse simpleResStatus = srStatus.Execute(strReqStatus, null);

                if (string.IsNullOrEmpty(simpleResStatus?.ResultHtml))
                {
                    // When OriginalError is null, the exception message is appended followed by
                    // CRLF.
                    debugInfoS = debugInfoS + (srStatus.OriginalError ?? (srStatus.OriginalException?.Message + "\r\n"));

                    //Дадим 1 минуту чтобы обработался.
                    Thread.Sleep(maxSleepInSec * 1000);
                    maxIterations = maxIterations - 1;
                    continue;
                }

                response = simpleResStatus.ResultHtml;
                pRes = simpleResStatus.ResultHtml.Deserialize<PaymentStatusResponse>();
                // When OrderInfo is missing, the previous state is kept. On the first reply that
                // is Unknown, which falls to the final branch and ends the loop.
                state = pRes.OrderInfo != null ? (PaymentState)pRes.OrderInfo.State : state;

                if (state == PaymentState.InProgress)
                {
                    maxIterations = maxIterations - 1;
                    Thread.Sleep(maxSleepInSec * 1000);
                }
                else if (state == PaymentState.Error)
                {
                    throw new Exception(pRes.ErrorInfo.ErrorMessage);
                }
                else
                {
                    isCompleted = true;
                }
            }

            debugInfo = debugInfoS;
            originalRequest = elog;
            originalResponse = response;
            if (pRes.OrderInfo != null)
            {
                pRes.OrderInfo.StateDescription = currentStatus;
            }

            return pRes;
        }

        /// <summary>
        /// HMAC-SHA1 over the UTF-8 bytes of the data, keyed with the UTF-8 bytes of the key. The
        /// 20-byte hash comes back as Base64.
        /// </summary>
        private static string CalculateHmacSha1(string data, string key)
        {
            var keyBytes = Encoding.UTF8.GetBytes(key);
            var dataBytes = Encoding.UTF8.GetBytes(data);

            using (var hmacSha1 = new HMACSHA1(keyBytes))
            {
                var hashBytes = hmacSha1.ComputeHash(dataBytes);
                return Convert.ToBase64String(hashBytes);
            }
        }
    }
}
