namespace DRADELIN.Services.Ascort
{
	/// <summary>
	/// Командный объект сообщения "SecuredLoanAgreement"
	/// Субконто счета аналитического учета 51Ю «Договоры займа» (можно и таро)
	/// </summary>
	public class SecuredLoanAgreementMsg : BasicMsg<ContractObject>
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public SecuredLoanAgreementMsg() => MsgType = "SecuredLoanAgreement";

		/// <summary>
		/// Формат сообщения для записи в csv
		/// </summary>
		/// <returns>Формат сообщения для записи в csv</returns>
		public override string ToCsvFormat()
		{
			// When MsgData is null only "SecuredLoanAgreement;" is returned.
			var res = MsgType + ";";
			if (MsgData != null)
			{
				res += "ID: " + MsgData.ID + ";";
				res += "Num: " + MsgData.Num + ";";
				res += "Dept: " + MsgData.Dept + ";";
				res += "Client: " + MsgData.Client + ";";
				// PaymentSchedule defaults to an empty string, so an unset value prints as
				// "PaymentSchedule: ;" and not as a null marker.
				res += "PaymentSchedule: " + MsgData.PaymentSchedule + ";";
				res += "Date: " + MsgData.Date + ";";
				res += "Amount: " + MsgData.Amount + ";";
				// InterestRate is a double printed with the current culture, so 12.5 may appear as
				// "12,5".
				res += "InterestRate: " + MsgData.InterestRate + ";";
				res += "BeginDate: " + MsgData.BeginDate + ";";
				res += "EndDate: " + MsgData.EndDate + ";";
				res += "FinancialProduct: " + MsgData.FinancialProduct + ";";
				res += "LoanMethod: " + MsgData.LoanMethod + ";";
				// RussianResident prints as "True" for a resident and "False" for a non-resident.
				res += "RussianResident: " + MsgData.RussianResident + ";";
				res += "ExternalAccrualCalc: " + MsgData.ExternalAccrualCalc + ";";
				// Leverage is the last field written; Vehicle exists on ContractObject but is not
				// included in this line.
				res += "Leverage: " + MsgData.Leverage + ";";
			}
			return res;
		}
	}

	/// <summary>
	/// Информация о договоре
	/// </summary>
	public class ContractObject
	{
		/// <summary>
		/// Код договора займа
		/// </summary>
		public string ID { get; set; } = "";//Код договора займа

		/// <summary>
		/// Номер договора в формате  XXXXXXXXXXXXXXXXXXXXXXXXXX
		/// </summary>
		public string Num { get; set; } = "";//Номер договора

		/// <summary>
		/// Код организации
		/// </summary>
		public string Dept { get; set; } = "";//Код организации

		/// <summary>
		/// Код контрагента (клиента)
		/// </summary>
		public string Client { get; set; } = "";//Код контрагента

		/// <summary>
		/// Код графика погашения
		/// NULL – Первичный график
		/// </summary>
		public string PaymentSchedule { get; set; } = "";//Код графика погашения

		/// <summary>
		/// Дата договора
		/// </summary>
		public string Date { get; set; } = "";//Дата договора

		/// <summary>
		/// Сумма ОД
		/// </summary>
		public double Amount { get; set; }//Сумма ОД

		/// <summary>
		/// Дата начала договора
		/// </summary>
		public string BeginDate { get; set; } = "";//Дата начала договора

		/// <summary>
		/// Дата окончания договора
		/// </summary>
		public string EndDate { get; set; } = "";//Дата окончания договора

		/// <summary>
		/// Процентная ставка (число значимых разрядов не должно превышать 7, после запятой - 2)
		/// </summary>
		public double InterestRate { get; set; }//Процентная ставка

		/// <summary>
		/// Код финансового продукта, связанный с типом займа (например, "БАЙ" или "Со скидками"
		/// </summary>
		public string FinancialProduct { get; set; } = "";//Код финансового продукта, связанный с типом займа (например, "БАЙ" или "Со скидками"

		/// <summary>
		/// Видом погашения займа: аннуитетный, комбинированный,
		/// дифференцированный или разовый (например, -1, 0, 1)
		/// </summary>
		public string LoanMethod { get; set; } = "";//Вид погашения займа

		/// <summary>
		/// Признак нерезидентности ( false – нерезидент , true – резидент )
		/// </summary>
		public bool RussianResident { get; set; }//Признак нерезидентности ( false – нерезидент , true – резидент )

		/// <summary>
		/// Признак нерезидентности ( false - начисление процентов всегда внутри РЦ , true - начисление процентов может быть вне РЦ )
		/// </summary>
		public bool ExternalAccrualCalc { get; set; }//ExternalAccrualCalc

		/// <summary>
		/// Плечо
		/// </summary>
		public double Leverage { get; set; }//Leverage

		/// <summary>
		/// Автомобильный и Байлайн
		/// </summary>
		public bool Vehicle { get; set; }//Vehicle
	}
}
