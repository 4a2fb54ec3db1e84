namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>Типы способов расчета графики</summary> 
    public enum PaymentGraphTypes
    {
        /// <summary>Неизвестен, обычно определяется из характера договора</summary>
        Unknown = -1,

        /// <summary> Разовый платеж </summary> 
        SinglePay,

        /// <summary> Ежемесячные равные суммы долга. </summary> 
        Differ,

        /// <summary> Ежемесячные равные аннуитетные платежи. </summary> 
        Annuitet,

        /// <summary> Ежемесячные платежи начисленных процентов. </summary> 
        OnlyPercentsPerMonth,

        /// <summary> Ежедневные платежи начисленных процентов. </summary> 
        OnlyPercentsPerDays,

        /// <summary> Флекс </summary> 
        Flat,

        /// <summary> Ограниченный флекс </summary> 
        Symmetric,

        /// <summary> Ограниченный флекс наоборот </summary> 
        SymmetricBack,

        /// <summary> Аннуитетный платеж с произвольным периодом </summary> 
        AnnuitetByPeriod,

        /// <summary> Льготный аннуитетный платеж (выкуп) </summary> 
        Concession,

        /// <summary>Градиент</summary>
        Gradient,

        /// <summary>Выкуп без переплат онлайн</summary>
        ConcessionSaldo,

        /// <summary>Чистые проценты</summary>
        /// <remarks>Как OnlyPercentsPerMonth, но расчет ведется в рублях вместо процентов</remarks>
        OnlyPercentsPerMonthWithRuble,

        /// <summary>Только основной долг</summary>
        OnlyBaseSum,

        /// <summary>Плоский градиент</summary>
        FlatGradient,

        /// <summary>Ежемесячные платежи начисленных процентов, при этом в любом случае целыми суммами. В основном использует 360 дней, и округление целиком вверх</summary>
        Graph360
    }
}
