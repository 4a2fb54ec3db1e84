/*
 * Recording details read from JSON; GetRecordGlobalLink returns only url.
 */
namespace MangoCalls.Mirerel.Api
{
    public class MirerelCallRecordInfo
    {
        public string url { get; set; }
        public long expirationDate { get; set; }
        public string fileType { get; set; }
        public long fileSize { get; set; }
    }
}
