namespace MangoCalls
{
    using System;
    using MangoCalls.Common;
    using MangoCalls.Model;
    using DRADELIN.Phone;
    using Newtonsoft.Json;

    /// <summary>
    /// One call event of a cloud PBX in the app's form, built by each provider's converter and sent
    /// through the telephony queue as JSON. CallState is the provider's state text ("Appeared",
    /// "Connected", "Disconnected", "OnHold"); TimestampString is Unix time in seconds.
    /// </summary>
    public class CallRecord
    {
        public CallDirections Direction { get; set; }
        public string CommandIdString { get; set; }
        public bool IsTransfer { get; set; }
        public string ApiKey { get; set; }
        public string EntryIdString { get; set; }
        public string CallIdString { get; set; }
        public string TimestampString { get; set; }
        public long Sequence { get; set; }
        public string CallState { get; set; }
        public NumberRecord PhoneFrom { get; set; }
        public NumberRecord PhoneTo { get; set; }
        public int DisconnectReasonInt { get; set; }
        public ProviderType ProviderType { get; set; }

        [JsonIgnore]
        public DateTime CallDateTime => DateTimeOffset.FromUnixTimeSeconds(long.Parse(TimestampString)).LocalDateTime;

        /// <summary>
        /// The company side of the call: the receiver of an incoming call, the caller of an
        /// outgoing one.
        /// </summary>
        private NumberRecord UserSide => Direction == CallDirections.Out ? PhoneFrom : Direction == CallDirections.In ? PhoneTo : null;

        [JsonIgnore]
        public string UserExtension => UserSide?.NumberExtension ?? "";

        /// <summary>
        /// The company line as the provider gave it, e.g. "74950000000" or "sip:user@pbx".
        /// </summary>
        [JsonIgnore]
        public string LineNumberOrigin => UserSide?.LineNumber ?? "";

        /// <summary>
        /// The company line in the form line aliases are kept in: its clearing number when it is a
        /// phone number, else as given.
        /// </summary>
        [JsonIgnore]
        public string LineNumberForMnemonic => LineNumberOrigin.ParseNumber().ToClearingNumber(LineNumberOrigin);

        /// <summary>
        /// The outside party's phone: the caller of an incoming call, the callee of an outgoing one.
        /// </summary>
        [JsonIgnore]
        public Tuple<PhoneNumber, bool> ExternalNumber =>
            (Direction == CallDirections.In ? PhoneFrom : Direction == CallDirections.Out ? PhoneTo : null)?.ClearingNumber;

        /// <summary>
        /// A call with no outside phone number, between extensions of the PBX.
        /// </summary>
        [JsonIgnore]
        public bool IsInner => ExternalNumber == null;
    }
}
