namespace DRADELIN.Base.BusinessTasks
{
    /// <summary>
    /// Статусы задачи.
    /// </summary>
    public enum BusinessTaskStatuses
    {
        /// <summary>
        /// Черновик
        /// </summary>
        Build,

        /// <summary>
        /// Новая
        /// </summary>
        New,

        /// <summary>
        /// В работе
        /// </summary>
        InProgress,

        /// <summary>
        /// Приостановлена
        /// </summary>
        Paused,

        /// <summary>
        /// Завершена
        /// </summary>
        Finished,

        /// <summary>
        /// Отменена
        /// </summary>
        Canceled
    }
}
