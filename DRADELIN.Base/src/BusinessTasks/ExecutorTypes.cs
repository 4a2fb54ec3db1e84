
namespace DRADELIN.Base.BusinessTasks
{
    /// <summary>
    /// Типы исполнителей
    /// </summary>
    public enum ExecutorTypes
    {
        /// <summary>
        /// Текущий пользователь
        /// </summary>
        Current,

        /// <summary>
        /// Любой пользователь
        /// </summary>
        Any,

        /// <summary>
        /// Пользователь по роли
        /// </summary>
        WithRole,

        /// <summary>
        /// Конкретный пользователь
        /// </summary>
        Specific
    }
}
