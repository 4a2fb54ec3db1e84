namespace DRADELIN.Base.UserLogs
{
    /// <summary>
    ///     Типы событий пользователей системы
    /// </summary>
    public enum UserEventTypes
    {
        /// <summary>
        /// None is 0. UserAction through Error follow as 1 to 4.
        /// </summary>
        None,

        /// <summary>
        ///     Действие пользователя
        /// </summary>
        UserAction,

        /// <summary>
        ///     Сообщение системы
        /// </summary>
        SystemMessage,

        /// <summary>
        ///     Предупреждение
        /// </summary>
        Warning,

        /// <summary>
        ///     Ошибка
        /// </summary>
        Error
    }
}
