/*
 * Runs a Telegram bot for partners: one shared instance polls Telegram for updates, keeps per-chat
 * dialog state in BotDialogCache, and routes each message depending on whether the sender resolves
 * to a partner user. CreateInstance builds the instance and starts ListenPolling, and
 * ListenPolling feeds MessageHandler; Listen instead wires client events to OnMessageHandler,
 * which applies the same routing. Authorized partners reach SendMessage, which either continues a
 * pending add-request or request-status dialog through CheckStartDialog or runs a menu command.
 * Unknown users can go through RegisterDialog, which sends the registration request as an SMS.
 * Each dialog step is found by comparing LastBotMessage with the exact prompt text sent before, so
 * a prompt and its check must change together, and GetButtons builds the reply keyboard for each
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot;
using Telegram.Bot.Args;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using Telegram.Bot.Types.ReplyMarkups;
using DRADELIN.Base.Bots.Telegram.Common;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Bots.Telegram
{
    public class TelegramBot : TelegramBotCore
    {
        private TelegramBotClient _client;
        /// <summary>
        /// Static and shared by all instances; CreateInstance compares a new token with it to
        /// decide whether to build a new bot.
        /// </summary>
        public static string Token { get; protected set; } = "";
        /// <summary>
        /// The single instance handed out by GetInstance and CreateInstance; it stays null until
        /// CreateInstance runs.
        /// </summary>
        private static TelegramBot _instance = null;
        /// <summary>
        /// Per-chat state indexed by chat ID: the resolved user, the last prompt and message type,
        /// registration answers and the request being built.
        /// </summary>
        public BotDialogCache BotDialogCache = new BotDialogCache();
        /// <summary>
        /// Created only in CreateInstance, so StopListen and ListenPolling need an instance made
        /// there.
        /// </summary>
        private CancellationTokenSource Cts;
        /// <summary>
        /// Private, so instances come only from CreateInstance; it also overwrites the static
        /// Token.
        /// </summary>
        private TelegramBot(string token)
        {
            Token = token;
            _client = new TelegramBotClient(Token);
        }
        /// <summary>
        /// Starts the client's own receiving on a worker task, then attaches OnMessageHandler so
        /// messages arriving as events go through the same routing as polled ones.
        /// </summary>
        public override async void Listen()
        {
            await Task.Run(() =>
            {
                _client.StartReceiving();
            });
            _client.OnMessage += OnMessageHandler;
        }

        /// <summary>
        /// ListenPolling checks the token only at the top of each loop, so stopping takes effect
        /// after the current batch and its one-second pause; the getUpdates call itself gets a
        /// default token and is not interrupted.
        /// </summary>
        public override void StopListen()
        {
            Cts.Cancel();
        }

        public static TelegramBot GetInstance()
        {
            return _instance;
        }
        public async void ListenPolling()
        {
            // Highest update ID handled so far; 0 at start, so the first request asks from offset
            // 1.
            int lastUpdateId = 0;
            while (!Cts.IsCancellationRequested)
            {
                try
                {
                    // Passing lastUpdateId + 1 as offset makes Telegram drop updates already seen;
                    // for example, after update 41 is handled the next call asks from 42.
                    var updates = await _client.GetUpdatesAsync(lastUpdateId + 1, 0, 0, null, default(CancellationToken)); // отправка запроса getUpdates

                    foreach (var update in updates)
                    {
                        // Recorded before handling, so a message whose handler throws is not
                        // fetched again, while later updates of the same batch, not yet recorded,
                        // come back on the next poll.
                        lastUpdateId = update.Id; // регистрация последнего обработанного апдейта

                        // Updates without a message are acknowledged through the offset and
                        // otherwise ignored.
                        if (update.Message != null)
                        {
                            await MessageHandler(update.Message); // обработка сообщения
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Errors are logged and the loop goes on to the next poll.
                    UserLogManager.Instance.AddErrorLog("ClientRequestBot:ListenPolling", exp);
                }
                // Blocks the polling thread for one second between getUpdates calls.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// A new bot is built when none exists, its client is null or the token differs from the
        /// stored one; with the same token the existing instance is returned unchanged.
        /// </summary>
        public static TelegramBot CreateInstance(string token)
        {
            if (_instance == null || _instance._client == null || token != TelegramBot.Token)
            {
                TelegramBot.Token = token;
                _instance = new TelegramBot(token);
                // Must be set before ListenPolling, which reads Cts as soon as it starts.
                _instance.Cts = new CancellationTokenSource();
                // Not awaited: the loop runs on in the background and CreateInstance returns once
                // it reaches its first await.
                _instance.ListenPolling();
            }
            return GetInstance();
        }
        /// <summary>
        /// Resolves the chat's user, then picks one of four outcomes: report a lookup error, serve
        /// a partner, continue registration, or refuse as unauthorized.
        /// </summary>
        protected async Task MessageHandler(Message message)
        {
            string error = null;
            // For a known chat the user is looked up again only while still null, so an
            // unauthorized chat is rechecked on every message, for example when it finally shares
            // its contact.
            if (BotDialogCache.ContainsKey(message.Chat.Id))
            {
                if (BotDialogCache[message.Chat.Id].user == null)
                {
                    BotDialogCache[message.Chat.Id].ChatID = message.Chat.Id;
                    // GetUser returns null unless the message carries the sender's own contact, so
                    // plain text never authorizes a chat.
                    BotDialogCache[message.Chat.Id].user = GetUser(message, out error);
                }
            }
            else
            {
                BotDialogCache[message.Chat.Id] = new BotDialogCacheObject
                {
                    ChatID = message.Chat.Id,
                    user = GetUser(message, out error)
                };
            }
            // error is non-empty only when the database lookup threw an exception.
            if (!string.IsNullOrEmpty(error))
            {
                await _client.SendTextMessageAsync(message.Chat.Id, "Операция отменена, не удалось получить пользователя из базы данных:\r\n" + error, replyMarkup: GetButtons(true));
            }
            else if (BotDialogCache[message.Chat.Id].user != null && BotDialogCache[message.Chat.Id].user.ID > 0 && BotDialogCache[message.Chat.Id].UserIsPartner && !BotDialogCache[message.Chat.Id].UserIsBlock && !BotDialogCache[message.Chat.Id].RegistrationSequence)
            {
                // Reached only for a found user with ID above 0 who is a partner, is not blocked
                // and is not in the middle of registration.
                await SendMessage(message);
            }
            else if (message.Text == MessagesTypes.Register.ToBaseViewRepresentation() || BotDialogCache[message.Chat.Id].RegistrationSequence)
            {
                // This branch is entered by the Register button or while RegistrationSequence is
                // still set; the cancel text here only replies with a keyboard that offers
                // Register again.
                if (message.Text == MessagesTypes.RejectOperation.ToBaseViewRepresentation())
                {
                    await _client.SendTextMessageAsync(message.Chat.Id, "Подача заявки на регистрацию отменена.", replyMarkup: GetButtons(false, false, true));
                }
                else
                {
                    // Set before RegisterDialog so that every following message, whatever its
                    // text, comes back to this branch until RegisterDialog clears the flag.
                    BotDialogCache[message.Chat.Id].RegistrationSequence = true;
                    await RegisterDialog(message);
                }
            }
            else
            {
                // After a registration request was sent the keyboard leaves out the Register
                // button; otherwise it offers it.
                var requestSent = BotDialogCache[message.Chat.Id].RegistrationRequestSended;
                await _client.SendTextMessageAsync(message.Chat.Id, "Пользователь не авторизован.", replyMarkup: requestSent ? GetButtons(false, false, false) : GetButtons(false, false, true));
                // Dropping the entry makes the next message from this chat start with a fresh
                // entry and a new user lookup, so the flag read above affects only this reply.
                BotDialogCache.Remove(message.Chat.Id);
            }
        }
        /// <summary>
        /// Event-driven counterpart of MessageHandler with the same routing, used when Listen is
        /// active; the two copies must be changed together.
        /// </summary>
        protected override async void OnMessageHandler(object sender, MessageEventArgs e)
        {
            // Lets the base class see the event before routing.
            base.OnMessageHandler(sender, e);
            var msg = e.Message;
            string error = null;
            if (BotDialogCache.ContainsKey(msg.Chat.Id))
            {
                if (BotDialogCache[msg.Chat.Id].user == null)
                {
                    BotDialogCache[msg.Chat.Id].ChatID = msg.Chat.Id;
                    BotDialogCache[msg.Chat.Id].user = GetUser(msg, out error);
                }
            }
            else
            {
                BotDialogCache[msg.Chat.Id] = new BotDialogCacheObject
                {
                    ChatID = msg.Chat.Id,
                    user = GetUser(msg, out error)
                };
            }
            if (!string.IsNullOrEmpty(error))
            {
                await _client.SendTextMessageAsync(msg.Chat.Id, "Операция отменена, не удалось получить пользователя из базы данных:\r\n" + error, replyMarkup: GetButtons(true));
            }
            else if (BotDialogCache[msg.Chat.Id].user != null && BotDialogCache[msg.Chat.Id].user.ID > 0 && BotDialogCache[msg.Chat.Id].UserIsPartner && !BotDialogCache[msg.Chat.Id].UserIsBlock && !BotDialogCache[msg.Chat.Id].RegistrationSequence)
            {
                await SendMessage(msg);
            }
            else if (msg.Text == MessagesTypes.Register.ToBaseViewRepresentation() || BotDialogCache[msg.Chat.Id].RegistrationSequence)
            {
                if (msg.Text == MessagesTypes.RejectOperation.ToBaseViewRepresentation())
                {
                    await _client.SendTextMessageAsync(msg.Chat.Id, "Подача заявки на регистрацию отменена.", replyMarkup: GetButtons(false, false, true));
                }
                else
                {
                    BotDialogCache[msg.Chat.Id].RegistrationSequence = true;
                    await RegisterDialog(msg);
                }
            }
            else
            {
                // isAuthorized holds RegistrationRequestSended and chooses the keyboard as in
                // MessageHandler.
                var isAuthorized = BotDialogCache[msg.Chat.Id].RegistrationRequestSended;
                await _client.SendTextMessageAsync(msg.Chat.Id, "Пользователь не авторизован.", replyMarkup: isAuthorized ? GetButtons(false, false, false) : GetButtons(false, false, true));
                BotDialogCache.Remove(msg.Chat.Id);
            }
        }

        /// <summary>
        /// Handles messages from authorized partners: cancel first, then a pending dialog step,
        /// then the menu commands.
        /// </summary>
        protected override async Task SendMessage(Message msg)
        {
            // Checked before CheckStartDialog so cancel interrupts a dialog in progress by moving
            // LastMessageType to RejectOperation, which CheckStartDialog ignores.
            if (msg.Text == MessagesTypes.RejectOperation.ToBaseViewRepresentation())
            {
                await _client.SendTextMessageAsync(msg.Chat.Id, "Операция отменена", replyMarkup: GetButtons(true));
                if (BotDialogCache.ContainsKey(msg.Chat.Id))
                {
                    BotDialogCache[msg.Chat.Id].LastBotMessage = "";
                    BotDialogCache[msg.Chat.Id].LastMessageType = MessagesTypes.RejectOperation;
                }
                return;
            }
            else
            {
                // true means the text was consumed as an answer to a pending dialog prompt, so it
                // is not also treated as a menu command.
                if (!await CheckStartDialog(msg))
                {
                    var pingStr = MessagesTypes.Ping.ToBaseViewRepresentation();
                    // Cases compare against literal captions while GetButtons labels buttons
                    // through ToBaseViewRepresentation, so a button works only while both texts
                    // agree.
                    switch (msg.Text)
                    {
                        case "Пинг сервиса":
                            {
                                await _client.SendTextMessageAsync(msg.Chat.Id, "OK");
                                break;
                            }
                        case "Добавить заявку":
                            {
                                if (BotDialogCache.ContainsKey(msg.Chat.Id))
                                {
                                    // Recording the type makes CheckStartDialog send the next
                                    // messages into AddRequestDialog.
                                    BotDialogCache[msg.Chat.Id].LastUserMessage = MessagesTypes.AddRequest.ToBaseViewRepresentation();
                                    BotDialogCache[msg.Chat.Id].LastMessageType = MessagesTypes.AddRequest;
                                }
                                await AddRequestDialog(msg);
                                break;
                            }
                        case "Статус заявки":
                            {
                                if (BotDialogCache.ContainsKey(msg.Chat.Id))
                                {
                                    // Recording the type makes CheckStartDialog send the next
                                    // message into RequestStatusDialog.
                                    BotDialogCache[msg.Chat.Id].LastUserMessage = MessagesTypes.RequestStatus.ToBaseViewRepresentation();
                                    BotDialogCache[msg.Chat.Id].LastMessageType = MessagesTypes.RequestStatus;
                                }
                                await RequestStatusDialog(msg);
                                break;
                            }
                        case "Список заявок":
                            {
                                // Runs at once with no dialog state, so the next message is
                                // handled as a fresh command.
                                await GetRequests(msg);
                                break;
                            }
                        case "Отмена операции":
                            {
                                // Same reset as the cancel check at the top of this method.
                                await _client.SendTextMessageAsync(msg.Chat.Id, "Операция отменена", replyMarkup: GetButtons(true));
                                if (BotDialogCache.ContainsKey(msg.Chat.Id))
                                {
                                    BotDialogCache[msg.Chat.Id].LastBotMessage = "";
                                    BotDialogCache[msg.Chat.Id].LastMessageType = MessagesTypes.RejectOperation;
                                }
                                return;
                            }
                        case "Выход":
                            {
                                // The flag is cleared and read back, so requestSent is false and
                                // the keyboard always offers Register; after removal the partner
                                // must share the contact again to be recognized.
                                BotDialogCache[msg.Chat.Id].RegistrationRequestSended = false;
                                var requestSent = BotDialogCache[msg.Chat.Id].RegistrationRequestSended;
                                await _client.SendTextMessageAsync(msg.Chat.Id, "Пользователь не авторизован.", replyMarkup: requestSent ? GetButtons(false, false, false) : GetButtons(false, false, true));
                                BotDialogCache.Remove(msg.Chat.Id);
                                break;
                            }
                        default:
                            {
                                // Any other text shows the partner menu again.
                                await _client.SendTextMessageAsync(msg.Chat.Id, "Что сделать?", replyMarkup: GetButtons(true));
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Routes by the type stored when a dialog started: AddRequest and RequestStatus continue
        /// their dialogs and return true; Blank, RejectOperation and any other type return false.
        /// </summary>
        private async Task<bool> CheckStartDialog(Message msg)
        {
            var start = false;
            // Indexes the cache without a check; SendMessage is reached only after the handlers
            // have created this chat's entry.
            switch (BotDialogCache[msg.Chat.Id].LastMessageType)
            {
                case MessagesTypes.AddRequest:
                    {
                        await AddRequestDialog(msg);
                        start = true;
                        break;
                    }
                case MessagesTypes.RequestStatus:
                    {
                        await RequestStatusDialog(msg);
                        start = true;
                        break;
                    }
            }
            return start;
        }
        /// <summary>
        /// Step machine for a new loan request: client name, then phone, then amount, after which
        /// the request is created; returns true only once creation has been attempted.
        /// </summary>
        private async Task<bool> AddRequestDialog(Message msg)
        {
            bool finished = false;
            if (BotDialogCache.ContainsKey(msg.Chat.Id))
            {
                string result = "";
                // The button text starts or restarts the dialog and clears the previous answer.
                if (msg.Text == MessagesTypes.AddRequest.ToBaseViewRepresentation())
                {
                    result = "Введите ФИО клиента";
                    BotDialogCache[msg.Chat.Id].LastBotMessage = result;
                    BotDialogCache[msg.Chat.Id].LastUserMessage = "";
                }
                else if (BotDialogCache[msg.Chat.Id].LastBotMessage == "Введите ФИО клиента")
                {
                    // Branch and service codes come from configuration at the name step; if either
                    // is 0 or below, the error text is sent and the prompt stays, so the next
                    // message is taken as the name again.
                    var filialId = DRADELIN.Base.Utils.CommonTools.GetLong(DRADELIN.Base.Modules.Configs.Requests.RequestsConfig.Instance.TelegramBot_Filial, true);
                    var dealTypeId = DRADELIN.Base.Utils.CommonTools.GetLong(DRADELIN.Base.Modules.Configs.Requests.RequestsConfig.Instance.TelegramBot_DealType, true);
                    string err = string.Empty;

                    if (filialId <= 0) 
                        err += "Не удалось получить код филиала.\r\n";
                    if (dealTypeId <= 0)
                        err += "Не удалось получить код услуги.";

                    if (string.IsNullOrEmpty(err))
                    {
                        var reqFactory = new Requests.RequestItemsFactory();
                        // A new input request per dialog; the phone and amount steps fill in the
                        // same object.
                        BotDialogCache[msg.Chat.Id].NewRequest = new DRADELIN.Base.WebHelpers.Requests.InputRequest();
                        BotDialogCache[msg.Chat.Id].NewRequest.ClientName = msg.Text;
                        BotDialogCache[msg.Chat.Id].NewRequest.FilialId = filialId;
                        BotDialogCache[msg.Chat.Id].NewRequest.DealTypeId = (int)dealTypeId;
                        // The partner's ID is sent as the partner code and the partner's FIO as
                        // the source; both become null when no user is cached.
                        BotDialogCache[msg.Chat.Id].NewRequest.PartnerCode = BotDialogCache[msg.Chat.Id].user?.ID.ToString();
                        BotDialogCache[msg.Chat.Id].NewRequest.Source = BotDialogCache[msg.Chat.Id].user?.FIO;
                        BotDialogCache[msg.Chat.Id].NewRequest.Utm_source = "Telegram Bot";
                        result = "Введите номер тел. клиента";
                        BotDialogCache[msg.Chat.Id].LastBotMessage = result;

                    }
                    else
                    {
                        result = err;
                    }
                }
                else if (BotDialogCache[msg.Chat.Id].LastBotMessage == "Введите номер тел. клиента")
                {
                    bool isCorrect;
                    // The cleaned number only decides validity; ClientPhone is stored as the user
                    // typed it.
                    var phone = DRADELIN.Base.Utils.CommonTools.ClearPhone(msg.Text, "7", 11, out isCorrect);
                    if (isCorrect)
                    {
                        BotDialogCache[msg.Chat.Id].NewRequest.ClientPhone = msg.Text;

                        result = "Введите желаемую сумму займа";
                        BotDialogCache[msg.Chat.Id].LastBotMessage = result;

                    }
                    else
                    {
                        // The prompt is left unchanged, so the next message is checked as a phone
                        // number again.
                        result = "Введен неправильный номер";
                    }
                }
                else if (BotDialogCache[msg.Chat.Id].LastBotMessage == "Введите желаемую сумму займа")
                {
                    // An amount of 0 or below is rejected and the amount prompt stays, so the user
                    // can try again.
                    var summ = DRADELIN.Base.Utils.CommonTools.GetLong(msg.Text, true);
                    if (summ <= 0)
                    {
                        result = "Введена некорректная сумма займа";
                    }
                    else
                    {
                        // The amount travels as an extra field with key client-summ rather than a
                        // dedicated property.
                        BotDialogCache[msg.Chat.Id].NewRequest.Fields.Add(new KeyValuePair<string, object>("client-summ", summ));

                        Requests.Request request = null;
                        Exception ex = null;
                        // Failures surface either as ex or as a null request, and both lead to the
                        // error reply below.
                        DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
                        {
                            string addError;
                            request = DRADELIN.Base.WebHelpers.Requests.Methods.AddRequest(BotDialogCache[msg.Chat.Id].NewRequest, "", DRADELIN.Base.Common.BaseObjects.ObjectCreationMethods.FromApi, null, out addError);
                            if (!string.IsNullOrEmpty(addError))
                            {
                                ex = new Exception(addError);
                            }
                        }, out ex);

                        if (ex != null || request == null)
                        {
                            result = "Не удалось создать заявку.\r\n" + ex?.Message;
                            // Logs the error with the whole input request serialized to JSON, so
                            // the rejected data can be inspected.
                            DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("Telegram.Bot", ex, Newtonsoft.Json.JsonConvert.SerializeObject(BotDialogCache[msg.Chat.Id].NewRequest));
                        }
                        else
                        {
                            result = $"Заявка отправлена, номер заявки: {request.RequestStringNumber}";
                        }

                        // State is reset after success and failure alike, so a failed creation
                        // ends the dialog and needs a fresh start from the menu.
                        BotDialogCache[msg.Chat.Id].LastBotMessage = "";
                        BotDialogCache[msg.Chat.Id].LastMessageType = MessagesTypes.Blank;
                        finished = true;
                    }
                }

                // Blank means the dialog has ended and the partner menu is shown; otherwise the
                // keyboard holds only the cancel button.
                if (BotDialogCache[msg.Chat.Id].LastMessageType == MessagesTypes.Blank)
                {
                    await _client.SendTextMessageAsync(msg.Chat.Id, result, replyMarkup: GetButtons(true));
                }
                else
                {
                    await _client.SendTextMessageAsync(msg.Chat.Id, result, replyMarkup: GetButtons(true, true));
                }
            }
            return finished;
        }
        /// <summary>
        /// Two-step dialog: ask for a request number, then answer with that request's details;
        /// returns true once an answer has been given.
        /// </summary>
        private async Task<bool> RequestStatusDialog(Message msg)
        {
            bool finished = false;
            if (BotDialogCache.ContainsKey(msg.Chat.Id))
            {
                string result = "";
                if (msg.Text == MessagesTypes.RequestStatus.ToBaseViewRepresentation())
                {
                    result = "Введите номер заявки";
                    BotDialogCache[msg.Chat.Id].LastBotMessage = result;
                    BotDialogCache[msg.Chat.Id].LastUserMessage = "";
                }
                else if (BotDialogCache[msg.Chat.Id].LastBotMessage == "Введите номер заявки")
                {
                    Requests.Request request = null;
                    DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
                    {
                        // A number of 0 throws, and its message is shown to the user with the
                        // failure text.
                        var requestNumber = DRADELIN.Base.Utils.CommonTools.GetLong(msg.Text, true);
                        if (requestNumber != 0)
                        {
                            request = new Requests.RequestItemsFactory().GetById(requestNumber);
                            // партнеру показываются только его заявки
                            if (request != null && request.PartnerId != BotDialogCache[msg.Chat.Id].user.ID)
                                request = null;
                        }
                        else
                        {
                            throw new Exception("Указан неправильный номер заявки.");
                        }
                    }, out Exception ex);
                    // A missing request and one that belongs to another partner both end up null
                    // and get the same reply, without detail.
                    if (ex != null || request == null)
                    {
                        result = "Не удалось получить информацию по заявке.\r\n" + (ex != null ? ex.Message : null);
                    }
                    else
                    {
                        result = RequestToString(request);
                    }
                    // Unlike the add-request steps, this one ends the dialog after a single
                    // attempt, found or not.
                    BotDialogCache[msg.Chat.Id].LastBotMessage = "";
                    BotDialogCache[msg.Chat.Id].LastMessageType = MessagesTypes.Blank;
                    finished = true;
                }

                if (BotDialogCache[msg.Chat.Id].LastMessageType == MessagesTypes.Blank)
                {
                    await _client.SendTextMessageAsync(msg.Chat.Id, result, replyMarkup: GetButtons(true));
                }
                else
                {
                    await _client.SendTextMessageAsync(msg.Chat.Id, result, replyMarkup: GetButtons(true, true));
                }
            }
            return finished;
        }

        /// <summary>
        /// Reads the amount from SummaryFields[1], so the request needs at least two summary
        /// fields.
        /// </summary>
        private string RequestToString(Requests.Request request)
        {
            return "Номер заявки: " + request.RequestStringNumber + "\r\nСтатус: " + request.State.ToBaseViewRepresentation()
                            + "\r\nКлиент: " + request.ClientFIO + "\r\nСумма: " + request.SummaryFields[1].Value + "\r\nТелефон: " + request.FirstPhone;
        }
        /// <summary>
        /// Sends one message per request returned for this partner's ID; an empty or null list
        /// sends nothing at all.
        /// </summary>
        private async Task GetRequests(Message msg)
        {
            long total;
            var responseData = new Requests.RequestItemsFactory().GetRequestList(BotDialogCache[msg.Chat.Id].user.ID, false, null, "", 1, out total);
            if (responseData != null && responseData.Count > 0)
            {
                foreach (var req in responseData)
                {
                    await _client.SendTextMessageAsync(msg.Chat.Id, RequestToString(req));
                }
            }
        }

        /// <summary>
        /// Registration dialog: name, then email, then contact, after which a request is sent as an
        /// SMS to the configured phone; returns true once sending has been attempted.
        /// </summary>
        private async Task<bool> RegisterDialog(Message msg)
        {
            bool finished = false;
            if (BotDialogCache.ContainsKey(msg.Chat.Id))
            {
                string result = "";
                if (msg.Text == MessagesTypes.Register.ToBaseViewRepresentation())
                {
                    result = "Напишите ваше имя";
                    BotDialogCache[msg.Chat.Id].LastBotMessage = result;
                    // With type Register the reply falls to the last keyboard case, with a contact
                    // button and cancel.
                    BotDialogCache[msg.Chat.Id].LastMessageType = MessagesTypes.Register;
                }
                else if (BotDialogCache[msg.Chat.Id].LastBotMessage == "Напишите ваше имя")
                {
                    result = "Напишите ваш адрес электронной почты";
                    BotDialogCache[msg.Chat.Id].LastBotMessage = result;
                    // Name and email are stored as typed, without any check.
                    BotDialogCache[msg.Chat.Id].RegistrationUserName = msg.Text;
                }
                else
                if (BotDialogCache[msg.Chat.Id].LastBotMessage == "Напишите ваш адрес электронной почты")
                {
                    result = "Отправьте ваш контакт";
                    BotDialogCache[msg.Chat.Id].LastBotMessage = result;
                    BotDialogCache[msg.Chat.Id].RegistrationEmail = msg.Text;
                }
                else
                if (BotDialogCache[msg.Chat.Id].LastBotMessage == "Отправьте ваш контакт")
                {
                    // Without a shared contact the prompt stays, so the user can send it again.
                    if (msg.Contact == null)
                    {
                        result = "Не удалось получить Ваш контакт, попробуйте снова.";
                    }
                    else
                    {
                        string resSendSms = null;
                        string textMessage = "";
                        DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(() =>
                        {
                            if (msg.Contact == null)
                                throw new Exception("Не удалось получить ваш номер телефона");

                            // The phone from the contact is checked and the cleaned value goes
                            // into the SMS text.
                            var resFuncCheckPhone = DRADELIN.Base.Utils.CommonTools.ClearPhone(msg.Contact.PhoneNumber, "7", 11, out bool isCorrect);
                            if (!isCorrect)
                                throw new Exception("Указан некорректный номер телефона");

                            textMessage = "Заявка на регистрацию партнера: \r\n                                " +
                                $"{BotDialogCache[msg.Chat.Id].RegistrationUserName}, \r\n                                " +
                                $"{BotDialogCache[msg.Chat.Id].RegistrationEmail}, \r\n                                " +
                                $"{resFuncCheckPhone}";
                            // The SMS goes to the phone set in RequestsConfig; a null result
                            // counts as failure below.
                            resSendSms = DRADELIN.Base.Smses.SmsSendService.Instance.SendSms(DRADELIN.Base.Modules.Configs.Requests.RequestsConfig.Instance.TelegramBot_Phone, textMessage, "Telegram Bot");
                        }, out Exception er);

                        if (er != null || resSendSms == null)
                        {
                            DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("Telegram Bot: Ошибка отправки заявки на регистрацию партнера", er?.Message, "сообщение клиента: " + textMessage + Environment.NewLine + Environment.NewLine, "", false);
                            result = "Не удалось отправить заявку на регистрацию, повторите попытку позже.";
                            // On failure the type becomes RejectOperation, which gives a keyboard
                            // with Register so the user can start over.
                            BotDialogCache[msg.Chat.Id].RegistrationRequestSended = false;
                            BotDialogCache[msg.Chat.Id].LastMessageType = MessagesTypes.RejectOperation;
                        }
                        else
                        {
                            result = "Заявка на регистрацию отправлена, ожидайте подтверждения от менеджера.";
                            BotDialogCache[msg.Chat.Id].RegistrationRequestSended = true;
                            BotDialogCache[msg.Chat.Id].LastMessageType = MessagesTypes.Blank;
                        }
                        // Either outcome ends the sequence, so the next message is routed normally
                        // again in the handlers.
                        BotDialogCache[msg.Chat.Id].RegistrationSequence = false;
                        finished = true;
                    }
                }
                // Blank (request sent) shows only the authorize button, RejectOperation adds
                // Register, and any step still in progress shows the contact button with cancel.
                if (BotDialogCache[msg.Chat.Id].LastMessageType == MessagesTypes.Blank)
                {
                    await _client.SendTextMessageAsync(msg.Chat.Id, result, replyMarkup: GetButtons(false, false, false));
                }
                else if (BotDialogCache[msg.Chat.Id].LastMessageType == MessagesTypes.RejectOperation)
                {
                    await _client.SendTextMessageAsync(msg.Chat.Id, result, replyMarkup: GetButtons(false, false, true));
                }
                else
                {
                    await _client.SendTextMessageAsync(msg.Chat.Id, result, replyMarkup: GetButtons(false, true, false, true));
                }
            }
            return finished;
        }
        /// <summary>
        /// Looks up the user only when the message carries a contact with a phone whose UserId
        /// equals the sender's ID, so a contact of another person is not accepted; otherwise it
        /// returns null with an empty error.
        /// </summary>
        private Tortalor.Aquilon2.Core.User GetUser(Message msg, out string error)
        {
            error = "";
            Tortalor.Aquilon2.Core.User user = null;
            Exception exp = null;
            if (msg.Contact != null && !string.IsNullOrEmpty(msg.Contact.PhoneNumber)
                && msg.From != null && msg.Contact.UserId == msg.From.Id)
            {
                DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCall(() =>
                {
                    // An invalid number throws, and its message becomes the error reported to the
                    // chat.
                    var resFuncCheckPhone = DRADELIN.Base.Utils.CommonTools.ClearPhone(msg.Contact.PhoneNumber, "7", 11, out bool isCorrect);
                    if (!isCorrect)
                        throw new Exception("Указан не валидный номер");

                    // Searches the user catalog for Phones containing the cleaned number, ordered
                    // by ascending ID.
                    var query = new Tortalor.Aquilon2.Core.Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.UserCatalog);
                    query.Condition(
                        "Phones",
                        Tortalor.Aquilon2.Core.SearchSign.LIKE,
                        "%" + resFuncCheckPhone + "%"
                    );
                    query.OrderBy(Tortalor.Aquilon2.Core.DbItemField.ID, Tortalor.Aquilon2.Core.SortModes.ASC);
                    user = new Tortalor.Aquilon2.Core.User(query.QueryItem());
                }, out exp);
                // error is set only when the lookup threw; a lookup that finds nothing leaves it
                // empty.
                if (exp != null)
                {
                    error = exp.Message;
                }
            }
            return user;
        }
        /// <summary>
        /// Sends the text to every cached chat whose user ID equals partnerId; chats that were
        /// removed or never resolved a user get nothing.
        /// </summary>
        public async void SendNotification(long partnerId, string message)
        {
            foreach (BotDialogCacheObject i in BotDialogCache)
            {
                if (i != null && i.user != null && i.user.ID == partnerId)
                {
                    await _client.SendTextMessageAsync(i.ChatID, message);
                }
            }
        }

        /// <summary>
        /// Builds the reply keyboard: isPartner takes precedence over registration, and otherwise
        /// the authorize keyboard is shown. For example, GetButtons(true) gives two rows of 3 and 2
        /// buttons, while GetButtons(false, true, false, true) gives the contact button and a
        /// cancel row.
        /// </summary>
        private IReplyMarkup GetButtons(bool isPartner = false, bool isOperation = false, bool addRegistrationButton = true, bool registration = false)
        {
            List<List<KeyboardButton>> rows = new List<List<KeyboardButton>>();
            if (isPartner)
            {
                // During an operation the partner sees only the cancel button.
                if (isOperation)
                {
                    rows.Add(new List<KeyboardButton>()
                    {
                        new KeyboardButton
                        {
                            Text = MessagesTypes.RejectOperation.ToBaseViewRepresentation()
                        }
                    });
                }
                else
                {
                    rows.Add(new List<KeyboardButton>()
                    {
                        new KeyboardButton
                        {
                            Text = MessagesTypes.AddRequest.ToBaseViewRepresentation()
                        },
                        new KeyboardButton
                        {
                            Text = MessagesTypes.RequestStatus.ToBaseViewRepresentation()
                        },
                        new KeyboardButton
                        {
                            Text = MessagesTypes.GetRequests.ToBaseViewRepresentation()
                        },
                    });
                    rows.Add(new List<KeyboardButton>()
                    {
                        new KeyboardButton
                        {
                            Text = MessagesTypes.Ping.ToBaseViewRepresentation()
                        },
                        new KeyboardButton
                        {
                            Text = MessagesTypes.Logout.ToBaseViewRepresentation()
                        }
                    });
                }
            }
            else if (registration)
            {
                rows.Add(new List<KeyboardButton>()
                {
                    new KeyboardButton
                    {
                        // RequestContact makes Telegram send the user's own contact when tapped,
                        // which RegisterDialog expects at its last step.
                        Text = "Отправить контакт",
                        RequestContact=true
                    }
                });
                if(isOperation)
                {
                    rows.Add(new List<KeyboardButton>()
                    {
                        new KeyboardButton
                        {
                            Text = MessagesTypes.RejectOperation.ToBaseViewRepresentation()
                        }
                    });
                }    
            }
            else
            {
                rows.Add(new List<KeyboardButton>()
                {
                    new KeyboardButton
                    {
                        // Also asks for the contact, which is what GetUser needs to recognize a
                        // partner.
                        Text = MessagesTypes.Authorize.ToBaseViewRepresentation(),
                        RequestContact=true
                    }
                });
                if (addRegistrationButton)
                {
                    // Register goes in the same row as Authorize, giving one row of two buttons.
                    rows.Last().Add(new KeyboardButton
                    {
                        Text = MessagesTypes.Register.ToBaseViewRepresentation()
                    });
                }
            }
            // ResizeKeyboard asks the client to fit the keyboard to the buttons instead of using
            // the default height.
            IReplyMarkup keyboard = new ReplyKeyboardMarkup
            {
                Keyboard = rows,
                ResizeKeyboard = true
            };
            return keyboard;
        }
    }
}
