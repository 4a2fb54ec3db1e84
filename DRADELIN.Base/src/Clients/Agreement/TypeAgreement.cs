namespace DRADELIN.Base.Clients.Agreement
{
	/// <summary>
	/// Тип согласия
	/// </summary>
	public enum TypeAgreement
	{
		/// <summary>
		/// Не задано
		/// </summary>
		None = -1,
		
		/// <summary>
		/// "Согласие на обработку персональных данных"
		/// </summary>
		ProcessingPersonalData = 0,
		
		/// <summary>
		/// "Согласие на получение электронных чеков"
		/// </summary>
		ReceivingElectronicChecks = 1,
		
		/// <summary>
		/// "Запрос кредитной истории"
		/// </summary>
		CreditHistoryRequest = 2
	}
}
