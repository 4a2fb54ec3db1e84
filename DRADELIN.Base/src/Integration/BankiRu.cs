/*
 * Reports a request's working state to an external tracking service with one GET call.
 * SetRequestState chooses a configurable path segment (Request, Reject, Approval or Success) from
 * the request's WorkingState. It appends the whole deal sum and the escaped session id as query
 * parameters and sends the call with redirects disabled. A missing response, a non-OK status, or a
 * JSON reply whose result is "error" becomes an exception carrying the request id and the URL. If
 * the needed segment or the session id is null or empty, the method returns without sending.
 */
using System;
using Newtonsoft.Json;
using OBBELOR.Libs.SimpleHttp;

using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using Tortalor.Aquilon2.Core;


namespace DRADELIN.Base.Integration
{
    public class BankiRu
    {
        /// <summary>
        /// Path segments are joined straight onto this base with no separator added.
        /// </summary>
        public static string ApiUrl = "https://tracking.banki.ru/";

        /// <summary>
        /// Path segment used for the Success working state.
        /// </summary>
        public static string Approval = "";

        /// <summary>
        /// Path segment shared by the four failure and cancel working states.
        /// </summary>
        public static string Reject = "";

        /// <summary>
        /// Path segment used for the InProcess working state.
        /// </summary>
        public static string Request = "";

        /// <summary>
        /// Path segment used for the Complete working state.
        /// </summary>
        public static string Success = "";


        public static void SetRequestState(Request request)
        {
            // A null request is ignored rather than reported.
            if (request == null) return;

            string url = "";

            // The sum is converted to a whole number for adv_sub2, so a deal sum of 150000 is sent
            // as adv_sub2=150000.
            var requestSum = Convert.ToInt32(request.DealSum).ToString();

            var requestId = request.ItemID.ToString();

            switch (request.WorkingState)
            {
                case RequestWorkingState.InProcess:
                    // The session id becomes transaction_id and is escaped so reserved characters
                    // cannot break the query.
                    if (string.IsNullOrEmpty(Request) || string.IsNullOrEmpty(request.SessionId)) return;
                    url = (ApiUrl + Request + "?" + "adv_sub2=" + requestSum) + "&" + "transaction_id=" + Uri.EscapeDataString(request.SessionId);
                    break;

                case RequestWorkingState.ClientFailure:
                case RequestWorkingState.CompanyFailure:
                case RequestWorkingState.ClientLoss:
                case RequestWorkingState.ProcessingCancel:
                    if (string.IsNullOrEmpty(Reject) || string.IsNullOrEmpty(request.SessionId)) return;
                    url = ApiUrl + Reject + "?" + "adv_sub2=" + requestSum + "&" + "transaction_id=" + Uri.EscapeDataString(request.SessionId);
                    break;

                case RequestWorkingState.Success:
                    if (string.IsNullOrEmpty(Approval) || string.IsNullOrEmpty(request.SessionId)) return;
                    url = ApiUrl + Approval + "?" + "adv_sub2=" + requestSum + "&" + "transaction_id=" + Uri.EscapeDataString(request.SessionId);
                    break;

                case RequestWorkingState.Complete:
                    if (string.IsNullOrEmpty(Success) || string.IsNullOrEmpty(request.SessionId)) return;
                    url = ApiUrl + Success + "?" + "adv_sub2=" + requestSum + "&" + "transaction_id=" + Uri.EscapeDataString(request.SessionId);
                    break;
            }

            // The URL stays empty only for a working state that no case handles, and that case is
            // raised as an error naming the request and its state.
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception(
                    $"Не удалось сформировать запрос к banki.ru. Заявка: {request.ItemID}, статус: {request.WorkingState.ToBaseViewRepresentation()}");
            }

            var req = new SimpleRequest(url: url, metod: HttpMetod.GET, cookies: null, conTimeOut: 3000, referer: "", credentials: null, proxy: null);
            // With redirects off, a redirect reply comes back as a non-OK status and raises the
            // status exception below.
            req.Request.AllowAutoRedirect = false;
            var response = req.Execute();

            // Appended to every error message so the log shows which request and which URL failed.
            string sendData = $"\r\nЗаявка: {request.ItemID}" + $"\r\nЗапрос: {url}";
            if (response != null && response.Response != null)
            {
                if (response.Response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception($"некорректный статус ответа: {response.Response.StatusCode}" + sendData);
                }

                // An empty body counts as success; a non-empty body is parsed as BankiRuResponse,
                // and only result equal to "error" is treated as a failure.
                if (!string.IsNullOrEmpty(response.ResultHtml))
                {
                    var answer = JsonConvert.DeserializeObject<BankiRuResponse>(response.ResultHtml);

                    if (answer.result == "error")
                    {
                        throw new Exception("ошибка отправки запроса в banki.ru: " + answer.errorDescr + sendData);
                    }
                }
            }
            else
            {
                // No response object arrived, so the transport error kept by SimpleRequest is
                // reported instead.
                throw new Exception($"ответ от севера banki.ru не получен: {req.OriginalError}" + sendData);
            }

        }
    }

    /// <summary>
    /// Shape of the service's JSON reply; only result and errorDescr are read.
    /// </summary>
    public class BankiRuResponse
    {
        public string result { get; set; }
        public string errorDescr { get; set; }
    }
}
