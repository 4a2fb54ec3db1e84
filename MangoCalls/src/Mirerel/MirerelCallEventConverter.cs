/*
 * Turns a parsed subscription event into the program's call models: a CallRecord per call-state
 * event, a TalkRecording describing a recording, or a CallSummary for a finished call. All three
 * read the same fields. Personality sets the direction, TargetId up to its '@' is the target user,
 * the last redirection gives the receiving line, and ExtTrackingId serves as the call id. Times
 * arrive as numeric strings and are divided by 1000 with integer division. ConvertToCallRecord and
 * ConvertToCallSummary log and return null for events they cannot map, while
 * ConvertToTalkRecording makes no such checks.
 */
namespace MangoCalls.Mirerel
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using MangoCalls.Common;
    using MangoCalls.Model;

    using DRADELIN.Base.Common.Utils.Logging;

    public static class MirerelCallEventConverter
    {
        /// <summary>
        /// Maps one event to a CallRecord whose CallState follows from the event type. Only the In
        /// and Out directions produce a record; Undefined ends in null. Example: a
        /// CallReceivedEvent with StartTime "5500" gives state "Appeared" and TimestampString "5".
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleLossOfFraction")]
        public static CallRecord ConvertToCallRecord(this SubscriptionEvent instance)
        {
            if (null == instance)
            {
                Logger.Instance.Debug($"MirerelCallEventConverter ConvertToCallRecord null == instance");
                return null;
            }

            // "Originator" maps to Out and "Terminator" to In. Any other value, or a missing call,
            // leaves Undefined, which later yields null.
            CallDirections direction = instance.EventData?.Call?.Personality == "Originator" ? CallDirections.Out : instance.EventData?.Call?.Personality == "Terminator" ? CallDirections.In : CallDirections.Undefined;

            // commandIdString stays empty, because no case sets it.
            string commandIdString = "";
            string callState = "";
            NumberRecord from = null;
            NumberRecord to = null;
            string timestampString = "";

            // EventData is not null-checked here, so an event without eventData throws. A
            // non-numeric or missing time also throws from long.Parse. Held events map to
            // "OnHold" and released events to "Disconnected".
            switch (instance.EventData.Type)
            {
                // Originating, originated and received events all count as the call appearing, and
                // they are timed by StartTime.
                case "xsi:CallOriginatingEvent":
                case "xsi:CallOriginatedEvent":
                case "xsi:CallReceivedEvent":
                    callState = "Appeared";
                    timestampString = ((long.Parse(instance.EventData.Call.StartTime)) / 1000).ToString();
                    break;
                // Answer and transfer both count as connected and use AnswerTime.
                case "xsi:CallAnsweredEvent":
                case "xsi:CallTransferredEvent":
                    callState = "Connected";
                    timestampString = ((long.Parse(instance.EventData.Call.AnswerTime)) / 1000).ToString();
                    break;
                case "xsi:CallHeldEvent":
                    callState = "OnHold";
                    timestampString = ((long.Parse(instance.EventData.Call.HeldTime)) / 1000).ToString();
                    break;
                case "xsi:CallReleasedEvent":
                    callState = "Disconnected";
                    timestampString = ((long.Parse(instance.EventData.Call.ReleaseTime)) / 1000).ToString();
                    break;
                // Every other event type yields null.
                default:
                    Logger.Instance.Debug($"MirerelCallEventConverter ConvertToCallRecord switch (instance.EventType) default:");
                    return null;
            }


            if (string.IsNullOrEmpty(timestampString))
            {
                Logger.Instance.Debug($"MirerelCallEventConverter ConvertToCallRecord dateStamp == null");
                return null;
            }

            if (string.IsNullOrEmpty(callState))
            {
                Logger.Instance.Debug($"MirerelCallEventConverter ConvertToCallRecord string.IsNullOrEmpty(callState)");
                return null;
            }

            // Keeps the part of TargetId before the first '@', so "1234@pbx" becomes "1234". An id
            // with no '@', or with '@' at index 0, is kept whole, and a null TargetId throws.
            string realCallerForIn = instance.TargetId;
            if (realCallerForIn.IndexOf("@") > 0)
            {
                realCallerForIn = realCallerForIn.Substring(0, realCallerForIn.IndexOf("@"));
            }

            var callRedirections = instance.EventData.Call?.Redirections?.Redirection;

            // The receiving line is the address of the last redirection, so redirections to 201
            // and then 305 give 305. With no redirections, or a last one without an address, it is
            // the target user.
            string realReceiverPhone = callRedirections != null && callRedirections.Count > 0 ? callRedirections[callRedirections.Count - 1]?.Party?.Address?.Text ?? realCallerForIn : realCallerForIn;

            string mirerelCallId = instance.EventData.Call.ExtTrackingId;
            // A missing remote party or address gives an empty original number.
            string remoteCaller = instance.EventData?.Call.RemoteParty?.Address?.Text ?? "";

            // For In, the remote party is the original caller, and the target user is both the
            // from line and the to extension. For Out, the target user fills the whole from side
            // and the remote party is the original to number. Both sides carry the tracking id.
            switch (direction)
            {
                case CallDirections.In:
                    from = new NumberRecord { LineNumber = realCallerForIn, NumberExtension = "", OriginalNumber = remoteCaller, TakenFromCallId = mirerelCallId };
                    to = new NumberRecord { LineNumber = realReceiverPhone, NumberExtension = realCallerForIn, OriginalNumber = realCallerForIn, TakenFromCallId = mirerelCallId };
                    break;
                case CallDirections.Out:
                    from = new NumberRecord { LineNumber = realCallerForIn, NumberExtension = realCallerForIn, OriginalNumber = realCallerForIn, TakenFromCallId = mirerelCallId };
                    to = new NumberRecord { LineNumber = realCallerForIn, NumberExtension = "", OriginalNumber = remoteCaller, TakenFromCallId = mirerelCallId };
                    break;
            }

            // Reached only when the direction is neither In nor Out, since both of those cases set
            // from and to.
            if (null == to || null == from)
            {
                Logger.Instance.Debug($"MirerelCallEventConverter ConvertToCallRecord null == to || null == from");
                return null;
            }

            // Sequence and DisconnectReasonInt are set to -1 and IsTransfer to false. ApiKey holds
            // the subscription id, EntryIdString the call id, and CallIdString the tracking id.
            return new CallRecord 
            {
                Direction = direction,
                CommandIdString = commandIdString,
                IsTransfer = false,
                ApiKey = instance.SubscriptionId,
                EntryIdString = instance.EventData.Call.CallId,
                CallIdString = mirerelCallId,
                TimestampString = timestampString,
                Sequence = -1,
                CallState = callState,
                PhoneFrom = from,
                PhoneTo = to,
                DisconnectReasonInt = -1,
                ProviderType = ProviderType.Mirerel
            };
        }

        /// <summary>
        /// Builds a recording descriptor with state "Started" and zero duration, size and
        /// completion code. The instance, EventData, Call and Endpoint must all be non-null. The
        /// tracking id fills the recording, entry, call and extension ids.
        /// </summary>
        public static TalkRecording ConvertToTalkRecording(this SubscriptionEvent instance)
        {
            // A missing or non-numeric AnswerTime leaves 0, so Timestamp becomes 0 instead of
            // throwing.
            long.TryParse(instance.EventData.Call.AnswerTime, out long answerTimestamp);

            // Link is a path relative to the API base, /records/{tracking id}/{address of
            // record}/reference. GetRecordGlobalLink can rewrite this shape when it contains a
            // digits@host segment.
            RecordingData recordingData = new RecordingData
            {
                Duration = 0,
                Hash = "",
                Size = 0,
                Link = $"/records/{instance.EventData.Call.ExtTrackingId}/{instance.EventData.Call.Endpoint.AddressOfRecord}/reference"
            };

            return new TalkRecording 
            {
                RecordingId = instance.EventData.Call.ExtTrackingId,
                RecordingState = "Started",
                Entryid = instance.EventData.Call.ExtTrackingId,
                Callid = instance.EventData.Call.ExtTrackingId,
                Extension = instance.EventData.Call.ExtTrackingId,
                Timestamp = answerTimestamp / 1000,
                CompletionCode = 0,
                Recipient = "",
                RecordingData = recordingData,
                ProviderType = ProviderType.Mirerel
            };
        }

        /// <summary>
        /// Builds a CallSummary from a call's start and release times. Without either time it
        /// returns null, before the direction is checked. Example: StartTime "12000" and
        /// ReleaseTime "47999" give creation and forward times of 12 and an end time of 47, with
        /// talk time and entry result 0.
        /// </summary>
        [SuppressMessage("ReSharper", "PossibleLossOfFraction")]
        public static CallSummary ConvertToCallSummary(this SubscriptionEvent instance)
        {
            if (null == instance)
            {
                Logger.Instance.Debug($"MirerelCallEventConverter ConvertToCallSummary null == instance");

                return null;
            }

            // Same direction rule as in ConvertToCallRecord.
            CallDirections direction = instance.EventData?.Call?.Personality == "Originator" ? CallDirections.Out : instance.EventData?.Call?.Personality == "Terminator" ?  CallDirections.In : CallDirections.Undefined;

            string realCallerForIn = instance.TargetId;
            if (realCallerForIn.IndexOf("@") > 0)
            {
                realCallerForIn = realCallerForIn.Substring(0, realCallerForIn.IndexOf("@"));
            }

            var callRedirections = instance.EventData.Call?.Redirections?.Redirection;

            string realReceiverPhone = callRedirections != null && callRedirections.Count > 0 ? callRedirections[callRedirections.Count - 1]?.Party?.Address?.Text ?? realCallerForIn : realCallerForIn;

            string mirerelCallId = instance.EventData?.Call?.ExtTrackingId;
            string remoteCaller = instance.EventData?.Call?.RemoteParty?.Address?.Text ?? "";

            CallSummary result = new CallSummary();
            result.ProviderTypeLong = (long)ProviderType.Mirerel;
            result.EntryId = mirerelCallId;
            // LineNumber is the receiving line: the last redirection's address, or else the target
            // user.
            result.LineNumber = realReceiverPhone;

            NumberRecord from = null;
            NumberRecord to = null;

            string startTime = instance.EventData?.Call?.StartTime;
            string finishTime = instance.EventData?.Call?.ReleaseTime;

            if (string.IsNullOrEmpty(startTime) || string.IsNullOrEmpty(finishTime))
            {
                Logger.Instance.Debug($"MirerelCallEventConverter ConvertToCallSummary !startTime.HasValue || !finishTime.HasValue");
                return null;
            }

            // Only null or empty times are screened above, so a non-numeric time throws from
            // long.Parse.
            result.CreationTimeLong = (long.Parse(startTime)) / 1000;
            result.ForwardTimeLong = (long.Parse(startTime)) / 1000;

            result.TalkTimeLong = 0;
            result.EndTimeLong = (long.Parse(finishTime)) / 1000;
            result.EntryResultLong = 0;

            result.Direction = direction;

            switch (direction)
            {
                case CallDirections.In:
                    from = new NumberRecord { LineNumber = realCallerForIn, NumberExtension = "", OriginalNumber = remoteCaller, TakenFromCallId = mirerelCallId };
                    // As in ConvertToCallRecord, the incoming "to" party takes the target user as
                    // its original number.
                    to = new NumberRecord { LineNumber = realReceiverPhone, NumberExtension = realCallerForIn, OriginalNumber = realCallerForIn, TakenFromCallId = mirerelCallId };
                    break;
                case CallDirections.Out:
                    from = new NumberRecord { LineNumber = realCallerForIn, NumberExtension = realCallerForIn, OriginalNumber = realCallerForIn, TakenFromCallId = mirerelCallId };
                    to = new NumberRecord { LineNumber = realCallerForIn, NumberExtension = "", OriginalNumber = remoteCaller, TakenFromCallId = mirerelCallId };
                    break;
                // An Undefined direction discards the summary filled so far and returns null.
                default:
                    Logger.Instance.Debug($"MirerelCallEventConverter ConvertToCallSummary switch (instance.EventType) default:");
                    return null;
            }

            result.From = from;
            result.To = to;

            return result;
        }
    }
}
