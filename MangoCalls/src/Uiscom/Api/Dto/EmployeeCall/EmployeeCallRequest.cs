/*
 * JSON body for an employee call request. JsonProperty maps each property to its snake_case key,
 * and Employee nests as an object with id and phone_number.
 */
namespace MangoCalls.Uiscom.Api.Dto.EmployeeCall
{
    using MangoCalls.Uiscom.Api.Dto.Common;
    using Newtonsoft.Json;

    public class EmployeeCallRequest
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("first_call")]
        public string FirstCall { get; set; }
        [JsonProperty("virtual_phone_number")]
        public string VirtualPhoneNumber { get; set; }
        [JsonProperty("contact")]
        public string Contact { get; set; }
        [JsonProperty("employee")]
        public Employee Employee { get; set; }
    }
}
