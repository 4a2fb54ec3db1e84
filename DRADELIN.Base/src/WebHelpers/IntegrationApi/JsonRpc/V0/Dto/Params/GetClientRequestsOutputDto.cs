/*
 * Returns a client's requests. Assignments are copied into a private list, and null gives an empty
 * list, so JSON always gets an array.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class GetClientRequestsOutputDto
	{
		[JsonProperty("Requests")]
		public IEnumerable<RequestDto> Requests
		{
			get { return _requests; }
			set
			{
				_requests.Clear();
				_requests.AddRange(value ?? Enumerable.Empty<RequestDto>());
			}
		}

		[JsonIgnore]
		private readonly List<RequestDto> _requests = new List<RequestDto>();
	}
}
