/*
 * Reports a request's state to a postback endpoint with a single GET. SetRequestState does nothing
 * until Client is set. It takes the status word from GetSrviceStatus and builds the url from
 * ApiUrl, Client, the escaped SessionId, ItemID, the status and a fixed amount. A missing reply or
 * any non-OK status ends in an exception.
 */
using System;
using OBBELOR.Libs;
using OBBELOR.Libs.SimpleHttp;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using Tortalor.Aquilon2.Core;


namespace DRADELIN.Base.Integration
{
    public class Vbr
    {
        /// <summary>
        /// Client is appended straight after this base, as the last path segment.
        /// </summary>
        public static string ApiUrl = "https://adv.vbr.ru/api/v2/postback/";

        /// <summary>
        /// Empty by default, which keeps SetRequestState from sending anything.
        /// </summary>
        public static string Client = "";


        public static void SetRequestState(Request request)
        {
            // Without a configured client key nothing is sent.
            if (string.IsNullOrEmpty(Client)) return;

            // A state outside the listed cases gives an empty status, which is still sent.
            var status = GetSrviceStatus(request);
            // A fixed amount of 2500 is sent for every request, whatever its deal sum.
            var cost = 2500;

            // Only SessionId is escaped, and a null SessionId is sent as an empty id. For ItemID
            // 42 in state InProcess the query ends with
            // clientorderid=42&status=Request&amount=2500.
            var req = new SimpleRequest(
                        $"{ApiUrl}{Client}?id={Uri.EscapeDataString(request.SessionId ?? "")}&clientorderid={request.ItemID}&status={status}&amount={cost}",
                        HttpMetod.GET,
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
            var response = req.Execute();
            // A null response or a missing Response means no reply came, and the message carries
            // the request's own error text.
            if (response != null && response.Response != null)
            {
                // Any code other than 200 throws, and nothing is logged here, so the caller gets
                // only the exception.
                if (response.Response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception($"некорректный статус ответа: {response.Response.StatusCode}");
                }
            }
            else
            {
                throw new Exception($"ответ от севера adv.vbr.ru не получен: {req.OriginalError}");
            }
        }

        /// <summary>
        /// New, Unknown and any other state not listed give an empty string.
        /// </summary>
        private static string GetSrviceStatus(Request request)
        {
            string status = "";
            switch (request.WorkingState)
            {
                case RequestWorkingState.InProcess:
                    status = "Request";
                    break;

                case RequestWorkingState.ClientFailure:
                case RequestWorkingState.CompanyFailure:
                case RequestWorkingState.ClientLoss:
                case RequestWorkingState.ProcessingCancel:
                    status = "DeclinedRequest"; //Received a declined request
                    break;

                case RequestWorkingState.Success:
                case RequestWorkingState.Complete:
                    status = "ApprovedRequest"; //Received an approved request
                    break;
            }

            return status;
        }
    }
}
