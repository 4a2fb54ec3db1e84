/*
 * Updates a client's characteristic (Comment) and logs the change to the event feed. All of this
 * runs in one transaction through TransactionHelper.InTransaction, using the caller's transaction
 * if one is passed. Execute loads the client and applies a changed comment, stamping it with the
 * UTC time and the user. It then saves the client and, if the comment changed, adds a JSON
 * change-history event. GetFormFields declares a single optional string form field for the
 * characteristic.
 */
namespace DRADELIN.Base.Clients.Processor
{
    using Tortalor.Aquilon2.Core;
    using LANBEREX.Fields;
    using Clients;
    using Events;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Validator.Validation;
    using Validator;
    using DRADELIN.Base.Common.Transactions;

    /// <summary>
    /// процессор обновления дополнительных данных клиента
    /// </summary>
    public class UpdateAdditionalData : Validation.ValidationProcessor
    {
        /// <summary>
        /// выполнение процессора
        /// </summary>
        /// <param name="clientId">код клиента</param>
        /// <param name="currentUser">текущий пользователь</param>
        /// <param name="comment">характеристика клиента</param>
        public static void Execute(Int64 clientId, User currentUser, string comment, IDbTransaction transaction = null)
        {
            DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(t =>
            {
                ClientItemsFactory factory = new ClientItemsFactory();
                // An unknown clientId throws before anything is written.
                ClientInfo client = factory.GetById(clientId, t) ?? throw new Exception("переданный клиент не найден");
                ChangesHistoryItemMessage evntMessage = null;

                // A null comment means "leave as is". An equal comment is also skipped, so no
                // history message is built.
                if ((comment != null) && (comment != client.Comment))
                {
                    evntMessage = new ChangesHistoryItemMessage() { Changes = new List<FieldChange>() { new FieldChange() { FiledGroupName = "Карточка клиента", FiledName = "Характеристика клиента", NewValue = comment, OldValue = client.Comment, NewShortValue = comment, OldShortValue = client.Comment } } };
                    client.Comment = comment;
                    client.CommentModifiedDateUtc = DateTime.UtcNow;
                    client.CommentModifiedByUser = currentUser;
                }

                // The client is saved even when nothing changed.
                factory.Modify(client, t);

                // A null message here means the comment was unchanged, so no event is added.
                if (evntMessage != null && evntMessage.IsActive)
                {
                    Exception error = null;
                    // AddEvent signals failure by returning null and may report the cause through
                    // error.
                    if (EventsFactory.AddEvent(0, DRADELIN.Base.Common.BaseObjects.BaseObjectTypes.Client, client.ItemID, EventSlaveObjectType.JSonChangesHistoryItem, "", currentUser.ID, currentUser.FIO, "", JsonConvert.SerializeObject(evntMessage), DateTime.Now, out error, false, t, false) == null)
                    {
                        // With no reported cause, a generic message exception is thrown; otherwise
                        // the reported exception is rethrown out of the transaction callback.
                        if (error == null)
                            throw new DRADELIN.Base.Common.Utils.Exceptions.SimpleErrorMessageException("ошибка добавления события в ленту");
                        else
                            throw error;
                    }
                }
            }, transaction);
        }

        /// <summary>
        /// возвращает поля формы из контекста выполнения функции
        /// </summary>
        /// <param name="functionName">имя вызываемой функции</param>
        /// <returns></returns>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>()
            {
                new FieldValidResult(){FieldCode = "txtComment", FieldTitle = "Характеристика клиента", FieldType = FieldType.String, IsRequired = false}
            };
        }
    }
}
