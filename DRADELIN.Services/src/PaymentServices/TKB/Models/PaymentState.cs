namespace DRADELIN.Services.PaymentServices.TKB.Models
{
	/// <summary>
	/// Текущие статусы операции
	/// </summary>
	public enum PaymentState
	{
		/// <summary>
		/// The values are not contiguous (6 and 8), so they have to be kept as they are and not
		/// renumbered.
		/// </summary>
		Unknown = -1,
		Success = 0,
		InProgress = 1,
		Error = 6,
		Cancelled = 8
	}
}
