/*
 * Partner payment schemes, numbered 0 (None) to 7.
 */
namespace DRADELIN.Base.Money
{
	public enum PartnerShemeTypes
	{
		None = 0,
		SumByDay = 1,
		SumByMonth = 2,
		SumByUsage = 3,
		PercentByCalculations = 4,
		PercentByPayments = 5,
		SumByUsagePlusCalcAdditional = 6,
		PercentByPaymentsPlusCalcAdditional = 7,
	}
}
