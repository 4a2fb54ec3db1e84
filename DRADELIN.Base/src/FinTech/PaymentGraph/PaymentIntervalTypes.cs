namespace DRADELIN.Base.FinTech.PaymentGraph
{
	/// <summary>Типы способов формирования графика платежей</summary>
	public enum PaymentIntervalTypes
	{
		/// <summary> Не определенный тип. </summary>
		Untyped = -1,

		/// <summary> Фиксированная дата месяца. </summary>
		FixedDateInMonth,

		/// <summary> Фиксированный день недели. </summary>
		FixedDayOfWeek,

		/// <summary> Счетное число дней месяца. </summary>
		CountDaysInMonth,

		/// <summary> В последний день месяца. </summary>
		LastDayInMonth
	}
}
