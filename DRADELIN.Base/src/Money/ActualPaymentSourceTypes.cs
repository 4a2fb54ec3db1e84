/*
 * Sources for an actual payment, with Default at -1 and None at 0.
 */
namespace DRADELIN.Base.Money
{
	public enum ActualPaymentSourceTypes
	{
		Default = -1,
		None = 0,
		CashPoint = 1,
		PayRightNow = 2,
		PayLater = 3,
		AutomatedPaymentFromClientAccounts = 4,
	}
}
