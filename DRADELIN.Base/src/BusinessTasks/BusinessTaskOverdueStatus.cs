
namespace DRADELIN.Base.BusinessTasks
{
    /// <summary>
    /// Тип статусов просроченности выполнения ЗАРЕГИСТРИРОВАННОЙ задачи
    /// </summary>
    public enum BusinessTaskOverdueStatus
    {
        /// <summary>
        /// Не определен
        /// </summary>
        None = 0,

        /// <summary>
        /// До истечения срока выполнения зарегистрированной задачи осталось менее 24 часов 1 минута
        /// </summary>
        Start = 1,

        /// <summary>
        /// Срок выполнения зарегистрированной задачи истек
        /// </summary>
        Finish = 2,
    }

}
