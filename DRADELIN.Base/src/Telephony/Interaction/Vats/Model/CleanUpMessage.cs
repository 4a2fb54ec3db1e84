/*
 * Message carrying one Guid in CleaupId, besides the inherited id and attempt.
 */
using System;

namespace DRADELIN.Base.Telephony.Interaction.Vats.Model {
    public class CleanUpMessage: VatsMessage {
        public Guid CleaupId { get; set; }
    }
}
