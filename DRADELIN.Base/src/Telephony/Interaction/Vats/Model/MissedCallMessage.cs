using MangoCalls.Model;

namespace DRADELIN.Base.Telephony.Interaction.Vats.Model {
    /// <summary>
    /// Message sent for a missed call, holding its summary.
    /// </summary>
    public class MissedCallMessage: VatsMessage {

        /// <summary>
        /// сводка по пропущенному звонку 
        /// </summary>
        public CallSummary Summary { get; set; }

    }
}
