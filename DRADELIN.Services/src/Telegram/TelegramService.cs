using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBBELOR.Libs.SimpleHttp;

namespace DRADELIN.Services.Telegram
{
    /// <summary>
    /// Sends notices to one chat through a Telegram bot (Bot API method sendMessage). The callers
    /// build it from their settings (bot name, bot key, chat id) and check IsSettingsValid first;
    /// a failed send throws, with the exchange left in the out parameters.
    /// </summary>
    public class TelegramService
    {
        /// <summary>
        /// Address of the Bot API; a setting, so that a run can point it at another host.
        /// </summary>
        public static string ApiUrl = "https://api.telegram.org/";

        private readonly string BotKey;
        private readonly string ChatId;

        /// <param name="botName">the bot's name as the settings keep it; the Bot API needs only its key</param>
        public TelegramService(string botName, string botKey, string chatId)
        {
            BotKey = botKey ?? "";
            ChatId = chatId ?? "";
        }

        /// <summary>
        /// A message can be sent only with a bot key and a chat.
        /// </summary>
        public bool IsSettingsValid => !string.IsNullOrEmpty(BotKey) && !string.IsNullOrEmpty(ChatId);

        /// <summary>
        /// Sends text to the chat. originalRequest is the body sent (the key travels only in the
        /// address), originalResponse the service's answer, originalError the transport error.
        /// </summary>
        public void SendMessage(string text, out string originalRequest, out string originalResponse, out string originalError)
        {
            var url = ApiUrl.TrimEnd('/') + "/bot" + BotKey + "/sendMessage";
            originalRequest = JsonConvert.SerializeObject(new { chat_id = ChatId, text = text });

            var request = new SimpleRequest(url, HttpMetod.JsonPost, null, 30000);
            var response = request.Execute(originalRequest);
            originalResponse = response != null ? response.ResultHtml : request.OriginalResponse;
            originalError = request.OriginalError ?? "";

            // The service answers {"ok":true,...} or {"ok":false,"description":...}.
            JObject answer = null;
            try
            {
                answer = string.IsNullOrEmpty(originalResponse) ? null : JObject.Parse(originalResponse);
            }
            catch (JsonException)
            {
            }

            if (answer?["ok"]?.Type == JTokenType.Boolean && (bool)answer["ok"])
                return;

            throw new Exception("Ошибка отправки сообщения в Telegram: "
                + ((string)answer?["description"] ?? (string.IsNullOrEmpty(originalError) ? "ответ сервиса не получен" : originalError)));
        }
    }
}
