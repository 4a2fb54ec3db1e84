using Newtonsoft.Json;

namespace DRADELIN.Services.PaymentServices.Acquirinq.MandarinAcquiring.PaymentInit
{
	/// <summary>
	/// Тип ответа
	/// </summary>
	public enum ResponseObjectType
	{
		/// <summary>
		/// Implicit values: Transaction = 0, CardBinding = 1.
		/// </summary>
		Transaction,
		CardBinding
	}

	/// <summary>
	/// Ответ на инображение платежа
	/// </summary>
	public enum ResponseStatus
	{
		/// <summary>
		/// Операция отклонена
		/// </summary>
		Failed,
		
		/// <summary>
		/// Операция успешна
		/// </summary>
		Success,
		
		/// <summary>
		/// Выплата
		/// </summary>
		PayoutOnly
	}
}
