namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Operations
{
	/// <summary>
	/// Входной Дто для простой суммовой сущности.
	/// </summary>
	public class SimpleMoneyHolderInputDto
	{
		/// <summary>
		/// Идентификатор записи.
		/// </summary>
		public long Id { get; set; } = -1;

		/// <summary>
		/// Описание суммовой сущности.
		/// </summary>
		public string MoneyDescription { get; set; } = "";

		/// <summary>
		/// Сумма.
		/// </summary>
		public double Sum { get; set; }

		/// <summary>
		/// Учетная сумма.
		/// </summary>
		public double DirectionSum { get; set; }
	}
}
