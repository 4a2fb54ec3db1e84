/*
 * Response with no payload; the get-only Status is always "OK".
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto
{
	public class EmptyDto
	{
		[JsonProperty("Status")]
		public string Status { get; } = "OK";
	}
}
