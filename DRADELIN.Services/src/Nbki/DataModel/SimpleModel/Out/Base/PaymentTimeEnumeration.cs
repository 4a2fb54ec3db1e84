namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
	/// <summary>
	/// Unknown = -1 sits below New = 0, and values 2 to 6 rise with the overdue bucket.
	/// </summary>
	public enum PaymentTimeEnumeration
	{
		Unknown = -1,
		New = 0,           // новый кредит (платежи по нему не ожидались, с последнего обновления не производились)
		Correct = 1,       // своевременное погашение кредита
		/// <summary>
		/// Going by the comments, buckets 2 and 3 both cover about 30 days; the numeric codes are
		/// what set them apart.
		/// </summary>
		Expiration1 = 2,   // просрочка платежей на срок более 30 дней
		Expiration2 = 3,   // просрочка платежей на срок 30 и более дней
		Expiration3 = 4,   // просрочка платежей на срок 60 и более дней
		Expiration4 = 5,   // просрочка платежей на срок 90 и более дней
		Expiration5 = 6,   // просрочка платежей на срок 120 и более дней
		DealChange = 7,    // Признак «изменения получателя денежных средств по реструктурированному кредиту»
		Guarantee = 8,     // Признак «предъявления требований по исполнению обязательств по гарантии или поручительству»
		Hopeles = 9,
	};
}
