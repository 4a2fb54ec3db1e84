using System;
using System.Collections.Generic;
using DRADELIN.Base;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;

namespace RennoLio
{
	// ==========================================
	#region RennoLio
	// -----------------------------------------------------
	public partial class Config 
	{
		
		/// <summary>
		/// Учет платежей по графику: коды настройки PaymentGraph_PaymentAccountingType
		/// </summary>
		public enum PaymentAccountingTypes { NoAccounting, ByFormulaCalculateInformalCredit, CalculateCreditByGraph, ByDayPayAccounting, ByLinesPayAccount }

		/// <summary>
		/// Пересчет по дням: коды настройки PaymentGraph_RecalculationByDayType
		/// </summary>
		public enum RecalculationByDayType { ByReturnDate, ByAccountingDate }

		/// <summary>
		/// Учет сумм пересчета: коды настройки PaymentGraph_RecalculationSumAccountingType
		/// </summary>
		public enum RecalculationSumAccountingType { Simple, AccountPart, AccountPartWithXVatType, SaveFor308, SaveFor303 }

		#region PaymentGraph
		// -----------------------------------------------------
		public partial class PaymentGraph 
		{
			/// <summary>
			/// This is a static list shared by every caller of the nested class and starts as null.
			/// Code that reads it must handle null until something fills it.
			/// </summary>
			private static List<PaymentGraphTypesView> _customNames = null;
			#region Шаблоны графиков платежей
			/// <summary>
			/// <summary>
			/// Признак - используется типовая дифф-схема
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_Differ_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_Differ_Alias = "";
			/// <summary>
			/// <summary>
			/// н_форм.2
			/// Признак - используется типовая аннуитетная схема
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_Annuitet_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_Annuitet_Alias = "";
			#endregion Шаблоны графиков платежей
			/// <summary>
			/// <summary>
			/// ФЛАГ - использовать в расчете строку сторно для скидки
			/// Сейчас строка скидки разбивается на две, по одной для каждой из периодов
			///  в таблице "Общие условия кредитов" - tbl.CREDITINFO по данному флагу записываются нубрика 11 - "Признак использования в расчете третьей строки (Сторно) для скидки" для всех договоров,
			///  которые будут создаваться, после изменения значения конфига.
			///  Раньше в третьей строке таблицы сигналов был "блок" при создании скидки.
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_StornoPaymentForDiscount = "0";
			/// <summary>
			/// <summary>
			/// н_форм.3
			/// Флаг - не создавать дополнительные расчеты для скидки и аддонов ( доп.услуг)
			///  Данные расчеты обеспечивают корректное разбиение погашения по телу на все периоды, но этого можно не делать при отсутствии использования подобных услуг, тогда признак обратного использования необходимо поставить во включено значение.
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DontCreateCalculationForAddServices = "0";
			/// <summary>
			/// <summary>
			/// Флаг - округлять ежедневный платеж при сравнении суммы погашения для определения итогового закрытия
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_RoundDaylyPayForDaylyPayment = "0";
			/// <summary>
			/// <summary>
			/// Флаг - Проверять наличие состаточных сумм кредита при итоговом закрытии из средств работник-клиент
			/// В третьей строке таблицы значений записывается блок.
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CheckAviableTotalCloseFromClientAccount = "0";
			/// <summary>
			/// <summary>
			/// Флаг - автоматически подставлять в расчет машинное время при изменении только процентной ставки кредита
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_AutoExtendOnlyPercentGraph = "0";
			/// <summary>
			/// <summary>
			/// <summary>
			/// Минимальная длина первого периода
			/// </summary>
			/// </summary>
			/// </summary>
			[Config( String = "20" )]
			public static string PaymentGraph_FirstPeriodMinLength = "20";
			/// <summary>
			/// <summary>
			/// <summary>
			/// Максимальная длина первого периода
			/// </summary>
			/// </summary>
			/// </summary>
			[Config( String = "40" )]
			public static string PaymentGraph_FirstPeriodMaxLength = "40";
			/// <summary>
			/// <summary>
			/// Флаг - на формах балансов кредитов отображать итоговую сумму из суммы всех непогашенных кредитов + суммы рассматриваемого договора ("количество",  "блок", "блок")
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_TotalCalculationAllClientSums = "0";
			/// <summary>
			/// <summary>
			/// <summary>
			/// Признак возможности редактирования введенных сумм при изменении условий кредита (за эту или другую дату - за регистриуемую)
			/// 		первое – и съесть и в стол положить – редактирование-то дополнительное есть, а вот значения в других день???  
			/// </summary>
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_EnableEditValues = "0";
			/// <summary>
			/// <summary>
			/// Разрешить добавление или удаление строк фактических простых процентов при  необходимости
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_EnableChangePercentBalance = "0";
			/// <summary>
			/// <summary>
			/// Флаг - округлять результат к большему или меньшему
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_RoundResultPayment = "0";
			/// <summary>
			/// <summary>
			/// Флаг - округлять результат к большему или меньшему
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_RoundResultPayment_Pawn = "0";
			/// <summary>
			/// <summary>
			/// Флаг - округлять результат к большему или меньшему
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_RoundResultPayment_MFO = "0";
			/// <summary>
			/// <summary>
			/// Флаг - округлять результат к большему или меньшему
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_RoundResultPayment_Leasing = "0";
			/// <summary>
			/// <summary>
			/// Флаг - округлять результат к большему или меньшему
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_RoundResultPayment_Rent = "0";
			#region Шаблоны графиков платежей
			/// <summary>
			/// <summary>
			/// Признак - используется типовая аннуитетная схема с единым платежем на весь кредит
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_AnnuitetByPeriod_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_AnnuitetByPeriod_Alias = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая схема 'только проценты'
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_OnlyPercent_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_OnlyPercent_Alias = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая схема 'только проценты с рубля'
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_OnlyPercentWithRuble_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_OnlyPercentWithRuble_Alias = "";
			#endregion Шаблоны графиков платежей
			/// <summary>
			/// <summary>
			/// Флаг - рассчитывать начисление % по дням с фиксированным кол-вом недельных дней в месяц или рассматривать дни так как есть
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalcFromYearPercent = "0";
			/// <summary>
			/// <summary>
			/// <summary>
			/// Признак добавления аддонов (доп.услуг) к платежу
			/// </summary>
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_AppendAddServicesToGraph = "0";
			/// <summary>
			/// <summary>
			/// Тип суммы, к которой необходимо добавлять аддоны
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_AppendAddServicesToGraphSumType = "0";
			/// <summary>
			/// <summary>
			/// Флаг - печатать НДС в финальной строке графика платежей (последнюю строку)
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PrintNDS = "0";
			#region Шаблоны графиков платежей
			/// <summary>
			/// <summary>
			/// Признак - используется типовая схема 'только проценты по дням'
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_OnlyPercentPerDays_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_OnlyPercentPerDays_Alias = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая схема 'Равными'
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_Flat_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_Flat_Alias = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая схема 'Равными с наращиванием'
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_FlatGradient_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_FlatGradient_Alias = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая схема 'Симметричная'
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_Symmetric_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_Symmetric_Alias = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая схема 'Обратная симметричная'
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_SymmetricBack_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_SymmetricBack_Alias = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая схема '360 дней'
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_Graph360_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_Graph360_Alias = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая концессионная схема
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_Concession_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_Concession_Alias = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая концессионная схема с остаточного залоговой сумме
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_ConcessionSaldo_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_ConcessionSaldo_Alias = "";
			/// <summary>
			/// <summary>
			/// Первый платеж уменьшения - Возможные варианты:    1. Платеж концессии, 2. На погашение 1/2 платежа, 3. На погашение первичных процентов.
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_ConcessionGraphFirstPeriod = "";
			/// <summary>
			/// <summary>
			/// Длина первого периода уменьшения в месяцах.
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_ConcessionGraphFirstPeriodLength = "";
			/// <summary>
			/// <summary>
			/// Платежи последующие периоды уменьшения.   Возможные варианты:    1. Платеж концессии, 2. На погашение 1/2 платежа, 3. На погашение первичных процентов.
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_ConcessionGraphOtherPeriods = "";
			/// <summary>
			/// <summary>
			/// Признак - используется типовая схема 'Наращивание'
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGrpah_Type_Gradient_Enable = "0";
			/// <summary>
			/// <summary>
			/// пользовательское наименование графика
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Type_Gradient_Alias = "";
			/// <summary>
			/// <summary>
			/// Наращивание. Платеж за 6 месяц.   1 - Без последнего платежа с Рубля   2 - Где первый платеж по формуле; так же ограничение последний платеж не может оказаться больше, чем был первый (следовательно "наращивания" не происходит - ошибка при написании ТЗ); поправка функции - последний платеж обязательно меньше первого с шагом точности<br> 3 - С последним платежом, как в умном кредите
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Gradient_6Month = "";
			/// <summary>
			/// <summary>
			/// Наращивание. Платеж за 12 месяц.   1 - Без последнего платежа с Рубля   2 - Где первый платеж по формуле; так же ограничение последний платеж не может оказаться больше, чем был первый (следовательно "наращивания" не происходит - ошибка при написании ТЗ); поправка функции - последний платеж обязательно меньше первого с шагом точности<br> 3 - С последним платежом, как в умном кредите
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Gradient_12Month = "";
			/// <summary>
			/// <summary>
			/// Наращивание. Платеж за 24 месяц.   1 - Без последнего платежа с Рубля   2 - Где первый платеж по формуле; так же ограничение последний платеж не может оказаться больше, чем был первый (следовательно "наращивания" не происходит - ошибка при написании ТЗ); поправка функции - последний платеж обязательно меньше первого с шагом точности<br> 3 - С последним платежом, как в умном кредите
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Gradient_24Month = "";
			/// <summary>
			/// <summary>
			/// Наращивание. Платеж за 36 месяц.   1 - Без последнего платежа с Рубля   2 - Где первый платеж по формуле; так же ограничение последний платеж не может оказаться больше, чем был первый (следовательно "наращивания" не происходит - ошибка при написании ТЗ); поправка функции - последний платеж обязательно меньше первого с шагом точности<br> 3 - С последним платежом, как в умном кредите
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Gradient_36Month = "";
			/// <summary>
			/// <summary>
			/// Наращивание. Платеж за 48 месяц.   1 - Без последнего платежа с Рубля   2 - Где первый платеж по формуле; так же ограничение последний платеж не может оказаться больше, чем был первый (следовательно "наращивания" не происходит - ошибка при написании ТЗ); поправка функции - последний платеж обязательно меньше первого с шагом точности<br> 3 - С последним платежом, как в умном кредите
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Gradient_48Month = "";
			/// <summary>
			/// <summary>
			/// Наращивание. Платеж за 60 месяц.   1 - Без последнего платежа с Рубля   2 - Где первый платеж по формуле; так же ограничение последний платеж не может оказаться больше, чем был первый (следовательно "наращивания" не происходит - ошибка при написании ТЗ); поправка функции - последний платеж обязательно меньше первого с шагом точности<br> 3 - С последним платежом, как в умном кредите
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_Gradient_60Month = "";

