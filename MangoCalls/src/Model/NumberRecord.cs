namespace MangoCalls
{
    using System;
    using DRADELIN.Phone;
    using Newtonsoft.Json;

    /// <summary>
    /// One side of a call as the PBX reports it: the company line, the extension and the number as
    /// given. Stored as JSON on the call, so only the plain fields are serialized.
    /// </summary>
    public class NumberRecord
    {
        public string LineNumber { get; set; }
        public string NumberExtension { get; set; }
        public string OriginalNumber { get; set; }
        public string TakenFromCallId { get; set; }

        /// <summary>
        /// OriginalNumber parsed as a phone number; null when it is none (an extension, a SIP
        /// address, empty).
        /// </summary>
        [JsonIgnore]
        public Tuple<PhoneNumber, bool> ClearingNumber => OriginalNumber.ParseNumber();
    }
}
