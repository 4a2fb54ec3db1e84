namespace DRADELIN.Base.Money.Peny
{
	/// <summary>
	/// Undefined is -1, so the default value is PaymentTransaction.
	/// </summary>
	public enum TypeAccrualPeny
	{
		Undefined = -1,

		/// <summary>
		/// 1 день * число дней
		/// </summary>
		PaymentTransaction = 0
	}
}
