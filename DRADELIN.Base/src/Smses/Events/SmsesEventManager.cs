/*
 * Turns contract, client and payment events into outgoing SMS tasks built from configured
 * templates. Each Raise method walks a template list (user templates for staff, client templates
 * for customers) and keeps only templates whose flags match the event. It renders the text through
 * SmsTemplatesManager, creates a task with SmsTaskItemsFactory.AddTask and sends it. Only a
 * successful send leads to CreateSmsEvent recording the message. User templates fan out to every
 * phone in their UserPhones list, while client templates go to the client's notification number.
 * The SMS-enabled flag gates each method except RaiseClientEvent, where a WhatsApp route can
 * bypass it.
 */
using System;
using System.Linq;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;
using System.Web;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Events;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Money;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Smses.Templates;
using IDbTransaction = System.Data.IDbTransaction;
using DRADELIN.Base.Security;
using DRADELIN.Base.Users;
using DRADELIN.Base.WebHelpers;


namespace DRADELIN.Base.Smses.Events
{
    /// <summary>
    /// Класс, управляющий сообщениями по событиям в системе
    /// </summary>
    public class SmsesEventManager
    {
        /// <summary>
        /// Событие для операции внутри системы
        /// </summary>
        /// <param name="di">Информация о договоре</param>
        /// <param name="eventType">Тип события</param>
        /// <param name="transaction">транзакция</param>
        public void RaiseUserDogorEvent(long userId, string userName, long filialId, BaseDogovor di, double totalKassaSumm, SystemEventTypes eventType, IDbTransaction transaction)
        {
            // Receives what TryCallDefault reports; it is never read, and the method returns
            // nothing either way.
            Exception e;
            ExceptionsEater.TryCallDefault(() =>
            {
                // Here the enabled flag is checked inside the wrapped body, while the other Raise
                // methods check it before doing any work.
                if (DRADELIN.Base.Modules.Configs.Smses.SmsesConfig.Instance.Enabled)
                {
                    string eventText = "";
                    // Only these four event types produce a prefix line. For any other type
                    // eventText stays empty, and the check below skips every template; AddClient,
                    // for example, sends nothing through this method.
                    switch (eventType)
                    {
                        case SystemEventTypes.CreateDog:
                            eventText = "Создан договор" + Environment.NewLine;
                            break;
                        case SystemEventTypes.OpenDog:
                            eventText = "Открыт договор" + Environment.NewLine;
                            break;
                        case SystemEventTypes.ProlongDog:
                            eventText = "Продление договора" + Environment.NewLine;
                            break;
                        case SystemEventTypes.CloseDog:
                            eventText = "Договор закрыт" + Environment.NewLine;
                            break;
                    }

                    // The filial is looked up by the contract's FilialId, not by the filialId
                    // argument. If the buffer has no such key, f stays null and the template is
                    // rendered without a filial.
                    DRADELIN.Base.Filials.Filial f = null;
                    if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(di.FilialId))
                        f = DRADELIN.Base.Filials.Config.FilialsBuffer[di.FilialId];

                    if (!String.IsNullOrEmpty(eventText))
                    {
                        SmsTemplatesManager templateManager = SmsTemplatesManager.Instance;
                        // Each user template whose flag matches the event yields one message per
                        // phone in its UserPhones list.
                        foreach (var template in templateManager.GetTemplatesForUser())
                        {
                            if (template.Params != null)
                            {
                                // The as-cast skips templates whose Params hold some other type,
                                // such as client parameters.
                                UserTemplateParams p = template.Params as UserTemplateParams;
                                if (p != null)
                                {
                                    if (((p.OnCreateDog && eventType == SystemEventTypes.CreateDog) ||
                                        (p.OnOpenDog && eventType == SystemEventTypes.OpenDog) ||
                                        (p.OnProlongDog && eventType == SystemEventTypes.ProlongDog) ||
                                        (p.OnCloseDog && eventType == SystemEventTypes.CloseDog)))
                                    {
                                        // Rendered once per template and reused for every phone.
                                        // It uses no client (null client, empty names,
                                        // Gender.Unknown) but does use the filial, contract and
                                        // kassa total, with the event line placed first.
                                        string eventTextResult = eventText +
                                                                 templateManager.RenderSmsText(null, "", "",
                                                                     Gender.Unknown, f, di, null,
                                                                     totalKassaSumm, template.TemplateText, false, true,
                                                                     transaction);

                                        // Если сообщения для пользователей нужно отправлять
                                        foreach (string phone in p.UserPhones)
                                        {
                                            // Compared with the call in SendPersonalSms, the
                                            // client-id slot gets -1 and the recipient-name slot
                                            // gets the phone itself. The contract id is passed and
                                            // the messenger option is off.
                                            var task = new SmsTaskItemsFactory().AddTask(userId, userName, filialId,di.FilialId,di.CompanyId, phone, eventTextResult, -1, phone,
                                                di.ID, SmsTaskTypes.Event, -1, transaction, false, DateTime2.MinSystemDate, false, "");

                                            // A null task skips sending and recording for this
                                            // phone; the loop goes on to the next phone.
                                            if (task != null)
                                            {
                                                if (task.SendSms(transaction,true))
                                                {
                                                    string fio = di.ClientFIO ?? "";
                                                    // The client is loaded again for each successfully
                                                    // sent phone, inside the same transaction.
                                                    ClientInfo client = new ClientItemsFactory().GetById(di.ClientId, transaction);
                                                    CreateSmsEvent(fio, eventTextResult, client, di, null,
                                                        transaction);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }, out e);
        }


        /// <summary>
        /// Records a sent message for the client and contract through SmsEventHelper, under
        /// ClientSession's current user rather than the user passed to the Raise methods. Null fio
        /// and text become empty strings. The bool from TryCallDefault is returned, but every
        /// caller in this class ignores it.
        /// </summary>
        private bool CreateSmsEvent(string fio, string text, ClientInfo client, BaseDogovor contract, Request request, IDbTransaction transaction)
        {
            Exception e;
            return ExceptionsEater.TryCallDefault(() =>
            {
                SmsEventHelper.CreateSmsEvent(client, contract, request.ToModuleDto(), ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName,fio??"",text??"",transaction);
            }, out e);
        }

        /// <summary>
        /// Событие для операции внутри системы для клиентов
        /// </summary>
        /// <param name="di">Информация о договоре</param>
        /// <param name="eventType">Тип события</param>
        /// <param name="transaction">транзакция</param>
        public void RaiseClientDogorEvent(long userId, string userName, long filialId, BaseDogovor di, double totalKassaSumm, SystemEventTypes eventType, IDbTransaction transaction)
        {
            // Both checks return before any database work. A contract without a positive ClientId
            // has no one to notify.
            if (!DRADELIN.Base.Modules.Configs.Smses.SmsesConfig.Instance.Enabled) return;
            if (di.ClientId <= 0)
                return;

            Exception e;
            ExceptionsEater.TryCallDefault(() =>
            {
                // A message goes out only for an existing client who has agreed to contract
                // messages (AgreeDogovorMessages).
                ClientInfo client = new ClientItemsFactory().GetById(di.ClientId, transaction);
                if (client != null && client.ID > 0 && client.AgreeDogovorMessages)
                {
                    // An empty notification number ends the wrapped body, so no template is even
                    // evaluated.
                    string phone = client.Phones.NotificationClearingNumber;
                    if (string.IsNullOrEmpty(phone))
                        return;

                    DRADELIN.Base.Filials.Filial f = null;
                    if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(di.FilialId))
                        f = DRADELIN.Base.Filials.Config.FilialsBuffer[di.FilialId];

                    SmsTemplatesManager templateManager = SmsTemplatesManager.Instance;
                    // Client templates have no contract-creation flag here, so CreateDog never
                    // produces a client message.
                    foreach (var template in templateManager.GetTemplatesForClient())
                    {
                        if (template.Params != null)
                        {
                            ClientTemplateParams p = template.Params as ClientTemplateParams;
                            if (p != null)
                            {
                                if ((p.OnOpenDog && eventType == SystemEventTypes.OpenDog) ||
                                    (p.OnProlongDog && eventType == SystemEventTypes.ProlongDog) ||
                                    (p.OnCloseDog && eventType == SystemEventTypes.CloseDog))
                                {
                                    // Unlike the user variant, the text is rendered with the
                                    // client's first name, middle name and gender, and no event
                                    // prefix is added.
                                    string ctext = templateManager.RenderSmsText(client, client.FIO.FirstName,
                                        client.FIO.MiddleName,
                                        client.FIO.Gender, f, di, null, totalKassaSumm, template.TemplateText, false, true, transaction);

                                    // One task per matching template, sent to the single
                                    // notification number, with the client's short display name in
                                    // the name slot.
                                    var task = new SmsTaskItemsFactory().AddTask(userId, userName, filialId,di.FilialId,di.CompanyId, phone, ctext, -1, client.DisplayShortName,
                                        di.ID, SmsTaskTypes.Event, -1, transaction, false, DateTime2.MinSystemDate, false, "");

                                    if (task != null)
                                    {
                                        if (task.SendSms(transaction,true))
                                        {
                                            string fio = di.ClientFIO ?? "";
                                            CreateSmsEvent(fio, ctext, client, di, null, transaction);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }, out e);
        }

        /// <summary>
        /// Событие для операции внутри системы для клиентов
        /// </summary>
        /// <param name="client">Информация о пользователе</param>
        /// <param name="eventType">Тип события</param>
        /// <param name="transaction">транзакция</param>
        public void RaiseClientEvent(ClientInfo client, SystemEventTypes eventType, IDbTransaction transaction = null)
        {
            // The first company and the first filial in the buffers serve as owners of the task.
            // If either buffer is empty, nothing is sent.
            DRADELIN.Base.Companies.Company defaultCompany = DRADELIN.Base.Companies.Config.CompaniesBuffer.Values.FirstOrDefault();
            if (defaultCompany == null) return;
            DRADELIN.Base.Filials.Filial defaultFilial = DRADELIN.Base.Filials.Config.FilialsBuffer.Values.FirstOrDefault();
            if (defaultFilial == null) return;

            // The body runs through TransactionHelper.InTransaction, which is given the caller's
            // transaction and hands a transaction t to the body.
            TransactionHelper.InTransaction(t =>
            {
                SmsTemplatesManager templateManager = SmsTemplatesManager.Instance;
                foreach (SmsTemplate template in templateManager.GetTemplatesForClient())
                {
                    if (template.Params != null)
                    {
                        ClientTemplateParams p = template.Params as ClientTemplateParams;
                        if (p != null)
                        {
                            // Only the add-client and block-client flags apply. Contract and
                            // payment events never match here.
                            if ((p.OnAddClient && eventType == SystemEventTypes.AddClient) ||
                                (p.OnBlockClient && eventType == SystemEventTypes.BlockClient))
                            {
                                string ctext = templateManager.RenderSmsText(client, client.FIO.FirstName,
                                    client.FIO.MiddleName,
                                    client.FIO.Gender, null, null, null, 0, template.TemplateText, false, true, transaction);

                                string phone = client.Phones.NotificationClearingNumber;
                                // Both the rendered text and the notification number must be
                                // non-empty; otherwise this template is skipped.
                                if (!String.IsNullOrEmpty(ctext) && !String.IsNullOrEmpty(phone))
                                {
                                    // WhatsApp is used only when the template asks for it and the
                                    // integration setting equals the string "1".
                                    bool sendToWhatsApp = p.SendToWhatsApp && Integration.Config.Wazzap24_Enabled == "1";
                                    string messengerChannelId = "";

                                    // Example: with SMS disabled, a template that has
                                    // SendToWhatsApp set, and Wazzap24_Enabled = "1", a task is
                                    // still created with the messenger flag on.
                                    if (DRADELIN.Base.Modules.Configs.Smses.SmsesConfig.Instance.Enabled ||
                                        sendToWhatsApp)
                                    {
                                        // Created as the system user (-1, "system"), with the
                                        // default filial in both filial slots and the client id
                                        // filled in. No contract is attached (-1).
                                        SmsTask task = new SmsTaskItemsFactory().AddTask(-1, "system",
                                            defaultFilial.ID, defaultFilial.ID, defaultCompany.ItemID, phone, ctext, client.ID, client.DisplayShortName,
                                            -1, SmsTaskTypes.Event, -1, t, true, DateTime2.MinSystemDate,  sendToWhatsApp, messengerChannelId);

                                        if (task != null)
                                        {
                                            if (task.SendSms(transaction,true))
                                            {
                                                // Recorded under the client's full display name with
                                                // no contract attached.
                                                CreateSmsEvent(client.DisplayName, ctext, client, null, null, transaction);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// Событие для платежей
        /// </summary>
        /// <param name="pay">Платеж</param>
        /// <param name="isNewPay">Новый ли платеж</param>
        public void RaiseUserPayEvent(long userId, string userName, long filialId, PayTask pay, double totalKassaSumm, bool isNewPay, IDbTransaction transaction)
        {
            // Returns before any lookup when SMS is disabled.
            if (!DRADELIN.Base.Modules.Configs.Smses.SmsesConfig.Instance.Enabled)
                return;

            Exception e;
            ExceptionsEater.TryCallDefault(() =>
            {
                DRADELIN.Base.Filials.Filial f = null;
                // The filial comes from the payment's FilialId; if it is missing from the buffer,
                // rendering gets a null filial.
                if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(pay.FilialId))
                    f = DRADELIN.Base.Filials.Config.FilialsBuffer[pay.FilialId];

                SmsTemplatesManager templateManager = SmsTemplatesManager.Instance;
                foreach (var template in templateManager.GetTemplatesForUser())
                {
                    if (template.Params != null)
                    {
                        UserTemplateParams p = template.Params as UserTemplateParams;
                        if (p != null)
                        {
                            // The template matches by money direction: OnIncomeKassa matches
                            // incoming payments, and OnOutcomeKassa matches outgoing ones.
                            if ((p.OnIncomeKassa && pay.Direction == MoneyDirection.In) ||
                                (p.OnOutcomeKassa && pay.Direction == MoneyDirection.Out))
                            {
                                // Rendered with the payment and no contract or client; the
                                // new-or-changed line is placed in front of it below.
                                string eventTextResult = templateManager.RenderSmsText(null, "", "", Gender.Unknown, f, null,
                                    pay,
                                    totalKassaSumm, template.TemplateText, false, true, transaction);

                                if (isNewPay)
                                {
                                    eventTextResult = "Добавлен новый платеж" + Environment.NewLine + eventTextResult;
                                }
                                else
                                {
                                    eventTextResult = "Изменен платеж" + Environment.NewLine + eventTextResult;
                                }

                                // Если сообщения для пользователей нужно отправлять
                                foreach (string phone in p.UserPhones)
                                {
                                    // The filialId argument fills both filial slots. The company
                                    // comes from the payment, and the client and contract slots
                                    // are -1.
                                    var task = new SmsTaskItemsFactory().AddTask(userId,userName,filialId, filialId, pay.CompanyId, phone, eventTextResult, -1, phone, -1, SmsTaskTypes.Event, -1, transaction, false, DateTime2.MinSystemDate, false, "");
                                    if (task != null)
                                    {
                                        if (task.SendSms(transaction,true))
                                        {
                                            // After a successful send the contract is found
                                            // through the payment's BaseObjectId. If none is
                                            // found, the SMS remains sent but no event is
                                            // recorded.
                                            BaseDogovor d = new ContractItemsFactory().GetById(pay.BaseObjectId, null);
                                            if (d != null)
                                            {
                                                string fio = d.ClientFIO ?? "";
                                                ClientInfo client = new ClientItemsFactory().GetById(d.ClientId, transaction);
                                                CreateSmsEvent(fio, eventTextResult, client, d, null,
                                                    transaction);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }, out e);
        }
    }
}
