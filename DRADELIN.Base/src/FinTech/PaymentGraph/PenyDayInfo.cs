using System;

namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Объект суммы пени за день
    /// </summary>
    public class PenyDayInfo
    {
        /// <summary>
        /// Дата
        /// </summary>
        public DateTime Date
        {
            // Set only through the constructor; MinSystemDate is the value before assignment.
            get; private set;
        } = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="date">дата</param>
        /// <param name="sum">сумма</param>
        public PenyDayInfo(DateTime date, decimal sum)
        {
            Date = date;
            // Only the date and day sum are set here; TotalSum, MaxPenySum and PrevPenySum start
            // at 0 until assigned.
            Sum = sum;
        }

        /// <summary>
        /// Сумма
        /// </summary>
        public decimal Sum
        {
            get; set;
        }

        /// <summary>
        /// Общая сумма пени
        /// </summary>
        public decimal TotalSum
        {
            get; set;
        }

        /// <summary>
        /// Сумма пеней по предыдущему максимуму +1
        /// </summary>
        public decimal MaxPenySum
        {
            get; set;
        }

        /// <summary>
        /// Сумма пеней до начала (не включая сегодняшний день)
        /// </summary>
        public decimal PrevPenySum
        {
            get; set;
        }
    }
}
