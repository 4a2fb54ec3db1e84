namespace DRADELIN.Base.BusinessTasks
{
    /// <summary>
    /// Чьи задачи показывает список задач (поле фильтра ddlUserType).
    /// </summary>
    public enum FilterUserTypeStatus
    {
        /// <summary>
        /// Создатель
        /// </summary>
        Creator,
        /// <summary>
        /// Исполнитель
        /// </summary>
        Executor
    }
}
