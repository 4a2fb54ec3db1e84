/*
 * Runs one Avtoteka report request for a VIN as a chain of HTTP calls, all made synchronously
 * through SimpleRequest, with replies read by Json.NET. MakeCheckAutoRequestAsync first gets a
 * bearer token, then creates a preview for the VIN and polls it until it succeeds. It then asks
 * for a report from that preview and polls the report until it succeeds. GetToken must run first,
 * because it fills _token, which AuthorizationHeaders reads on every later request. Each data call
 * throws if no result comes back and passes the parsed Response to CheckResponseErrors, so
 * failures show up as exceptions rather than return values.
 */
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DRADELIN.Services.Avtoteka.Models;

namespace DRADELIN.Services.Avtoteka
{
    public class Service
    {
        private string _clientId;
        private string _clientSecret;
        /// <summary>
        /// Empty until GetToken succeeds. Every later call uses it through AuthorizationHeaders,
        /// which rebuilds the header list on each read so it always carries the current token.
        /// </summary>
        private string _token;

        /// <summary>
        /// Заголовок авторизации с полученным токеном
        /// </summary>
        private List<KeyValuePair<string, string>> AuthorizationHeaders => new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Authorization", "Bearer " + _token) };

        /// <summary>
        /// Address of the service; a setting, so that a run can point it at another host.
        /// </summary>
        public static string ServiceUrl = "https://pro.autoteka.ru";

        /// <summary>
        /// Copied from the static ServiceUrl when the instance is built, so changing ServiceUrl
        /// later affects only services created afterwards.
        /// </summary>
        private string _baseURL = ServiceUrl;

        /// <summary>
        /// Only stores the credentials; no request is made until MakeCheckAutoRequestAsync runs.
        /// </summary>
        public Service(string clientId, string clientSecret)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
        }
        /// <summary>
        /// Проверка результата на ответ сервиса с ошибками
        /// </summary>
        /// <param name="response"></param>
        private void CheckResponseErrors(Response response)
        {
            // A null response, a null error or an empty message passes silently, so callers must
            // still handle a null result. Example: message "bad vin" with fields {vin: "invalid"}
            // gives a fixed header line, then "bad vin", then "vin: invalid,", each ending in
            // CRLF.
            if(!string.IsNullOrEmpty(response?.error?.message))
            {
                string error = "При получении ответа возникли ошибки:\r\n";
                error += response.error.message + "\r\n";
                if(response.error.fields != null && response.error.fields.Count > 0)
                {
                    foreach(var field in response.error.fields)
                    {
                        error += $"{field.Key}: {field.Value},\r\n";
                    }
                }
                // The exception is a plain Exception, so callers cannot tell service errors from
                // the other failures in this class by their type.
                throw new Exception(error);
            }
        }

        /// <summary>
        /// Получение временного токена по метрикам Автотеки
        /// </summary>
        private void GetToken()
        {
            string getTokenUrl = _baseURL + "/token/";
            // Builds a form-urlencoded body for the OAuth client-credentials grant from the stored
            // id and secret.
            string postData = string.Format("grant_type=client_credentials&client_id={0}&client_secret={1}", _clientId, _clientSecret);
            SimpleRequest req = new SimpleRequest(getTokenUrl, HttpMetod.POST, null, -1, "application/x-www-form-urlencoded", null, "", "", false, null, null);
            var result = req.Execute(postData);
            if (result == null)
            {
                throw new Exception("Ошибка получения временного токена Автотеки");
            }

            // Any reply body that contains the text "error" is read as an ErrorResult, and its
            // error_description goes into the exception before any token parse is tried.
            if (result.ResultHtml != null && result.ResultHtml.Contains("error"))
            {
                var errorJson = JsonConvert.DeserializeObject<ErrorResult>(result.ResultHtml);
                throw new Exception("Ошибка получения временного токена Автотеки: " + errorJson.error_description);
            }

            var tokenJson = JsonConvert.DeserializeObject<TokenResponse>(result.ResultHtml);
            // A body that parses to nothing, or has no access_token, also throws, so GetToken
            // either sets a non-empty token or throws.
            if (string.IsNullOrEmpty(tokenJson?.access_token))
            {
                throw new Exception("Ошибка получения временного токена Автотеки: токен пуст");
            }

            // Reached only with a non-empty token. The token is stored here and sent as a Bearer
            // Authorization header with the requests built later in this class.
            _token = tokenJson?.access_token;
        }
        /// <summary>
        /// Получение ID превью отчета Автотеки
        /// </summary>
        /// <param name="vinCode"></param>
        /// <returns></returns>
        private PreviewResult GetCheckPreview(string vinCode)
        {
            var url = _baseURL + "/autoteka/v1/previews";
            // Serializes to {"vin": "<vinCode>"} as the body of the preview request.
            var param = new { vin = vinCode };
            var jsonPost = JsonConvert.SerializeObject(param);

            SimpleRequest req = new SimpleRequest(url, HttpMetod.POST, null, -1, "application/json", AuthorizationHeaders, "", "", false, null, null);
            var result = req.Execute(jsonPost);
            if (result == null)
            {
                throw new Exception("Ошибка получения превью отчета Автотеки, оригинальная ошибка:" + req.OriginalError);
            }
            var response = JsonConvert.DeserializeObject<Response>(result.ResultHtml);
            CheckResponseErrors(response);
            // Returns null when the reply holds neither an error message nor a preview, which
            // leaves the null check to the caller.
            return response?.result?.preview;
        }
        /// <summary>
        /// Получение превью отчета по ID превью отчета Автотеки
        /// </summary>
        /// <param name="previewId"></param>
        /// <returns></returns>
        private PreviewResult GetCheckPreviewById(long previewId)
        {
            // The preview id is added as a path segment and fetched with GET; this is the status
            // poll used by the wait loop.
            var url = _baseURL + "/autoteka/v1/previews/" + previewId;

            SimpleRequest req = new SimpleRequest(url, HttpMetod.GET, null, -1, "application/json", AuthorizationHeaders, "", "", false, null, null);
            var result = req.Execute(null, null);
            if (result == null)
            {
                throw new Exception("Ошибка получения превью отчета Автотеки, оригинальная ошибка:" + req.OriginalError);
            }
            var response = JsonConvert.DeserializeObject<Response>(result.ResultHtml);
            CheckResponseErrors(response);
            return response?.result?.preview;
        }
        /// <summary>
        /// Получение ID отчета по ID превью отчета Автотеки
        /// </summary>
        /// <param name="previewId"></param>
        /// <returns></returns>
        private ReportResult GetReportIdByPreviewId(long previewId)
        {
            var url = _baseURL + "/autoteka/v1/reports";
            // The body is {"previewId": n}, which asks the service to build the full report from a
            // finished preview.
            var param = new { previewId = previewId };
            var jsonPost = JsonConvert.SerializeObject(param);

            SimpleRequest req = new SimpleRequest(url, HttpMetod.POST, null, -1, "application/json", AuthorizationHeaders, "", "", false, null, null);
            var result = req.Execute(jsonPost);
            if (result == null)
            {
                throw new Exception("Ошибка получения ID отчета Автотеки, оригинальная ошибка:" + req.OriginalError);
            }
            var response = JsonConvert.DeserializeObject<Response>(result.ResultHtml);
            CheckResponseErrors(response);
            return response?.result.report;
        }
        /// <summary>
        /// Получение отчета по его ID Автотеки
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private ReportResult GetReportById(long id)
        {
            var url = _baseURL + "/autoteka/v1/reports/" + id;

            // Same GET-by-id pattern as the preview poll, used while the report is processing and
            // once more after it succeeds.
            SimpleRequest req = new SimpleRequest(url, HttpMetod.GET, null, -1, "application/json", AuthorizationHeaders, "", "", false, null, null);
            var result = req.Execute(null, null);
            if (result == null)
            {
                throw new Exception("Ошибка получения ID отчета Автотеки, оригинальная ошибка:" + req.OriginalError);
            }
            var response = JsonConvert.DeserializeObject<Response>(result.ResultHtml);
            CheckResponseErrors(response);
            return response?.result.report;
        }