			#endregion Шаблоны графиков платежей
			/// <summary>
			/// Тип графика по умолчанию
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_DefaultPaymentGraphType = "";
			/// <summary>
			/// Тип интервала графика по умолчанию
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGrpah_DefaultPaymentIntervalType = "";
			/// <summary>
			/// <summary>
			/// Используется для скачка на следующий после операции день для графика Симметричный
			///  0 - нет скачка, 1 - скачок включен
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalcSecondDay = "0";
			/// <summary>
			/// <summary>
			/// Включить расхождение для срока свыше 3-х лет
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_EnableGreater36Month = "0";
			/// <summary>
			/// <summary>
			/// максимальное количество месяцев
			/// </summary>
			/// </summary>
			[Config( String = "60" )]
			public static string PaymentGraph_MaxCountMonth = "60";
			/// <summary>
			/// <summary>
			/// Флаг - для даты итогового закрытия при разработии договора начислять условиями регистрации с учетом этой даты плюс X дней
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DaysRecalForTotalClose = "0";
			/// <summary>
			/// <summary>
			/// Флаг - для даты итогового закрытия при разработии договора начислять условиями регистрации с учетом этой даты плюс X дней
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DaysRecalForTotalClose_Pawn = "0";
			/// <summary>
			/// <summary>
			/// Флаг - для даты итогового закрытия при разработии договора начислять условиями регистрации с учетом этой даты плюс X дней
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DaysRecalForTotalClose_MFO = "0";
			/// <summary>
			/// <summary>
			/// Флаг - для даты итогового закрытия при разработии договора начислять условиями регистрации с учетом этой даты плюс X дней
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DaysRecalForTotalClose_Rent = "0";
			/// <summary>
			/// <summary>
			/// Флаг - для даты итогового закрытия при разработии договора начислять условиями регистрации с учетом этой даты плюс X дней
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DaysRecalForTotalClose_Leasing = "0";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Second = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Second_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Third = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Third_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "1" )]
			public static string PaymentGraph_DayNumberPeny = "1";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Second = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Second_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Third = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Third_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Pawn = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Pawn_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Second_Pawn = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Second_Pawn_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Third_Pawn = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Third_Pawn_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "1" )]
			public static string PaymentGraph_DayNumberPeny_Pawn = "1";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Pawn_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Second_Pawn = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Second_Pawn_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Third_Pawn = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Third_Pawn_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_MFO = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_MFO_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Second_MFO = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Second_MFO_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Third_MFO = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Third_MFO_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "1" )]
			public static string PaymentGraph_DayNumberPeny_MFO = "1";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_MFO_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Second_MFO = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Second_MFO_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Third_MFO = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Third_MFO_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Rent = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Rent_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Second_Rent = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Second_Rent_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Third_Rent = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Third_Rent_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "1" )]
			public static string PaymentGraph_DayNumberPeny_Rent = "1";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Rent_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Second_Rent = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Second_Rent_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Third_Rent = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Third_Rent_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Leasing = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Leasing_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Second_Leasing = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 2
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Second_Leasing_LG = "";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_DaylyPenyPercent_Third_Leasing = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени 3
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DaylyPenyPercent_Third_Leasing_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "1" )]
			public static string PaymentGraph_DayNumberPeny_Leasing = "1";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Leasing_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Second_Leasing = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Second_Leasing_LG = "";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayNumberPeny_Third_Leasing = "0";
			/// <summary>
			/// <summary>
			/// Каждый 1 день просрочки
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DayNumberPeny_Third_Leasing_LG = "";
			/// <summary>
			/// <summary>
			/// Признак использования дефолтного графика платежей для создания кредита
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_UseDefault = "0";
			/// <summary>
			/// <summary>
			/// Наименование последней строки в таблице значений (таблице суммирования)
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_LastPeriodLineTitle = "";
			/// <summary>
			/// <summary>
			/// Формула для расчета для договора "Покупка с обратным выкупом"
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_BuyBackFormula = "";
			/// <summary>
			/// <summary>
			/// разделитель, добавляемый к пустой ячейке строки значений расчета (начисление/фактическое значение)
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_EmptyCellSeparator = "";
			/// <summary>
			/// <summary>
			/// Разрешить частичные платежи
			/// В частичных платежах новая величина - размер фиксированного платежа
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PartPayment_Enable = "0";
			/// <summary>
			/// <summary>
			/// Разрешить частичные платежи
			/// В частичных платежах новая величина - размер фиксированного платежа
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PartPayment_Enable_Pawn = "0";
			/// <summary>
			/// <summary>
			/// Разрешить частичные платежи
			/// В частичных платежах новая величина - размер фиксированного платежа
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PartPayment_Enable_MFO = "0";
			/// <summary>
			/// <summary>
			/// Разрешить частичные платежи
			/// В частичных платежах новая величина - размер фиксированного платежа
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PartPayment_Enable_Leasing = "0";
			/// <summary>
			/// <summary>
			/// Разрешить частичные платежи
			/// В частичных платежах новая величина - размер фиксированного платежа
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PartPayment_Enable_Rent = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать РТО с копейками, без округления
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalculateWithKop = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать РТО с копейками, без округления
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalculateWithKop_Pawn = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать РТО с копейками, без округления
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalculateWithKop_MFO = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать РТО с копейками, без округления
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalculateWithKop_Leasing = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать РТО с копейками, без округления
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalculateWithKop_Rent = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать начисление просроченных % по операции
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalcOverduePercent = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать начисление просроченных % по операции
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalcOverduePercent_Pawn = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать начисление просроченных % по операции
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalcOverduePercent_MFO = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать начисление просроченных % по операции
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalcOverduePercent_Leasing = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать начисление просроченных % по операции
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalcOverduePercent_Rent = "0";
			/// <summary>
			/// <summary>
			/// Процент пени льготный
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_PreferentialPenaltyRate = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени льготный
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_PreferentialPenaltyRate_Pawn = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени льготный
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_PreferentialPenaltyRate_MFO = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени льготный
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_PreferentialPenaltyRate_Leasing = "0.0";
			/// <summary>
			/// <summary>
			/// Процент пени льготный
			/// </summary>
			/// </summary>
			[Config( String = "0.0" )]
			public static string PaymentGraph_PreferentialPenaltyRate_Rent = "0.0";
			/// <summary>
			/// <summary>
			/// Тип расчета простых процентов: 1 - включая день совершения операции; 0 - не включая день совершения операции
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DayPercentCalculationType = "0";
			/// <summary>
			/// <summary>
			/// Закрыт период с пени (1) или без пени (0), по нему делается возможность устанавливать отметки об окончательном начислении просроченной задолженности с перерасчетом (корректировка) или без пленя
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_ClosePeriodWithPeny = "0";
			/// <summary>
			/// <summary>
			/// Признак - скидка была уже разделена на качество и проценты перед созданием графика платежей
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_AlreadySplitDiscount = "0";
			/// <summary>
			/// <summary>
			/// Признак - создавать автоматическии платеж из средств работника на счет клиента
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CreateAutoPaymentFromClientAccount = "0";
			/// <summary>
			/// <summary>
			/// Признак - считать НДС не внутри суммы, а сверху
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalcNDSUpper = "0";
			/// <summary>
			/// <summary>
			/// Признак - суммировать НДС не сверху, а внутри суммы
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_CalcNDSInSum = "0";
			/// <summary>
			/// <summary>
			/// Признак - ставить как любые периоды просрочки в таблице сигналов и плюс один ПДП (для любых периодов + неполные)
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_SetSeparatorWithPDP = "0";
			/// <summary>
			/// <summary>
			/// Признак - ставить как  периоды просрочки, Большой платеж и в тех три нуля
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_SetSeparatorWithZeroPayments = "0";
			/// <summary>
			/// <summary>
			/// Признак - ставить пдп по нарушителям (для любых периодов + неполные)
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_SetPDPPeriodsByBan = "0";
			/// <summary>
			/// <summary>
			/// Признак - закрывающий день на щастье не учитывать, а учесть пдп нарушения на + 1
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_UsePDPPlus1 = "0";
			/// <summary>
			/// <summary>
			/// Признак - запретить редактировать доп.поля при регистрации нового договора
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_DisableEditAdditionalParams = "0";
			/// <summary>
			/// <summary>
			/// Признак - зафиксировать % платеж и результат считать минимальным из старого и нового
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_FixFirstPercentPayment = "0";
			/// <summary>
			/// <summary>
			/// Признак - зафиксировать % платеж и результат считать минимальным из старого и нового
			///     однако если день меньше дня первого платежа - то только увеличить результат, но не уменьшать
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_FixFirstPercentPaymentOnlyMinusDays = "0";
			/// <summary>
			/// <summary>
			/// Авторазрешить наличие оверсуммы при создании симметричных схем
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_AviableOverSaldoForSymmtricGraph = "0";
			/// <summary>
			/// <summary>
			/// Необходимо устанавливать при регистрации нового кредита отметку - На исполнении 
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_NeedSetExpiredFlagForContract = "0";
			/// <summary>
			/// Признак включения выплат по максимальной сумме пени
			/// Отображается параметр максимального значения пени в графике платежей
			/// Округление при достижении максимума - вверх
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_EnableMaxPenySum = "0";
			/// <summary>
			/// <summary>
			/// Код отметки - на исполнении
			/// </summary>
			/// </summary>
			public static long SetExpiredFlagForContractFlagCode { get; set; } = -1L;
			/// <summary>
			/// <summary>
			/// Код отметки - дается возможность операции итогового закрытия
			/// Если на договоре стоит отметка с таким кодом, то вне зависимости от количества дней до закрытия операция разрешается 
			/// </summary>
			/// </summary>
			public static long FullCloseContractAviableFlagCode { get; set; } = -1L;
			/// <summary>
			/// <summary>
			/// Признак - использовать перерасчет итогового закрытия при изменении исходного вопроса на различие
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_FixFirstPercentPaymentOnChange = "0";
			/// <summary>
			/// <summary>
			/// Алгоритм отражения операций погашения в бух. учете 
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PaymentAccountingType = "0";
			/// <summary>
			/// <summary>
			/// Как начислять при условии погашения в один день разные счета возврата
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_RecalculationByDayType = "0";
			/// <summary>
			/// <summary>
			/// В каких суммах отражать возраты с разными счетами возврата (при условии что начисление ведется построчно)
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_RecalculationSumAccountingType = "0";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PenySummType = "0";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_PenySummType_LG = "";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PenySummType_Pawn = "0";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_PenySummType_Pawn_LG = "";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PenySummType_MFO = "0";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_PenySummType_MFO_LG = "";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PenySummType_Rent = "0";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_PenySummType_Rent_LG = "";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "0" )]
			public static string PaymentGraph_PenySummType_Leasing = "0";
			/// <summary>
			/// <summary>
			/// 0 - сумма, 1 - процент
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_PenySummType_Leasing_LG = "";
			/// <summary>
			/// <summary>
			/// Не считать пеню в период просрочки в выходные дни по графику
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd = "";
			/// <summary>
			/// <summary>
			/// Не считать пеню в период просрочки в выходные дни по графику
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Pawn = "";
			/// <summary>
			/// <summary>
			/// Не считать пеню в период просрочки в выходные дни по графику
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_MFO = "";
			/// <summary>
			/// <summary>
			/// Не считать пеню в период просрочки в выходные дни по графику
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Leasing = "";
			/// <summary>
			/// <summary>
			/// Не считать пеню в период просрочки в выходные дни по графику
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DontCalcPenyInOverduePeriodOnWeeknd_Rent = "";
			/// <summary>
			/// <summary>
			/// Делить просроченные периоды
			///  0 - не производить разбивку
			///  1 - разбить 1-5, 6-30, 31 и дальше
			///  2 - разбить 1-30, 31-60, 61-90, 91-180, 181 и дальше
			///  3 - разбить первую просрочку по дням, все остальное как 1 раз в месяц
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_DivideOverduePeriods = "";
			/// <summary>
			/// <summary>
			/// Флаг - не производить расчет пени в отдельных строках и не создавть пусую строку - только последний период делить и в последний создавать отдельную строку 
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_PenySinglePeriodCalc = "";
			/// <summary>
			/// <summary>
			/// Перенести дату платежа при попадании на выходной день на следующий рабочий день
			/// 0 - рабочие дни не рассматриваются
			/// 1 - платеж на следующий день делается, если попадает на выходной
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_ChangePaymentDateToWorkingDay = "";
			/// <summary>
			/// <summary>
			/// Перенести дату платежа при попадании на выходной день на следующий рабочий день
			/// 0 - рабочие дни не рассматриваются
			/// 1 - платеж на следующий день делается, если попадает на выходной
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_ChangePaymentDateToWorkingDay_Pawn = "";
			/// <summary>
			/// <summary>
			/// Перенести дату платежа при попадании на выходной день на следующий рабочий день
			/// 0 - рабочие дни не рассматриваются
			/// 1 - платеж на следующий день делается, если попадает на выходной
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_ChangePaymentDateToWorkingDay_MFO = "";
			/// <summary>
			/// <summary>
			/// Перенести дату платежа при попадании на выходной день на следующий рабочий день
			/// 0 - рабочие дни не рассматриваются
			/// 1 - платеж на следующий день делается, если попадает на выходной
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_ChangePaymentDateToWorkingDay_Leasing = "";
			/// <summary>
			/// <summary>
			/// Перенести дату платежа при попадании на выходной день на следующий рабочий день
			/// 0 - рабочие дни не рассматриваются
			/// 1 - платеж на следующий день делается, если попадает на выходной
			/// </summary>
			/// </summary>
			[Config( String = "" )]
			public static string PaymentGraph_ChangePaymentDateToWorkingDay_Rent = "";

			/// <summary>
			/// Returns the first-level daily penalty rate for the given business line and client
			/// legal status. The result is never negative.
			/// </summary>
			public static decimal GetPaymentGraph_DaylyPenyPercent( ActivitiesTypes activityType, ClientLegalStatusTypes clientLegalType )
			{
				// The zero start value is overwritten by every branch of the switch, including
				// default, so it only matters if a branch is removed.
				decimal result = decimal.Zero;

				switch ( activityType )
				{
					// Only None and Undefined read the private-client rate. Every other legal
					// status reads the _LG field, and those fields default to an empty string, so
					// legal clients get whatever CommonTools.GetDecimal returns for empty text
					// unless the _LG value is filled in.
					case ActivitiesTypes.Unspecified: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_LG ); break;
					case ActivitiesTypes.Pawnshop: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Pawn ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Pawn_LG ); break;
					// MFO and MicroFinancing are two enum members that share one set of settings.
					// A new activity type that should reuse the MFO rates has to be added to this
					// case label as well.
					case ActivitiesTypes.MFK: case ActivitiesTypes.MKK: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_MFO ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_MFO_LG ); break;
					case ActivitiesTypes.Rent: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Rent ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Rent_LG ); break;
					case ActivitiesTypes.Leasing: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Leasing ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Leasing_LG ); break;
					// Unlisted activity types fall back to the general MainConfigs fields, so a
					// new activity type silently uses the base rate until it gets its own case.
					default: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_LG ); break;
				}

				// A negative configured rate is clamped to zero so that penalty accrual never
				// turns into a credit for the client. The clamp runs after the branch is chosen,
				// so it covers both the private and the _LG value.
				if ( result < decimal.Zero )
					result = decimal.Zero;

				return result;
			}

			/// <summary>
			/// Returns the second-level daily penalty rate. It uses the same activity and
			/// legal-status routing as the first level and reads only the _Second fields.
			/// </summary>
			public static decimal GetPaymentGraph_DaylyPenyPercent_Second( ActivitiesTypes activityType, ClientLegalStatusTypes clientLegalType )
			{
				decimal result = decimal.Zero;
				// The routing matches the first-level getter: None and Undefined read the
				// private-client field, and every other status reads the _LG field.
				switch ( activityType )
				{
					case ActivitiesTypes.Unspecified: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_LG ); break;
					case ActivitiesTypes.Pawnshop: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_Pawn ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_Pawn_LG ); break;
					case ActivitiesTypes.MFK: case ActivitiesTypes.MKK: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_MFO ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_MFO_LG ); break;
					case ActivitiesTypes.Rent: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_Rent ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_Rent_LG ); break;
					case ActivitiesTypes.Leasing: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_Leasing ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_Leasing_LG ); break;
					default: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Second_LG ); break;
				}

				// The clamp matches the first-level getter so that all three penalty levels treat
				// negative settings the same way.
				if ( result < decimal.Zero )
					result = decimal.Zero;

				return result;
			}

			/// <summary>
			/// Returns the third-level daily penalty rate. It uses the same routing and zero floor
			/// as the first two levels and reads only the _Third fields.
			/// </summary>
			public static decimal GetPaymentGraph_DaylyPenyPercent_Third( ActivitiesTypes activityType, ClientLegalStatusTypes clientLegalType )
			{
				decimal result = decimal.Zero;
				// The routing matches the first-level getter, with MFO and MicroFinancing sharing
				// one field.
				switch ( activityType )
				{
					case ActivitiesTypes.Unspecified: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_LG ); break;
					case ActivitiesTypes.Pawnshop: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_Pawn ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_Pawn_LG ); break;
					case ActivitiesTypes.MFK: case ActivitiesTypes.MKK: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_MFO ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_MFO_LG ); break;
					case ActivitiesTypes.Rent: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_Rent ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_Rent_LG ); break;
					case ActivitiesTypes.Leasing: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_Leasing ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_Leasing_LG ); break;
					default: if( ( clientLegalType == ClientLegalStatusTypes.None || clientLegalType== ClientLegalStatusTypes.Person ) ) result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third ); else result = CommonTools.GetDecimal( PaymentGraph_DaylyPenyPercent_Third_LG ); break;
				}

				// The clamp keeps the third level consistent with the other two; a negative
				// setting yields zero.
				if ( result < decimal.Zero )
					result = decimal.Zero;
				
				return result;
			}

			/// <summary>
			/// Tells whether partial payments are allowed for the business line. Only the exact
			/// string "1" enables them, so "0", an empty value or any other text means they are
			/// off.
			/// </summary>
			public static bool GetPaymentGraph_PartPayment_Enable( ActivitiesTypes companyActivityType )
			{
				bool result = false;
				switch ( companyActivityType )
				{
					// The comparison is an exact string match, so whitespace or a different case
					// in the stored value reads as disabled.
					case ActivitiesTypes.Unspecified: result = PaymentGraph_PartPayment_Enable == "1"; break;
					case ActivitiesTypes.Pawnshop: result = PaymentGraph_PartPayment_Enable_Pawn == "1"; break;
					// MFO and MicroFinancing share the MFO switch, in the same way as in the
					// penalty getters.
					case ActivitiesTypes.MFK: case ActivitiesTypes.MKK: result = PaymentGraph_PartPayment_Enable_MFO == "1"; break;
					case ActivitiesTypes.Rent: result = PaymentGraph_PartPayment_Enable_Rent == "1"; break;
					case ActivitiesTypes.Leasing: result = PaymentGraph_PartPayment_Enable_Leasing == "1"; break;
					// Unknown activity types fall back to the base switch.
					default: result = PaymentGraph_PartPayment_Enable == "1"; break;
				}

				return result;
				
			}

			/// <summary>
			/// Tells whether the business line computes amounts in kopecks without rounding. It
			/// uses the same exact-"1" rule and the same MFO and MicroFinancing sharing as the
			/// other per-line flags.
			/// </summary>
			public static bool GetPaymentGraph_CalculateWithKop( ActivitiesTypes companyActivityType )
			{
				bool result = false;
				// The switch mirrors the partial-payment getter, so adding a new activity type
				// means updating every such getter in this class.
				switch ( companyActivityType )
				{
					// The base kopeck flag serves MainConfigs and every activity type without its
					// own case.
					case ActivitiesTypes.Unspecified: result = PaymentGraph_CalculateWithKop == "1"; break;
					case ActivitiesTypes.Pawnshop: result = PaymentGraph_CalculateWithKop_Pawn == "1"; break;
					case ActivitiesTypes.MFK: case ActivitiesTypes.MKK: result = PaymentGraph_CalculateWithKop_MFO == "1"; break;
					case ActivitiesTypes.Rent: result = PaymentGraph_CalculateWithKop_Rent == "1"; break;
					case ActivitiesTypes.Leasing: result = PaymentGraph_CalculateWithKop_Leasing == "1"; break;
					default: result = PaymentGraph_CalculateWithKop == "1"; break;
				}

				return result;
				
			}
			/// <summary>
			/// Tells whether overdue interest is accrued for the business line. Only "1" turns it
			/// on, and unlisted activity types use the base flag.
			/// </summary>
			public static bool GetPaymentGraph_CalcOverduePercent( ActivitiesTypes companyActivityType )
			{
				bool result = false;
				// Each case reads its own per-line field. An unset per-line field defaults to "0",
				// which means off, and does not inherit the base value.
				switch ( companyActivityType )
				{
					// The base overdue-interest flag serves MainConfigs and unlisted types.
					case ActivitiesTypes.Unspecified: result = PaymentGraph_CalcOverduePercent == "1"; break;
					case ActivitiesTypes.Pawnshop: result = PaymentGraph_CalcOverduePercent_Pawn == "1"; break;
					case ActivitiesTypes.MFK: case ActivitiesTypes.MKK: result = PaymentGraph_CalcOverduePercent_MFO == "1"; break;
					case ActivitiesTypes.Rent: result = PaymentGraph_CalcOverduePercent_Rent == "1"; break;
					case ActivitiesTypes.Leasing: result = PaymentGraph_CalcOverduePercent_Leasing == "1"; break;
					default: result = PaymentGraph_CalcOverduePercent == "1"; break;
				}

				return result;
				
			}

			/// <summary>
			/// Maps the stored code to an accounting algorithm. Codes "0" to "4" are recognised;
			/// anything else, including an empty or out-of-range value, yields NoAccounting rather
			/// than an error.
			/// </summary>
			public static PaymentAccountingTypes PaymentAccountingType
			{
				get 
				{
					// The initial value doubles as the fallback for unrecognised codes, so
					// changing it changes behaviour for bad settings as well as for "0".
					PaymentAccountingTypes result = PaymentAccountingTypes.NoAccounting;
					switch ( PaymentGraph_PaymentAccountingType )
					{
						// The stored codes are strings, so a numeric-looking value with padding
						// such as "01" does not match and falls back to NoAccounting.
						case "0": result = PaymentAccountingTypes.NoAccounting; break;
						case "1": result = PaymentAccountingTypes.ByFormulaCalculateInformalCredit; break;
						case "2": result = PaymentAccountingTypes.CalculateCreditByGraph; break;
						case "3": result = PaymentAccountingTypes.ByDayPayAccounting; break;
						case "4": result = PaymentAccountingTypes.ByLinesPayAccount; break;

					}
					return result;
				}
			}

			/// <summary>
			/// Maps "0" to ByReturnDate and "1" to ByAccountingDate. Any other value is treated as
			/// ByReturnDate.
			/// </summary>
			public static RecalculationByDayType RecalculationByDayType
			{
				get
				{
					RecalculationByDayType result = RecalculationByDayType.ByReturnDate;
					switch ( PaymentGraph_RecalculationByDayType )
					{
						// Only the two listed strings are checked, so the value is not trimmed or
						// parsed first.
						case "0": result = RecalculationByDayType.ByReturnDate; break;
						case "1": result = RecalculationByDayType.ByAccountingDate; break;
					}
					return result;
				}
			}

			/// <summary>
			/// Maps codes "0" to "4" to the ways refund sums are split. Any unknown value falls
			/// back to Simple, the same result as "0".
			/// </summary>
			public static RecalculationSumAccountingType RecalculationSumAccountingType
			{
				get
				{
					// The fallback equals the "0" case, so a mistyped setting cannot be told apart
					// from an intentional Simple.
					RecalculationSumAccountingType result = RecalculationSumAccountingType.Simple;
					switch ( PaymentGraph_RecalculationSumAccountingType )
					{
						// Codes "3" and "4" select the SaveFor308 and SaveFor303 modes. Any value
						// outside the listed strings returns the Simple default.
						case "0": result = RecalculationSumAccountingType.Simple; break;
						case "1": result = RecalculationSumAccountingType.AccountPart; break;
						case "2": result = RecalculationSumAccountingType.AccountPartWithXVatType; break;
						case "3": result = RecalculationSumAccountingType.SaveFor308; break;
						case "4": result = RecalculationSumAccountingType.SaveFor303; break;
					}
					return result;
				}
			}
		}
		#endregion PaymentGraph
		#region Security
		// -----------------------------------------------------
		[Config]
		public partial class Security 
		{
			// -----------------------------------------------------
			/// <summary>
			/// Проверить доступность операции для выбранной даты
			/// </summary>
			/// <param name="operationDate"></param>
			/// <returns></returns>
			public static bool CheckAviableOperationByDate( DateTime operationDate )
			{
				// The method starts permissive and only ever turns false, so reaching the end
				// without the switch on means the operation is allowed.
				bool result = true;
				// The back-dating limit applies only when the switch is exactly "1". Any other
				// value, including "true", " 1" or an empty string, leaves every date allowed.
				if ( ForbidBackCalcOperation == "1" )
				{
					// How the second argument treats an empty or non-numeric setting is decided
					// inside CommonTools, so the effective limit for a blank value depends on that
					// helper and not on this method.
					int allowedDays = CommonTools.GetInt( ForbidBackCalcOperationCountDays, false );
					// The day count is taken between calendar dates with time stripped, so an
					// operation dated earlier today counts as 0 and one dated yesterday at any
					// hour counts as 1. A future-dated operation gives a negative count and always
					// passes. Example: today is the 10th, the operation is dated the 3rd and the
					// allowed value is 5; the count is 7 and the operation is refused.
					int daysCount = Convert.ToInt32( (( DateTime.Now.Date ) - operationDate.Date).TotalDays );
					// The comparison is strictly greater, so an operation exactly the allowed
					// number of days back is still permitted. With an allowed value of 0, only
					// today's and future dates pass.
					if ( daysCount > allowedDays )
						result = false;
				}

				return result;
			}
		}
		#endregion Security
	}
	#endregion RennoLio
}
