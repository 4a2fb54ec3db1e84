/*
 * Error body with a code and description, which MakeCall returns on failure.
 */
namespace MangoCalls.Mirerel.Api
{
    public class MirerelErrorResponse
    {
        public string errorCode { get; set; }
        public string description { get; set; }
    }
}
