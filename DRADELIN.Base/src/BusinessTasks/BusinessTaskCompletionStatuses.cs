namespace DRADELIN.Base.BusinessTasks
{
    /// <summary>
    /// Статусы результативности выполнения задания
    /// </summary>
    public enum BusinessTaskCompletionStatuses
    {
        /// <summary>
        /// Неопределено
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Успешно выполнено
        /// </summary>
        Success = 1,

        /// <summary>
        /// Выполнено с отрицательным результатом
        /// </summary>
        Unsuccess = 2,

        /// <summary>
        /// Отменено
        /// </summary>
        Rejected = 3
    }
}
