using System;

namespace DRADELIN.Base.Money.Peny
{
    /// <summary>
    /// Начисленная пеня
    /// </summary>
    public class CalculatedPeny
    {
        /// <summary>
        /// Дата просрочки
        /// </summary>
        public DateTime DelayDate;
        /// <summary>
        /// Дата платежа (на котрую идет расчет пени)
        /// </summary>
        public DateTime PaymentDate;
        /// <summary>
        /// Сумма к оплате начилсения
        /// </summary>
        public double ToPaymentSum;
        /// <summary>
        /// Расчитанная пеня
        /// </summary>
        public double PenySum;
        /// <summary>
        /// Описание начисления
        /// </summary>
        public string MoneyDescription;
        /// <summary>
        /// Дата начисления
        /// </summary>
        public DateTime CalculationDate;
        /// <summary>
        /// Number of days from DelayDate to PaymentDate, always greater than zero for a returned
        /// entry.
        /// </summary>
        public int DelayDays;
        /// <summary>
        /// Id of the charge this penalty was calculated for.
        /// </summary>
        public long LinkedCalculationId;
    }
}
