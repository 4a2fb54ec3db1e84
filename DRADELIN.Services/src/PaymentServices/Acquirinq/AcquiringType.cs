namespace DRADELIN.Services.PaymentServices.Acquirinq
{
	/// <summary>
	/// Тип процессинга
	/// </summary>
	public enum AcquiringType : long
	{
		/// <summary>
		/// The enum is backed by long with explicit values, so a stored code keeps its processor if
		/// members are reordered.
		/// </summary>
		None = 0,
		Ukassa = 1,
		Cloudpayments = 2,
		Tinkof = 3,
		TinkofTKS = 4,
		TinkofTKSPayment = 5,
		Mandarin = 6,
		Moneta = 7,
		AlphaKvell = 8,

		/// <summary>
		/// The names the contract layer (DRADELIN.Common, LKProcessor) reads the same processors under.
		/// </summary>
		none = None, ukassa = Ukassa, cloudpayments = Cloudpayments, tinkof = Tinkof, mandarin = Mandarin, moneta = Moneta, alphakvell = AlphaKvell
    }
}
