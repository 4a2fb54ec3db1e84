namespace DRADELIN.Base.Integration.PaymentOrders
{
    /// <summary>
    /// Банк, по API которого мы будем работать, или по API которого мы работали уже
    /// </summary>
    public enum PaymentOrderBankTypes
    {
        /// <summary>
        /// Неизвестно
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// There is no zero value, so an uninitialized field holds 0, which matches none of these
        /// names.
        /// </summary>
        TBank = 1,
        ModuleBank = 2
    }
}
