namespace DRADELIN.Base.Integration.PaymentOrders.TBank
{
    /// <summary>
    /// Статусы, которые может возвращать API Тинькофф банка
    /// </summary>
    public enum TBankPaymentStatuses
    {
        /// <summary>
        /// Ошибка
        /// </summary>
        ERROR = -1,
        /// <summary>
        /// В обработке
        /// </summary>
        IN_PROGRESS = 0,
        /// <summary>
        /// Произведено успешно
        /// </summary>
        EXECUTED = 1,
        /// <summary>
        /// Произведено с ошибкой
        /// </summary>
        FAILED = 2,
        /// <summary>
        /// Отменено
        /// </summary>
        CANCELLED = 3
    }
}
