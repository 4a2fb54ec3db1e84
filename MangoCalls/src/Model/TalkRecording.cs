namespace MangoCalls.Model
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// A recording event of a call: "Started" when recording begins, "Completed" when it ends.
    /// Timestamp is Unix time in seconds.
    /// </summary>
    public class TalkRecording
    {
        public string RecordingId { get; set; }
        public string RecordingState { get; set; }
        public string Entryid { get; set; }
        public string Callid { get; set; }
        public string Extension { get; set; }
        public long Timestamp { get; set; }
        public long CompletionCode { get; set; }
        public string Recipient { get; set; }
        public RecordingData RecordingData { get; set; }
        public ProviderType ProviderType { get; set; }

        [JsonIgnore]
        public bool Completed => RecordingState == "Completed";

        [JsonIgnore]
        public DateTime DateTime => DateTimeOffset.FromUnixTimeSeconds(Timestamp).LocalDateTime;
    }
}
