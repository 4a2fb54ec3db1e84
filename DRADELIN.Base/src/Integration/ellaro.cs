using Newtonsoft.Json;
using System;
using System.Net;
using OBBELOR.Libs.SimpleHttp;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;

namespace DRADELIN.Base.Integration
{
    /// <summary>
    /// Класс, описывающий интеграцию с API Ellaro.
    /// </summary>
    public class Ellaro
    {
        /// <summary>
        /// URL сервера сервиса Ellaro.
        /// </summary>
        public static String ApiUrl = "https://app.ellaro.com/api/leads/set_status";

        /// <summary>
        /// Ключ, используемый для доступа к сервису.
        /// </summary>
        public static String ApiKey = "";

        /// <summary>
        /// Устанавливает результат по заявке.
        /// </summary>
        /// <param name="request">Заявка</param>
        public static void SetRequestState(Request request)
        {
            // Without a key, the method does nothing and raises no error.
            if (String.IsNullOrEmpty(ApiKey))
            {
                return;
            }

            // A request with no session id cannot be matched on the service side, so it is skipped
            // silently.
            if (String.IsNullOrEmpty(request.SessionId))
            {
                return;
            }

            String reason = "";
            int crditors24State = GetSrviceStatus(request, out reason);

            // The session id and reason text are URL-encoded. The key and sum go into the query
            // as-is, and DealSum is written in the current culture's number format.
            String requestUrl = ApiUrl
                + "?key=" + ApiKey
                + "&id=" + Uri.EscapeDataString(request.SessionId)
                + "&status=" + crditors24State
                + "&reason=" + Uri.EscapeDataString(reason)
                + "&sum=" + request.DealSum;

            // This sets the protocol for the whole process, so any other connection opened
            // afterwards uses TLS 1.1 or 1.2 as well.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // The last argument sets a 3000 ms limit for the request.
            SimpleRequest simpleRequest = new SimpleRequest(requestUrl, HttpMetod.GET, null, 3000);
            SimpleResponse response = simpleRequest.Execute();
            if (response != null && response.Response != null)
            {
                if (response.Response.StatusCode == HttpStatusCode.OK)
                {
                    var creditorsResponse = JsonConvert.DeserializeObject(response.ResultHtml, typeof(CreditorsResponse)) as CreditorsResponse;
                    // A body that does not deserialize into the response type, or that carries
                    // success=false, is treated as a failure.
                    if ((creditorsResponse==null) 
                        || ((creditorsResponse!=null) && (creditorsResponse.success == false))
                        )
                    {
                        throw new Exception("некорректный ответ: " + response.ResultHtml);
                    }
                }
                else
                {
                    throw new Exception("некорректный статус ответа: " + response.Response.StatusCode);
                }
            }
            else
            {
                // A null response or a null underlying response means no answer was received; the
                // transport error is passed on in the exception message.
                throw new Exception("ответ от севера Creaditors24.ru не получен: " + simpleRequest.OriginalError);
            }
        }

        /// <summary>
        /// Получает статус заявки, используемый для работы с сервисом.
        /// </summary>
        /// <param name="request">Заявка</param>
        /// <param name="reason">Сообщение </param>
        /// <returns>Статус заявки</returns>
        protected static int GetSrviceStatus(Request request, out String reason)
        {
            reason = "";
            int crditors24State = 0;
            switch (request.WorkingState)
            {
                case RequestWorkingState.InProcess:
                    // While the request is in process, the status is 0 unless the aggregated
                    // security status contains "одобрено" (case-insensitive), in which case it
                    // becomes 1.
                    crditors24State = 0;
                    // This throws if AggregatedSecurityStatusString is null.
                    if (request.AggregatedSecurityStatusString.ToLower().Contains("одобрено"))
                    {
                        crditors24State = 1;
                    }
                    break;
                case RequestWorkingState.ClientFailure:
                case RequestWorkingState.CompanyFailure:
                case RequestWorkingState.ClientLoss:
                case RequestWorkingState.ProcessingCancel:
                    // All four failure or cancel states report status 2. The reason is the state's
                    // display text, followed by RefuseState after ", " when RefuseState is
                    // non-empty.
                    crditors24State = 2;
                    reason = request.WorkingState.ToBaseViewRepresentation();
                    if (!String.IsNullOrEmpty(request.RefuseState))
                    {
                        reason += ", " + request.RefuseState;
                    }
                    break;

                case RequestWorkingState.Success:
                    // A successful request reports 3. Any state not listed here reports 0 with an
                    // empty reason.
                    crditors24State = 3;
                    break;
            }
            return crditors24State;
        }

        /// <summary>
        /// Ответ сервиса Ellaro
        /// </summary>
        public class CreditorsResponse
        {
            /// <summary>
            /// Аттрибут успешности выполнения операции на сервисе
            /// </summary>
            public bool success;
        }
    }
}
