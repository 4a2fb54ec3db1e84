using System.Collections.Generic;

namespace DRADELIN.Services.Ascort
{
    /// <summary>
    /// Платеж по договору реализации
    /// Дт 62.04.02.2 «Расчеты по залоговашасу - наличные»
    /// Дт 62.04.02.3 «Расчеты по залоговашасу - безналичные»
    /// Кт 60Д «Расчеты с ЗАЙМООДАТЕЛЯМИ»
    /// Кт 62.04.01.2 «Задолженность по залоговашасу – наличные»
    /// Кт 62.04.01.3 «Задолженность по залоговашасу – безналичные»
    /// Содержимое:
    /// Код записи, Код основной торговой точки, Сумма, Дата выкупа, Код покупателя имущества, Код договора реализации имущества, Код контрагента,
    /// Код договора реализации, Код обязательства по договору займа, Код договора залога, Форма оплаты, Сумма ОД,
    /// Сумма начисленных процентов, Сумма пени, Сумма штрафа по ПД, Сумма долевого возмещения
    /// </summary>
    public class RealisationObject
    {
        /// <summary>
        /// Код записи
        /// </summary>
        public string ID { get; set; } = "";

        /// <summary>
        /// Сумма выкупа
        /// </summary>
        public double Amount { get; set; }

        /// <summary>
        /// Дата выкупа
        /// </summary>
        public string Date { get; set; } = "";

        /// <summary>
        /// Код Организации
        /// </summary>
        public string Dept { get; set; } = "";

        /// <summary>
        /// Код контрагента - покупателя имущества
        /// </summary>
        public string PawnObjectBuyer { get; set; } = "";

        /// <summary>
        /// Код договора реализации имущества
        /// </summary>
        public string PawnObjectBuyerAgreement { get; set; } = "";

        /// <summary>
        /// Код контрагента
        /// </summary>
        public string Client { get; set; } = "";

        /// <summary>
        /// Код договора займа
        /// </summary>
        public string Loan { get; set; } = "";

        /// <summary>
        /// Код договора залога
        /// </summary>
        public string PawnAgreement { get; set; } = "";
        
        /// <summary>
        /// Форма оплаты
        /// </summary>
        public string PaymentForm { get; set; } = "";

        /// <summary>
        /// Основная сумма по выкупу
        /// </summary>
        public double PrincipalAmount { get; set; }

        /// <summary>
        /// Начисленные проценты по выкупу
        /// </summary>
        public double InterestAmount { get; set; }

        /// <summary>
        /// Пени по выкупу
        /// </summary>
        public double PenaltyAmountByCD { get; set; }

        /// <summary>
        /// Список объектов реализации. Информация о доли возврата
        /// </summary>
        public List<PawnObject> PawnObjects { get; set; }
    }
}
