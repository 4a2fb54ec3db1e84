/*
 * Deposit states; Undefined is 0, so it is the default value.
 */
namespace DRADELIN.Base.Money
{
	public enum DepositStates
	{
		Undefined = 0,

		None = 1,

		NotPayd = 2,

		Payd = 3,

		Returned = 4
	}
}
