namespace DRADELIN.Base.Operations
{
	/// <summary>
	/// Тип операции
	/// </summary>
	public enum OperationTypes
	{
		/// <summary>
		/// Отсутствует операция
		/// </summary>
		None = 0,
		/// <summary>
		/// Открытие договора
		/// </summary>
		OpenContract = 1,
		/// <summary>
		/// Продление
		/// </summary>
		ExtendContract = 2,
		/// <summary>
		/// Закрытие
		/// </summary>
		CloseContract = 3,
		/// <summary>
		/// Реализация имущества
		/// </summary>
		SaleProperty = 4,
		/// <summary>
		/// Выкуп имущества
		/// </summary>
		PurchaseProperty = 5,
		/// <summary>
		/// Расчет комиссионных с клиентом
		/// </summary>
		KomissionClose = 6,
		/// <summary>
		/// Отмена расчета ком. с клиентом.
		/// </summary>
		KomissionCanceled = 7,
		/// <summary>
		/// Регулярный платеж
		/// </summary>
		PeriodPay = 8,
		/// <summary>
		/// Оплата начислений
		/// </summary>
		Payment = 9,
		/// <summary>
		/// Перевод акт. средств F2
		/// </summary>
		MoneyMove = 10,
		/// <summary>
		/// Операция с лицевым счетом
		/// </summary>
		ClientAccount = 20,
		/// <summary>
		/// Выплата комиссии по расчетам кассы
		/// </summary>
		CashPointCalculation = 21,
		/// <summary>
		/// Изменение договора
		/// </summary>
		ChangeContract = 30,
		/// <summary>
		/// Взнос за договор
		/// </summary>
		ContractPrepayment = 40,
		/// <summary>
		/// Прекращение договора
		/// </summary>
		ContractTermination = 50,
		/// <summary>
		/// Перевод в реализацию
		/// </summary>
		MoveToRealisation = 60,
		/// <summary>
		/// Дефолты
		/// </summary>
		Defolt = 65,
		/// <summary>
		/// Общие операции не связанные с договором F3
		/// </summary>
		ServiceOperation = 70,
		/// <summary>
		/// Операции по расчетам с партнерами
		/// </summary>
		PartnerCalculations = 80,
		/// <summary>
		/// Обмен операциями
		/// </summary>
		ExchangeOperation = 90,
		/// <summary>
		/// These values continue the spaced-out numbering; code may store them as numbers.
		/// </summary>
		LatePayment = 100,
		GroupOperation = 110,
		/// <summary>
		/// Оплата, поступившая из банка
		/// </summary>
		PaymentFromBank = 120,
		/// <summary>
		/// Возврат транспортного средства
		/// </summary>
		ReturnVehicle = 130,
	}
}
