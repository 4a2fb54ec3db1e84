namespace DRADELIN.Base.Acts
{
	/// <summary>
	/// Ключ статуса подписи акта
	/// </summary>
	public enum ActSignState
	{
		/// <summary>
		/// Неизвестный статус по умолчанию
		/// </summary>
		Unknown = 0,
		
		/// <summary>
		/// Не подписан
		/// </summary>
		NotSigned = 1,
		
		/// <summary>
		/// Подписан цифровой подписью
		/// </summary>
		SignedDigit = 2,
		
		/// <summary>
		/// Подписан на бумаге
		/// </summary>
		SignedPaper = 3
	}
}
