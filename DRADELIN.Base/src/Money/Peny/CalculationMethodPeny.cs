namespace DRADELIN.Base.Money.Peny
{
	/// <summary>
	/// Undefined is -1, so the default value is LastInterval.
	/// </summary>
	public enum CalculationMethodPeny
	{
		Undefined = -1,

		/// <summary>
		/// 1)% * Последний период (ПО назначению) 
		/// </summary>
		LastInterval = 0,

		/// <summary>
		/// % *Сумма интервалов
		/// </summary>
		SumInterval = 1,
	}
}
