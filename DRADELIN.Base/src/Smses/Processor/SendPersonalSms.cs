/*
 * Sends one message typed by hand for a client, optionally through a messenger channel, and
 * returns the created task. Execute checks the user's SMS module access and resolves the messenger
 * channel id. Inside a transaction it loads the contract, request and client, fills in a missing
 * name and phone from the client, and derives the company and filial. It then creates and sends
 * the task, throwing if sending fails, and finally records the message event. GetFormFields
 * describes the matching input form for validation.
 */
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Events;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Requests;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Users;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;
using System.Data;
using DRADELIN.Base.Integration;
using DRADELIN.Base.Integration.Wazzup24;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Common.Utils.Exceptions;
using IDbTransaction = System.Data.IDbTransaction;


namespace DRADELIN.Base.Smses.Processor
{
    /// <summary>
    /// Отправка СМС текстом (вручную через карточку клиента)
    /// </summary>
    public class SendPersonalSms : ValidationProcessor
    {
        /// <summary>
        /// Выполняет обработку
        /// </summary>
        /// <returns>Результат выполнения обработки</returns>
        public static SmsTask Execute(
            Tortalor.Aquilon2.Core.User currentUser,
            long filialId,
            long clientId,
            long contractId,
            long requestId,
            bool sendToWhatsApp,
            string channelName,
            // Контактная информация
            string text,
            string fio, string phone, IDbTransaction transaction = null)
        {
            // An access level of zero or below for "SMSModule" blocks the operation before any
            // lookup.
            if (currentUser.GetDataAddingAccessLevel("SMSModule") <= 0)
                throw new Exception("У вас недостаточно прав для совершения операции");

            string messengerChannelId = "";
            if (sendToWhatsApp)
            {
                Integration.Wazzup24.Classes.ChannelInfo channel = null;

                // Only the first enabled integration, in the order shown, is searched, and the
                // channel is matched by exact name. With the first one enabled, the others are
                // never consulted.
                if (Integration.Config.Wazzap24_Enabled == "1")
                    channel = Integration.Wazzup24.Manager.Chanells.FirstOrDefault(x => x.ChannelName == channelName);
                else if (Integration.Config.Teletype_Enabled == "1")
                    channel = Integration.Teletype.Manager.Chanells.FirstOrDefault(x => x.ChannelName == channelName);
                else if (Integration.Config.Umnico_Enabled == "1")
                    channel = Integration.Umnico.Manager.Chanells.FirstOrDefault(x => x.ChannelName == channelName);

                if (channel != null) 
                    messengerChannelId = String.IsNullOrEmpty(channel.channelId) ? channel.id : channel.channelId;

                // Asking for a messenger without a resolvable channel fails here, before any
                // database work.
                if (String.IsNullOrEmpty(messengerChannelId))
                    throw new Exception("Не выбран канал для отправки сообщения через мессенджеры");
            }

            SmsTask task = null;
            TransactionHelper.InTransaction(t =>
            {
                BaseDogovor contract = null;
                Request request = null;
                ClientInfo client = null;

                // Ids of zero or below mean "not given". A positive id that finds nothing is an
                // error that aborts the whole operation.
                if (contractId > 0)
                {
                    contract = new ContractItemsFactory().GetById(contractId, t);
                    if (contract == null)
                        throw new Exception("переданный договор не найден");
                }

                if (requestId > 0)
                {
                    request = new RequestItemsFactory().GetById(requestId, t);
                    if (request == null)
                        throw new Exception("переданная заявка не найдена");
                }

                // The client is always required, unlike the contract and the request.
                client = new ClientItemsFactory().GetById(clientId, t);
                if (client == null)
                    throw new Exception("переданный клиент не найден");

                // Empty name and phone are filled from the client, so the form may leave both
                // blank.
                if (String.IsNullOrEmpty(fio))
                    fio = client.DisplayName;

                if (String.IsNullOrEmpty(phone))
                    phone = client.Phones.NotificationClearingNumber;

                // Company and filial come from the contract when one is given, otherwise from the
                // client's last contract. Example: contractId 0 gives -1 here, which is then
                // replaced by LastContractCompanyId.
                long companyId = contract?.CompanyId ?? -1;
                if (companyId <= 0 && client != null)
                    companyId = client.LastContractCompanyId;
                long filId = contract?.FilialId ?? -1;
                if (filId <= 0 && client != null)
                    filId = client.LastContractFilialId;

                // The filialId argument and the derived filId fill the two filial slots. The task
                // type is Personal, and the contract slot gets -1 when there is no contract.
                task = new SmsTaskItemsFactory().AddTask(
                currentUser.ID, currentUser.FIO ?? "", filialId, filId, companyId,
                phone, text, clientId, fio, contract?.ItemID ?? -1, SmsTaskTypes.Personal, -1, t, false, DateTime2.MinSystemDate, sendToWhatsApp, messengerChannelId);

                // A null task or a failed send throws inside the transaction with the task's send
                // error; task?. keeps the message valid when the task is null.
                if (task == null || !task.SendSms(t, true))
                    throw new Exception(
                        $"При отправке сообщения произошли ошибки: {task?.SmsSendError}. Операция отменена.");

                Exception ex;

                // The outcome reported in ex is never read, so the task is still returned whatever
                // the event-recording step reports.
                ExceptionsEater.TryCallDefault(() =>
                {
                    SmsEventHelper.CreateSmsEvent(client, contract, request?.ToModuleDto(), currentUser.ID,
                        currentUser.FIO, fio ?? "", text ?? "", t);
                }, out ex);
            }, transaction);
            // Assigned inside the transaction lambda; it holds the sent task when no exception
            // escaped.
            return task;
        }

        /// <summary>
        /// Получить поля формы
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // ClientId must be positive digits and the text must be non-empty. Phone and Fio are
            // optional because Execute falls back to the client's own values.
            return new List<FieldValidResult>
            {
                new FieldValidResult{ FieldCode = "ClientId", FieldTitle = "id клиента", FieldType = FieldType.Numeric,
                    ValidationValueType = ValidationValueType.PositiveDigitsOnly},
                new FieldValidResult{ FieldCode = "ContractId", FieldTitle = "id договора", FieldType = FieldType.Numeric},
                new FieldValidResult{ FieldCode = "RequestId", FieldTitle = "id заявки", FieldType = FieldType.Numeric},
                
                new FieldValidResult{ FieldCode = "chbSendToWhatsApp", FieldTitle = "Попробовать отправить в WhatsApp", FieldType = FieldType.Bool }, 
                new FieldValidResult{ FieldCode = "ddlChannel", FieldTitle = "Канал", FieldType = FieldType.Text }, 
                new FieldValidResult{ FieldCode = "txtSmsText", FieldTitle = "Текст сообщения", FieldType = FieldType.Text , ValidationValueType = ValidationValueType.NonEmptyText}, 
                new FieldValidResult{ FieldCode = "Phone", FieldTitle = "Номер телефона", FieldType = FieldType.Text , IsRequired = false }, // Если заявка привязана к клиенту, то это поле не нужно
                new FieldValidResult{ FieldCode = "Fio", FieldTitle = "ФИО", FieldType = FieldType.Text , IsRequired = false },
            };
        }
    }
}
