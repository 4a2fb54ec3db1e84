namespace MangoCalls.Model
{
    /// <summary>
    /// Where a talk recording lies at the provider and what it is; Link may be a path relative to
    /// the provider's API, resolved when the recording is fetched.
    /// </summary>
    public class RecordingData
    {
        public long Duration { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
        public string Link { get; set; }
    }
}
