/*
 * Input naming one object for a client by its id and two descriptors; ObjectDescriptorString is
 * declared long, like ObjectDescriptorLong.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class SimpleObjectInputDto : BasicClientInputDto
	{
		[JsonProperty("ObjectId")]
		public long ObjectId { get; set; }

		[JsonProperty("ObjectDescriptorLong")]
		public long ObjectDescriptorLong { get; set; }

		[JsonProperty("ObjectDescriptorString")]
		public long ObjectDescriptorString { get; set; }
	}
}
