/*
 * Extension methods keep event records for a PhoneCall in step with the call: one creates an
 * InCall or OutCall event if none is found and refreshes the description of those found, the other
 * deletes them. Both look events up the same way, by baseObjectType, the two call slave types and
 * the call's Id, and run inside TransactionHelper.InTransaction with the caller's optional
 * transaction, wrapped by ExceptionsEater.TryCallDefault, whose bool is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Events;
using DRADELIN.Base.Telephony;

namespace DRADELIN.Base.Helpers
{
    public static class PhoneCallsHelper
    {
        /// <summary>
        /// newId is used only as the owner of a newly created event, not in the lookup.
        /// </summary>
        public static bool CreateAndFixEventsIfNotExist(this PhoneCall phoneCall,
            BaseObjectTypes baseObjectType,
            long newId,
            IDbTransaction transaction = null)
        {
            if (phoneCall == null)
            {
                throw new ArgumentNullException(nameof(phoneCall));
            }

            return ExceptionsEater.TryCallDefault(() =>
            {
                TransactionHelper.InTransaction(t =>
                {
                    // A null result becomes an empty list, so the count check and loop below
                    // always have a list to work on.
                    var events = EventsFactory.GetEvents(0,
                        baseObjectType,
                        null,
                        -1,
                        0,
                        new[] { EventSlaveObjectType.InCall, EventSlaveObjectType.OutCall },
                        null,
                        phoneCall.Id,
                        transaction: t) ?? new List<EventInfo>();

                    // After this branch adds an event, events is still the empty list, so the loop
                    // below does nothing on this pass.
                    if (events.Count == 0)
                    {
                        // A UserCode of zero or less is stored as no user, and an empty name falls
                        // back to a fixed label.
                        long? userCode = phoneCall.UserCode > 0 ? phoneCall.UserCode : (long?)null;
                        var userName = string.IsNullOrEmpty(phoneCall.UserName) ? "Телефония"
                            : phoneCall.UserName;

                        // Any direction other than Incoming is recorded as an outgoing call.
                        var evSOT = phoneCall.CallDirection == MangoCalls.Common.CallDirections.Incoming
                            ? EventSlaveObjectType.InCall
                            : EventSlaveObjectType.OutCall;

                        // The event time is the call's disconnect time, or the current local time
                        // while that is not set.
                        EventsFactory.AddEvent(0,
                            baseObjectType,
                            newId,
                            evSOT,
                            phoneCall.Id.ToString(),
                            userCode,
                            userName,
                            "",
                            PhoneCallEvent.CreatePhoneCallEvent(phoneCall).Serialize(),
                            phoneCall.DisconnectedDateTime ?? DateTime.Now,
                            out _,
                            tran: t);
                    }

                    foreach (var ev in events)
                    {
                        var desc = PhoneCallEvent.CreatePhoneCallEvent(phoneCall).Serialize();

                        // Only events whose stored description differs from the freshly serialized
                        // one are written back, so an unchanged call causes no updates.
                        if (ev.Description != desc)
                        {
                            ev.Description = desc;
                            ev.UpdateTask((System.Data.SqlClient.SqlTransaction)t);
                        }
                    }
                }, transaction);
            }, out _);
        }

        public static bool RemoveEvents(this PhoneCall phoneCall,
            BaseObjectTypes baseObjectType,
            IDbTransaction transaction = null)
        {
            if (phoneCall == null)
            {
                throw new ArgumentNullException(nameof(phoneCall));
            }

            return ExceptionsEater.TryCallDefault(() =>
            {
                TransactionHelper.InTransaction(t =>
                {
                    var events = EventsFactory.GetEvents(0,
                        baseObjectType,
                        null,
                        -1,
                        0,
                        new[] { EventSlaveObjectType.InCall, EventSlaveObjectType.OutCall },
                        null,
                        phoneCall.Id,
                        transaction: t) ?? new List<EventInfo>();

                    // Any stops at the first delete returning false, so later events are not
                    // attempted, and the throw ends the work inside the transaction.
                    if (events.Any(ev => !ev.DeleteTask((System.Data.SqlClient.SqlTransaction)t)))
                    {
                        throw new SimpleErrorMessageException("Не удалось удалить событие");
                    }
                }, transaction);
            }, out _);
        }
    }
}
