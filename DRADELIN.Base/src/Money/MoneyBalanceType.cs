/*
 * Balance kinds, implicitly numbered 0 to 2.
 */
namespace DRADELIN.Base.Money
{
	public enum MoneyBalanceType
	{
		OperationBalance,
		CurrentCalculationsDebit,
		DebitTotalSum
	}
}
