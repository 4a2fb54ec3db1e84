/*
 * Holds the shared success or failure part of an action reply, read from the JSON keys error and
 * errorMessage.
 */
namespace DRADELIN.Base.Services.VehicleFinesServices.Taksi._0nalog.Dto
{
    public class BaseActionResponse
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "error")]
        public bool IsError { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
