using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DRADELIN.Base.Common.Utils.Json;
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

            var resp = new SimpleRequest(Config.ServiceUrl + "handlers/IntegrationApi/JsonRpc.ashx").Execute(request.Serialize());
            if (resp?.Response == null)
                throw new Exception("Нет ответа сервера");
            if (resp.Response.StatusCode != HttpStatusCode.OK)
                throw new Exception("Некорректный статус ответа сервера " + resp.Response.StatusCode);

            var obj = JsonConvert.DeserializeObject<CommonResponse<TOut>>(resp.ResultHtml, Formats.GetJSONSettings());
            var error = obj?.Errors?.FirstOrDefault();
            if (error != null)
                throw new InteractionApiException(error.Code, error.Message, error.Exception);
            return obj.Result;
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
