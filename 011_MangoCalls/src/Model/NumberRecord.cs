namespace MangoCalls
{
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
    }
}
