/*
 * Holds one error entry, a numeric code and a message, from Teletype replies.
 */
namespace DRADELIN.Base.Integration.Teletype.Models
{
    public class ResponseError
    {
        public int code { get; set; }
        public string message { get; set; }
    }
}
