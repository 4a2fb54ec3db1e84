/*
 * Wraps the Umnico REST API in static methods that send requests with SimpleRequest, parse JSON
 * replies with Newtonsoft.Json and report most failures through out Exception parameters. Init
 * stores the API token and loads the active channel list. Every later request reads that token
 * through GetHeaders, so Init must run first. InitDefaultWhatsappChannel fills the shared static
 * Chanells list and WhatsappChannelId. SendMessage reads both to resolve its target channel and
 * retries initialization when no default exists. GET calls share SendGetRequest, failed requests
 * become exceptions through GetResponceException, and ProcessMessages parses incoming webhook
 * payloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Integration.Umnico.Classes;
using DRADELIN.Base.Integration.Wazzup24.Classes;
using DRADELIN.Base.UserLogs;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.Umnico
{
    //DRADELIN.Base.Integration.Umnico.Manager
    public class Manager
    {
        /// <summary>
        /// Адрес API сервиса Umnico
        /// </summary>
        public static string ApiUrl = "https://api.umnico.com/v1.3";

        /// <summary>
        /// Fetches all channels, keeps the active ones in Chanells and takes the id of the first
        /// active whatsapp2 channel as the default. It returns true only when such a channel
        /// exists, and a false result always comes with a non-null ex. The channels out parameter
        /// receives the full unfiltered list. When the fetch fails, Chanells and WhatsappChannelId
        /// keep their earlier values.
        /// </summary>
        public static bool InitDefaultWhatsappChannel(out List<Integration.Wazzup24.Classes.ChannelInfo> channels, out Exception ex)
        {
            ex = null;
            bool result = false;
            String rawResult = "";

            // The raw response text is not used further here.
            channels = GetChannels(out rawResult, out ex);
            if (ex == null && channels != null)
            {
                // Replaced on every successful fetch, even when no WhatsApp channel is found, so
                // SendMessage can still target other active channels by explicit id.
                Chanells = channels.Where(x => x.ChannelState == ChannelState.active).ToList();
                // Example: channels A whatsapp2 inactive, B whatsapp2 active, C whatsapp2 active
                // give B's id; with no active whatsapp2 entry the value becomes empty, and the
                // next check turns that into an error.
                WhatsappChannelId = channels.FirstOrDefault(x => x.ChannelType == Classes.ChannelType.whatsapp2 && x.ChannelState == ChannelState.active)?.id ?? "";
                if (string.IsNullOrEmpty(WhatsappChannelId))
                {
                    ex = new Exception("ни одного канала WhatsApp не зарегистрировано");
                }
                else
                {
                    result = true; 
                }
            }
            else if (ex == null)
            {
                // GetChannels returned null without an error, so a generic one is supplied to keep
                // false paired with a non-null ex.
                ex = new Exception("неизвестная ошибка получения списка каналов");
            }
            return result;
        }

        //Инициализация параметров работы и информации по каналу whatsapp
        public static void Init(string  apiKey)
        {
            // The token must be stored before InitChannels, because GetHeaders builds the
            // Authorization header from it for the channel request.
            ApiToken = apiKey;
            Exception ex = null;
            ExceptionsEater.TryCallDefault(() =>
            {
                InitChannels();

            }, out ex);
            // Only errors the wrapper reports are logged; the no-WhatsApp and fetch errors that
            // InitDefaultWhatsappChannel returns through its out parameter never reach here, since
            // InitChannels discards them.
            if (ex != null)
            {
                UserLogManager.Instance.AddErrorLog("Umnico инициализация списка каналов", ex, "");
            }
        }

        public static void InitChannels()
        {
            List<Integration.Wazzup24.Classes.ChannelInfo>  channels;
            Exception ex;
            // The boolean result and ex are dropped; callers see the outcome only through
            // WhatsappChannelId and Chanells.
            InitDefaultWhatsappChannel(out channels, out ex);
        }

        //Получение списка каналонов
        public static List<Integration.Wazzup24.Classes.ChannelInfo> GetChannels(out String resultString, out Exception ex)
        {
            // Sends GET to the integrations endpoint and deserializes the body as a list of
            // ChannelInfo. It returns null with ex set on a non-200 status, a JSON null body, a
            // missing response or a thrown exception. resultString is not filled anywhere and
            // stays empty.
            resultString = "";
            ex = null;
            List<Integration.Wazzup24.Classes.ChannelInfo> result = null;
            try
            {
                string commandApi = ApiUrl + "/integrations";

                // Every request in this class uses these same constructor arguments, differing
                // only in URL and method.
                SimpleRequest simpleRequest = new SimpleRequest(
                          commandApi
                        , HttpMetod.GET
                        , null
                        , 10000
                        , "application/json"
                        , GetHeaders()
                    );

                SimpleResponse response = simpleRequest.Execute();
                // A null response or a missing HTTP response object means the call itself failed,
                // so the error is rebuilt from what the request recorded.
                if (response != null && response.Response != null)
                {
                    if (response.Response.StatusCode == HttpStatusCode.OK)
                    {
                        // A body of JSON null deserializes to null and is reported as a conversion
                        // error.
                        result = JsonConvert.DeserializeObject(response.ResultHtml, typeof(List<Integration.Wazzup24.Classes.ChannelInfo>)) as List<Integration.Wazzup24.Classes.ChannelInfo>;
                        if (result == null)
                        {
                            ex = new Exception($"ошибка конвертации JSON ответа");
                        }
                    }
                    else
                    {
                        ex = new Exception($"ошибочный статус ответа: {response.Response.StatusCode}");
                        result = null;
                    }
                }
                else
                {
                    ex = GetResponceException(simpleRequest);
                }
            }
            catch (Exception sendException)
            {
                ex = sendException;
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Builds a fresh single-entry header list on each call; for example, token abc gives
        /// "Bearer abc", and before Init it is just "Bearer ".
        /// </summary>
        protected static List<KeyValuePair<string, string>> GetHeaders()
        {
            return new List<KeyValuePair<string, string>>()
            {
                 new KeyValuePair<string, string>("Authorization", $"Bearer {ApiToken}")
            };
        }

        /// <summary>
        /// Turns a failed request into an exception, trying in order: the body parsed as an Umnico
        /// error list, the raw body, the request's own error text, then a fixed message. Every
        /// branch creates an exception, so the result is never null.
        /// </summary>
        protected static Exception GetResponceException(SimpleRequest request)
        {
            Exception result = null;
            if (!string.IsNullOrEmpty(request.OriginalResponse))
            {
                UmnicoErrorList errors = null;
                Exception ex;
                // The parse error reported through ex is ignored; if errors stays null, the raw
                // body is used instead.
                ExceptionsEater.TryCallDefault(() =>
                {
                    errors = JsonConvert.DeserializeObject(request.OriginalResponse, typeof(UmnicoErrorList)) as UmnicoErrorList;
                }, out ex);
                if (errors != null && errors.errors != null && errors.errors.Length > 0)
                {
                    // Example: two error entries whose ToString give a and b produce "оригинальная
                    // ошибка: a,b".
                    result = new Exception("оригинальная ошибка: " + String.Join(",", errors.errors.ToList().Select(x => x.ToString())));
                }
                else
                {
                    result = new Exception("оригинальная ошибка: " + request.OriginalResponse);
                }
            }
            else if (request.OriginalError != "")
            {
                result = new Exception(request.OriginalError);
            }
            else
            {
                result = new Exception("неизвестная ошибка вызова Umnico.Webhook");
            }
            return result;
        }

        //Установка адреса вебхука
        public static bool SetHookUrl(string hookUrl, out string resultString, out Exception ex)
        {
            // Lists existing webhooks first and returns true without posting when one already has
            // the same URL, ignoring letter case. Otherwise it POSTs the URL to the webhooks
            // endpoint and returns true only on HTTP 200, with the reply body in resultString.
            ex = null; 
            var result = false;
            resultString = "";
            try
            {
                // If this lookup fails, hooks is null and the method still goes on to register the
                // URL.
                var hooks = GetHooks(out ex);
                // Example: an existing hook whose URL differs from hookUrl only in letter case
                // counts as a match, so nothing is sent.
                if (hooks != null && hooks.Any(x => x.url.ToLower() == hookUrl.ToLower()))
                {
                    resultString = "Вебхук для такого адреса уже установлен в системе Umnico для заданного API токена";
                    // resultString carries an explanatory note instead of a server reply on this
                    // early return.
                    return true;
                }
                string commandApi = ApiUrl + "/webhooks";

                SimpleRequest simpleRequest = new SimpleRequest(
                          commandApi
                        , HttpMetod.POST
                        , null
                        , 10000
                        , "application/json"
                        , GetHeaders()
                    );

                string body = "{\"url\": \"" + hookUrl + "\"}";

                SimpleResponse response = simpleRequest.Execute(body);
                if (response != null && response.Response != null)
                {
                    if (response.Response.StatusCode == HttpStatusCode.OK)
                    {
                        result = true;
                        resultString = response.ResultHtml;
                    }
                    else
                    {
                        ex = new Exception($"ошибочный статус ответа: {response.Response.StatusCode}");
                        result = false;
                    }
                }
                else
                {
                    ex = GetResponceException(simpleRequest);
                }
            }
            catch (Exception sendException)
            {
                ex = sendException;
                result = false;
            }
            return result;
        }

        //Получение информации лида
        public static List<WebhookLeadInfo> GetLeads(string leadId, out Exception ex)
        {
            // An empty or null leadId returns an empty list with ex null and makes no API call.
            // Otherwise the lead is fetched by id through SendGetRequest, which gives null and ex
            // on failure.
            ex = null;
            if (string.IsNullOrEmpty(leadId))
            {
                return new List<WebhookLeadInfo>();
            }
            // Example: leadId 42 yields the leads endpoint with query ?&id=42.
            string commandApi = ApiUrl + $"/leads?&id={leadId}";
            return SendGetRequest<List<WebhookLeadInfo>>(commandApi, out ex);

        }


        //Получение всех установленных вебхуков
        public static List<HookInfo> GetHooks(out Exception ex)
        {
            // SetHookUrl uses this list to skip registering a URL that is already present.
            string commandApi = ApiUrl + "/webhooks";
            return SendGetRequest<List<HookInfo>>(commandApi, out ex);
        }

        //Получить информацию по всем Users
        public static List<UmnicoUser> GetUsers(out Exception ex)
        {
            // SetUsers uses this list to find which logins Umnico already has.
            string commandApi = ApiUrl + "/managers";
            return SendGetRequest<List<UmnicoUser>>(commandApi, out ex);
        }


        //Установить пользователей в сервис umnico в соответствии с полученным сисок по Login
        public static bool SetUsers(List<UmnicoUser> users, out string resultString, out Exception ex)
        {
            // Adds to Umnico only the users whose Login is not among its current managers, in one
            // POST of those users serialized as a JSON array. It returns true only when that POST
            // answers HTTP 200. When every login already exists, nothing is sent and the result is
            // false, with ex null and an empty resultString.
            ex = null;
            var result = false;
            resultString = "";
            try
            {
                if (users == null)
                {
                    throw new Exception("Не передана коллекция пользователй для установки в сервис Umnico");
                }
                var umnicoUsers = GetUsers(out ex);
                if (umnicoUsers == null)
                {
                    // GetUsers sets ex whenever it returns null, so this rethrows that error into
                    // the catch below, which hands it back through ex.
                    throw ex;
                }
                var newUsersLogins = users.Select(x => x.Login).ToList();
                var systemUsersLogins = umnicoUsers.Select(x => x.Login).ToList();
                // Example: incoming logins a, b, c against Umnico logins b give a and c; Except
                // removes duplicate logins here, but the filter below still posts every user entry
                // whose login is in this set.
                var loginSystemExcept = newUsersLogins.Except(systemUsersLogins);
                if (loginSystemExcept.Any())
                {
                    var commandApi = ApiUrl + "/managers";
                    SimpleRequest simpleRequest = new SimpleRequest(
                              commandApi
                            , HttpMetod.POST
                            , null
                            , 10000
                            , "application/json"
                            , GetHeaders()
                        );
                    // The matching UmnicoUser objects are serialized as they are, so the JSON
                    // field names come from that type.
                    var body = Newtonsoft.Json.JsonConvert.SerializeObject(users.Where(x => loginSystemExcept.Contains(x.Login)));
                    if (simpleRequest == null)
                    {
                        throw new Exception("Не удалось создать запрос к Umnico");
                    }
                    SimpleResponse response = simpleRequest.Execute(body);

                    if (response != null && response.Response != null)
                    {
                        if (response.Response.StatusCode == HttpStatusCode.OK)
                        {
                            result = true;
                            resultString = response.ResultHtml;
                        }
                        else
                        {
                            ex = new Exception($"ошибочный статус ответа: {response.Response.StatusCode}");
                            result = false;
                        }
                    }
                    else
                    {
                        ex = GetResponceException(simpleRequest);
                    }
                }
            }
            catch (Exception sendException)
            {
                ex = sendException;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Parses a raw webhook body in two passes: first as WebhookInfo to read its type, then,
        /// for incoming or outgoing message events only, as WebhookMessage, which is returned with
        /// isHookMessage true. Lead created and lead changed events are only written to the user
        /// message log and return null. Any other type also returns null with ex null. Empty input
        /// returns a new empty WebhookMessage rather than null.
        /// </summary>
        public static WebhookMessage ProcessMessages(string inputData, out bool isHookMessage, out Exception ex)
        {
            ex = null;
            isHookMessage = false;
            if (string.IsNullOrEmpty(inputData))
            {
                return new WebhookMessage();
            }
            WebhookMessage result = null;
            try
            {
                // Extra fields are ignored when binding to the small base type, so this pass can
                // read the type from any event shape.
                WebhookInfo webhookInfo = JsonConvert.DeserializeObject(inputData, typeof(WebhookInfo)) as WebhookInfo;
                if (webhookInfo == null)
                {
                    ex = new Exception("ошибка преобразования JSON к типу WebhookInfo");
                    return null;
                }
                if (webhookInfo.WebhookType == WebhookType.MessageOutgoing ||
                    webhookInfo.WebhookType == WebhookType.MessageIncoming)
                {
                    isHookMessage = true;
                    // Deserializing the same text again fills the message-specific fields that the
                    // first pass skipped.
                    result = JsonConvert.DeserializeObject(inputData, typeof(WebhookMessage)) as WebhookMessage;
                    if (result == null)
                    {
                        ex = new Exception("ошибка преобразования JSON к типу WebhookMessage");
                    }
                }
                else if (webhookInfo.WebhookType == WebhookType.LeadCreated ||
                    webhookInfo.WebhookType == WebhookType.LeadChanged)
                {
                    // Example: a LeadChanged event is logged under the action
                    // WebhookTypeLeadChanged together with the whole raw body.
                    var actionUmniko = $"WebhookType{webhookInfo.WebhookType.ToString()}";
                    UserLogManager.Instance.AddMessageLog(
                     "UmnicoWebHookLead",
                     UserActionType.Action,
                      actionUmniko,
                      inputData,
                     "",
                     ""
                    );
                }
            }
            catch (Exception getmessageException)
            {
                ex = getmessageException;
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Set only by Init; GetHeaders reads it for every request.
        /// </summary>
        public static string ApiToken { get; private set; } = "";

        /// <summary>
        /// Id of the first active whatsapp2 channel found by InitDefaultWhatsappChannel, or empty
        /// when none was found; SendMessage falls back to it when no channel id is passed.
        /// </summary>
        public static string WhatsappChannelId { get; private set; } = "";
        //Каналы
        public static List<Integration.Wazzup24.Classes.ChannelInfo> Chanells { get; private set; } = new List<Integration.Wazzup24.Classes.ChannelInfo>();

        //Отправка сообщения
        public static string SendMessage(string phone, string username, string channelId, string text, out String resultString, out Exception ex)
        {

            // Posts a text message to phone through the given channel, or through the default
            // WhatsApp channel when channelId is empty, and returns the messageId of the last
            // message in the reply. On failure it returns an empty string with ex set.
            // resultString holds the raw body whenever a 200 or 201 arrived.
            string result = "";
            resultString = "";
            ex = null;
            try
            {
                #region Проверка канала по умолчанию
                if (string.IsNullOrEmpty(channelId))
                {
                    // With no default channel known yet, initialization is retried once here; if
                    // it still finds no active WhatsApp channel, the send stops with that init
                    // error.
                    if (string.IsNullOrEmpty(WhatsappChannelId))
                    {
                        Exception exception = null;
                        List<Integration.Wazzup24.Classes.ChannelInfo> channels;
                        //Попытка повторной инициализации для получения canelId по умолчанию
                        if (!InitDefaultWhatsappChannel(out channels, out exception))
                        {
                            if (exception == null)
                            {
                                throw new Exception("неизвестная ошибка инициализации канала WhatsApp по умолчанию");
                            }
                            else
                            {
                                throw new Exception($"не удалось проинициализировать канал по умолчанию: {exception.Message}");
                            }
                        }
                    }
                    channelId = WhatsappChannelId;
                }
                #endregion


                string commandApiSend = ApiUrl + "/messaging/post";
                if (string.IsNullOrEmpty(commandApiSend))
                {
                    throw new Exception("Не удалось получить адрес api метода Umnico");
                }
                // The channel must be in Chanells, which holds only channels that were active at
                // the last successful init; other ids fail here until channels are reloaded.
                var currentChanell = Chanells.FirstOrDefault(x => x.id == channelId);
                if (currentChanell == null)
                {
                    throw new Exception("Не удалось получить канал общения из коллекции каналов от Umnico");
                }

                // Escapes the text for a JSON string by hand; for example, a line break becomes
                // backslash n and a quote becomes backslash quote. Backslashes are escaped first,
                // because doing them after quotes would double the backslash added before each
                // quote, leaving the quote bare and ending the string early.
                text = text.Replace("\\", @"\\");
                text = text.Replace("\r", @"\r");
                text = text.Replace("\n", @"\n");
                text = text.Replace("\"", @"\""");

                // saId is written without quotes, so it becomes a JSON number when the channel id
                // is numeric; phone goes into destination as a quoted string.
                string body = "{\"message\": { \"text\": \"" + text + "\" },\"saId\": " + currentChanell.id + ",\"destination\": \"" + phone + "\"}";
                if (string.IsNullOrEmpty(body))
                {
                    throw new Exception("Не удалось сформировать json для отправки сообщения в Umnico");
                }

                SimpleRequest simpleRequest = new SimpleRequest(
                             commandApiSend
                           , HttpMetod.POST
                           , null
                           , 10000
                           , "application/json"
                           , GetHeaders()
                       );
                SimpleResponse response = simpleRequest.Execute(body);

                if (response != null && response.Response != null)
                {
                    // Both 200 and 201 count as success here, while the other calls in this class
                    // accept only 200.
                    if (response.Response.StatusCode == HttpStatusCode.OK ||
                        response.Response.StatusCode == HttpStatusCode.Created)
                    {
                        resultString = response.ResultHtml;
                        if (!string.IsNullOrEmpty(resultString))
                        {
                            try
                            {
                                var messages = JsonConvert.DeserializeObject(resultString, typeof(List<WebhookMessageInfo>)) as List<WebhookMessageInfo>;
                                if (messages != null)
                                {
                                    // The reply is a list of sent messages, and the id of the last
                                    // one is returned; an empty list makes Last throw, which the
                                    // catch below reports as a conversion error.
                                    result = messages.Last().messageId;
                                }
                                else
                                {
                                    ex = new Exception($"ошибка конвертации JSON ответа");
                                }
                            }
                            catch
                            {
                                ex = new Exception($"ошибка конвертации JSON ответа");
                            }
                        }
                        else
                        {
                            // A success status with an empty body still counts as a failure,
                            // because no message id can be returned.
                            ex = new Exception($"ответ не содержит результата: {simpleRequest.OriginalResponse}");
                        }
                    }
                    else
                    {
                        ex = new Exception($"ошибочный статус ответа: {response.Response.StatusCode}");
                    }
                }
                else
                {
                    ex = GetResponceException(simpleRequest);
                }
            }
            catch (Exception sendException)
            {
                ex = sendException;
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Shared GET helper: sends the request with the bearer header and deserializes a 200 body
        /// into T. It returns null with ex set on any other status, a JSON null body, a missing
        /// response or a thrown exception. The class constraint is what permits the as T cast and a
        /// null result.
        /// </summary>
        public static T SendGetRequest<T>(string apiUrl, out Exception ex) where T : class
        {
            ex = null;
            T result = null;
            try
            {
                SimpleRequest simpleRequest = new SimpleRequest(
                          apiUrl
                        , HttpMetod.GET
                        , null
                        , 10000
                        , "application/json"
                        , GetHeaders()
                    );

                SimpleResponse response = simpleRequest.Execute();
                if (response != null && response.Response != null)
                {
                    if (response.Response.StatusCode == HttpStatusCode.OK)
                    {
                        result = JsonConvert.DeserializeObject(response.ResultHtml, typeof(T)) as T;
                        if (result == null)
                        {
                            ex = new Exception($"ошибка конвертации JSON ответа");
                        }
                    }
                    else
                    {
                        ex = new Exception($"ошибочный статус ответа: {response.Response.StatusCode}");
                        result = null;
                    }
                }
                else
                {
                    ex = GetResponceException(simpleRequest);
                }
            }
            catch (Exception sendException)
            {
                ex = sendException;
                result = null;
            }
            return result;
        }
    }
}
