namespace DRADELIN.Base.AccountsReceivable
{
	/// <summary>
	/// Статусы завершенности Делопроизводства
	/// </summary>
	public enum AccountsReceivableCompletionStatuses
	{
		/// <summary>
		/// Не определено
		/// </summary>
		None = 0,
		
		/// <summary>
		/// Успешно завершено
		/// </summary>
		Success = 1,
		
		/// <summary>
		/// Частично успешно завершено
		/// </summary>
		PartSuccess = 2,
		
		/// <summary>
		/// Неуспешно завершено
		/// </summary>
    	Unsuccess = 3,
    	
    	/// <summary>
		/// Отказано/Закрыто
		/// </summary>
    	Rejected = 4
	}
}
