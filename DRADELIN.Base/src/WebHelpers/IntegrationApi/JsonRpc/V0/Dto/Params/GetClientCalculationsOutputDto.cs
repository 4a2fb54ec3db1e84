/*
 * Returns a client's calculations. The setter copies any sequence into a private list and turns
 * null into an empty one, so the serialized array is never null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class GetClientCalculationsOutputDto
	{
		[JsonProperty("Calculations")]
		public IEnumerable<CalculationDto> Calculations
		{
			get { return _calculations; }
			set
			{
				_calculations.Clear();
				_calculations.AddRange(value ?? Enumerable.Empty<CalculationDto>());
			}
		}

		[JsonIgnore]
		private readonly List<CalculationDto> _calculations = new List<CalculationDto>();
	}
}
