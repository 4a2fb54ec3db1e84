/*
 * Maps a JSON object whose photos field is a dictionary of string keys to string values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd.Dto
{
	public class PhotosResponse
	{
		[JsonProperty("photos")]
		public Dictionary<string, string> Photos { get; set; }
	}
}
