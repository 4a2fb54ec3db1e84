/*
 * Changes the approval status of a business object inside the caller's transaction, records the
 * change as a comment event on the object's event tape, and can optionally save the object. Throws
 * when the transaction or the object is null, or when the object does not implement
 * ISecurityStatement.
 */
using System;
using System.Collections.Generic;
using System.Data;

using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Events;

namespace DRADELIN.Base.Security.Processor
{
    public class ChangeSecurityState
    {
        public static void Execute(IBaseObject item, string securityStateTitle, string comment, long userId, string userName, bool needUpdateItem, IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new NullReferenceException("не задана транзакция");
            }
            if(item == null)
            {
                throw new NullReferenceException("объект не существует");
            }

            var resultComment = new List<string>();
            if (item is ISecurityStatement securityStatementResultSupport)
            {
                // The given status is looked up in the approval status dictionary. A match
                // supplies its LeftBorder as the numeric code; an unknown status stores 0, while
                // the text is still saved as given.
                var newStatus = Dictionaries.Config.GetValue(Security.Config.SecurityStatementDictCode, securityStateTitle,false);
                if(newStatus != null)
                {
                    securityStatementResultSupport.AggregatedSecurityStatusCode = newStatus.LeftBorder;
                }
                else
                {
                    securityStatementResultSupport.AggregatedSecurityStatusCode = 0;//система не знает про такой статус, просто ставим кастомный...
                }
                // Builds the comment lines. When the status text changes, a transition line is
                // added: old "inprogress" and new "success" give "inprogress -> success". If there
                // was no previous status, a current-status line is added instead. The caller's
                // comment follows. An unchanged status with an empty comment adds no event.
                if (securityStatementResultSupport.AggregatedSecurityStatusString != securityStateTitle)
                {
                    if(!string.IsNullOrEmpty(securityStatementResultSupport.AggregatedSecurityStatusString))
                    {
                        resultComment.Add(securityStatementResultSupport.AggregatedSecurityStatusString + " -> " + securityStateTitle);
                    }
                    else
                    {
                        resultComment.Add("текущий статус: " + securityStateTitle);
                    }
                }
                if (!string.IsNullOrEmpty(comment))
                {
                    resultComment.Add(comment);
                }
                securityStatementResultSupport.AggregatedSecurityStatusString = securityStateTitle;
                securityStatementResultSupport.LastSecurityStepAuthorName = userName;
                // The lines are joined with new lines into one comment event. A null event throws
                // the returned exception, or a generic error when none was returned.
                if (resultComment.Count > 0)
                {
                    Exception exResult;
                    var eventItem = EventsFactory.AddEvent(0, item.BaseObjectType, item.BaseObjectId, EventSlaveObjectType.Comment, "", userId, userName, "изменение статуса утверждения", string.Join(Environment.NewLine, resultComment.ToArray()), DateTime.Now, out exResult, true, transaction, false);
                    if (eventItem == null)
                    {
                        if (exResult == null)
                        {
                            throw new SimpleErrorMessageException("ошибка добавления события в ленту");
                        }
                        else
                        {
                            throw exResult;
                        }
                    }
                    else
                    {
                        // Stores the new event on objects that hold an event tape.
                        if (item is IEventTapeHolder eventTapeHolderItem)
                        {
                            eventTapeHolderItem.LastEventTapeComment = eventItem;
                        }
                    }
                }
                // When needUpdateItem is false, the status fields change only in memory and the
                // caller must save the object.
                if (needUpdateItem)
                {
                    Common.BaseObjects.BaseObjectHelper.ModifyBaseObject(item, transaction);
                }
            }
            else
            {
                throw new Exception("базовый тип не реализует интерфейс ISecurityStatement");
            }
        }
    }
}
