namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Money
{
	/// <summary>
	/// Выходной Дто для применения и проверки промо кода
	/// </summary>
	public class ApplyPromoCodeOutputDto
	{
		/// <summary>
		/// Defaults to an empty string, so an unset error never reaches the client as null.
		/// </summary>
		public string PromoError { get; set; } = "";
	}
}
