using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using DRADELIN.Base.Utils;
using OBBELOR.Libs;

namespace DRADELIN.Base.FinTech.PaymentGraph {
    /// <summary>
    /// Параметры расчета графика платежей
    /// </summary>
    public class PaymentGraphSettings {
        /// <summary>
        /// Тип графика
        /// </summary>
        public PaymentGraphTypes GraphType;
        public DateTime DateDisablePeny = DateTime2.MinSystemDate;//Дата, после которой пеня перестает начислятся

        public bool UseCBRPSK = false;//Использовать ставки Центробанка
        public int FullCloseMinMonth = 0;//Минимальное количество тела платежей
        public decimal PenyCorrectionSum = 0;//Корректировка пени в руб
        public DateTime DatePenyCorrection = DateTime2.MinSystemDate;//Дата корректировки пени в руб

        public decimal Summ = 0;//Сумма по кредитному договору
        public decimal AddedSum = 0;//Первоначальное добавление к графику платежей сумма1
        public decimal AddedSum2 = 0;//Первоначальное добавление к графику платежей сумма2
        public int AddedSumType = 0;//Выделить эти суммы из графика
        public bool RoundTotalPayment = false;//округлить общий платеж к графику следующим образом: сумма 12 345,67 руб заменяется на сумму 12 346,00 руб
        public string Formula = "";//Формула для аннуитетных платежей, если есть

        public DateTime OpenedDate = DateTime2.MinSystemDate;//Дата открытия договора
        public decimal YStatPercent = 0;//Ставка Заемщика за календарный год согласно кред договору

        public decimal PeriodPercent = 0;//Ставка Заемщика за период

        public bool EnablePartPayment = false;//Разрешить частичное погашение

        public bool CalculateWithKop = false;//Расчитывать с учетом копеек

        public bool AviableOverSaldoForSymmtricGraph = false;//Разрешить переплату
        public decimal XValue1 = 0;

        public decimal XValue2 = 0;

        public decimal PenyPercentPerDay = 0;//пеня

        public int PenyPercentCountDays = 0;//пеня
        public decimal PenyPercentPerDay_Second = 0;//пеня

        public int PenyPercentCountDays_Second = 0;//пеня

