namespace DRADELIN.Base.Money
{
	/// <summary>
	/// Тип формирования суммы для перевода между счетами
	/// </summary>
	public enum SumTransformTypes
	{
		/// <summary>
		/// Не указан
		/// </summary>
		Untyped = 0,
		/// <summary>
		/// Сумма минус комиссия
		/// </summary>
		SumMinusComission,
		/// <summary>
		/// Сумма плюс комиссия
		/// </summary>
		SumPlusComission,
		/// <summary>
		/// Сумма по расчетам
		/// </summary>
		SumNoChange
	}
}
