/*
 * Money direction; Undefined is 0, so it is the default value.
 */
namespace DRADELIN.Base.Money
{
	public enum MoneyDirection
	{
		Undefined = 0,
		In = 1,
		Out = 2,
		Internal = 3
	}
}
