/*
 * Input for adding a request: the client's integration id plus an InputRequest payload.
 */
using Newtonsoft.Json;
using DRADELIN.Base.WebHelpers.Requests;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class AddRequestInputDto : BasicClientInputDto
	{
		[JsonProperty("InputData")]
		public InputRequest InputData { get; set; }
	}
}
