namespace DRADELIN.Base.Money.Peny
{
	/// <summary>
	/// Варианты с какой суммой считать пени
	/// </summary>
	public enum TypeTaxableSum
	{
		/// <summary>
		/// Undefined is -1, so the default value is ToPayment.
		/// </summary>
		Undefined = -1,

		/// <summary>
		/// Расчитывать пени с суммы по назначению платежа
		/// </summary>
		ToPayment = 0,

		/// <summary>
		/// Расчитывать пени с всей суммы платежа
		/// </summary>
		Total = 1
	}
}
