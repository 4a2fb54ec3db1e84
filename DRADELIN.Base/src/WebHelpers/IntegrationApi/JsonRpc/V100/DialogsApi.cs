/*
 * Serves the "Dialogs" JSON-RPC procedures for the chat screen: listing channels and dialogs,
 * reading and sending messages, and starting, finishing, taking or creating dialogs. Every public
 * method first rejects a request that has no CurrentUser. Most then load the caller's
 * UserProfileDto and build a ChatManager from its user id, name and available filials, so the
 * manager's work is limited to that user's context. Multi-step reads and writes run inside
 * TransactionHelper.InTransaction, and entities are turned into DTOs only after that block
 * returns. GetCurrentDialogs and CreateNewDialog look a channel up in the enabled integration's
 * channel cache and compare the filials of its line alias with the user's filials to hide dialogs
 * or refuse access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using LANBEREX.Fields;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Chat;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Integration.Wazzup24;
using DRADELIN.Base.Integration.Wazzup24.Classes;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Dialogs;
using DRADELIN.Base.Integration.Umnico.Classes;
using Teletype = DRADELIN.Base.Integration.Teletype;
using Umnico = DRADELIN.Base.Integration.Umnico;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// Этот класс содержит рабочие процедуры, вызываемые непосредственно в момент диспетчеризации 
    /// jsonrpc-запроса полученного от клиента на процедуру с неймспейсом "Client".
    /// </summary>
    public class DialogsApi
    {
        /// <summary>
        /// Метод предназначен для получения состояния доставки сообщений, при реализации подсвечивания отправленных сообщений при работе в диалогах
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="SimpleIdsInputDto"/>.
        /// </param>
        /// <returns>
        /// Перечень <see cref="MessageStatusDto"/>.
        /// </returns>
        public List<MessageStatusDto> GetMessagesState(SimpleIdsInputDto parameters) {
            // Every procedure starts with this check, so an anonymous call fails with
            // UnauthorizedAccessException before any profile or chat data is loaded.
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // No user profile is loaded here: the factory queries states directly from the ids the
            // client passed.
            ChatMessagesFactory chatMessagesFactory = new ChatMessagesFactory();

            // The null second argument is the transaction slot that other calls in this class fill
            // from InTransaction, so the lookup runs without a shared transaction.
            return chatMessagesFactory.GetMessagesState(parameters.LongParamIds, null);
        }



        /// <summary>
        /// Метод предназначен для проверки доступности диалогового окна (условно базируется на наличии доступных для диалогов каналов)
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="VoidRequestParams "/>.
        /// </param>
        /// <returns>
        /// Сообщение с результатом об успешной обработке запроса.
        /// </returns>
        public CheckChatActiveOutputDto CheckChatAccessible(VoidRequestParams parameters) {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // The manager is built with user id -1, an empty name and no filials, because the
            // channel check does not depend on the caller.
            ChatManager cm = new ChatManager(-1, "", null);

            string error = "";

            List<ChannelInfo> channals = null;

            // The call returns an overall flag and also fills the channel list and an error text
            // through out parameters; both are read below.
            bool result = cm.CheckChatActive(out channals,out error);

            // A non-empty error text is raised as an exception even when the flag returned true,
            // so a partial check never reaches the client as a success.
            if (!string.IsNullOrEmpty(error))
                throw new Exception(error);

            CheckChatActiveOutputDto output = new CheckChatActiveOutputDto();

            output.IsChatAccessible = result;

            if (channals != null)
            {
                // Blocked channels are dropped first, so they count as neither active nor
                // inactive.
                channals = channals.Where(x=>x.ChannelState!= ChannelState.blocked).ToList();

                // Example: channels in states active, active, inactive and blocked give
                // ActiveCount 2 after the blocked one is removed.
                output.ActiveCount = channals.Count(x => x.ChannelState == ChannelState.active);
                // The inactive count is whatever remains of the non-blocked list; in the example
                // above it is 3 - 2 = 1.
                output.InActiveCount = channals.Count()- output.ActiveCount;
            }

            // With no active channel the chat is reported as unavailable whatever CheckChatActive
            // returned; this also covers a null channel list, where ActiveCount keeps its default
            // value.
            if (output.ActiveCount == 0)
                output.IsChatAccessible = false;

            return output;
        }


        /// <summary>
        /// Метод предназначен для получения количества непрочитанных запросов в открытые диалоги
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="VoidRequestParams"/>.
        /// </param>
        /// <returns>
        /// Сообщение с результатом об успешной обработке запроса.
        /// </returns>
        public SimpleOutputDto GetCountUnreadMessagesForUser(VoidRequestParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            // The profile supplies the user id, name and filial list that shape what the chat
            // manager returns.
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            // The same construction appears in most methods below, so a manager's results are
            // always scoped to the caller's id and filials.
            ChatManager cm = new ChatManager(profile.CurrentUserId, profile.CurrentUserName, profile.AviableFilialsIds);

            // The count uses the CurrentUserOrFreedomMessages selection and runs without a
            // transaction; the total is sent back in LongParamValue.
            long counTotal=cm.GetCountUnreadMessagesForUser(SelectionUnreadMessagesTypes.CurrentUserOrFreedomMessages, null);

            return new SimpleOutputDto() { LongParamValue = counTotal };
        }

        /// <summary>
        /// Метод предназначен для получения списка сообщений в диалоге
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="GetMessagesForDialogInputDto"/>.
        /// </param>
        /// <returns>
        /// Сообщение с результатом об успешной обработке запроса.
        /// </returns>
        public List<ChatMessageInfoDto> GetMessagesForDialog(GetMessagesForDialogInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // A zero or negative DialogId is rejected before any profile or database work is done.
            if (parameters.DialogId <= 0)
                throw new Exception("не задан код диалога, ожидается в параметре LongParamValue");

            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            ChatManager cm = new ChatManager(profile.CurrentUserId, profile.CurrentUserName, profile.AviableFilialsIds);

            // Reading and marking share one transaction, so only the messages actually returned
            // are marked as read.
            return TransactionHelper.InTransaction(t =>
            {
              // MessagesAfterId lets the client fetch only messages newer than the last one it
              // holds.
              List<ChatMessageInfo> messages = cm.GetMessagesForDialog(parameters.DialogId, parameters.MessagesAfterId, t);

              // Marking is optional; when MarkAsRead is false the call is a pure read and unread
              // counters stay as they were.
              if (parameters.MarkAsRead)
                  cm.MarkMessagesAsRead(messages.Select(x => x.Id).ToList(), t);

              return messages;

            }).Select(x => x.ToDto()).ToList();
        }

        /// <summary>
        /// Метод предназначен для получения списка сообщений клиента в диалоге
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="GetMessagesForClientnputDto"/>.
        /// </param>
        /// <returns>
        /// Сообщение с результатом об успешной обработке запроса.
        /// </returns>
        public List<ChatMessageInfoDto> GetMessagesForClient(GetMessagesForClientnputDto parameters)
        {
            // No profile or ChatManager is built here; the factory is called directly with the
            // client id, channel and paging values.
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            ChatMessagesFactory messagesFactory = new ChatMessagesFactory();

            // PageNumber and PageSize are passed through without checks, so their meaning and
            // range are decided by the factory.
            return messagesFactory.GetMessagesForClient(parameters.DialogClientId, parameters.ChannelId, parameters.PageNumber,parameters.PageSize, null).Select(x => x.ToDto()).ToList();
        }

      
        /// <summary>
        /// Метод для отправки нового сообщения
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="SimpleInputDto"/>.
        /// </param>
        /// <returns>
        /// Сообщение с результатом об успешной обработке запроса.
        /// </returns>
        public VoidRequestParams SendMessage(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // LongParamValue carries the dialog id, so a value of zero or less stops the send.
            if (parameters.LongParamValue <= 0)
                throw new Exception("не задан код диалога, ожидается в параметре LongParamValue");

            // A send needs either text in StringParamValue or a template id in LongParamValue2;
            // the request is rejected only when both are missing.
            if (string.IsNullOrEmpty(parameters.StringParamValue)&& parameters.LongParamValue2<=0)
            {
                if (string.IsNullOrEmpty(parameters.StringParamValue))
                    throw new Exception("не задано сообщение для отправки, ожидается в параметре StringParamValue");

                if (parameters.LongParamValue2 <= 0)
                    throw new Exception("не задан код шаблона для формирования сообщения, ожижается в параметре LongParamValue");
            }


            // The profile is loaded only after the input checks, so malformed requests cost no
            // profile lookup.
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            ChatManager cm = new ChatManager(profile.CurrentUserId, profile.CurrentUserName, profile.AviableFilialsIds);


            // When a template id is given, the template text replaces StringParamValue even if
            // text was also sent, so the template wins.
            if (parameters.LongParamValue2 > 0)
            {
                var allTemplates = new DRADELIN.Base.Chat.ChatTemplates.ChatTemplateItemFactory().GetAllFromCache();

                // Templates are read from the cached list and matched by ItemID; an unknown id
                // raises the "not found" error below.
                var template = allTemplates.FirstOrDefault(x => x.ItemID == parameters.LongParamValue2);

                if(template==null)
                     throw new Exception("шаблон сообщения с кодом "+parameters.LongParamValue2+" не найден");

                // From here on only StringParamValue is used as the message body.
                parameters.StringParamValue = template.MessageContent;

             }

            // The dialog is reloaded inside the transaction so its finished flag and owner are
            // checked against current data right before sending.
            TransactionHelper.InTransaction(t =>
            {
               ChatDialogInfo chatDialog = new ChatDialogsFactory().GetById(parameters.LongParamValue, t);

                // A finished dialog refuses new messages, whoever it belongs to.
                if (!chatDialog.IsFinihed)
                {
                    // Sending is allowed when the dialog belongs to the caller or has no owner yet
                    // (EmployeeId of zero or less); a dialog held by another employee is refused.
                    if (chatDialog.EmployeeId == profile.CurrentUserId || chatDialog.EmployeeId <= 0)
                    {
                        Exception error = null;
                        // SendMessage reports failure through its out parameter instead of
                        // throwing.
                        cm.SendMessage(chatDialog, parameters.StringParamValue, t, out error);

                        // The out error is thrown here, so the caller gets a send failure instead
                        // of the empty success result.
                        if (error != null)
                            throw error;
                    }
                    else
                        throw new Exception("Данный диалог не закреплен за вами, отправка сообщения невозможна.");
                }
                else
                    throw new Exception("Данный диалог уже закрыт, отправка сообщения невозможна.");
            });

            // An empty VoidRequestParams serves only as an acknowledgement that the send went
            // through.
            return new VoidRequestParams();

        }

        /// <summary>
        /// Метод предназначен для начала взаимодействия с диалогом
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="SimpleInputDto"/>.
        /// </param>
        /// <returns>
        /// Сообщение с результатом об успешной обработке запроса.
        /// </returns>
        public ChatDialogInfoDto StartDialog(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            ChatManager cm = new ChatManager(profile.CurrentUserId, profile.CurrentUserName, profile.AviableFilialsIds);

            // The dialog id comes in LongParamValue; the manager records in ChangedReason whether
            // the dialog was started and, if not, why.
            ChatDialogInfo dialogInfo = cm.StartDialog(parameters.LongParamValue, null);

            ChatDialogInfoDto output = null;
            // Only Started produces a result; the two "already held" reasons become errors, and
            // any other reason falls through and returns null.
            switch (dialogInfo.ChangedReason)
            {
                case ChangedDialogReasonTypes.Started:
                    output = dialogInfo.ToDto(profile.ClientsDataReadingAcessLevel, null);
                    break;

                case ChangedDialogReasonTypes.NonStartedCurrentUser:
                    throw new Exception("Диалог уже закрпелен за вами. Рекомендуем переоткрыть окно чата для обновления состояния диалога.");

                case ChangedDialogReasonTypes.NonStartedOtherUser:
                    throw new Exception("Диалог уже закрпелен за пользователем "+ dialogInfo.EmployeeTitle);
            }

            // Null here means ChangedReason matched none of the listed cases.
            return output;
        }

        /// <summary>
        /// Метод предназначен для завершения взаимодействия с диалогом
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="SimpleInputDto"/>.
        /// </param>
        /// <returns>
        /// Сообщение с результатом об успешной обработке запроса.
        /// </returns>
        public ChatDialogInfoDto FinishDialog(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            ChatManager cm = new ChatManager(profile.CurrentUserId, profile.CurrentUserName, profile.AviableFilialsIds);

            // Finishing follows the same pattern as starting: the manager decides, and
            // ChangedReason reports the outcome.
            ChatDialogInfo dialogInfo= cm.FinishDialog(parameters.LongParamValue, null);

            ChatDialogInfoDto output = null;
            // Finished and RemoveAsEmpty are both success outcomes and return the dialog DTO; a
            // dialog owned by another user becomes an error, and other reasons return null.
            switch(dialogInfo.ChangedReason)
            {
                case ChangedDialogReasonTypes.Finished:
                case ChangedDialogReasonTypes.RemoveAsEmpty:
                    output = dialogInfo.ToDto(profile.ClientsDataReadingAcessLevel, null);
                    break;

                case ChangedDialogReasonTypes.NonFinishedByCurrentUser:
                    throw new Exception("Данный диалог не закреплен за вами, закрытие диалога отменено.");
            }

            return output;
        }

        /// <summary>
        /// Метод предназначен для принудительного закрытия диалога
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="SimpleInputDto"/>.
        /// </param>
        /// <returns>
        /// Новый объект диалога
        /// </returns>
        public ChatDialogInfoDto TakeDialog(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            ChatManager cm = new ChatManager(profile.CurrentUserId, profile.CurrentUserName, profile.AviableFilialsIds);

            // TakeDialog is handed the dialog id from LongParamValue; the outcome is read from
            // ChangedReason as in the methods above.
            ChatDialogInfo dialogInfo = cm.TakeDialog(parameters.LongParamValue, null);

            ChatDialogInfoDto output = null;
            // A finished dialog cannot be taken and raises an error; only Taken returns a DTO, so
            // other reasons return null.
            switch (dialogInfo.ChangedReason)
            {
                case ChangedDialogReasonTypes.NonTakeButFinished:
                    throw new Exception("Данный диалог уже закрыт. Забрать закрытый диалог невозможно.");
                case ChangedDialogReasonTypes.Taken:
                    output = dialogInfo.ToDto(profile.ClientsDataReadingAcessLevel, null);
                    break;

            }

            return output;
        }

        /// <summary>
        /// Метод предназначен для получения списка открытых(непрочитанных) диалогов
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="GetCurrentDialogsInputDto"/>.
        /// </param>
        /// <returns>
        /// Перечень открытых(непрочитанных) диалогов
        /// </returns>
        public GetCurrentDialogsOutputDto GetCurrentDialogs(GetCurrentDialogsInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // The profile's filial list is used twice below: to keep only dialogs of reachable
            // filials and to test channel aliases.
            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            List<ChatDialogInfo> currentDialogs = null;

            List<UnreadShortInfo> unreadMetaInfo = null;

            ChatManager cm = new ChatManager(profile.CurrentUserId, profile.CurrentUserName, profile.AviableFilialsIds);
            // The dialog list and the unread metadata are read in one transaction, so both
            // describe the same moment.
            TransactionHelper.InTransaction(t =>
            {
                currentDialogs = cm.GetNonFinishedDialogs(t);
                // Dialogs whose FilialId is -1 are always kept; others need their filial in the
                // user's list. The result is ordered by EndTime ascending.
                currentDialogs = currentDialogs.Where(x => profile.AviableFilialsIds.Contains(x.FilialId) || x.FilialId==-1).OrderBy(x => x.EndTime).ToList();

                // An empty filter skips searching; otherwise the match is a case-insensitive
                // substring of ClientAccount or DialogClientFio, for example "ива" matches a
                // client named "Иванов".
                if (!string.IsNullOrEmpty(parameters.Filter))
                {
                    string search = parameters.Filter.ToLower();

                    currentDialogs = currentDialogs.Where(x => x.ClientAccount.ToLower().Contains(search.ToLower()) ||
                                                              x.DialogClientFio.ToLower().Contains(search.ToLower())).OrderBy(x => x.EndTime).ToList();
                }


                // Unread info is matched to dialogs by DialogId when DTOs are built; a dialog with
                // no entry gets null.
                unreadMetaInfo = cm.GetUnreadInfoWithMaxTime(t);

            });


            // Dialogs owned by another employee are collected here; unowned and own dialogs go to
            // MyDialogs further down.
            var wazzupDialogs = currentDialogs.Where(x => x.EmployeeId > 0 && x.EmployeeId != profile.CurrentUserId).ToList();

            ///Проверка на диалоги, которые не должны отображаться в списке диалогов, так  как нужный доступ к филиалу у пользователя отсутствует
            List<ChatDialogInfo> notAccessDialogs = new List<ChatDialogInfo>();

            // For each dialog held by someone else, the channel's line alias decides whether this
            // user may see it; any missing piece (channel id, channel, known line type, alias)
            // leaves the dialog visible.
            foreach (var d in wazzupDialogs)
            {
                if (!string.IsNullOrEmpty(d.ChannelId))
                {
                    ChannelInfo channel = null;

                    if(Integration.Config.Wazzap24_Enabled=="1")
                        channel = Manager.Chanells.FirstOrDefault(x => x.channelId == d.ChannelId);

                    if (Integration.Config.Teletype_Enabled == "1")
                        channel = Teletype.Manager.Chanells.FirstOrDefault(x => x.channelId == d.ChannelId);
                    else if (Integration.Config.Umnico_Enabled == "1")
                        channel = Umnico.Manager.Chanells.FirstOrDefault(x => x.channelId == d.ChannelId);


                    if (channel!=null)
                    {
                        TypeLineNumberAlias lineType = TypeLineNumberAlias.Unknown;
                        
                        // The transport string is mapped to a line type: WhatsApp and WhatsApp
                        // Business, Telegram or Avito constants from the integration settings
                        // classes; any other transport stays Unknown.
                        if (channel.transport == WazzupSettings.ChanellTransportWhatsApp || channel.transport == WazzupSettings.ChanellTransportWhatsAppBusiness
                            || channel.transport == Teletype.Settings.ChannelTypeWhatsApp || channel.transport == Teletype.Settings.ChannelTypeWhatsAppBusiness || channel.transport==UmnicoSettings. ChanellTransportWhatsApp)
                            lineType = TypeLineNumberAlias.MessangerWhatsapp;
                        else if (channel.transport == WazzupSettings.ChanellTransportTelegram || channel.transport == Teletype.Settings.ChannelTypeTelegram || channel.transport == UmnicoSettings.ChanellTransportTelegram)
                            lineType = TypeLineNumberAlias.MessangerTelegram;
                        else if (channel.transport == WazzupSettings.ChanellTransportAvito || channel.transport == Teletype.Settings.ChannelTypeAvito)
                            lineType = TypeLineNumberAlias.Avito;

                        if (lineType != TypeLineNumberAlias.Unknown)
                        {
                            // The alias is matched by line type and by either the channel's
                            // plainId or its identifier.
                            LineNumberAlias alias = LineNumbersManager.Aliases.FirstOrDefault(x => (x.LineNumber == channel.plainId || x.LineNumber == channel.identifier) && x.TypeLineNumber == lineType);

                            if (alias != null)
                            {
                                //Если он в филиале канала, то показываем
                                if (alias.MainFilial != null)
                                {
                                    // Access through the alias's main filial keeps the dialog
                                    // visible at once.
                                    if (profile.AviableFilialsIds.Contains(alias.MainFilial.Value))
                                        continue;
                                }

                                //Если есть доп филиал, то показываем
                                if (!profile.AviableFilialsIds.Intersect(alias.AdditionalFilials).Any())
                                    notAccessDialogs.Add(d);
                            }
                        }
                    }
                }
            }

            // Hidden dialogs are collected first and removed afterwards, because the list being
            // looped over cannot be changed inside that loop.
            foreach (var d in notAccessDialogs)
            {
                wazzupDialogs.Remove(d);
            }

            // EmployeeId of zero or less means unowned; such dialogs show in MyDialogs together
            // with the caller's own dialogs.
            var internalDialogs = currentDialogs.Where(x => x.EmployeeId <= 0  || x.EmployeeId == profile.CurrentUserId).ToList();

            // Both lists are built with PersonalDataAccessLevel, so client data in the output is
            // limited by the caller's access level.
            return new GetCurrentDialogsOutputDto()
            {
                MyDialogs = internalDialogs.Select(x => x.ToDto(profile.PersonalDataAccessLevel, unreadMetaInfo.FirstOrDefault(y => y.DialogId == x.Id))).ToList(),
                OtherDialogs = wazzupDialogs.Select(x => x.ToDto(profile.PersonalDataAccessLevel, unreadMetaInfo.FirstOrDefault(y => y.DialogId == x.Id))).ToList()
            };
        }

        /// <summary>
        /// Метод предназначен для создания нового диалога
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="CreateNewDialogInputDto"/>.
        /// </param>
        /// <returns>
        /// Новый объект диалога
        /// </returns>
        public ChatDialogInfoDto CreateNewDialog(CreateNewDialogInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);


            if (parameters.ClientId <= 0)
                throw new Exception("код клиента не указан, ожидается в параметре LongParamValue");

            // The client is loaded before the channel checks because its phones and display name
            // are needed later.
            ClientInfo client = new ClientItemsFactory().GetById(parameters.ClientId);

            ChannelInfo channel = null;

            // The channel is looked up in the first enabled integration only, checked in the order
            // of the else-if chain.
            if(Integration.Config.Wazzap24_Enabled=="1")
                channel = Manager.Chanells.FirstOrDefault(x => x.channelId == parameters.ChannelId);
            else if (Integration.Config.Teletype_Enabled == "1")
                channel = Teletype.Manager.Chanells.FirstOrDefault(x => x.channelId == parameters.ChannelId);
            else if (Integration.Config.Umnico_Enabled == "1")
                channel = Umnico.Manager.Chanells.FirstOrDefault(x => x.channelId == parameters.ChannelId);


            // An unknown channel id, or no enabled integration, ends the request here.
            if (channel==null)
                throw new Exception ("Не удалось получить канал общения");

            TypeLineNumberAlias lineType = TypeLineNumberAlias.Unknown;

            // The transport-to-line-type mapping is the same as in GetCurrentDialogs, so both
            // methods apply the same filial rule.
            if (channel.transport == WazzupSettings.ChanellTransportWhatsApp || channel.transport == WazzupSettings.ChanellTransportWhatsAppBusiness || channel.transport == Teletype.Settings.ChannelTypeWhatsApp 
             || channel.transport == Teletype.Settings.ChannelTypeWhatsAppBusiness || channel.transport == UmnicoSettings.ChanellTransportWhatsApp   )
                lineType = TypeLineNumberAlias.MessangerWhatsapp;
            else if (channel.transport == WazzupSettings.ChanellTransportTelegram || channel.transport == Teletype.Settings.ChannelTypeTelegram || channel.transport == UmnicoSettings.ChanellTransportTelegram)
                lineType = TypeLineNumberAlias.MessangerTelegram;
            else if (channel.transport == WazzupSettings.ChanellTransportAvito || channel.transport == Teletype.Settings.ChannelTypeAvito)
                lineType = TypeLineNumberAlias.Avito;

            if (lineType != TypeLineNumberAlias.Unknown)
            {
                LineNumberAlias alias = LineNumbersManager.Aliases.FirstOrDefault(x => (x.LineNumber == channel.plainId || x.LineNumber == channel.identifier) && x.TypeLineNumber == lineType);

                if (alias != null)
                {
                    // Access through the main filial is enough; without a main filial, or when the
                    // user lacks it, the additional filials are checked next.
                    if (alias.MainFilial == null || !profile.AviableFilialsIds.Contains(alias.MainFilial.Value))
                    {
                        // Example: user filials {1, 2} and an alias with main filial 3 and
                        // additional filials {2, 5} intersect at 2 and pass; with additional
                        // filials {5} only, the request fails.
                        if (!profile.AviableFilialsIds.Intersect(alias.AdditionalFilials).Any())
                            throw new Exception("текущий пользователь не имеет доступа к каналу для которого заданы ограничения по филиалам");
                    }
                }
            }


            // PhoneIndex is zero-based; a negative value is refused before the phone list is read.
            if (parameters.PhoneIndex < 0)
                throw new Exception("не задан индекс телефона, ожидается в параметре PhoneIndex");

            string phone = "";

            // An index past the end leaves the phone empty: a client with two phones and
            // PhoneIndex 2 fails Count() > 2, and the empty check below then throws.
            if (client.Phones != null && client.Phones.List != null && client.Phones.List.Count() > parameters.PhoneIndex)
                phone = client.Phones.List.ToList()[parameters.PhoneIndex].ClearingPhone;

            if (String.IsNullOrEmpty(phone))
                throw new Exception("не удалось идентифицировать телефон клиента");

            ChatDialogInfo currentDialog=null,newDialog = null;
            TransactionHelper.InTransaction(t =>
            {
                string clientFio = client.DisplayName;

                // A client without a display name is shown under the phone number instead.
                if (String.IsNullOrEmpty(clientFio))
                    clientFio = phone;

                // The channel's channelId is preferred, and its id is used when channelId is
                // empty.
                string cid = string.IsNullOrEmpty(channel.channelId) ? channel.id : channel.channelId;

                // AddDialog returns the created dialog and reports through currentDialog an open
                // dialog that already exists for this client and channel.
                newDialog= ChatManager.AddDialog(profile.CurrentUserId, profile.CurrentUserName, channel.ChannelName, cid, client.ID,
                                  clientFio, phone, "", t, out currentDialog);
            });

            ChatDialogInfoDto output = null;
            if (newDialog != null)
            {
                output = newDialog.ToDto(profile.PersonalDataAccessLevel, null);
            }

            // When an existing dialog is reported it replaces any new one in the output and is
            // flagged AlreadyExists, so the client can open it instead.
            if (currentDialog != null)
            {
                output = currentDialog.ToDto(profile.PersonalDataAccessLevel, null);

                output.AlreadyExists = true;
            }


            // The result is null only when AddDialog returned neither a new nor an existing
            // dialog.
            return output;
        }

        /// <summary>
        /// Метод предназначен для получения списка каналов-источников диалогов
        /// </summary>
        /// <param name="parameters">
        /// Коллекция полученных с клиента параметров, для обработки составляющих которой, необходимо привести их к типу: 
        /// <see cref="VoidRequestParams"/>.
        /// </param>
        /// <returns>
        /// Перечень каналов-источников диалогов
        /// </returns>
        public List<ChannelInfo> GetChannels(VoidRequestParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            UserProfileDto profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            ChatDialogsFactory factory = new ChatDialogsFactory();

            // The channel list is limited to the caller's available filials.
            return factory.GetListChannels(profile.AviableFilialsIds);
        }


        #region Validation

        /// <summary>
        /// Lists all twelve public procedures of this class as "Dialogs.&lt;MethodName&gt;"
        /// strings; a new procedure must be added here to appear in this list.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string> { "Dialogs.GetChannels", "Dialogs.CreateNewDialog",   "Dialogs.GetCurrentDialogs",  
                "Dialogs.StartDialog", "Dialogs.FinishDialog", "Dialogs.TakeDialog",   "Dialogs.SendMessage",
                "Dialogs.GetMessagesForClient", "Dialogs.GetMessagesForDialog", "Dialogs.GetCountUnreadMessagesForUser", "Dialogs.CheckChatAccessible", "Dialogs.GetMessagesState"
                 };
        }



        #endregion
    }

}