        /// <summary>
        /// Получение отчета
        /// </summary>
        /// <param name="vinCode"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task<ReportResult> MakeCheckAutoRequestAsync(string vinCode, System.Threading.CancellationToken ct)
        {
            //Обновление (получение) временного токена
            GetToken();
            if(string.IsNullOrEmpty(_token))
            {
                return null;
            }

            //ID превью отчета
            var preview = GetCheckPreview(vinCode);
            // A missing preview, or an id of zero or less, ends the request with an exception in
            // the else branch.
            if (preview != null && preview.previewId > 0)
            {
                //Проверяем, если отчет пока еще формируется, то дожидаемся готовности
                preview = GetCheckPreviewById(preview.previewId);
                // The loop has no attempt limit and keeps polling for as long as the service
                // answers "processing".
                bool isSuccess = false;
                while (!isSuccess)
                {
                    if (preview != null)
                    {
                        // A status other than "processing", "notFound" or "success" ends the
                        // wait with an exception.
                        switch (preview.status)
                        {
                            // Trace for processing, processing, success: one fetch before the loop
                            // and two here make three fetches. The delay below runs after every
                            // check, including the one that sees success, so three 3-second waits
                            // pass, about 9 seconds.
                            case "processing":
                                //Ожидаем еще N секунд и снова делаем запрос на проверку статуса превью отчета
                                preview = GetCheckPreviewById(preview.previewId);
                                break;
                            case "notFound":
                                throw new Exception("По указанному VIN нельзя сформировать отчет");
                            case "success":
                                isSuccess = true;
                                break;
                            default:
                                throw new Exception("Неизвестный статус превью отчета: " + preview.status);
                        }
                        await Task.Delay(3000);
                    }
                    else
                    {
                        throw new Exception("Не получено превью отчета, продолжение невозможно.");
                    }
                }

                //Получение ID отчета по ID превью отчета
                var report = GetReportIdByPreviewId(preview.previewId);
                // If the report creation call returns nothing, the else branch stops with an
                // exception.
                if (report != null)
                {
                    //Отчет начал формироваться
                    isSuccess = false;
                    while (!isSuccess)
                    {
                        if (report != null)
                        {
                            // The preview loop has a notFound case, but this one does not: any
                            // status other than processing or success falls to default and throws.
                            switch (report.status)
                            {
                                case "processing":
                                    //Ожидаем еще N секунд и снова делаем запрос на проверку статуса превью отчета
                                    report = GetReportById(report.reportId);
                                    break;
                                case "success":
                                    //Отчет готов
                                    isSuccess = true;
                                    // On success the report is fetched once more, and the loop
                                    // ends without checking the status of that reply, so the
                                    // returned object is this last fetch, which may be null.
                                    report = GetReportById(report.reportId);
                                    break;
                                default:
                                    throw new Exception("Неизвестный статус отчета: " + report.status);
                            }
                            await Task.Delay(3000);
                        }
                        else
                        {
                            throw new Exception("Не получено превью отчета, продолжение невозможно.");
                        }
                    }

                }
                else
                {
                    throw new Exception("Не получен ID отчета, продолжение невозможно.");
                }

                // Reached only after the report loop ends on success; the caller gets the links
                // and status from the final GetReportById reply.
                return report;
            }
            else
            {
                throw new Exception("Не получено превью отчета, продолжение невозможно.");
            }

        }

    }
}
