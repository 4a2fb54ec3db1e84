namespace DRADELIN.Base.Money
{
	/// <summary>
	/// NotNeedPay is 4 and has no summary, unlike the other states.
	/// </summary>
	public enum PaymentResultStates
	{
		/// <summary>
		///     Не оплачено
		/// </summary>
		NotPayd = 0,

		/// <summary>
		///     Оплачено частично
		/// </summary>
		PartPayd = 1,

		/// <summary>
		///     Оплачено
		/// </summary>
		Payd = 2,

		/// <summary>
		///     Переплата
		/// </summary>
		Over = 3,
		NotNeedPay = 4
	}
}
