/*
 * Describes one row of a discounting schedule, with its dates, its payment amount and its asset
 * values at period start and end. It derives a day count and a period gain from these, and each
 * derived value is 0 when its inputs are unset.
 */
using System;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.FinTech
{    public class DiscountFlowItem
    {
        /// <summary>
        /// Порядковый номер для удобства отображения
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Кол-во дней в платеже
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int CountDays
        {
            get
            {
                int countDays = 0;
                // The system minimum date marks a date as unset, so both dates must be later than
                // it; otherwise the count stays 0 and the date helper is not called.
                if (PaymentDate > OBBELOR.Libs.DateTime2.MinSystemDate && BeginPeriodDate > OBBELOR.Libs.DateTime2.MinSystemDate)
                {
                    countDays = DRADELIN.Base.Utils.DateTools.GetCountDaysBeetwenDates(BeginPeriodDate, PaymentDate);
                }
                return countDays;
            }
        }

        /// <summary>
        ///     Дата начала планового периода
        /// </summary>
        public DateTime BeginPeriodDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        ///     Дата платежа
        /// </summary>
        public DateTime PaymentDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Сумма платежа
        /// </summary>
        public decimal Sum { get; set; }

        public double EndPeriodActiveSum { get; set; }

        public double BeginPeriodActiveSum { get; set; }

        public double PercentProfit
        {
            get
            {
                double result = 0;
                if (BeginPeriodActiveSum > 0)
                {
                    // The result is an absolute amount, not a ratio. For example, begin 1000, end
                    // 1050 and payment 20 give 1050 - 1000 + 20 = 70.
                    result = EndPeriodActiveSum - BeginPeriodActiveSum + (double)Sum;
                }
                return result;
            }
        }   
    }
}
