namespace DRADELIN.Base.Dogovors
{
    /// <summary>Семейства договоров в контексте финансовых вычислений</summary>
    public enum DogovorFamily
    {
        /// <summary>Нет семейства</summary>
        None = 0,

        /// <summary>Займ</summary>
        Loan = 1,

        /// <summary>Покупка</summary>
        Purchase = 2,

        /// <summary>Комиссия (фантом, больше не используется)</summary>
        /// 
        /// <remarks>
        /// Комиссия сделана с использованием уже существующего договора.
        /// </remarks>
        Commission = 3,

        /// <summary>Не определено 1 (фантом)</summary>
        Untyped0 = 4,

        /// <summary>Не определен 2 (фантом)</summary>
        Untyped1 = 5,

        /// <summary>Аренда</summary>
        Lease = 6,

        /// <summary>Продажа</summary>
        Sale = 7,

        /// <summary>Рассрочка</summary> 
        Installment = 8,

        /// <summary>Чистый лизинг</summary> 
        /// 
        /// <remarks>Мы отдаём машину на конечный срок, и когда срок закончился - предоставляется выкуп (однако, выкуп мы отдаём уже обычной лизинговой компании)</remarks>
        PlainLeasing = 9,

        /// <summary>Займ только с регистрацией залога</summary>
        Registration = 10,

        /// <summary>Инвестиционный договор</summary>
        Invest = 11,

        /// <summary>Покупка без индексации</summary>
        KpNoIndecs = 12,

        /// <summary>Валютный депозит</summary>
        ValutniyDepozit = 13,

        /// <summary>Ломбардный договор</summary>
        Lombard = 14,

        /// <summary>Залоговый билет</summary>
        Bilet = 15,

        /// <summary>Договор ПКУ</summary>
        PKU = 16,

        /// <summary>Договор с контрагентом</summary>
        Contragent = 17,

        /// <summary>Договор по тарифу</summary>
        TarifContract = 18,

        /// <summary>Договор услуг</summary>
        ServicesContract = 19,

        /// <summary>Депозит</summary>
        depo = 20,

        /// <summary>Договор платежа</summary>
        payment = 21
    }
}
