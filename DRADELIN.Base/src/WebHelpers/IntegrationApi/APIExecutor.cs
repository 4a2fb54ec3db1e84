/*
 * Sends a JSON body by POST to the URL in the static APIExecutorUrl and returns the response text,
 * throwing when no response arrives or the status is not 200 OK. CheckResonseObject parses such a
 * text as a CommonResponse and throws when its error list is not empty, so a caller runs
 * ExecuteRequest first and then passes its result to it.
 */
using System;
using System.Linq;
using System.Net;
using OBBELOR.Libs.SimpleHttp;

namespace DRADELIN.Base.WebHelpers.IntegrationApi
{
    public class ApiExecutor
    {

        /// <summary>
        /// Static and read on every ExecuteRequest call, so changing it redirects all later
        /// requests in the process.
        /// </summary>
        public static string APIExecutorUrl = "";


        public static string ExecuteRequest(string requestSring)
        {
            string result;

            OBBELOR.Libs.SimpleHttp.SimpleRequest request = new OBBELOR.Libs.SimpleHttp.SimpleRequest(APIExecutorUrl, OBBELOR.Libs.SimpleHttp.HttpMetod.POST, null, -1, "application/json");
            OBBELOR.Libs.SimpleHttp.SimpleResponse response = request.Execute(requestSring);
            if (response == null)
                throw new Exception("ответ от сервера не получен");
            if (response.Response == null)
                throw new Exception("ответ от сервера не получен 2");
            if (response.Response.StatusCode != HttpStatusCode.OK)
                throw new Exception("невалидный статус ответа");
            result = response.ResultHtml;

            return result;
        }

        public static void CheckResonseObject(string json)
        {
            var resp = Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(JsonRpc.CommonResponse), Config.JsonDateFormatSettings) as JsonRpc.CommonResponse;
            if (resp.Errors != null && resp.Errors.Count() > 0)
            {
                // Each error becomes "Code: Message (ExceptionMessage)", and the errors are joined
                // with commas into one exception message.
                throw new Exception("ошибка выполенения запроса к API: " + string.Join(",", resp.Errors.Select(x => x.Code + ": " + x.Message + " (" + x.ExceptionMessage + ")")));
            }
        }
    }
}
