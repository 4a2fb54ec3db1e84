/*
 * Sends configurable postbacks about a request or a contract to an external URL and logs the
 * outcome. A caller supplies a template containing %name% tokens. BuildParams fills the template
 * from a request (object type 1) or from a contract (object type 2). Execute puts the result in
 * the query string for non-POST methods and in the body for POST, and it throws on a missing or
 * non-OK response. ExecuteSafe runs both steps through ExecuteWithLog, which writes a message log
 * on success and writes an error log instead of rethrowing when the send fails.
 */
using System;
using System.Net;
using OBBELOR.Libs;
using OBBELOR.Libs.SimpleHttp;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserLogs;
using Tortalor.Aquilon2.Core;

namespace DRADELIN.Base.Integration
{
    public class RequestStatePostBack
    {
        /// <summary>
        /// Tokens are replaced by plain case-sensitive substring matching, and values are not
        /// escaped. For example, the template "id=%id%&amp;status=%status%" for request 42 with
        /// state number 3 becomes "id=42&amp;status=3". Because every token ends with %, %status%
        /// does not match inside %statusDetail%. A null value, such as a missing SessionId, removes
        /// its token through string.Replace.
        /// </summary>
        public static string BuildParams(string vals, Request request, string clientIntegrationId)
        {
            string postParams = vals ?? "";
            postParams = postParams
                .Replace("%objectType%", 1.ToString())
                .Replace("%id%", request.ItemID.ToString())
                .Replace("%clientCode%", clientIntegrationId)
                .Replace("%externalId%", request.SessionId)
                .Replace("%status%", request.WorkingStateNumber.ToString())
                .Replace("%alterstatus%", ((int)request.AlterWorkingState).ToString())
                .Replace("%dealSum%", request.DealSum.ToString())
                .Replace("%dealProfit%", request.DealProfit.ToString())
                .Replace("%statusDetail%", request.RefuseState)
                .Replace("%alterstatusDetail%", request.AlterRefuseState)
                .Replace("%dealTypeId%", request.DealTypeId.ToString())
                .Replace("%approvalStatus%", request.AggregatedSecurityStatusString)
                .Replace("%partnerid%", request.PartnerId.ToString())
                .Replace("%currentStep%", (request.CurrentSalesStep?.Title ?? "") )
                .Replace("%creationDate%", (request.CreationDate.ToString(Base.Config.DefaultDateFormat) ?? ""));

            return postParams;
        }

        /// <summary>
        /// Only six tokens are filled for a contract, so request-only tokens such as %dealSum% stay
        /// in the text unchanged.
        /// </summary>
        public static string BuildParams(string vals, BaseDogovor contract, string clientIntegrationId)
        {
            string postParams = vals ?? "";
            postParams = postParams
                .Replace("%objectType%", 2.ToString())
                .Replace("%id%", contract.ItemID.ToString())
                .Replace("%clientCode%", clientIntegrationId)
                .Replace("%externalId%", contract.ExternalCode)
                .Replace("%status%", contract.StateNumber.ToString())
                .Replace("%customStatus%", contract.ContractCustomState.ToString());

            return postParams;
        }

        /// <summary>
        /// sendUrl is an out parameter and is assigned before the call is sent, so a caller that
        /// catches an exception still sees the final URL.
        /// </summary>
        public static void Execute(string serviceName, string url, HttpMetod method, string postParams, out string sendUrl)
        {
            sendUrl = url;
            if (method != HttpMetod.POST)
            {
                // A URL that already has a query gets "&" before the parameters, and one without a
                // query gets "?". For example, a URL ending in "?a=1" and the parameters "id=5"
                // become "?a=1&id=5".
                if (!sendUrl.Contains("?")) sendUrl = sendUrl + "?";
                else sendUrl = sendUrl + "&";

                sendUrl = sendUrl + postParams;
            }

            var req = new SimpleRequest(url: sendUrl, metod: method, cookies: null, conTimeOut: 3000, referer: "", credentials: null, proxy: null);
            // Redirects are not followed, so a redirect reply counts as a non-OK status.
            req.Request.AllowAutoRedirect = false;

            SimpleResponse response = null;

            if (method == HttpMetod.POST)
            {
                // For POST the URL stays unchanged and the filled template is sent as the body.
                response = req.Execute(postParams);
            }
            else
            {
                response = req.Execute();
            }

            // Only the status code decides success; the body is ignored.
            if (response != null && response.Response != null)
            {
                if (response.Response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception($"некорректный статус ответа {serviceName}: {response.Response.StatusCode}");
                }
            }
            else
            {
                throw new Exception($"ответ от севера {serviceName} не получен: {req.OriginalError}");
            }
        }

        public static void ExecuteSafe(string serviceName, string url, string vals, HttpMetod method, string ip, Request request, string clientIntegrationId)
        {
            // A null request skips the call silently.
            if (request == null) return;

            // BuildParams runs outside ExecuteWithLog's try block, so an exception while filling
            // the template still reaches the caller.
            var postParams = BuildParams(vals, request, clientIntegrationId);
            ExecuteWithLog(serviceName, url, postParams, method, ip);
        }

        public static void ExecuteSafe(string serviceName, string url, string vals, HttpMetod method, string ip, BaseDogovor contract, string clientIntegrationId)
        {
            if (contract == null) return;

            var postParams = BuildParams(vals, contract, clientIntegrationId);
            ExecuteWithLog(serviceName, url, postParams, method, ip);
        }

        /// <summary>
        /// Turns send failures into an error log entry instead of an exception, and logs the URL
        /// and parameters in both outcomes.
        /// </summary>
        protected static void ExecuteWithLog(string serviceName, string url, string postParams, HttpMetod method, string ip)
        {
            string sendUrl = "";
            try
            {
                // When Execute throws, the catch block still has the URL it built, because the out
                // parameter was assigned before sending.
                Execute(serviceName, url, method, postParams, out sendUrl);

                string log = $"sendUrl: {sendUrl}" + Environment.NewLine + Environment.NewLine + $"postParams: {postParams}";
                UserLogManager.Instance.AddMessageLog(
                    $"Вызов {serviceName}",
                    UserActionType.Create,
                    log,
                    "",
                    ip,
                    ""
                );
            }
            catch (Exception exc)
            {
                string log = $"sendUrl: {sendUrl}" + Environment.NewLine + Environment.NewLine + $"postParams: {postParams}";
                UserLogManager.Instance.AddErrorLog(
                    $"Вызов {serviceName}",
                    exc,
                    log,
                    ip,
                    false
                );
            }
        }
    }
}
