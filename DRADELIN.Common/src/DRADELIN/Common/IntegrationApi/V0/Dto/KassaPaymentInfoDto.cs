#region

using System;
using System.Collections.Generic;
using OBBELOR.Libs;
using DRADELIN.Base.FinTech.PaymentGraph;

#endregion

namespace DRADELIN.Common.IntegrationApi.V0.Dto
{
	/// <summary>
	/// Flat copy of a KassaPaymentInfo for the API. It is filled only by GraphHelper.ToDto, which
	/// copies every property listed here.
	/// </summary>
	public class KassaPaymentInfoDto
	{
		#region Свойства
		/// <summary>
		/// Copied unchanged from KassaPaymentInfo.UpperSum.
		/// </summary>
		public decimal UpperSum { get; set; }

		/// <summary>
		/// Массив периодов с расчётами пени
		/// </summary>
		public List<PenyDetailInfo> PenyPeriods { get; set; }
		/// <summary>
		/// Дополнительные взносы, которые нужно оплатить
		/// </summary>
		public List<PaymentGraphItem> AdditionalItems { get; set; }

		/// <summary>
		/// id операции при выполнении
		/// </summary>
		public long OperationId { get; set; }

		/// <summary>
		/// Наименование платежа
		/// </summary>
		public string PaymentTitle { get; set; } = "";

		/// <summary>
		/// Комментарий
		/// </summary>
		public string Comment { get; set; } = "";

		/// <summary>
		/// Идентификатор платежа
		/// </summary>
		public Guid PaymentId { get; set; } = Guid.Empty;

		/// <summary>
		/// Дата платежа
		/// </summary>
		public DateTime PaymentDate { get; set; } = DateTime2.MinSystemDate;

		/// <summary>
		/// Общая сумма очередного платежа
		/// </summary>
		public decimal TotalPaymentSumm { get; set; }

		/// <summary>
		/// Общая сумма расчетов
		/// </summary>
		public decimal TotalCalculationSum { get; set; }

		/// <summary>
		/// Признак частичного погашения графика по остатку позиции
		/// </summary>
		public bool IsPartPayment { get; set; }

		/// <summary>
		/// Сумма к текущей оплате
		/// </summary>
		public decimal CurrentSum { get; set; }

		/// <summary>
		/// Способ учета платежа
		/// </summary>
		public PaymentAccountingTypes AccountingType { get; set; } = PaymentAccountingTypes.Undefined;

		/// <summary>
		/// Сумма основного долга к оплате с учетом округления
		/// </summary>
		public decimal BaseSumm { get; set; }
		/// <summary>
		/// Сумма основного долга к оплате без округления
		/// </summary>
		public decimal PartBaseSumm { get; set; }

		/// <summary>
		/// Copied unchanged from the source; no rounding rule is applied here.
		/// </summary>
		public decimal TotalBaseSumm { get; set; }

		/// <summary>
		/// Сумма процентов к оплате с учетом округления
		/// </summary>
		public decimal PercentSumm { get; set; }

		/// <summary>
		/// Сумма процентов к оплате без округления
		/// </summary>
		public decimal PartPercentSumm { get; set; }

		/// <summary>
		/// Ежедневный платеж
		/// </summary>
		public decimal DaylyPaymentSum { get; set; }

		/// <summary>
		/// Ежедневный платеж следующего периода
		/// </summary>
		public decimal NextPeriodDaylyPaymentSum { get; set; }

		/// <summary>
		/// Общая сумма процентов
		/// </summary>
		public decimal TotalPercentSum { get; set; }

		/// <summary>
		/// Сумма перерасчета по графику
		/// </summary>
		public decimal RecalculationSumm { get; set; }

		/// <summary>
		/// Сумма перерасчета процентов по графику
		/// </summary>
		public decimal RecalculationPercentSum { get; set; }

		/// <summary>
		/// Входные суммы
		/// </summary>
		public SummInfo InputSumms { get; set; } = new SummInfo();

		/// <summary>
		/// Количество дней просрочки
		/// </summary>
		public int OverdueDaysCount { get; set; }

		/// <summary>
		/// Количество дней просрочки, по которым можно посчитать пеню
		/// при выполнении операции будет произведен синхронный расчет пени 
		/// </summary>
		public int CalculatedOverdueDaysCount { get; set; }

		/// <summary>
		/// Тип очередного платежа
		/// </summary>
		public FactPaymentTypes PaymentType { get; set; }

		/// <summary>
		/// Тип текущего платежа, расчитывается по части/по остатку
		/// </summary>
		public FactPaymentTypes CurrentPaymentType;

		/// <summary>
		/// Наименование типа текущего платежа
		/// </summary>
		public string CurrentPaymentTypeTitle { get; set; } = "";

		/// <summary>
		/// Наименование типа очередного платежа
		/// </summary>
		public string PaymentTypeTitle { get; set; } = "";

		/// <summary>
		/// Позиции графика к оплате
		/// </summary>
		public List<PaymentGraphItem> PaymentItems { get; set; } = new List<PaymentGraphItem>();

		/// <summary>
		/// Просроченные позиции графика
		/// </summary>
		public List<PaymentGraphItem> OverdueItems { get; set; } = new List<PaymentGraphItem>();

		/// <summary>
		/// Значение сальдо операции
		/// </summary>
		public decimal ResultSaldo { get; set; }

		/// <summary>
		/// Сумма перерасчета сальдо по графику
		/// </summary>
		public decimal RecalculationSaldoSum { get; set; }

		/// <summary>
		/// Сумма перерасчета  осн. долга по графику
		/// </summary>
		public decimal RecalculationBaseSum { get; set; }

		/// <summary>
		/// Общее значение сальдо операции
		/// </summary>
		public decimal TotalResultSaldo { get; set; }

		/// <summary>
		/// Copied unchanged from the source together with NextTotalBaseSum.
		/// </summary>
		public decimal NextTotalPercentSum { get; set; }

		/// <summary>
		/// A new property here must also be added to GraphHelper.ToDto, or it stays at its default.
		/// </summary>
		public decimal NextTotalBaseSum { get; set; }
		/// <summary>
		/// Способ переноса суммы перераспределения  проводок текущей операции в операции, расположенные перед текущей.
		/// </summary>
		public RecalculationSumAccountingType RecalculationSumAccountingType { get; set; } =
			RecalculationSumAccountingType.None;
		#endregion
		/// <summary>
		/// The initializer defaults only hold when ToDto does not overwrite them; the lists and
		/// InputSumms are replaced by the source references.
		/// </summary>
		public KassaPaymentInfoDto() { }
	}
}
