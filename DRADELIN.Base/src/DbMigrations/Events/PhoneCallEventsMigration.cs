/*
 * Rewrites the Description of the InCall and OutCall events that EventsFactory.GetEvents returns,
 * using a PhoneCallEvent serialized from the phone call each event points to. A non-null
 * transaction must be supplied.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Events;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Common.Utils.Parsing;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.DBMigrations.Events
{
    public static class PhoneCallEventsMigration
    {
        public static void FixCallEventsStructure(IDbTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException("transaction");

            var events = EventsFactory.GetEvents(0, null, null, -1, 0, new[] {EventSlaveObjectType.InCall, EventSlaveObjectType.OutCall}, transaction: transaction);
            var callsFactory = new PhoneCallsItemsFactory();

            // This string is serialized once and reused for every event whose call can't be found.
            // Such events get a blank PhoneCallEvent description in place of their old text.
            string emptyDesription = new PhoneCallEvent().Serialize();

            foreach (var ev in events)
            {
                // SlaveObjectId holds the call id. A value that parses to zero or less skips the
                // lookup and takes the empty description.
                long callId = ev.SlaveObjectId.ParseLongOrDefault();
                var call = callId > 0 ? callsFactory.GetById(callId) : null;
                var verifiedEvent = call == null ? null : PhoneCallEvent.CreatePhoneCallEvent(call);

                string description = verifiedEvent == null ? emptyDesription : verifiedEvent.Serialize();
                ev.Description = description;

                // The first failed update throws FAIL and stops the loop.
                if (!ev.UpdateTask(transaction as SqlTransaction))
                    throw new SimpleErrorMessageException("FAIL");
            }
        }
    }
}
