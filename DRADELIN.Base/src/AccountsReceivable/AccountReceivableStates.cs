namespace DRADELIN.Base.AccountsReceivable
{
    /// <summary>
    /// Статусы Делопроизводства
    /// </summary>
    public enum AccountReceivableStates
    {
        /// <summary>
        /// Не определено
        /// </summary>
        None = 0,

        /// <summary>
        /// Новое
        /// </summary>
        New = 1,

        /// <summary>
        /// В работе
        /// </summary>
        InWork = 2,

        /// <summary>
        /// Завершено
        /// </summary>
        Finish = 3,

        /// <summary>
        /// Передано
        /// </summary>
        Transferred = 4
    }
}
