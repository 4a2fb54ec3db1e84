/*
 * Serves authentication requests in which the caller names its client by apiKey and an operation,
 * and always gets back one serialized ResponseResult. The IHttpHandler entry point only passes the
 * web cache, the request parameters and the caller's IP to the static ProcessRequest and writes
 * the result as UTF-8 JSON, so the static method can also be called without an HttpContext.
 * GetClient resolves the client from the cache first and stores database hits there. Tokens from
 * create_token go into the same cache, which is where check_token looks them up.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using Newtonsoft.Json;

namespace DRADELIN.Users
{
    /// <summary>
    /// Обработчик auth.ashx: проверка ключа клиента, выдача и проверка токенов авторизации.
    /// Параметры: apiKey, operation (ping, check_apiKey, create_token, check_token), userId, userName, token.
    /// Ответ: JSON { state, data, error }, state = 1 - успешно.
    /// </summary>
    public class AuthHandler : IHttpHandler
    {
        /// <summary>
        /// state stays 0 unless an operation succeeds. error stays empty on success, and data is
        /// set only by create_token.
        /// </summary>
        public class ResponseResult
        {
            public int state = 0;
            public object data = null;
            public string error = "";
        }

        /// <summary>
        /// The handler keeps no per-request fields, which is what lets ASP.NET reuse one instance
        /// for many requests.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            ResponseResult res = ProcessRequest(context.Cache, context.Request.Params, context.Request.UserHostAddress);

            context.Response.ContentType = "application/json";
            context.Response.ContentEncoding = System.Text.Encoding.UTF8;
            context.Response.Write(JsonConvert.SerializeObject(res));
        }

        static public ResponseResult ProcessRequest(System.Web.Caching.Cache cache, NameValueCollection args, string ip)
        {
            ResponseResult ret = new ResponseResult();
            try
            {
                string error = "";
                // Every operation, ping included, needs a valid and known apiKey; otherwise the
                // response has state 0 and the error from GetClient.
                Client client = GetClient(cache, args["apiKey"], out error);
                if (client == null)
                {
                    ret.error = error;
                    return ret;
                }

                switch (args["operation"])
                {
                    case "ping":
                    case "check_apiKey":
                        ret.state = 1;
                        break;
                    case "create_token":
                        // Missing parameters become empty strings. A null token from AppendToken
                        // is reported as "token limit exceeded".
                        AuthToken token = client.AppendToken(args["userId"] ?? "", args["userName"] ?? "", ip ?? "");
                        if (token != null)
                        {
                            // The token is cached before its Guid text is returned, because
                            // check_token finds tokens only through the cache.
                            Cache.AddAuthToken(cache, token);
                            ret.data = token.Token.ToString();
                            ret.state = 1;
                        }
                        else
                        {
                            ret.error = "token limit exceeded";
                        }
                        break;
                    case "check_token":
                        AuthToken found = Cache.GetAuthToken(cache, args["token"]);
                        // A token must belong to the calling client: a token issued under key A
                        // and checked with key B gives "token not found".
                        if ((found != null) && (found.Client.ApiKey == client.ApiKey))
                        {
                            ret.state = 1;
                        }
                        else
                        {
                            ret.error = "token not found";
                        }
                        break;
                    default:
                        ret.error = "operation unknown";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception still produces a JSON answer, with state 0 and the exception
                // message.
                ret.state = 0;
                ret.error = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Клиент по ключу api: из кэша, иначе из базы (и тогда кладется в кэш)
        /// </summary>
        static protected Client GetClient(System.Web.Caching.Cache cache, string apiKey, out string error)
        {
            error = "";
            Guid key;
            // A missing or non-Guid key is rejected before any cache or database lookup.
            if (Guid.TryParse(apiKey ?? "", out key) == false)
            {
                error = "invalid apiKey";
                return null;
            }

            // The parsed Guid is formatted again, so "{ABCD...}" and "abcd..." map to the same
            // cache key and database lookup.
            Client ret = Cache.GetClient(cache, key.ToString());
            if (ret == null)
            {
                ret = ClientsFactory.GetClient(key.ToString(), out error);
                if (ret != null)
                {
                    Cache.AddClient(cache, ret);
                }
                else if (String.IsNullOrEmpty(error))
                {
                    error = "client not found";
                }
            }
            return ret;
        }
    }
}
