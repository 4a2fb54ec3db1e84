namespace DRADELIN.Base.Chat
{
    /// <summary>
    /// Типы, определяющие по каким параметрам выбирать непрочитанные сообщения.
    /// </summary>
    public enum SelectionUnreadMessagesTypes
    {
        /// <summary>
        /// Всех сообщений
        /// </summary>
        AllMessages = -1,

        /// <summary>
        /// По данному Пользователю.
        /// </summary>
        CurrentUser = 0,

        /// <summary>
        /// Фриланс. 
        /// </summary>
        FreedomMessages = 1,

        /// <summary>
        /// Других Пользователей
        /// </summary>
        OtherUsers = 2,

        /// <summary>
        /// По данному Пользователю или Фрилансу. 
        /// </summary>
        CurrentUserOrFreedomMessages = 3

    }
}
