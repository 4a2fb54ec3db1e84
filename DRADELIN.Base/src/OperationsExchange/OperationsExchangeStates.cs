namespace DRADELIN.Base.OperationsExchange
{
	/// <summary>
	/// Состояние обмена
	/// </summary>
	public enum OperationsExchangeStates
	{
		/// <summary>
		/// None is 0, which makes it the default value.
		/// </summary>
		None = 0,

		Opened = 1,

		Closed = 2
	}
}
