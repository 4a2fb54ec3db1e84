namespace MangoCalls.Dto
{
    /// <summary>
    /// One telephony event as it travels through the queue: its kind and the JSON of the
    /// CallRecord, CallSummary or TalkRecording it carries.
    /// </summary>
    public class MangoEvent
    {
        public MangoEventType Type { get; set; }
        public string JsonValue { get; set; }
    }
}
