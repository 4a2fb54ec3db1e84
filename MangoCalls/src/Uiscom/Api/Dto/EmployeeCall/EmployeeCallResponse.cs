/*
 * Reply that holds the session id from "call_session_id".
 */
namespace MangoCalls.Uiscom.Api.Dto.EmployeeCall
{
    using Newtonsoft.Json;

    public class EmployeeCallResponse
    {
        [JsonProperty("call_session_id")]
        public string CallSessionId { get; set; }
    }
}
