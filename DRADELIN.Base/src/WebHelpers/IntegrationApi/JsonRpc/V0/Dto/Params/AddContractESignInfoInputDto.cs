/*
 * Signature input extended with a nullable ContractId that stays null when omitted.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class AddContractESignInfoInputDto : ESignInfoInputDto
	{
		[JsonProperty("ContractId")]
		public long? ContractId { get; set; }
	}
}
