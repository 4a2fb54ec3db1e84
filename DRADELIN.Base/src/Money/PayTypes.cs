/*
 * Pay record kinds, numbered 0 to 3.
 */
namespace DRADELIN.Base.Money
{
	public enum PayTypes
	{
		Pay = 0,
		Calculation = 1,
		PaymentOrder = 2,
		PaymentRequest = 3
	}
}
