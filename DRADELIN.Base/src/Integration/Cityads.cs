/*
 * Sends a request's status to an external postback service as a POST that carries all its data in
 * the query string. SetRequestState maps the working state to new, cancel or done through
 * GetSrviceStatus. It builds the URL from the shared Secret, the request id and the escaped
 * session id, and forces TLS 1.1 or 1.2 for the whole process. It throws when no response arrives
 * or the status is not OK. Nothing is sent while Secret is null or empty.
 */
using System;
using System.Net;
using OBBELOR.Libs;
using OBBELOR.Libs.SimpleHttp;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using Tortalor.Aquilon2.Core;


namespace DRADELIN.Base.Integration
{
    public class Cityads
    {
        /// <summary>
        /// The query string is appended directly after this base, starting with "?".
        /// </summary>
        public static string ApiUrl = "https://postback.cityads.com/service/postback/";

        /// <summary>
        /// Campaign secret, placed into the query string without escaping.
        /// </summary>
        public static string Secret = "";

        public static void SetRequestState(Request request)
        {
            if (string.IsNullOrEmpty(Secret)) return;

            var status = GetSrviceStatus(request);
            // A null session id is sent as an empty click_id. For example, request 42 in the
            // Complete state yields order_id=42 and status=done.
            var sendUrl = ApiUrl + "?campaign_secret=" + Secret + "&order_id=" + request.ItemID + "&click_id=" + Uri.EscapeDataString(request.SessionId ?? "") + "&status=" + status;
            // This assignment replaces the process-wide ServicePointManager setting, so it also
            // affects every later connection made through it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            var req = new SimpleRequest(
                sendUrl,
                HttpMetod.POST,
                null,
                3000,
                "",
                null,
                "",
                "",
                false,
                null,
                null
            );
            // Execute is called without a body, so the POST carries only what is in the URL.
            var response = req.Execute();
            if (response != null && response.Response != null)
            {
                // Only the status code is checked; the response body is never read.
                if (response.Response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception($"некорректный статус ответа: {response.Response.StatusCode}");
                }
            }
            else
            {
                throw new Exception($"ответ от севера cityads.com не получен: {req.OriginalError}");
            }
        }

        /// <summary>
        /// Working states not listed below return an empty string, which is still sent as an empty
        /// status parameter.
        /// </summary>
        private static string GetSrviceStatus(Request request)
        {
            string status = "";
            switch (request.WorkingState)
            {
                case RequestWorkingState.InProcess:
                    status = "new"; //Заказ был создан в системе магазина, но пока еще не подтвержден.
                    break;

                case RequestWorkingState.ClientFailure:
                case RequestWorkingState.CompanyFailure:
                case RequestWorkingState.ClientLoss:
                case RequestWorkingState.ProcessingCancel:
                    status = "cancel"; //Терминальный статус! Заказ был отменен.
                    break;

                case RequestWorkingState.Success:
                // Success and Complete are both reported as done.
                case RequestWorkingState.Complete:
                    status = "done"; //Заказ подтвержден, можно перечислять комиссию партнеру.
                    break;
            }

            return status;
        }
    }
}
