using System;
using OBBELOR.Libs;

namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Результат расчета пени
    /// </summary>
    public class PenyDetailInfo
    {
        /// <summary>
        /// PenySum1 and CountDays1 cover earlier periods, and PenySum2 and CountDays2 cover the
        /// current period. PenySum and CountDays hold the totals.
        /// </summary>
        public decimal PenySum1;//Расчет пени предыдущих периодов
        public int CountDays1;//Количество дней расчета предыдущих периодов
        public decimal PenySum2;//Расчет пени на текущий период
        /// <summary>
        /// Days counted for the current period, as the pair to PenySum2.
        /// </summary>
        public int CountDays2;//Количество дней расчета предыдущих периодов
        public decimal PenySum;//Итоговая сумма пени
        public int CountDays;//Итоговое количество дней к расчету пени
        public decimal CalculationSum;//Сумма к расчету
        public Guid PaymentId = Guid.Empty;//Идентификатор платежа к которому привязана пеня
        public DateTime AccountDate = DateTime2.MinSystemDate;//Дата операции возникновения пени
        public DateTime PaymentPeriodDate = DateTime2.MinSystemDate;//Дата операции возникновения пени
    }
}
