namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>Классификация факта оплаты по графику</summary>
    public enum FactPaymentTypes
    {
        /// <summary>Неизвестен</summary>
        None = 0,
        /// <summary>Платёж по графику</summary> 
        ByGraph = 1,
        /// <summary>Частичный платёж</summary> 
        PartPay = 2,
        /// <summary>Частичное закрытие</summary> 
        PartClose = 3,
        /// <summary>Перевод внесен частично</summary>
        NotEnough = 4,
        /// <summary>Перевод не обработан</summary>
        Error = 5,
        /// <summary>Полное закрытие</summary> 
        TotalClose = 6,
        /// <summary>Переплата</summary> 
        OverPayment = 7,
        /// <summary>Частичное закрытие при ежедневной оплате</summary> 
        DaylyPayPartClose = 8,
        /// <summary>Ежедневная оплата</summary> 
        DaylyPay = 9,
        /// <summary>Корректировка платежа. Исключительно для сервисов</summary>
        PayCorrection = 10,
        /// <summary>Перерасчет графика</summary>
        ChangeGraph = 11
    }
}
