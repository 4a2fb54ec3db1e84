/*
 * Input for storing an electronic signature for a client. Dates and versions arrive as strings and
 * are not parsed here; CompanyId is a plain long, so an omitted value deserializes to 0.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class ESignInfoInputDto : BasicClientInputDto
	{
		[JsonProperty("SignDate")]
		public string SignDate { get; set; }

		[JsonProperty("ContractVersion")]
		public string ContractVersion { get; set; }

		[JsonProperty("Documents")]
		public string[] Documents { get; set; }

		[JsonProperty("KeyTransport")]
		public string KeyTransport { get; set; }

		[JsonProperty("UserSignKey")]
		public string UserSignKey { get; set; }

		[JsonProperty("UserSignHash")]
		public string UserSignHash { get; set; }

		[JsonProperty("CompanyId")]
		public long CompanyId { get; set; }
	}
}
