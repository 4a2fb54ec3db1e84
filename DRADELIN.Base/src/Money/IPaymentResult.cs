/*
 * Payment outcome: the sum paid, the sum still to pay, and a result state.
 */
namespace DRADELIN.Base.Money
{
	public interface IPaymentResult
	{
		double PaydSum { get; }

		PaymentResultStates PaymentResultState { get; }

		double ToPaymentSum { get; }

		bool NotNeedPay { get; set; }

		bool IsPayment { get; }
	}
}
