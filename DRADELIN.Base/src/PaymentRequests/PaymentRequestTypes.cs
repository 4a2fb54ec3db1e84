namespace DRADELIN.Base.PaymentRequests
{
	public enum PaymentRequestTypes
	{
		/// <summary>
		/// Unknown is -1, so the default value is Simple.
		/// </summary>
		Unknown = -1,

		/// <summary>
		/// Простая заявка
		/// </summary>
		Simple = 0,

		/// <summary>
		/// Сложная заявка - составляющая из основной заявки и дочерних
		/// </summary>
		Complex = 1
	}
}
