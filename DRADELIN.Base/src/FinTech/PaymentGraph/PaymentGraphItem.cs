using System;
using LANBEREX.Fields;
using Newtonsoft.Json;
using System.Data.SqlClient;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;

namespace DRADELIN.Base.FinTech.PaymentGraph {
    /// <summary>
    /// Платеж по графику
    /// </summary>
    public class PaymentGraphItem : JsonObject {
        public Guid KassaPaymentId = Guid.Empty;
        protected Guid _paymentId = Guid.Empty;
        /// <summary>
        /// Идентификатор платежа по графику
        /// </summary>
        public Guid PaymentId {
            get {
                // An empty id is replaced by a new Guid on first read, so an item read before an
                // id is assigned keeps that new id from then on.
                if (this._paymentId == Guid.Empty) {
                    this._paymentId = Guid.NewGuid();
                }
                return this._paymentId;
            }
            set {
                this._paymentId = value;
            }
        }

        public bool PDPMonth { get; set; }

        public DateTime PaymentDate = DateTime2.MinSystemDate;//Дата платежа
        public DateTime EndPaymentPeriodDate = DateTime2.MinSystemDate;
        public int PaydPenyCountDays;
        public decimal PercentSumm;//Сумма проценты
        public decimal DebitorSum;
        public decimal PaydPercentSum;//Выплачено по процентам
        public decimal PartPercentSum;//	Связанная сумма процентов
        public decimal BaseSumm;//Сумма основного долга
        public decimal XBaseSum;//Сумма для ускорения расчетов, которая не оплачивает тело кредита (для сроков погашения)
        public decimal XBaseSum2;//Сумма для ускорения расчетов, которая не оплачивает тело кредита (для процентов)
        public decimal XBaseSumNds;//Сумма НДС для тела кредита
        public decimal XPercentSumNds;//Сумма НДС для процентов
        public decimal PaydBaseSum;//Выплачено по основному долгу
        public decimal PartBaseSum;//Выплачено по основному долгу
        public decimal Saldo;//Сальдо по договору до выплаты платежа по графику
        public decimal PreviousSaldo;//Сальдо по договору до выплаты платежа по графику
        public decimal RecalcSumm;//Пересчитанная сумма по платежу
        public decimal RecalcSumm2;//Пересчитанная сумма по платежу (вторая часть)
        /// <summary>
        /// Интервал начислений процентов по основному долгу по платежу (дней)
        /// </summary>
        public int CountDays = 0;

        public long OperationId;


        public override ObjectWarningState WarningState {
            get {
                return ObjectWarningState.Normal;
            }
        }

        public PaymentGraphItemDefaultValues GetDefaultValues() {
            return new PaymentGraphItemDefaultValues {
                PaymentId = this.PaymentId,
                PaymentDate = PaymentDate,
                PercentSumm = this.PercentSumm - (this.XPercentSumNds + this.XBaseSumNds),
                OriginalBaseSumm = this.BaseSumm,
                BaseSumm = this.BaseSumm,
                OriginalSaldo = Saldo,
                OperationId = this.OperationId,
                PaydTotalSum = this.PaydTotalSum,
                NdsPercentSumm = this.XPercentSumNds,
                NdsBaseSumm = this.XBaseSumNds,
                XBaseSum = this.XBaseSum,
            };
        }

        public override bool IsFullyCompleted {
            get {
                return true;
            }
        }

        public decimal RecalSaldoSum { get; set; }
        /// <summary>
        /// Начало интервала начисления процентов
        /// </summary>
        [JsonIgnore]
        public DateTime IntervalBeginDate {
            get {
                // CountDays includes the payment day itself. For example, a payment on the 31st
                // with CountDays 30 starts its interval on the 2nd. With CountDays 0 the start is
                // one day after the payment date.
                return PaymentDate.Date.AddDays((this.CountDays - 1) * -1);
            }
        }

        /// <summary>
        /// Дата платежа строкой
        /// </summary>
        [JsonIgnore]
        public string PaymentDateString {
            get {
                return PaymentDate.ToString(Config.DefaultDateFormat);
            }
        }

        /// <summary>
        /// Узнать количество дней просрочки
        /// </summary>
        /// <param name="factPaymentDate">Дата факт</param>
        public int GetOverdueDays(DateTime factPaymentDate) {
            // The time of day of factPaymentDate is dropped but PaymentDate is used as it stands,
            // and partial days are truncated. An early payment counts as zero overdue days, never
            // negative.
            var hr = (int)(factPaymentDate.Date - PaymentDate).TotalDays;
            if (hr < 0) {
                hr = 0;
            }
            return hr;
        }
        /// <summary>
        /// К оплате сумма процентов
        /// </summary>
        [JsonIgnore]
        public decimal ToPaymentPercentSum {
            get {
                return PercentSumm - PaydPercentSum;
            }
        }
        /// <summary>
        /// К оплате сумма основного долга
        /// </summary>
        [JsonIgnore]
        public decimal ToPaymentBaseSum {
            get {
                return BaseSumm - PaydBaseSum;
            }
        }
        /// <summary>
        /// Сумма платежа вообще
        /// </summary>
        [JsonIgnore]
        public decimal TotalSumm {
            get {
                return PercentSumm + BaseSumm;
            }
        }
        /// <summary>
        /// К оплате сумма платежа вообще
        /// </summary>
        [JsonIgnore]
        public decimal TotalSumForPayment {
            get {
                // Only the paid principal and interest are subtracted; DebitorSum and the X sums
                // do not take part.
                return TotalSumm - (PaydBaseSum + PaydPercentSum);
            }
        }
        /// <summary>
        /// Выплачено
        /// </summary>
        [JsonIgnore]
        public decimal PaydTotalSum {
            get {
                // This equals PaydBaseSum plus PaydPercentSum.
                return TotalSumm - TotalSumForPayment;
            }
        }

        public override void Clear() {
            // Clear leaves the X sums, partial sums, PreviousSaldo, PaymentId and KassaPaymentId
            // untouched.
            this.PaymentDate = DateTime2.MinSystemDate;
            this.PercentSumm = 0;
            this.BaseSumm = 0;
            this.Saldo = 0;
            this.CountDays = 0;
            this.OperationId = 0;
            this.PaydBaseSum = 0;
            this.PaydPercentSum = 0;
            this.DebitorSum = 0;

        }

        public override bool Remove(SqlTransaction tran = null) {
            // Remove only clears the values held in memory and always reports success. The
            // transaction argument is not used.
            this.Clear();
            return true;
        }

        public override string ClassDescription {
            get {
                return "Оплата по графику платежей";
            }
        }

        public override bool IsEmpty {
            get {
                return false;
            }
        }

        public override bool IsValid {
            get {
                return true;
            }
        }

        public override string ShortValue {
            get {
                return Format.FormatNumber(TotalSumm, " ") + " " + this.PaymentDate.ToString(Config.DefaultDateFormat);
            }
        }

        public override FieldGroup GetFieldsValues() {
            return null;
        }

        public override void SetFieldsValues(FieldGroup group) {
        }
    }
}
