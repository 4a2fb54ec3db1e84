/*
 * Rounding modes. The value is a code, not the step: To50 is stored as 20.
 */
namespace DRADELIN.Base.Money
{
	public enum RoundTypes
	{
		Undefined = -1,
		None = 0,
		Top1 = 1,
		To10 = 10,
		To50 = 20,
		To100 = 30
	}
}
