/*
 * Returns found clients. The setter copies into a private list and maps null to empty, so Clients
 * always serializes as an array, possibly empty.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class GetClientsOutputDto
	{
		[JsonProperty("Clients")]
		public IEnumerable<ClientDto> Clients
		{
			get { return _clients; }
			set
			{
				_clients.Clear();
				_clients.AddRange(value ?? Enumerable.Empty<ClientDto>());
			}
		}

		[JsonIgnore]
		private readonly List<ClientDto> _clients = new List<ClientDto>();
	}
}
