/*
 * Message carrying a single TalkRecording, plus the inherited id and attempt.
 */
using MangoCalls.Model;

namespace DRADELIN.Base.Telephony.Interaction.Vats.Model {
    public class TalkRecordingMessage: VatsMessage {

        public TalkRecording Recording { get; set; }
    }
}
