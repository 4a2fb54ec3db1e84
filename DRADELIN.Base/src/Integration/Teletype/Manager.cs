/*
 * Wraps the Teletype HTTP API as static calls that share cached state. Init stores the token that
 * SendMessage and InitDialog use later, and it also tries to load the channel list.
 * GetAvailableChannels fetches and caches the channels. InitDefaultChannel filters them to the
 * active ones and picks a default channel id by transport priority. Outgoing calls post hand-built
 * form bodies, return an id string and report failure through an out exception instead of
 * throwing. Incoming webhook text becomes a HookResult in ProcessMessage, and GetStatus maps the
 * numeric message status to ReadStatusTypes.
 */
using OBBELOR.Libs.SimpleHttp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using DRADELIN.Base.Chat;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Integration.Teletype.Models;
using DRADELIN.Base.Integration.Wazzup24.Classes;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Integration.Teletype
{
    public class Manager
    {
        /// <summary>
        /// Адрес API сервиса Teletype
        /// </summary>
        public static string ApiUrl = "https://api.teletype.app/public/api/v1";

        /// <summary>
        /// Holds the last channel list fetched. GetAvailableChannels stores the full list, and
        /// InitDefaultChannel then replaces it with only the active channels.
        /// </summary>
        public static List<ChannelInfo> Chanells { get; private set; } = new List<ChannelInfo>();

        /// <summary>
        /// Empty until InitDefaultChannel runs; after that it holds the chosen channel id, or null
        /// or empty when no active channel has one of the four known transports.
        /// </summary>
        public static string DefaultChannelId { get; private set; } = "";
        /// <summary>
        /// Set only by Init and read by SendMessage and InitDialog, so those calls need Init to
        /// have run first.
        /// </summary>
        public static string Token { get; private set; }

        /// <summary>
        /// If deserializing payloadString throws, the exception is handed back through the out
        /// parameter and the method still returns a result that keeps its Name, with Payload left
        /// unset.
        /// </summary>
        public static HookResult ProcessMessage(string name, string payloadString, out Exception exception)
        {
            exception = null;
            HookResult result = new HookResult();
            result.Name = name;

            try
            {
                result.Payload = payloadString.Deserialize<Payload>();
            }
            catch (Exception ex)
            {
                exception = ex;

            }

            return result;
        }

        /// <summary>
        /// Maps the message status code from the webhook: 10 gives Sent, 30 gives Delivered, and
        /// any other value, for example 20, gives None.
        /// </summary>
        public static ReadStatusTypes GetStatus(int code)
        {
            switch (code)
            {
                // отправлено
                case 10: return ReadStatusTypes.Sent;
                // доставлено
                case 30: return ReadStatusTypes.Delivered;
                default: return ReadStatusTypes.None;
            }
        }

        /// <summary>
        /// Channel-list errors are logged rather than thrown, and the token is stored afterwards
        /// either way, so later calls get a token even when the listing failed.
        /// </summary>
        public static void Init(string token)
        {
            Exception ex;
            ExceptionsEater.TryCallDefault(() =>
            {
                GetAvailableChannels(token);
            }, out ex);

            if (ex != null)
            {
                UserLogManager.Instance.AddErrorLog("Teletype инициализация списка каналов", ex);
            }

            Manager.Token = token;
        }

        /// <summary>
        /// Throws when the reply body is empty or reports zero channels. On success it caches the
        /// unfiltered list in Chanells and returns it, so a failed call leaves the previous cache
        /// in place.
        /// </summary>
        public static List<ChannelInfo> GetAvailableChannels(string token)
        {
            List<ChannelInfo> result = null;
            string url = ApiUrl + $"/channels?token={token}";

            var req = new SimpleRequest(url, HttpMetod.GET, null, 3000, "", null, "", "");

            var resp = req.Execute();

            if (!string.IsNullOrEmpty(resp?.ResultHtml))
            {

                var channels = JsonConvert.DeserializeObject<ChannelsResponse>(resp.ResultHtml);
                if (channels.data.totalItems == 0)
                    throw new Exception("нет доступных каналов teletype");
                result = channels.data.Channels;
            }
            else
            {
                throw new Exception("не удалось получить список каналов teletype\r\n" + req.OriginalResponse + "\r\n" + req.OriginalException + "\r\n" + req.OriginalError);
            }


            Chanells = result;
            return result;
        }

        /// <summary>
        /// Fetches channels with Config.Teletype_Key rather than Token and keeps only those
        /// GetChannelState reports as active. It picks the default by transport in this order:
        /// ChannelTypeWhatsApp, ChannelTypeWhatsAppBusiness, ChannelTypeAvito, ChannelTypeTelegram.
        /// For example, with only an active Avito channel and an active Telegram channel it chooses
        /// the Avito one. Returns true only when a default was found. The out list holds the
        /// unfiltered channels, and exceptions thrown by GetAvailableChannels are not caught here.
        /// </summary>
        public static bool InitDefaultChannel(out List<ChannelInfo> channels, out Exception ex)
        {
            ex = null;
            bool result = false;
            channels = GetAvailableChannels(Config.Teletype_Key);
            if (ex == null && channels != null)
            {
                Chanells = channels.Where(x => WazzupUtils.GetChannelState(x.state) == ChannelState.active).ToList();
                DefaultChannelId = Chanells.FirstOrDefault(x => x.transport == Settings.ChannelTypeWhatsApp)?.channelId;

                if (string.IsNullOrEmpty(DefaultChannelId))
                    DefaultChannelId = Chanells.FirstOrDefault(x => x.transport == Settings.ChannelTypeWhatsAppBusiness)?.channelId;

                if (string.IsNullOrEmpty(DefaultChannelId))
                    DefaultChannelId = Chanells.FirstOrDefault(x => x.transport == Settings.ChannelTypeAvito)?.channelId;
                
                if (string.IsNullOrEmpty(DefaultChannelId))
                    DefaultChannelId = Chanells.FirstOrDefault(x => x.transport == Settings.ChannelTypeTelegram)?.channelId;

                // None of the four transports matched an active channel, so the failure is
                // reported through ex and the method returns false.
                if(string.IsNullOrEmpty(DefaultChannelId))
                {
                    ex = new Exception("ни одного канала Teletype не зарегистрировано");
                }
                else
                {
                    result = true;
                }
            }
            else if (ex == null)
                ex = new Exception("неизвестная ошибка получения списка каналов");

            return result;
        }



        /// <summary>
        /// Returns the first message id from the reply, or an empty string on failure, with ex
        /// describing the cause. postedData is filled before sending, so the caller can log the
        /// body even when the request fails.
        /// </summary>
        public static string SendMessage(string dialogId, string text, out string resultString, out Exception ex, out string postedData)
        {
            string result = "";
            resultString = "";
            postedData = "";
            ex = null;
            try
            {
                string url = ApiUrl + $"/message/send?token={Token}";
                // Form-encoded body built by hand; the text is URL-escaped.
                string data = $"dialogId={dialogId}&text={WebUtility.UrlEncode(text)}";
                postedData = data;
                var req = new SimpleRequest(url, HttpMetod.POST, null, 10000, "", null, "", "");
                var resp = req.Execute(data);
                if (resp != null && resp.Response != null)
                {
                    // Only 200 and 201 count as success; any other status becomes an error naming
                    // that status.
                    if (resp.Response.StatusCode == HttpStatusCode.OK || resp.Response.StatusCode == HttpStatusCode.Created)
                    {
                        resultString = resp.ResultHtml;
                        if (!string.IsNullOrEmpty(resultString))
                        {
                            try
                            {
                                var sendMessageResponse = JsonConvert.DeserializeObject<SendMessageResponse>(resultString);
                                if (sendMessageResponse != null)
                                {
                                    // A non-empty errors list takes priority over data, and its
                                    // messages are joined, so errors "a" and "b" give a text
                                    // ending in "a, b".
                                    if (sendMessageResponse.errors != null && sendMessageResponse.errors.Any())
                                        ex = new Exception("в процессе отправки сообщения возникли ошибки: " + string.Join(", ", sendMessageResponse.errors.Select(x => x.message)));
                                    else
                                        result = sendMessageResponse.data.ids.FirstOrDefault();
                                }
                                else
                                {
                                    ex = new Exception("ошибка конвертации JSON ответа");
                                }
                            }
                            catch (Exception ex2)
                            {
                                ex = new Exception("ошибка конвертации JSON ответа");
                            }
                        }
                        else
                            ex = new Exception("ответ не содержит результата: " + req.OriginalResponse);
                    }
                    else
                        ex = new Exception("ошибочный статус ответа: " + resp.Response.StatusCode);
                }
                else
                    ex = new Exception(req.OriginalResponse);
            }
            catch (Exception ex1)
            {
                ex = ex1;
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Creates a dialog for the client phone on the given channel and returns its id, or an
        /// empty string with ex set on failure. Unlike SendMessage it does not check the HTTP
        /// status, so any non-empty reply body is parsed.
        /// </summary>
        public static string InitDialog(string channelId, string clientPhone, out string resultString, out Exception ex, out string postedData)
        {
            resultString = "";
            postedData = "";
            ex = null;
            string result = "";
            try
            {
                // Thrown here and caught by the outer catch, so a missing phone comes back through
                // ex without any request being sent.
                if (string.IsNullOrEmpty(clientPhone))
                    throw new Exception("не указан телефон клиента");

                string url = ApiUrl + $"/dialog/create?token={Token}";
                // The phone is URL-escaped so a leading + survives form decoding.
                string data = $"channelId={channelId}&clientPhone={WebUtility.UrlEncode(clientPhone)}";
                postedData = data;
                var req = new SimpleRequest(url, HttpMetod.POST, null, 10000, "", null, "", "");
                var resp = req.Execute(data);
                if (resp != null)
                {
                    resultString = resp.ResultHtml;
                    if (!string.IsNullOrEmpty(resultString))
                    {
                        try
                        {
                            var initDialogResponse = JsonConvert.DeserializeObject<InitDialogResponse>(resultString);
                            if (initDialogResponse != null)
                            {
                                if (initDialogResponse.errors != null && initDialogResponse.errors.Any())
                                    ex = new Exception("в процессе отправки сообщения возникли ошибки: " + string.Join(", ", initDialogResponse.errors.Select(x => x.message)));
                                else
                                    result = initDialogResponse.data.id;
                            }
                            else
                            {
                                ex = new Exception("ошибка конвертации JSON ответа");
                            }
                        }
                        catch (Exception ex2)
                        {
                            ex = new Exception("ошибка конвертации JSON ответа");
                        }
                    }
                    else
                        ex = new Exception("ответ не содержит результата: " + req.OriginalResponse);
                }
                else
                    ex = new Exception(req.OriginalResponse);
            }
            catch (Exception ex1)
            {
                ex = ex1;
                result = "";
            }
            return result;
        }


    }
}
