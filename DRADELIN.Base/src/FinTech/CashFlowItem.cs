/*
 * Plain data holder for one cash flow entry: a planning period start, a payment date, a second
 * payment date and an amount, with every date starting at the system minimum date.
 */
using System;

namespace DRADELIN.Base.FinTech
{
    public class CashFlowItem
    {
        /// <summary>
        ///     Дата начала планового периода
        /// </summary>
        public DateTime BeginPeriodDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        ///     Дата платежа
        /// </summary>
        public DateTime PaymentDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        public DateTime OriginalPaymentDate { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;

        public decimal Sum { get; set; }
    }
}
