/*
 * Input pairing a client's integration id with a ClientServiceToken, which has no JsonProperty
 * attribute.
 */
using Newtonsoft.Json;
using DRADELIN.Base.Clients;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class SetRequrentInfoInputDto : BasicClientInputDto
	{
		public ClientServiceToken TokenInfo { get; set; }

	}
}
