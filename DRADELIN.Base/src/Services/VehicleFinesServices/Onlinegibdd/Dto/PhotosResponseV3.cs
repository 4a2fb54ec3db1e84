/*
 * Maps a photos response that wraps the same string dictionary under data, next to a success flag,
 * onto the same Photos property name as PhotosResponse.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DRADELIN.Base.Services.VehicleFinesServices.Onlinegibdd.Dto
{
	public class PhotosResponseV3
	{
		[JsonProperty("success")]
		public bool Success { get; set; }

		[JsonProperty("data")]
		public Dictionary<string, string> Photos { get; set; }
	}
}
