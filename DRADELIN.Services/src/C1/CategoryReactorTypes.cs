/*
 * Explicit values; None = 0 is what an unset field holds.
 */
namespace DRADELIN.Services.C1
{
	public enum CategoryReactorTypes
	{
		None = 0,
		Contragent = 1,
		Rule = 2,
		CurrentPayment = 3,
		Manual = 4
	}
}
