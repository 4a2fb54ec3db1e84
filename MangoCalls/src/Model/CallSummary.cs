namespace MangoCalls.Model
{
    using System;
    using MangoCalls.Common;
    using DRADELIN.Phone;
    using Newtonsoft.Json;

    /// <summary>
    /// Summary of one finished call entry. The *TimeLong values are Unix time in seconds, 0 when
    /// unknown; ProviderTypeLong holds a ProviderType value.
    /// </summary>
    public class CallSummary
    {
        public long ProviderTypeLong { get; set; }
        public string EntryId { get; set; }
        public string LineNumber { get; set; }
        public long CreationTimeLong { get; set; }
        public long ForwardTimeLong { get; set; }
        public long TalkTimeLong { get; set; }
        public long EndTimeLong { get; set; }
        public long EntryResultLong { get; set; }
        public long DisconnectReasonLong { get; set; }
        public CallDirections Direction { get; set; }
        public NumberRecord From { get; set; }
        public NumberRecord To { get; set; }

        [JsonIgnore]
        public DateTime? AppearedDateTime => ToDateTime(CreationTimeLong);

        [JsonIgnore]
        public DateTime? DisconnectedDateTime => ToDateTime(EndTimeLong);

        /// <summary>
        /// The user's extension is on the receiving side of an incoming call and on the calling
        /// side of an outgoing one.
        /// </summary>
        [JsonIgnore]
        public string UserExtension => (Direction == CallDirections.Out ? From : To)?.NumberExtension ?? "";

        /// <summary>
        /// The line in the form line aliases are kept in: its clearing number when it is a phone
        /// number, else as given.
        /// </summary>
        [JsonIgnore]
        public string LineNumberForMnemonic => (LineNumber ?? "").ParseNumber().ToClearingNumber(LineNumber ?? "");

        private static DateTime? ToDateTime(long seconds) =>
            seconds > 0 ? DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime : (DateTime?)null;
    }
}
