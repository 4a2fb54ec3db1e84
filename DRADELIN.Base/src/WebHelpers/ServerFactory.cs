using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Users;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using DRADELIN.Parser.Shared;
using Newtonsoft.Json;
using OBBELOR.Libs.SimpleHttp;

namespace DRADELIN.Base.WebHelpers
{
    /// <summary>
    /// One call of the program's JSON-RPC endpoint, as the caller saw it.
    /// </summary>
    public class ApiLog
    {
        public string Method { get; set; }
        public string Caption { get; set; }
        public DateTime Start { get; set; }
        public TimeSpan Duration { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Calls a method of the program's JSON-RPC endpoint (handlers/IntegrationApi/JsonRpc.ashx at
    /// Config.ServiceUrl) as the current user and returns its result; an error answer is thrown.
    /// </summary>
    public static class ServerFactory
    {
        public static TOut GetResponse<TOut, TIn>(string method, TIn input, string version)
        {
            var request = new CommonRequest<TIn>
            {
                UserKey = ClientSession.Instance.CurrentUserToken.ToString(),
                ApiVersion = version,
                Method = method,
                Parameters = input
            };

            return Send<TOut, TIn>(request).Result;
        }

        /// <summary>
        /// Posts the request to the endpoint and gives its parsed answer; a missing answer, a status
        /// other than OK or an error in the answer is thrown (an invalid user key as the end of the
        /// session). It never returns null.
        /// </summary>
        public static CommonResponse<TOut> Send<TOut, TIn>(CommonRequest<TIn> request)
        {
            var resp = new SimpleRequest(Config.ServiceUrl + "handlers/IntegrationApi/JsonRpc.ashx")
            .Execute(request.Serialize());

            if (resp != null && resp.Response != null)
            {
                if (resp.Response.StatusCode == HttpStatusCode.OK)
                {
                    var obj = JsonConvert.DeserializeObject<CommonResponse<TOut>>(resp.ResultHtml, Formats.GetJSONSettings());
                    // Only the first reported error is acted on. A response with no errors is
                    // returned as it is.
                    if (obj?.Errors?.FirstOrDefault() is var error && error != null)
                    {
                        // An invalid user key means the session is gone. Property 10 of the
                        // current user, compared with the configured restore GUID, decides whether
                        // the message blames a server update or a login from another device.
                        if (error.Code == ErrorCodes.InvalidUserKey)
                        {
                            var currenUser = new UserItemsFactory().GetUser(ClientSession.Instance.CurrentUserId);
                            var isRestored = (currenUser.CurrentItem.Properties[10] as Tortalor.Aquilon2.Core.UIDProperty).TypedValue.Value == new Guid(Config.RestoreGuidString);
                            if (isRestored)
                            {
                               throw new Exception("Сервер был обновлен. Необходимо перезайти в систему для корректной работы приложения");
                            }
                            else
                            {
                               throw new Exception("Под текущей учетной записью был осуществлен вход на другом устройстве. Для корректной работы необходим перезапуск программы.");
                            }
                        }
                        else
                        {
                            throw new InteractionApiException(error.Code, error.Message, error.Exception);
                        }
                    }
                    else
                    {
                        return obj;
                    }
                }
                else
                {
                    // A transport status other than OK is reported before the body is parsed.
                    throw new Exception("Некорректный статус ответа сервера " + resp.Response.StatusCode);
                }
            }

            // Reached when no response or HTTP response object came back.
            throw new Exception("Ответ от севера не получен");
        }

        /// <summary>
        /// The same call, noted with its caption in apiLogs.
        /// </summary>
        public static TOut GetResponseWithVisualisation<TOut, TIn>(string method, TIn input, string version, string caption, List<ApiLog> apiLogs)
        {
            var log = new ApiLog { Method = method, Caption = caption, Start = DateTime.Now };
            apiLogs?.Add(log);
            try
            {
                return GetResponse<TOut, TIn>(method, input, version);
            }
            catch (Exception ex)
            {
                log.Error = ex.Message;
                throw;
            }
            finally
            {
                log.Duration = DateTime.Now - log.Start;
            }
        }
    }
}
