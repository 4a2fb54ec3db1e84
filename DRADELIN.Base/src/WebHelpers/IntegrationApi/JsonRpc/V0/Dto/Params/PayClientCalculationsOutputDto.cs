/*
 * Returns a list of operations, serialized under the JSON name "Operation" although the property
 * is named Operations.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class PayClientCalculationsOutputDto
	{
		[JsonProperty("Operation")]
		public List<OperationDto> Operations { get; set; }
	}
}
