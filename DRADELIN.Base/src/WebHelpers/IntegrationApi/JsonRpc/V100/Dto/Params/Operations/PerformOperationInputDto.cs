using System.Collections.Generic;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Operations
{
	/// <summary>
	/// Входной Дто для проведения операции.
	/// </summary>
	public class PerformOperationInputDto : ValidateObjectInputParams
	{
		/// <summary>
		/// Предерыдущие суммовые сущности.
		/// </summary>
		public List<SimpleMoneyHolderInputDto> PrevMoneyObjects { get; set; } = new List<SimpleMoneyHolderInputDto>();

		/// <summary>
		/// Новые суммовые сущности.
		/// </summary>
		public List<SimpleMoneyHolderInputDto> MoneyObjects { get; set; } = new List<SimpleMoneyHolderInputDto>();
	}
}
