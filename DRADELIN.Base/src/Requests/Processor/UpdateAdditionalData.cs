/*
 * Updates a request's SessionId and ClientInOficeVariant in one transaction and records each value
 * that actually changed as a comment event holding "old => new". Execute hands the optional outer
 * transaction to TransactionHelper.InTransaction. The loading, saving and both event writes all
 * use the transaction t that the helper supplies. GetFormFields describes the two optional string
 * fields that feed this update.
 */
using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Validation;
using DRADELIN.Validator.Validation;
using System.Data;

namespace DRADELIN.Base.Requests.Processor
{
    public class UpdateAdditionalData : ValidationProcessor
    {
        /// <summary>
        /// A null sessionId or clientInOficeVariant leaves that value as it is, and a request that
        /// cannot be found throws before anything is saved.
        /// </summary>
        public static void Execute(long requestId, User currentUser, string sessionId, string clientInOficeVariant, IDbTransaction transaction = null)
        {
             TransactionHelper.InTransaction((t) =>
            {
                bool sessionIdChanged = false;
                string oldSessionId = "";
                bool clientInOficeChanged = false;
                string oldClientInoficeVariant = "";

                var request = new RequestItemsFactory().GetById(requestId, t);
                if (request == null)
                    throw new Exception("переданная заявка не найдена");

                if (sessionId != null)
                {
                    // The value is trimmed before the comparison, so " abc" against a stored "abc"
                    // counts as no change and writes no event.
                    sessionId = sessionId.Trim();
                    if (request.SessionId != sessionId)
                    {
                        oldSessionId = request.SessionId;
                        // An empty old value is written as "пусто", so the event text reads "пусто
                        // => abc".
                        if (string.IsNullOrEmpty(oldSessionId))
                            oldSessionId = "пусто";

                        request.SessionId = sessionId;
                        sessionIdChanged = true;
                    }
                }

                // Unlike sessionId, the variant is compared as it is, without trimming.
                if (clientInOficeVariant != null && request.ClientInOficeVariant != clientInOficeVariant)
                {
                    oldClientInoficeVariant = request.ClientInOficeVariant;
                    request.ClientInOficeVariant = clientInOficeVariant;
                    clientInOficeChanged = true;
                }

                // Update runs even when neither value changed, and a failed save throws before any
                // event is written.
                if (!request.DBItem.Update(t))
                    throw new Exception("ошибка сохранения данных заявки");
                
                // The same e is the out target of both AddEvent calls, and it is not read
                // afterwards.
                Exception e;

                if (sessionIdChanged)
                {
                    // The event is written with currentUser's ID and FIO, so currentUser must not
                    // be null when the SessionId changes.
                    Events.EventsFactory.AddEvent(
                        0,
                        BaseObjectTypes.Request,
                        request.ItemID,
                        Events.EventSlaveObjectType.Comment,
                        "",
                        currentUser.ID,
                        currentUser.FIO,
                        "изменение SessionId",
                        oldSessionId + " => " + request.SessionId,
                        DateTime.Now,
                        out e,
                        true,
                        t
                    );
                }

                if (clientInOficeChanged)
                {
                    Events.EventsFactory.AddEvent(
                        0,
                        BaseObjectTypes.Request,
                        request.ItemID,
                        Events.EventSlaveObjectType.Comment,
                        "",
                        currentUser.ID,
                        currentUser.FIO,
                        "изменение Клиент в офисе",
                        oldClientInoficeVariant + " => " + request.ClientInOficeVariant,
                        DateTime.Now,
                        out e,
                        true,
                        t
                    );
                }

            }, transaction);
        }

        /// <summary>
        /// functionName is not read; every call returns the same two optional string fields.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>()
            {
                new FieldValidResult() { FieldCode = "infoSessionId", FieldTitle = "SessionID", FieldType = FieldType.String, IsRequired = false },
                new FieldValidResult() { FieldCode = "ddlClientInOficeVariants", FieldTitle = "Клиент в офисе", FieldType = FieldType.String, IsRequired = false },
            };
        }
    }
}
