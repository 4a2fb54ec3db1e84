namespace DRADELIN.Base.Collaterals.CollateralContractLinks
{
	/// <summary>
	/// Типы привязок залогов к договорам
	/// </summary>
	public enum CollateralContractLinkTypes
	{		
		/// <summary>
		/// К договору
		/// </summary>
		In = 0,
		
		/// <summary>
		/// К договору вывода
		/// </summary>
		Out = 1
	}
}
