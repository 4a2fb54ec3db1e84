namespace DRADELIN.Base.Acts
{
	/// <summary>
	/// Статусы акта
	/// </summary>
	public enum ActStates
	{
		/// <summary>
		/// Нулевое значение
		/// </summary>
		None = 0,
		
		/// <summary>
		/// Выбран
		/// </summary>
		Selected = 1,
		
		/// <summary>
		/// В работе
		/// </summary>
		InProgress = 2,
		
		/// <summary>
		/// Завершен
		/// </summary>
		Finished = 3,
		
		/// <summary>
		/// Отменён
		/// </summary>
		Canceled = 4,
		
		/// <summary>
		/// Аннулирован
		/// </summary>
		Aborted = 5,
		
		/// <summary>
		/// Черновик
		/// </summary>
		Draft = 6
	}
}
