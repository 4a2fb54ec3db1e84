namespace DRADELIN.Base.Clients
{
	/// <summary>
	/// Уровень риск-фактора
	/// </summary>
	public enum RiskFactorLevel
	{
		/// <summary>
		/// Низкий
		/// </summary>
		Low,
		
		/// <summary>
		/// Средний
		/// </summary>
		Middle,
		
		/// <summary>
		/// Высокий
		/// </summary>
		High,
	}
}
