/*
 * Explicit values; Unknown is -1, so an unset PaymentState reads as New, not Unknown.
 */
namespace DRADELIN.Services.PaymentServices.AlphaKvell.Models
{
	/// <summary>
	///     Статус платежа
	/// </summary>
	public enum PaymentState
	{
		Unknown = -1,
		New = 0,
		Processing = 1,
		Canceled = 2,
		Completed = 3,
		Refunded = 4,
		PartRefunded = 5,
		Reversed = 6,
		PartReversed = 7
	}
}
