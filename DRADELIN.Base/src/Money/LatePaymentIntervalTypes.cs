/*
 * Late-payment bands; the values are codes (From30To59 is 100), not the day bounds in the names.
 */
namespace DRADELIN.Base.Money
{
	public enum LatePaymentIntervalTypes
	{
		None = 0,
		From1To7 = 10,
		From8To29 = 20,
		From30To59 = 100,
		From60To89 = 110,
		From90To119 = 120,
		From120 = 130
	}
}
