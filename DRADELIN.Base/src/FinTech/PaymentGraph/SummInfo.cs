using Newtonsoft.Json;

namespace DRADELIN.Base.FinTech.PaymentGraph {
    /// <summary>
    /// Информация для расчета пени !!! В это классе ТОЛЬКО ПУБЛИЧНЫЕ поля !!!
    /// </summary>
    public class SummInfo {
        public decimal AdditionalPercentForOverdue = 0; //Сумма доп процентов на случай просрочки
        public decimal PaydAdditionalPercentForOverdue = 0; //Выплачено сумма доп процентов на случай просрочки
        public string ManualPenyComment = "";
        public int PenyDays = 0;//Количество дней просрочки (пени)
        public int SkippedPenyCountDays = 0;

        public decimal PenyCalcSum = 0;//Сумма к начислению пени (база)
        public decimal PrevPenySum = 0;//Начислено пени (до выплаты по этим суммам)
        public decimal PenySumm;//Сумма пени к оплате (все периоды)
        public decimal ManualPenySum = 0;//Ручная пеня
        public long ManualPenyUserId = 0;//Ручная пеня
        public decimal PaydPenySum;//Выплачено пени
        public decimal BanSumm;//Сумма пени на случай этого
        public decimal AdditionalServicesSumm = 0;//Сумма дополнительных услуг
        public decimal DiscountSumm = 0;//Сумма скидки
        public decimal ManualDiscountSumm = 0;//Сумма ручной скидки
        public decimal PercentDiscount = 0; //Скидка на проценты
        public decimal PenyDescount = 0;//Скидка на пени
        public decimal FineDiscount = 0; //Скидка на штрафы
        public bool SplitDiscount = false; //Разделить пропорционально
        /// <summary>
        /// Клонирование
        /// </summary>
        public SummInfo Clone() {
            // This copy never carries SkippedPenyCountDays, the per-category discounts or
            // SplitDiscount; they come back with their default values.
            return new SummInfo {
                AdditionalServicesSumm = this.AdditionalServicesSumm,
                DiscountSumm = this.DiscountSumm,
                PenySumm = this.PenySumm,
                PrevPenySum = this.PrevPenySum,
                PenyDays = this.PenyDays,
                PenyCalcSum = this.PenyCalcSum,
                PaydPenySum = this.PaydPenySum,
                ManualDiscountSumm = this.ManualDiscountSumm,
                BanSumm = this.BanSumm,
                AdditionalPercentForOverdue = this.AdditionalPercentForOverdue,
                PaydAdditionalPercentForOverdue = this.PaydAdditionalPercentForOverdue,
                ManualPenySum = this.ManualPenySum,
                ManualPenyComment = this.ManualPenyComment,
                ManualPenyUserId = this.ManualPenyUserId,
            };
        }
        /// <summary>
        /// Рассчетная сумма
        /// </summary>
        [JsonIgnore]
        public decimal CalculatedSumm {
            get {
                // Extras that were charged, less both discounts, so the result can be negative
                // when the discounts exceed the charges.
                return this.PenySumm + this.BanSumm + this.AdditionalPercentForOverdue + this.AdditionalServicesSumm - this.DiscountSumm - this.ManualDiscountSumm;
            }
        }
        /// <summary>
        /// Общая сумма, которая должна была быть оплачена
        /// </summary>
        [JsonIgnore]
        public decimal TotalSum {
            get {
                // Same as CalculatedSumm, but penalty and overdue interest are taken as paid
                // amounts rather than charged ones.
                return this.PaydPenySum + this.BanSumm + this.PaydAdditionalPercentForOverdue + this.AdditionalServicesSumm - this.DiscountSumm - this.ManualDiscountSumm;
            }
        }
    }
}
