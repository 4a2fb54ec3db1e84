namespace DRADELIN.Base.Money
{
	/// <summary>
	/// Values are implicit: 0 for CashPointReport through 3 for PaymentsReport.
	/// </summary>
	public enum MoneyReportTypes
	{
		/// <summary>
		/// Отчет по кассе
		/// </summary>
		CashPointReport,
		/// <summary>
		/// Отчет по источникам.
		/// </summary>
		SourcesReport,
		/// <summary>
		/// Операционный отчет.
		/// </summary>
		OperationsReport,
		/// <summary>
		/// Отчет по платежам.
		/// </summary>
		PaymentsReport,
	}
}
