namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Типы состава рассчитываемых по дням сумм по графику. 
    /// </summary>
    public enum RecalculationSumAccountingType
    {
        /// <summary>
        /// The values after None are positional, so append new ones only at the end.
        /// </summary>
        None = -1,
        Saldo,
        Percents,
        BaseSum,
        Percent50BaseSum50,
        NextPayments
    }

}
