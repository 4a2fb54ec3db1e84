/*
 * Two enums for payment result events and payment states; each starts with None, the zero default
 * value.
 */
using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.UkassaAcquiring.PaymentResult
{
	public enum UkassaResponseEventType
	{
		None,
		WaitingForCapture,
		Succeeded,
		Canceled,
		RefundSucceeded
	}

	public enum UkassaResponseStates
	{
		None,
		Pending,
		WaitingForCapture,
		Succeeded,
		Canceled
	}
}
