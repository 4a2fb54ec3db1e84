/*
 * Input for adding a client by phone and name; ExternalCode has no JsonProperty attribute and
 * defaults to empty.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class AddClientInputDto
	{
		[JsonProperty("PhoneNumber")]
		public string PhoneNumber { get; set; }

		[JsonProperty("ClientName")]
		public string ClientName { get; set; }

		public string ExternalCode { get; set; } = "";
	}
}
