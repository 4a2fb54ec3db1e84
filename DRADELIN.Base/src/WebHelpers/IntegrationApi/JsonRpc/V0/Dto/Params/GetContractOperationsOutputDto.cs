/*
 * Returns a contract's operations, its calculations and a money summary. Both lists start as null,
 * so they serialize as JSON null unless they are filled.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using DRADELIN.Base.Contracts;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V0.Dto.Params
{
	public class GetContractOperationsOutputDto
	{
		[JsonProperty("Operations")]
		public List<OperationDto> Operations { get; set; } = null;

		[JsonProperty("ContractCalculations")]
		public List<CalculationDto> ContractCalculations { get; set; } = null;

		[JsonProperty("MoneyInfo")]
		public ContractMoneyInfoDto MoneyInfo { get; set; }
	}
}
