/*
 * Holds the contracts returned for a client. The setter clears and refills one private list, and a
 * null value counts as empty, so Contracts never reads as null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

#pragma warning disable CS1591, CS1573, CS0612, CS0618

namespace DRADELIN.Common.IntegrationApi.V0.Dto.Params
{
	public class GetClientContractsOutputDto
	{
		#region Свойства
		[JsonProperty("Contracts")]
		public IEnumerable<ContractDto> Contracts
		{
			get { return _contract; }
			set
			{
				_contract.Clear();
				_contract.AddRange(value ?? Enumerable.Empty<ContractDto>());
			}
		}
		[JsonIgnore]
		readonly List<ContractDto> _contract = new List<ContractDto>();
		#endregion
	}
}
