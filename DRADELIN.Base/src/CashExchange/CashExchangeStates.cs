namespace DRADELIN.Base.CashExchange
{
    /// <summary>
    /// Статусы Чеков
    /// </summary>
    public enum CashExchangeStates
    {
        /// <summary>
        /// Не задан
        /// </summary>
        None = 0,

        /// <summary>
        /// Открыта
        /// </summary>
        Opened = 1,

        /// <summary>
        /// Закрыта
        /// </summary>
        Closed = 2
    }
}
