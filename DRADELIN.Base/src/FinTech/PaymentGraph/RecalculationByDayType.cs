namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Типы делителей
    /// </summary> 
    public enum RecalculationByDayType
    {
        /// <summary>
        /// Selects which divisor a by-day recalculation uses.
        /// </summary>
        None = -1,

        /// <summary>
        /// Период в днях 30 или 365
        /// </summary>
        PeriodSum,

        /// <summary>
        /// Процентная ставка
        /// </summary>
        DayPercent

    }

}
