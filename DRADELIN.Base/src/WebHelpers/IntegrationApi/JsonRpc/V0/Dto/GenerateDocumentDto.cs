/*
 * Describes a generated document returned by its type, URL and file name.
 */
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto
{
	public class GenerateDocumentDto
	{
		[JsonProperty("Type")]
		public string Type { get; set; }

		[JsonProperty("Url")]
		public string Url { get; set; }

		[JsonProperty("FileName")]
		public string FileName { get; set; }
	}
}
