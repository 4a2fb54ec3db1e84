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
		/// <summary>
		/// Выдача по договору лизинга
		/// </summary>
		IssuanceLeasing = 140,
		/// <summary>
		/// Выдача займа
		/// </summary>
		IssuanceLunch = 150,
		/// <summary>
		/// Закрытие договора лизинга
		/// </summary>
		ClosingContractWithLeasing = 160,
		/// <summary>
		/// Оплата одной суммой
		/// </summary>
		PayOneSum = 170,
		/// <summary>
		/// Дополнительное соглашение по договору лизинга
		/// </summary>
		AdditionalAgreementLeasingPart = 180,
		/// <summary>
		/// Реструктуризация договора лизинга
		/// </summary>
		RestructContractLeasing = 190,
		/// <summary>
		/// Реструктуризация договора лизинга при просрочке
		/// </summary>
		RestructContractLeasingLate = 200,
		/// <summary>
		/// Реструктуризация договора лизинга при просрочке (полная операция)
		/// </summary>
		RestructContractLeasingLateFullOperation = 210,
		/// <summary>
		/// Реструктуризация договора с выкупом залога
		/// </summary>
		RestructureContractWithByingBackCollateral = 220,
		/// <summary>
		/// Справка по договору
		/// </summary>
		DogovorSpravka = 230,
		/// <summary>
		/// Продление лимита по договору
		/// </summary>
		DogovorProlongLimit = 240,
		/// <summary>
		/// Первичное начисление основного долга
		/// </summary>
		DogovorBasePrimary = 250,
		/// <summary>
		/// Первичное начисление процентов
		/// </summary>
		DogovorPercentPrimary = 260,
		/// <summary>
		/// Первичное начисление пени
		/// </summary>
		DogovorPeniPrimary = 270,
		/// <summary>
		/// Смена состояния договора
		/// </summary>
		ProcessingState = 280,
		/// <summary>
		/// Перерасчёт договора
		/// </summary>
		Recalc = 290,
		/// <summary>
		/// Установка рабочего флага
		/// </summary>
		SetWorkFlag = 300,
		/// <summary>
		/// Снятие рабочего флага
		/// </summary>
		UnSetWorkFlag = 310,
		/// <summary>
		/// Расчет пени
		/// </summary>
		РасчетПени = 320,
		/// <summary>
		/// Дата создания расписки
		/// </summary>
		ДатаСозданияРасписки = 330,
		/// <summary>
		/// Дата создания судебного приказа
		/// </summary>
		ДатаСозданияСудебногоПриказа = 340,
		/// <summary>
		/// Дата начала договора
		/// </summary>
		ДатаНачалаДоговора = 350,
		/// <summary>
		/// Возврат средств клиенту по договору
		/// </summary>
		DogovorRefund = 360,
		/// <summary>
		/// Скидка клиенту
		/// </summary>
		ClientDiscount = 370,
	}
}
