using OBBELOR.Libs;
using Newtonsoft.Json;
using System;

namespace DRADELIN.Base.FinTech.PDN
{
    /// <summary>
    /// Информация о расчете пдн
    /// </summary>
    public class PdnInfo
    {
        /// <summary>
        /// Уникальный ид 
        /// </summary>
        public string Id { get; set; } = "";
        /// <summary>
        /// PSK
        /// </summary>
        public double PSK { get; set; }

        /// <summary>
        /// Открыт
        /// </summary>
        public DateTime OpenedDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Закрыт
        /// </summary>
        public DateTime FinalDate { get; set; } = DateTime2.MinSystemDate;

        /// <summary>
        /// Код статуса кредита (действующий, закрыт ...)
        /// </summary>
        public int CreditStatusCode { get; set; }


        /// <summary>
        /// Наименование статуса кредита
        /// </summary>
        public string CreditStatusTitle { get; set; } = "";


        /// <summary>
        /// Признак того, что по экспресс-анкете вычислены параметры с помощью нейросети
        /// </summary>
        public bool IsAutoSet { get; set; } = false;

        /// <summary>
        /// PSK
        /// </summary>
        [JsonIgnore]
        private double PskPercent
        {
            get
            {
                // PSK is held as a percent, e.g. 24 gives 0.24.
                return (PSK / 100);
            }
        }
        /// <summary>
        ///  Вид займа: кредитная карта/не кредитная карта
        /// </summary>
        public bool IsCreditCard { get; set; } = false;

        /// <summary>
        ///  Срочный долг
        /// </summary>
        public double UrgentDebt { get; set; } = 0;

        /// <summary>
        /// Среднемесячный доход
        /// </summary>
        public double AvverageIncome { get; set; } = 0;


        /// <summary>
        /// Душевой доход
        /// </summary>
        public double PerCapitaIncome { get; set; } = 0;

        /// <summary>
        /// Займ действующий по факту, дата выдачи и закрытия(если закрыт) входят в текущий месяц
        /// </summary>
        public bool IsCurrentLoan { get; set; } = false;


        /// <summary>
        /// Среднемесячный платеж
        /// </summary>
        public double AvverragePaymentStatic { get; set; } = 0;

        /// <summary>
        /// Среднемесячный платеж для расчета
        /// </summary>
        [JsonIgnore]
        public double AvveragePaymentForCalc
        {
            get
            {
                // A stored positive average payment takes precedence; zero or a negative value
                // falls back to the calculated one.
                if (AvverragePaymentStatic > 0) { return AvverragePaymentStatic; } else { return CalcAveragePayment(); }
            }
        }

        /// <summary>
        /// Простроченный платеж
        /// </summary>
        public double Arrears { get; set; } = 0;

        /// <summary>
        /// Срок в месяцах с учетом корректировок
        /// </summary>
        public double T { get; set; } = 0;

        /// <summary>
        /// Кредитка - предельный лимит
        /// </summary>
        public double CreditCardLimit { get; set; } = 0;


        /// <summary>
        /// Округленный пдн в процентах
        /// </summary>
        [JsonIgnore]
        public double RoundedPdnPercent
        {
            get
            {
                // The ratio is shown as a percent to three places, e.g. 0.45678 gives 45.678.
                return (Math.Round(100 * CalcPdn(), 3));
            }
        }

        /// <summary>
        ///  Рассчитать среднемесячные платежи
        /// </summary>
        /// <returns>среднемесячный платеж</returns>
        public double CalcAveragePayment()
        {
            double Res = 0;
            if (IsCreditCard == false)
            {
                // A term of zero or below gives a payment of 0 for a loan that is not a credit
                // card.
                if (T > 0)
                {
                    // This is the annuity formula: monthly rate times debt, divided by 1 - (1 +
                    // r)^-T. For example, PSK 12 and T 12 give r = 0.01, so 100000 of debt gives
                    // about 8885 per month.
                    double O = (PskPercent / 12) * UrgentDebt;
                    double P = 1 - Math.Pow(1 + (PskPercent / 12), -1 * T);
                    // A PSK of 0 makes the divisor 0, so the payment stays 0 and the arrears are
                    // not added.
                    if (P != 0)
                    {
                        Res = (O / P) + Arrears;
                    }
                }
            }
            else
            {
                // For a credit card the payment is the larger of 10% of the debt plus arrears and
                // 5% of the limit plus arrears. For example, a debt of 1000, limit of 10000 and no
                // arrears give max(100, 500) = 500.
                double O = UrgentDebt * 0.1 + Arrears;
                double P = 0.05 * CreditCardLimit + Arrears;
                Res = Math.Max(O, P);
            }
            return Res;
        }

        /// <summary>
        /// Пересчитать пдн
        /// </summary>
        /// <returns>пдн</returns>
        public double CalcPdn()
        {
            double result = 0;
            // An income of zero gives a ratio of 0 instead of dividing by zero.
            if (AvverageIncome != 0)
            {
                result = AvveragePaymentForCalc / AvverageIncome;
            }
            return result;
        }
    }
}
