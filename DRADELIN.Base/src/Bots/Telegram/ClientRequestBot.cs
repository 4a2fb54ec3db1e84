/*
 * Runs a Telegram bot as one process-wide instance that polls for updates and leads each chat
 * through a short dialogue keyed by chat id. The first message in a chat prompts for a name, and
 * the next one is stored as that name. Later messages are checked as phone numbers, and a valid
 * number files a request and clears the chat's state, so the next message starts over. Creating an
 * instance with a new token stops the old poller before the new one starts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot;
using Telegram.Bot.Types;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Bots.Telegram
{
    /// <summary>
    /// The Telegram bot through which clients leave a request (the RequestsBot_* settings): it asks
    /// the client's name, then the phone, and adds the request to the branch and deal type the
    /// settings name.
    /// </summary>
    public class ClientRequestBot : TelegramBotCore
    {
        private static ClientRequestBot _instance;
        private readonly TelegramBotClient _client;
        private readonly string _token;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        // Chat id -> the name the client gave; null while the name is awaited.
        private readonly Dictionary<long, string> _names = new Dictionary<long, string>();

        private ClientRequestBot(string token)
        {
            _token = token;
            _client = new TelegramBotClient(token);
        }

        public static ClientRequestBot GetInstance()
        {
            return _instance;
        }

        public static ClientRequestBot CreateInstance(string token)
        {
            // The same token returns the running instance, so calling this again does not start a
            // second poller.
            if (_instance == null || _instance._token != token)
            {
                _instance?.StopListen();
                _instance = new ClientRequestBot(token);
                _instance.Listen();
            }
            return _instance;
        }

        public override async void Listen()
        {
            int lastUpdateId = 0;
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    // The offset lastUpdateId + 1 confirms the updates already seen to Telegram,
                    // so each update is handled once.
                    foreach (var update in await _client.GetUpdatesAsync(lastUpdateId + 1, 0, 0, null, default(CancellationToken)))
                    {
                        lastUpdateId = update.Id;
                        if (update.Message != null)
                            await SendMessage(update.Message);
                    }
                }
                catch (Exception exp)
                {
                    // A failure in polling or in answering is logged, and the loop carries on
                    // after the one-second pause.
                    UserLogManager.Instance.AddErrorLog("ClientRequestBot:ListenPolling", exp);
                }
                await Task.Delay(1000);
            }
        }

        public override void StopListen()
        {
            _cts.Cancel();
        }

        protected override async Task SendMessage(Message msg)
        {
            string answer;
            // Example: any first message creates the entry with null and asks for the name, the
            // second message is stored as the name, and the third is checked as a phone number.
            if (!_names.ContainsKey(msg.Chat.Id))
            {
                _names[msg.Chat.Id] = null;
                answer = "Введите ваше ФИО";
            }
            else if (_names[msg.Chat.Id] == null)
            {
                _names[msg.Chat.Id] = msg.Text;
                answer = "Введите номер телефона";
            }
            else
            {
                // ClearPhone is called here only for its isCorrect flag; the request gets the text
                // exactly as typed.
                CommonTools.ClearPhone(msg.Text, "7", 11, out bool isCorrect);
                // A wrong number keeps the stored name, so the client can simply send the phone
                // again.
                if (isCorrect)
                {
                    answer = AddRequest(_names[msg.Chat.Id], msg.Text);
                    _names.Remove(msg.Chat.Id);
                }
                else
                    answer = "Введен неправильный номер";
            }
            await _client.SendTextMessageAsync(msg.Chat.Id, answer);
        }

        private static string AddRequest(string clientName, string phone)
        {
            // Branch and deal type are read from RequestsConfig on each call, so a settings change
            // applies to the next request.
            var newRequest = new WebHelpers.Requests.InputRequest
            {
                ClientName = clientName,
                ClientPhone = phone,
                FilialId = CommonTools.GetLong(RequestsConfig.Instance.RequestsBot_Filial, true),
                DealTypeId = (int)CommonTools.GetLong(RequestsConfig.Instance.RequestsBot_DealType, true),
                Utm_source = "Telegram Bot"
            };
            Requests.Request request = null;
            string addError = null;
            // Any exception from AddRequest is captured in ex rather than thrown, so the three
            // signs of failure (exception, null request, error text) are checked together below.
            DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
            {
                request = WebHelpers.Requests.Methods.AddRequest(newRequest, "", DRADELIN.Base.Common.BaseObjects.ObjectCreationMethods.FromApi, null, out addError);
            }, out Exception ex);
            if (ex != null || request == null || !string.IsNullOrEmpty(addError))
            {
                UserLogManager.Instance.AddErrorLog("ClientRequestBot", ex ?? new Exception(addError), Newtonsoft.Json.JsonConvert.SerializeObject(newRequest));
                return "Не удалось создать заявку.";
            }
            return $"Заявка отправлена, номер заявки: {request.RequestStringNumber}";
        }
    }
}
