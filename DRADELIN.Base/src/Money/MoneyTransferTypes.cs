/*
 * Transfer kinds, numbered 0 (None) to 4.
 */
namespace DRADELIN.Base.Money
{
	public enum MoneyTransferTypes
	{
		None = 0,
		Cash = 1,
		Bank = 2,
		EMoney = 3,
		PreAuthorization = 4,
	}
}
