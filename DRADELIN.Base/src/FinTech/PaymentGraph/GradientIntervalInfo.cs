namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Интервал градиента
    /// </summary>
    public class GradientIntervalInfo
    {
        /// <summary>
        /// Количество месяцев в интервале
        /// </summary>
        public int CountMonth;

        /// <summary>
        /// Общий процент осташийся после вычета
        /// </summary>
        public decimal TotalPercent;

        /// <summary>
        /// Флаг указывающий что помесячный градиент задан статичным значением
        /// </summary>
        public bool UseStaticPeriodPercent;

        /// <summary>
        /// Статичное значение помесячного градиента
        /// </summary>
        public decimal StaticPeriodPercent;

        /// <summary>
        /// Процент на период
        /// </summary>
        public decimal PeriodPercent
        {
            get
            {
                if (UseStaticPeriodPercent == false)
                {
                    // The interval total is spread evenly over its months, e.g. 60 over 12 gives
                    // 5; a CountMonth of 0 throws a division error.
                    return TotalPercent / CountMonth;
                }
                else
                {
                    return StaticPeriodPercent;
                }
            }
        }
    }
}
