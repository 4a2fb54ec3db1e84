/*
 * Static client for a token service reached by HTTP GET on auth.ashx. Init stores a normalized
 * base URL, the API key and fallback user details in shared static fields, which Ping, CreateToken
 * and CheckToken read, so Init must run first. Each call builds a query string, and GetResponse
 * fetches it and parses the JSON body into ResponseResult. A state of 1 counts as success; other
 * failures come back through the error out parameter. CheckConnection instead takes its URL and
 * key as arguments, so they can be tested before being stored.
 */
using System;
using Newtonsoft.Json;
using OBBELOR.Libs.SimpleHttp;

namespace DRADELIN.Users.InterOp
{
    public class Api
    {
        public static string ApiKey = "";
        public static string ApiUrl = "";

        public static string DefaultExternalUserId = "";
        public static string DefaultExternalUserName = "";

        public static void Init(string apiUrl, string apiKey, string defaultUserId, string defaultUserName)
        {
            DefaultExternalUserId = defaultUserId;
            DefaultExternalUserName = defaultUserName;

            if (!apiUrl.EndsWith("/"))
            {
                apiUrl = apiUrl + "/";
            }

            if (!apiUrl.StartsWith("http://") && !apiUrl.StartsWith("https://"))
            {
                apiUrl = "http://" + apiUrl;
            }

            ApiUrl = apiUrl;
            ApiKey = apiKey;
        }

        /// <summary>
        /// Holds the parsed reply body. state is 1 on success, data carries the payload and error
        /// carries the server's message.
        /// </summary>
        protected class ResponseResult
        {
            public int state = 0;
            public Object data = null;
            public string error = "";
        }

        /// <summary>
        /// Returns null with error set when there is no response, the body is empty, or parsing
        /// returns null or throws. A non-null result always comes with an empty error, so callers
        /// only need to inspect state.
        /// </summary>
        protected static ResponseResult GetResponse(string url, out string error)
        {
            ResponseResult retResult = null;
            error = "";
            var request = new SimpleRequest(url);
            var res = request.Execute();
            if (res == null)
            {
                error = "response is null: " + request.OriginalError;
                return null;
            }

            if (!String.IsNullOrEmpty(res.ResultHtml))
            {
                try
                {
                    retResult = (ResponseResult)JsonConvert.DeserializeObject(res.ResultHtml, typeof(ResponseResult));
                    if (retResult == null)
                    {
                        error = "json convert fail";
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;                    
                }                
            }
            else
            {
                error = "response result is empty: " + request.OriginalError;                
            }

            return retResult;
        }

        /// <summary>
        /// apiUrl is used exactly as passed and is not normalized, so it must already end with "/"
        /// for the path to join correctly.
        /// </summary>
        public static bool CheckConnection(string apiUrl, string apiKey, out string error)
        {
            var ret = false;
            error = "";
            var res = GetResponse(apiUrl + "auth.ashx?apiKey=" + apiKey + "&operation=ping", out error);
            if (res != null)
            {
                ret = (res.state == 1);
            }

            return ret;
        }

        public static bool Ping(out string error)
        {
            var ret = false;
            error = "";
            var res = GetResponse(ApiUrl + "auth.ashx?apiKey=" + ApiKey + "&operation=ping", out error);
            if (res != null)
            {
                ret = (res.state == 1);
            }

            return ret;
        }

        /// <summary>
        /// Returns Guid.Empty on any failure, with the reason in error.
        /// </summary>
        public static Guid CreateToken(string userId, string userName, out string error)
        {
            var ret = Guid.Empty;
            error = "";
            // Null or empty arguments fall back to the defaults from Init. The later ?? "" covers
            // the case where those defaults are themselves null.
            if (String.IsNullOrEmpty(userId))
            {
                // 设置默认用户信息
                userId = DefaultExternalUserId;
            }

            if (String.IsNullOrEmpty(userName))
            {
                // 设置默认用户信息
                userName = DefaultExternalUserName;
            }

            if (!String.IsNullOrEmpty(ApiUrl))
            {
                if (!string.IsNullOrEmpty(ApiKey))
                {
                    var res = GetResponse(ApiUrl + "auth.ashx?apiKey=" + ApiKey + "&operation=create_token&userId=" + Uri.EscapeDataString(userId ?? "") + "&userName=" + Uri.EscapeDataString(userName ?? ""), out error);
                    if (res != null)
                    {
                        try
                        {
                            if (res.state == 1)
                            {
                                // A null data throws NullReferenceException, and a non-GUID string
                                // throws FormatException. Both are caught below and reported as
                                // Guid.Empty with the exception message.
                                ret = new Guid(res.data.ToString());
                            }
                            else
                            {
                                error = res.error;
                            }
                        }
                        catch (Exception ex)
                        {
                            error = ex.Message;
                            ret = Guid.Empty;
                        }
                    }
                }
                else
                {
                    error = "api key is empty";
                }

            }
            else
            {
                error = "api url is empty";
            }

            return ret;
        }

        /// <summary>
        /// Returns false when the server rejects the token. In that case error stays empty, which
        /// tells a rejection apart from a transport or configuration failure.
        /// </summary>
        public static bool CheckToken(Guid token, out string error)
        {
            var ret = false;
            error = "";
            if (!String.IsNullOrEmpty(ApiUrl))
            {
                if (!String.IsNullOrEmpty(ApiKey))
                {
                    // The Guid is written in its default hyphenated 8-4-4-4-12 hex form.
                    var res = GetResponse(ApiUrl + "auth.ashx?apiKey=" + ApiKey + "&operation=check_token&token=" + token, out error);
                    if (res != null)
                    {
                        if (res.state == 1)
                        {
                            ret = true;
                        }
                    }
                }
                else
                {
                    error = "api key is empty";
                }
            }
            else
            {
                error = "api url is empty";
            }

            return ret;
        }
    }
}
