/*
 * Holds the amounts of one scheduled payment in PaymentGraphItemDefaultValues and maps the payment
 * enums to Russian display titles in Utils. The item's derived members NdsSumm, CurrentSaldo and
 * TotalSumm are recomputed from the stored values on every read and are not kept in JSON.
 * GetPaymentGraphTypesView lets a caller's list of PaymentGraphTypesView entries override the
 * built-in schedule titles. GetPaymentGraphTypeByDefaultTitle reverses only the built-in titles.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Значения платежа по графику
    /// </summary>
    public class PaymentGraphItemDefaultValues
    {
        /// <summary>
        /// Starts at DateTime2.MinSystemDate, and PaymentDateString formats this value with
        /// Config.DefaultDateFormat and is left out of JSON.
        /// </summary>
        public DateTime PaymentDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Идентификатор платежа
        /// </summary>
        public Guid PaymentId = Guid.Empty;

        /// <summary>
        /// Id оперции для идентификации платежа
        /// </summary>
        public long OperationId = 0;

        /// <summary>
        /// Общая сумма платежа
        /// </summary>
        public decimal PaydTotalSum = 0;

        /// <summary>
        /// Дата платежа в формате варианта opiPaymentXXXXDate
        /// </summary>
        [JsonIgnore]
        public string PaymentDateString { get { return PaymentDate.ToString(Config.DefaultDateFormat); } }
        

        /// <summary>
        /// PercentSumm and BaseSumm only wrap these protected backing fields, so subclasses can
        /// read and set the amounts without going through the properties.
        /// </summary>
        protected decimal _percentSumm = 0;
        /// <summary>
        /// Сумма процентов
        /// </summary>
        public decimal PercentSumm {
            get { return _percentSumm; }
            set { _percentSumm = value; }
        }

        protected decimal _baseSumm = 0;
        /// <summary>
        /// Сумма тела платежа
        /// </summary>
        public decimal BaseSumm
        {
            get { return _baseSumm; }
            set { _baseSumm = value; }
        }

        /// <summary>
        /// XBaseSum is stored and cloned but takes no part in the derived sums below.
        /// </summary>
        public decimal XBaseSum = 0;

        public decimal NdsPercentSumm = 0;
        public decimal NdsBaseSumm = 0;
        /// <summary>
        /// NdsSumm is the sum of its two parts: NdsPercentSumm 12 and NdsBaseSumm 8 give 20.
        /// </summary>
        public decimal NdsSumm { get { return NdsPercentSumm + NdsBaseSumm; } }

        /// <summary>
        /// OriginalBaseSumm and OriginalSaldo keep the starting values that CurrentSaldo compares
        /// the current BaseSumm against.
        /// </summary>
        public decimal OriginalBaseSumm = 0;

        public decimal OriginalSaldo = 0;

        /// <summary>
        /// Grows by however much the body was reduced from its original: OriginalSaldo 1000,
        /// OriginalBaseSumm 200 and BaseSumm 150 give 1000 + 50 = 1050. It is excluded from JSON
        /// and recomputed on every read.
        /// </summary>
        [JsonIgnore]
        public decimal CurrentSaldo { get { return OriginalSaldo + (OriginalBaseSumm - BaseSumm); } }

        /// <summary>
        /// PercentSumm 50, BaseSumm 150 and NdsSumm 20 give 220. PaydTotalSum and XBaseSum are not
        /// part of this sum, and it is not serialized.
        /// </summary>
        [JsonIgnore]
        public decimal TotalSumm { get { return PercentSumm + BaseSumm + NdsSumm; } }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public PaymentGraphItemDefaultValues Clone()
        {
            // Copies every settable value, and all of them are value types, so the copy shares no
            // state with the source.
            return new PaymentGraphItemDefaultValues
            {
                OperationId = OperationId,
                PaydTotalSum = PaydTotalSum,
                PaymentDate = PaymentDate,
                PercentSumm = PercentSumm,
                BaseSumm = BaseSumm,
                OriginalBaseSumm = OriginalBaseSumm,
                OriginalSaldo = OriginalSaldo,
                PaymentId = PaymentId,
                NdsBaseSumm = NdsBaseSumm,
                NdsPercentSumm = NdsPercentSumm,
                XBaseSum = XBaseSum
            };
        }
    }


    /// <summary>
    /// расширяет описание PaymentGraphTypes
    /// </summary>
    public class PaymentGraphTypesView
    {
        /// <summary>
        /// Тип графика
        /// </summary>
        public PaymentGraphTypes GraphType { get; set; } = PaymentGraphTypes.Unknown;

        /// <summary>
        /// Название типа. Если не установлено, то используется дефолтный
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// переопределен ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the title unchanged, so a view whose Title was never set prints as an empty
            // string.
            return Title;
        }
    }

    /// <summary>
    /// Static lookups between payment enums and their display titles; the title methods return ""
    /// for any enum value that has no case.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Получить наименование типа факт. платежа
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetFactPaymentTypeTitle(FactPaymentTypes type)
        {
            var retVal = "";
            switch (type)
            {
                case FactPaymentTypes.Error:
                    retVal = "ошибка";
                    break;
                case FactPaymentTypes.PartClose:
                    retVal = "частично-досрочное";
                    break;
                case FactPaymentTypes.OverPayment:
                    retVal = "сумма превышена";
                    break;
                case FactPaymentTypes.ByGraph:
                    retVal = "оплата по графику";
                    break;
                case FactPaymentTypes.NotEnough:
                    retVal = "недостаточно для оплаты";
                    break;
                case FactPaymentTypes.DaylyPay:
                    retVal = "оплата по дням";
                    break;
                case FactPaymentTypes.DaylyPayPartClose:
                    retVal = "оплата по дням с погашением";
                    break;
                case FactPaymentTypes.PartPay:
                    retVal = "частичная оплата";
                    break;
                case FactPaymentTypes.TotalClose:
                    retVal = "полное закрытие";
                    break;
                case FactPaymentTypes.PayCorrection:
                    retVal = "корректирующий платеж";
                    break;
                case FactPaymentTypes.ChangeGraph:
                    retVal = "реструктуризация";
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Вернет название типа графика по типу
        /// </summary>
        /// <param name="type"></param>
        /// <param name="customNames"></param>
        /// <returns></returns>
        public static string GetPaymentGraphTypeTitleByType(PaymentGraphTypes type, List<PaymentGraphTypesView> customNames)
        {
            // GetPaymentGraphTypesView always returns a view, so an unmapped type without a custom
            // entry gives "" here rather than null.
            return GetPaymentGraphTypesView(type, customNames)?.Title ?? "";
        }

        /// <summary>
        /// Получить PaymentGraphTypesView по типу графика
        /// </summary>
        /// <param name="type">тип графика</param>
        /// <param name="customNames">дополнительный список кастомных типов графиков</param>
        /// <returns></returns>
        public static PaymentGraphTypesView GetPaymentGraphTypesView(PaymentGraphTypes type, List<PaymentGraphTypesView> customNames)
        {
            // A custom entry wins only when its GraphType matches and its Title is non-empty. The
            // first such entry is returned as the same instance, so changes to the result also
            // change the caller's list. A null list is skipped.
            var customView = customNames?.FirstOrDefault(x => x.GraphType == type && !string.IsNullOrEmpty(x.Title));
            if (customView != null) return customView;
                 
            // These default titles are the keys GetPaymentGraphTypeByDefaultTitle matches, so
            // editing one here without editing it there makes a type-to-title-to-type round trip
            // land on SinglePay.
            var retVal = "";
            switch (type)
            {
                case PaymentGraphTypes.SinglePay:
                    retVal = "разовый платеж";
                    break;
                case PaymentGraphTypes.Differ:
                    retVal = "дифференцированные";
                    break;
                case PaymentGraphTypes.Annuitet:
                    retVal = "аннуитетные по дням";
                    break;
                case PaymentGraphTypes.AnnuitetByPeriod:
                    retVal = "аннуитетные";
                    break;
                case PaymentGraphTypes.OnlyPercentsPerMonth:
                    retVal = "только проценты за месяц";
                    break;
                case PaymentGraphTypes.Graph360:
                    retVal = "360 дней плюс льгота";
                    break;
                case PaymentGraphTypes.OnlyPercentsPerMonthWithRuble:
                    retVal = "проценты за месяц + рубль";
                    break;
                case PaymentGraphTypes.OnlyPercentsPerDays:
                    retVal = "только проценты по дням";
                    break;
                case PaymentGraphTypes.Flat:
                    retVal = "равномерный";
                    break;
                case PaymentGraphTypes.FlatGradient:
                    retVal = "равномерный градиент";
                    break;
                case PaymentGraphTypes.Symmetric:
                    retVal = "симметричный";
                    break;
                case PaymentGraphTypes.SymmetricBack:
                    retVal = "симметричный обратный";
                    break;
                case PaymentGraphTypes.Concession:
                    retVal = "льготный";
                    break;
                case PaymentGraphTypes.ConcessionSaldo:
                    retVal = "льготный тело";
                    break;
                case PaymentGraphTypes.Gradient:
                    retVal = "градиент";
                    break;
                case PaymentGraphTypes.OnlyBaseSum:
                    retVal = "только тело";
                    break;
            }

            // Types without a case, such as Unknown, get a view with an empty Title rather than
            // null.
            return new PaymentGraphTypesView {Title = retVal, GraphType = type };
        }

        /// <summary>
        /// Получить тип графика по коду графика
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public static PaymentGraphTypes GetPaymentGraphTypeByDefaultTitle(string title)
        {
            // Matching is exact and case-sensitive against the built-in titles only. Any other
            // string, including "разовый платеж", a custom title, "" or null, yields the SinglePay
            // starting value.
            var retVal = PaymentGraphTypes.SinglePay;

            switch (title)
            {
                case "дифференцированные":
                    retVal = PaymentGraphTypes.Differ;
                    break;
                case "аннуитетные по дням":
                    retVal = PaymentGraphTypes.Annuitet;
                    break;
                case "аннуитетные":
                    retVal = PaymentGraphTypes.AnnuitetByPeriod;
                    break;
                case "проценты за месяц + рубль":
                    retVal = PaymentGraphTypes.OnlyPercentsPerMonthWithRuble;
                    break;
                case "только проценты за месяц":
                    retVal = PaymentGraphTypes.OnlyPercentsPerMonth;
                    break;
                case "360 дней плюс льгота":
                    retVal = PaymentGraphTypes.Graph360;
                    break;
                case "только проценты по дням":
                    retVal = PaymentGraphTypes.OnlyPercentsPerDays;
                    break;
                case "равномерный градиент":
                    retVal = PaymentGraphTypes.FlatGradient;
                    break;
                case "равномерный":
                    retVal = PaymentGraphTypes.Flat;
                    break;
                case "симметричный":
                    retVal = PaymentGraphTypes.Symmetric;
                    break;
                case "симметричный обратный":
                    retVal = PaymentGraphTypes.SymmetricBack;
                    break;
                case "льготный":
                    retVal = PaymentGraphTypes.Concession;
                    break;
                case "льготный тело":
                    retVal = PaymentGraphTypes.ConcessionSaldo;
                    break;
                case "градиент":
                    retVal = PaymentGraphTypes.Gradient;
                    break;
                case "только тело":
                    retVal = PaymentGraphTypes.OnlyBaseSum;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Получить наименование типа расчета даты
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetPaymentIntervalTypeTitle(PaymentIntervalTypes type)
        {
            // Any PaymentIntervalTypes value without a case returns "".
            var retVal = "";
            switch (type)
            {
                case PaymentIntervalTypes.CountDaysInMonth:
                    retVal = "каждые 30 дней";
                    break;
                case PaymentIntervalTypes.FixedDateInMonth:
                    retVal = "дата первого платежа";
                    break;
                case PaymentIntervalTypes.FixedDayOfWeek:
                    retVal = "день недели первого платежа";
                    break;
                case PaymentIntervalTypes.LastDayInMonth:
                    retVal = "последний день месяца";
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Получить наименование порядка учета суммы, идущей на перерасчет
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetRecalculationSumAccountingTypeTitle(RecalculationSumAccountingType type)
        {
            // None has its own title, so "" here means only a value with no case.
            var retVal= "";
            switch (type)
            {
                case RecalculationSumAccountingType.None:
                    retVal = "без перерасчета";
                    break;
                case RecalculationSumAccountingType.BaseSum:
                    retVal = "тело";
                    break;
                case RecalculationSumAccountingType.Percents:
                    retVal = "проценты";
                    break;
                case RecalculationSumAccountingType.Saldo:
                    retVal = "частично досрочное";
                    break;
                case RecalculationSumAccountingType.Percent50BaseSum50:
                    retVal = "50% + 50%";
                    break;
                case RecalculationSumAccountingType.NextPayments:
                    retVal = "последующие платежи";
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Получить наименование типа учета платежа
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetPaymentAccountTypeTitle(PaymentAccountingTypes type)
        {
            // Undefined maps to its own title, so "" comes back only for a value with no case.
            var retVal = "";
            switch (type)
            {
                case PaymentAccountingTypes.Undefined:
                    retVal = "неизвестно";
                    break;
                case PaymentAccountingTypes.PercentsPenyBase:
                    retVal = "проценты, пени, тело";
                    break;
                case PaymentAccountingTypes.PercentsBasePeny:
                    retVal = "проценты, тело, пени";
                    break;
                case PaymentAccountingTypes.PenyPercentsBase:
                    retVal = "пени, проценты, тело";
                    break;
                case PaymentAccountingTypes.OnlyPercents:
                    retVal = "только проценты";
                    break;
                case PaymentAccountingTypes.OnlyPeny:
                    retVal = "только пени";
                    break;
                case PaymentAccountingTypes.OnlyBody:
                    retVal = "только тело";
                    break;
            }

            return retVal;
        }
    } 
}
