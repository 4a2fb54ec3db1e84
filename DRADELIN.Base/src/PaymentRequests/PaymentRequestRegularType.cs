/*
 * Repeat periods for payment requests; None is 0.
 */
namespace DRADELIN.Base.PaymentRequests
{
	public enum PaymentRequestRegularType
	{
		None = 0,

		Month = 1,

		Week = 2,

		Day = 3
	}
}
