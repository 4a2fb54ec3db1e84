/*
 * JSON employee with a numeric id and a phone number, using snake_case keys.
 */
namespace MangoCalls.Uiscom.Api.Dto.Common
{
    using Newtonsoft.Json;

    public class Employee
    {
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }
    }
}
