/*
 * Acts as a static client for the Wazzup24 HTTP API. It keeps process-wide state: the API key, the
 * cached active channels and the default WhatsApp channel id. Init stores the key and then loads
 * channels through InitDefaultChannel and GetChannels. SendMessage resolves a channel from that
 * cache, re-initialising when no default is known, then posts a JSON body and returns the
 * service's message id. Webhook bodies are parsed by Parse. The API version is re-read from Config
 * on every call and switches the URL path, the auth scheme and some payload fields. Most errors
 * come back through out Exception parameters rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Integration.Wazzup24.Classes;
using DRADELIN.Base.Integration.Wazzup24.Classes.v3;
using DRADELIN.Base.UserLogs;
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;

namespace DRADELIN.Base.Integration.Wazzup24
{
    //DRADELIN.Base.Integration.Wazzup24.Manager
    public class Manager
    {
        /// <summary>
        /// Адрес API сервиса (без версии); версия берется из Config.Wazzup24_ApiVersion
        /// </summary>
        public static string ApiUrl = "https://api.wazzup24.com";

        /// <summary>
        /// Process-wide settings shared by all callers; they are set by Init and InitDefaultChannel.
        /// </summary>
        public static string ApiKey { get; private set; } = "";

        //Канал WhatsApp по умолчанию
        public static string WazzupChannelId { get; private set; } = "";

        //Каналы
        public static List<ChannelInfo> Chanells { get; private set; } = new List<ChannelInfo>();

        /// <summary>
        /// This is re-evaluated on each access, so changing Config.Wazzup24_ApiVersion at runtime
        /// affects the next request. Any value other than "3", including empty, selects v2.
        /// </summary>
        protected static bool IsV3
        {
            get { return Config.Wazzup24_ApiVersion == "3"; }
        }

        /// <summary>
        /// TrimEnd stops a trailing slash on ApiUrl from doubling. For example, with v3 and method
        /// "channels" the result is ApiUrl + "/v3/channels".
        /// </summary>
        protected static string GetApiUrl(string method)
        {
            return ApiUrl.TrimEnd('/') + "/v" + (IsV3 ? "3" : "2") + "/" + method;
        }

        //Инициализация параметров работы и информации по каналу whatsapp
        public static void Init(string apiKey)
        {
            // The key is stored before the channel load so that GetHeaders, called inside
            // GetChannels, already sends the new key.
            ApiKey = apiKey;
            Exception ex = null;
            // Errors that InitDefaultChannel reports through its out parameter are dropped here.
            // The log entry below is written only when TryCallDefault hands back an exception in
            // ex.
            ExceptionsEater.TryCallDefault(() =>
            {
                List<ChannelInfo> channels;
                Exception initException;
                InitDefaultChannel(out channels, out initException);
            }, out ex);
            if (ex != null)
            {
                UserLogManager.Instance.AddErrorLog("Wazzup24 инициализация списка каналов", ex, "");
            }
        }

        /// <summary>
        /// Fetches channels and caches the active ones in Chanells, together with the first active
        /// whatsapp channel id. Returns true only when that id was found; otherwise ex explains why.
        /// </summary>
        public static bool InitDefaultChannel(out List<ChannelInfo> channels, out Exception ex)
        {
            ex = null;
            bool result = false;
            String rawResult = "";

            // On failure, ex from GetChannels passes through unchanged, and Chanells and
            // WazzupChannelId keep their previous values.
            channels = GetChannels(out rawResult, out ex);
            if (ex == null && channels != null)
            {
                // Chanells is replaced only after a successful fetch. Inactive channels are
                // filtered out, so SendMessage cannot select them.
                Chanells = channels.Where(x => x.ChannelState == ChannelState.active).ToList();
                // The first active WhatsApp channel in the service's order becomes the default. If
                // there is none, the default is cleared to "", but Chanells still holds the other
                // active channels, so explicit channel ids keep working.
                WazzupChannelId = Chanells.FirstOrDefault(x => x.transport == WazzupSettings.ChanellTransportWhatsApp)?.channelId ?? "";
                if (string.IsNullOrEmpty(WazzupChannelId))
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
                // This fallback ensures that whenever the method returns false, ex is non-null.
                ex = new Exception("неизвестная ошибка получения списка каналов");
            }
            return result;
        }

        //Получение списка каналов
        public static List<ChannelInfo> GetChannels(out String resultString, out Exception ex)
        {
            resultString = "";
            ex = null;
            List<ChannelInfo> result = null;
            try
            {
                // A new request is built per call, and its headers are taken at this moment, so
                // they reflect the current key and API version.
                SimpleRequest simpleRequest = new SimpleRequest(
                          GetApiUrl("channels")
                        , HttpMetod.GET
                        , null
                        , 10000
                        , "application/json"
                        , GetHeaders()
                    );

                SimpleResponse response = simpleRequest.Execute();
                // A missing response object means no HTTP answer was obtained. The reason is then
                // taken from the request's own OriginalResponse and OriginalError.
                if (response != null && response.Response != null)
                {
                    // The raw body is returned even for a non-OK status, so the caller can log
                    // what the service said.
                    resultString = response.ResultHtml;
                    if (response.Response.StatusCode == HttpStatusCode.OK)
                    {
                        // A literal JSON null body deserializes to null and is reported below. A
                        // body that is not a channel array throws and ends up in the catch.
                        result = JsonConvert.DeserializeObject(response.ResultHtml, typeof(List<ChannelInfo>)) as List<ChannelInfo>;
                        if (result == null)
                        {
                            ex = new Exception($"ошибка конвертации JSON ответа");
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
                // Exceptions from Execute and from deserialization both end here, as ex with a
                // null result.
                ex = sendException;
                result = null;
            }
            return result;
        }

        /// <summary>
        /// v2 authenticates with "Basic {key}", v3 with "Bearer {key}".
        /// </summary>
        protected static List<KeyValuePair<string, string>> GetHeaders()
        {
            // A new list is built on each call. For example, with key "abc" and v2 the header
            // value is "Basic abc".
            return new List<KeyValuePair<string, string>>()
            {
                 new KeyValuePair<string, string>("Authorization", (IsV3 ? "Bearer " : "Basic ") + ApiKey)
            };
        }

        /// <summary>
        /// Builds the most specific error it can: parsed service errors, then the raw response
        /// text, then the raw error text, then a generic message.
        /// </summary>
        protected static Exception GetResponceException(SimpleRequest request)
        {
            Exception result = null;
            // The body is tried as the service's error list first. A parse failure is ignored (its
            // ex is not used) and the raw text is used instead.
            if (!string.IsNullOrEmpty(request.OriginalResponse))
            {
                WazzupErrorList errors = null;
                Exception ex;
                ExceptionsEater.TryCallDefault(() =>
                {
                    errors = JsonConvert.DeserializeObject(request.OriginalResponse, typeof(WazzupErrorList)) as WazzupErrorList;
                }, out ex);
                // With two parsed errors the message is "оригинальная ошибка: " followed by their
                // ToString values joined by a comma.
                if (errors != null && errors.errors != null && errors.errors.Count > 0)
                {
                    result = new Exception("оригинальная ошибка: " + String.Join(",", errors.errors.Select(x => x.ToString())));
                }
                else
                {
                    result = new Exception("оригинальная ошибка: " + request.OriginalResponse);
                }
            }
            else if (!string.IsNullOrEmpty(request.OriginalError))
            {
                result = new Exception(request.OriginalError);
            }
            else
            {
                result = new Exception("неизвестная ошибка вызова Wazzup24");
            }
            return result;
        }

        /// <summary>
        /// Тип чата сообщения по транспорту канала
        /// </summary>
        protected static string GetChatType(ChannelInfo channel)
        {
            // Transports are compared in this order. Any transport not matched here, WhatsApp
            // included, gets the WhatsApp chat type.
            if (channel.transport == WazzupSettings.ChanellTransportTelegram)
            {
                return WazzupSettings.MessageChatTypeTelegram;
            }
            if (channel.transport == WazzupSettings.ChanellTransportWhatsAppBusiness)
            {
                return WazzupSettings.MessageChatTypeWhatsAppBusiness;
            }
            if (channel.transport == WazzupSettings.ChanellTransportAvito)
            {
                return WazzupSettings.MessageChatTypeAvito;
            }
            return WazzupSettings.MessageChatTypeWhatsApp;
        }

        //Отправка сообщения; возвращает id сообщения или "" (причина в ex)
        public static string SendMessage(string receiver, string username, string channelId, long employeeId, string text, out String resultString, out Exception ex, out string postedData)
        {
            string result = "";
            resultString = "";
            postedData = "";
            ex = null;
            try
            {
                #region Проверка канала по умолчанию
                // An empty channelId means the default channel is used. If no default is cached
                // yet, channel loading is retried once, and its failure is thrown so the outer
                // catch turns it into ex.
                if (string.IsNullOrEmpty(channelId))
                {
                    if (string.IsNullOrEmpty(WazzupChannelId))
                    {
                        Exception exception = null;
                        List<ChannelInfo> channels;
                        //Попытка повторной инициализации для получения channelId по умолчанию
                        if (!InitDefaultChannel(out channels, out exception))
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
                    // After a successful InitDefaultChannel, WazzupChannelId is non-empty here.
                    channelId = WazzupChannelId;
                }
                #endregion

                // Even an explicitly given channel id must be in the cached active list. If
                // channels were never loaded, Chanells is empty and every lookup fails.
                var currentChanell = Chanells.FirstOrDefault(x => x.channelId == channelId);
                if (currentChanell == null)
                {
                    throw new Exception("Не удалось получить канал общения из коллекции каналов от Wazzup24");
                }

                // The dictionary serializes to a flat JSON object. receiver is passed as chatId
                // unchanged.
                var message = new Dictionary<string, object>()
                {
                    { "channelId", currentChanell.channelId },
                    { "chatType", GetChatType(currentChanell) },
                    { "chatId", receiver },
                    { "text", text }
                };
                if (!string.IsNullOrEmpty(username))
                {
                    message.Add("username", username);
                }
                // crmUserId is sent only for v3 and only for positive ids, as a string; for
                // example, 42 becomes "42".
                if (IsV3 && employeeId > 0)
                {
                    message.Add("crmUserId", employeeId.ToString());
                }
                string body = JsonConvert.SerializeObject(message);
                // The body is exposed before sending, so the caller sees what was posted even when
                // the request fails.
                postedData = body;

                SimpleRequest simpleRequest = new SimpleRequest(
                             GetApiUrl(IsV3 ? "message" : "send_message")
                           , HttpMetod.POST
                           , null
                           , 10000
                           , "application/json"
                           , GetHeaders()
                       );
                SimpleResponse response = simpleRequest.Execute(body);

                if (response != null && response.Response != null)
                {
                    // Both 200 and 201 count as success.
                    if (response.Response.StatusCode == HttpStatusCode.OK ||
                        response.Response.StatusCode == HttpStatusCode.Created)
                    {
                        resultString = response.ResultHtml;
                        if (!string.IsNullOrEmpty(resultString))
                        {
                            try
                            {
                                // result takes whatever messageId holds in the parsed reply.
                                var sendResult = JsonConvert.DeserializeObject(resultString, typeof(SendMessageResult)) as SendMessageResult;
                                if (sendResult != null)
                                {
                                    result = sendResult.messageId;
                                }
                                else
                                {
                                    ex = new Exception($"ошибка конвертации JSON ответа");
                                }
                            }
                            catch
                            {
                                // The parse failure detail is not kept, but resultString still
                                // holds the raw body for diagnosis.
                                ex = new Exception($"ошибка конвертации JSON ответа");
                            }
                        }
                        else
                        {
                            ex = new Exception($"ответ не содержит результата: {simpleRequest.OriginalResponse}");
                        }
                    }
                    else
                    {
                        // On an error status the body is still returned so the service's
                        // explanation is not lost.
                        resultString = response.ResultHtml;
                        ex = new Exception($"ошибочный статус ответа: {response.Response.StatusCode}");
                    }
                }
                else
                {
                    // With no response object, the request's raw text becomes resultString and
                    // GetResponceException builds the reason.
                    resultString = simpleRequest.OriginalResponse;
                    ex = GetResponceException(simpleRequest);
                }
            }
            catch (Exception sendException)
            {
                // This also catches the exceptions thrown above during channel resolution, so
                // SendMessage reports every failure through ex and returns "".
                ex = sendException;
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Parses a webhook body of API v2 (messages and statuses in one list type). Empty input
        /// gives an empty result, not null.
        /// </summary>
        public static HookMessagesResult ProcessMessages(string inputData, out Exception ex)
        {
            return Parse<HookMessagesResult>(inputData, out ex);
        }

        /// <summary>
        /// Parses a webhook body of API v3.
        /// </summary>
        public static HookMessagesResultV3 ProcessMessagesV3(string inputData, out Exception ex)
        {
            return Parse<HookMessagesResultV3>(inputData, out ex);
        }

        /// <summary>
        /// Empty input yields a new T with ex null. Invalid JSON yields null with the parser's
        /// exception. A JSON null yields null with a message naming the type.
        /// </summary>
        private static T Parse<T>(string inputData, out Exception ex) where T : class, new()
        {
            ex = null;
            if (string.IsNullOrEmpty(inputData))
            {
                // The new() constraint makes this possible, so callers never get null for an empty
                // webhook body.
                return new T();
            }
            T result = null;
            try
            {
                result = JsonConvert.DeserializeObject(inputData, typeof(T)) as T;
                if (result == null)
                {
                    ex = new Exception("ошибка преобразования JSON к типу " + typeof(T).Name);
                }
            }
            catch (Exception getmessageException)
            {
                ex = getmessageException;
                result = null;
            }
            return result;
        }
    }
}
