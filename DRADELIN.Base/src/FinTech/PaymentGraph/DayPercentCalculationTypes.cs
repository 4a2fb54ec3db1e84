namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Тип расчета процентной ставки на день
    /// </summary>
    public enum DayPercentCalculationTypes
    {
        /// <summary>
        /// Selects whether the daily rate is derived from the yearly rate or from the monthly rate.
        /// </summary>
        FromYearPercent,
        FromMonthPercent
    }
}
