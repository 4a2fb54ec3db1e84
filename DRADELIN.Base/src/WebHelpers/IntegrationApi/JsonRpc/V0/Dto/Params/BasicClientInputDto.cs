/*
 * Base for inputs that name a client by integration id, which Helpers.GetDomClient resolves.
 */
using Newtonsoft.Json;
using DRADELIN.Base.Clients;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class BasicClientInputDto
	{
		[JsonProperty("ClientIntegrationId")]
		public string ClientIntegrationId { get; set; }

	}
}
