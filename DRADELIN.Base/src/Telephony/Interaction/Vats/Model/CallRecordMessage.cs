/*
 * Message carrying a call state and a call record, plus the inherited id and attempt.
 */
using MangoCalls;

namespace DRADELIN.Base.Telephony.Interaction.Vats.Model {
    public class CallRecordMessage: VatsMessage {

        public CallState State { get; set; }

        public CallRecord Record { get; set; }
    }
}
