namespace DRADELIN.Base.AddServices
{
	/// <summary>
	/// Перечень типов событий по доп.услуге
	/// </summary>
	public enum AddCalculationEventTypes
	{
		/// <summary>
		/// Не определено
		/// </summary>
		None = 0,
		
		/// <summary>
		/// Открытие договора
		/// </summary>
		Open = 1,
		
		/// <summary>
		/// Пролонгация
		/// </summary>
		Prolong = 2,
		
		/// <summary>
		/// Открытие + пролонгация
		/// </summary>
		OpenProlong = 3,
		
		/// <summary>
		/// Закрытие
		/// </summary>
		Close = 4,
		
		/// <summary>
		/// Любое событие
		/// </summary>
		AllEvents = 5,

		/// <summary>
		/// Открытие + закрытие
		/// </summary>
		OpenClose = 6
	}
}
