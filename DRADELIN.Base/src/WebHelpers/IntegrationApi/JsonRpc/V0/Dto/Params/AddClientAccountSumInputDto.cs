/*
 * Input for adding a sum to a client's account, naming the client by integration id or phone. Sum,
 * SourceCode and the default filial and company ids are nullable, so omitted values stay null. It
 * does not extend BasicClientInputDto, so it cannot go to that overload of Helpers.GetDomClient.
 */
using Newtonsoft.Json;
using DRADELIN.Base.Clients;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class AddClientAccountSumInputDto
	{
		[JsonProperty("ClientIntegrationId")]
		public string ClientIntegrationId { get; set; }

		[JsonProperty("ClientPhone")]
		public string ClientPhone { get; set; }

		[JsonProperty("Sum")]
		public decimal? Sum { get; set; }

		[JsonProperty("SourceCode")]
		public long? SourceCode { get; set; }

		[JsonProperty("DefaultFilialId")]
		public long? DefaultFilialId { get; set; }

		[JsonProperty("DefaultCompanyId")]
		public long? DefaultCompanyId { get; set; }

		[JsonProperty("Comment")]
		public string Comment { get; set; }

		[JsonProperty("TokenInfo")]
		public ClientServiceToken TokenInfo { get; set; }

	}
}