        public int CountPeriods = 0; //Количество периодов
        public DateTime FirstPaymentDate = DateTime2.MinSystemDate; //дата начала - Это может быть начальная дата или дата первого платежа, определяется в зависимости от типа графика
        public bool CalcSecondDay = false; //Начислять проценты в первый день?
        public PayPeriodType PeriodType; //период начисления процентов
        /// <summary>
        /// Тип расчета процентов в графике для месяца
        /// </summary>
        public DayPercentCalculationTypes DayPercentType = DayPercentCalculationTypes.FromMonthPercent;
        /// <summary>
        /// Тип интервалов в графике
        /// </summary>
        public PaymentIntervalTypes PaymentIntervalType = PaymentIntervalTypes.CountDaysInMonth;
        /// <summary>
        /// Длина интервала (для периодов в дням по интервалам)
        /// </summary>
        public int IntervalLength = 0;
        /// <summary>
        /// Переносить дату платежей на ближайший рабочий день?
        /// </summary>
        public bool ChangePaymentDateToWorkingDay = false;
        /// <summary>
        /// Отдельный расчет НДС
        /// </summary>
        public bool UseCustomNDSValue = false;
        public int CustomNDSValue = 0;
        public bool UseCustomNDSInSumValue = false;
        public int CustomNDSInSumValue = 0;
        public int CompanyNds = 0;//Ставка НДС, если не указан отдельный расчет
        /// <summary>
        /// Считать НДС
        /// </summary>
        public bool CalcNdsInGraph = false;
        public PaymentGraphSettings CloneSettings() {
            PaymentGraphSettings retTo = null;
            try {
                // Settings are deep-copied by a JSON round trip, so only what JSON serializes
                // survives; [JsonIgnore] properties are recomputed from the copied fields. Any
                // failure while serializing or restoring yields null instead of an exception, so
                // callers must check the result.
                retTo = (PaymentGraphSettings)ClonnableJsonObject.RestoreObject(JsonConvert.SerializeObject(this, Config.JsonDateFormatSettings), typeof(PaymentGraphSettings), false);
            } catch {
                retTo = null;
            }
            return retTo;
        }
        /// <summary>
        /// Ставка за период для расчета
        /// </summary>
        [JsonIgnore]
        public decimal PeriodPercentForCalc {
            get {
                // A positive annual rate always wins over PeriodPercent; zero or a negative value
                // falls back to the per-period rate. For example, YStatPercent 36 gives 3 per
                // month.
                if (this.YStatPercent > 0.00M) {
                    return this.YStatPercent / 12;
                }
                return this.PeriodPercent;
            }
        }
        [JsonIgnore]
        public decimal PeriodPercentForView {
            get {
                if (this.YStatPercent > 0.00M) {
                    // Same rule as PeriodPercentForCalc, rounded to three decimals for display
                    // only; calculations must use the unrounded value.
                    return Math.Round(this.YStatPercent / 12, 3);
                }
                return this.PeriodPercent;
            }
        }
        /// <summary>
        /// Ставка за день
        /// </summary>
        [JsonIgnore]
        public decimal DayPercent {
            get {
                decimal retTo = 0.00M;
                switch (this.PeriodType) {
                    case PayPeriodType.Day:
                        // Day periods split the period rate across CountPeriods; zero periods
                        // leave the daily rate at zero.
                        if (CountPeriods > 0)
                            retTo = PeriodPercentForCalc / CountPeriods;
                        break;
                    case PayPeriodType.Month:
                        switch (DayPercentType) {
                            case DayPercentCalculationTypes.FromYearPercent:
                                // This uses the day count of the year containing OpenedDate, so a
                                // contract opened in a leap year gets a slightly lower daily rate
                                // for its whole life.
                                retTo = YearPercent / DateTools.GetCountDaysInYear(this.OpenedDate);
                                break;
                            case DayPercentCalculationTypes.FromMonthPercent:
                                // Weekly intervals treat a month as four 7-day weeks, so 28 days;
                                // all other interval types treat a month as 30 days. For example,
                                // 3 per month gives 0.107 per day weekly and 0.1 per day
                                // otherwise.
                                if (this.PaymentIntervalType == PaymentIntervalTypes.FixedDayOfWeek) {
                                    retTo = PeriodPercentForCalc / 28;
                                } else {
                                    retTo = PeriodPercentForCalc / 30;
                                }
                                break;
                        }
                        break;
                }
                // Any other period type or day-percent type leaves the daily rate at zero.
                return retTo;
            }
        }
        /// <summary>
        /// Разрешен гибкий график с произвольным началом процентов
        /// </summary>
        [JsonIgnore]
        public bool EnablePayByDays {
            get {
                return this.EnablePartPayment && (this.GraphType == PaymentGraphTypes.OnlyPercentsPerDays || this.GraphType == PaymentGraphTypes.OnlyPercentsPerMonth);
            }
        }
        /// <summary>
        /// Сумма с фиксированным % который настрйоен через ежедневную ставку
        /// </summary>
        [JsonIgnore]
        public decimal DaylyPay {
            get {
                // Summ times the daily rate in percent, divided by 100 to get money. For example,
                // 10000 at 0.1 percent per day gives 10 per day.
                return Summ * DayPercent / 100;
            }
        }
        /// <summary>
        /// Строкове представление дневного % для отображения
        /// </summary>
        [JsonIgnore]
        public string DayPercentString {
            get {
                return Math.Round(DayPercent, 3).ToString();
            }
        }

        [JsonIgnore]
        public bool IsAutoProlongationGraph {
            get {
                // This uses the same three graph types as IsContantSaldoGraph, so the two flags
                // are always equal.
                if (this.GraphType != PaymentGraphTypes.OnlyPercentsPerMonth && this.GraphType != PaymentGraphTypes.OnlyPercentsPerDays && this.GraphType != PaymentGraphTypes.Graph360) {
                    return false;
                }
                return true;
            }
        }

        [JsonIgnore]
        public bool IsContantSaldoGraph {
            get {
                if (this.GraphType != PaymentGraphTypes.OnlyPercentsPerMonth && this.GraphType != PaymentGraphTypes.OnlyPercentsPerDays && this.GraphType != PaymentGraphTypes.Graph360) {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Ставка за календарный год
        /// </summary>
        [JsonIgnore]
        public decimal YearPercent {
            get {
                if (this.YStatPercent > 0.00M) {
                    return this.YStatPercent;
                }
                // Without an annual rate, weekly graphs scale the period rate by the year's days
                // divided by 28, so 365 / 28 ≈ 13.04 periods. For example, 3 per period gives
                // 39.107.
                if (this.PaymentIntervalType == PaymentIntervalTypes.FixedDayOfWeek) {
                    var cw = DateTools.GetCountDaysInYear(this.OpenedDate) / (decimal)28;
                    return Math.Round(PeriodPercentForCalc * cw, 3);
                }
                // All other intervals assume twelve periods a year.
                return PeriodPercentForCalc * 12;
            }
        }
    }
}
