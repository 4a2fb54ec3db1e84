namespace DRADELIN.Base.Chat
{
    /// <summary>
    /// Типы статуса прочтения сообщения.
    /// </summary>
    public enum ReadStatusTypes
    {
        /// <summary>
        /// Неопределно
        /// </summary>
        None = 0,

        /// <summary>
        /// Отправлено
        /// </summary>
        Sent = 1,

        /// <summary>
        /// Доставлено
        /// </summary>
        Delivered = 2,

        /// <summary>
        /// Прочитано
        /// </summary>
        Read = 3,

        /// <summary>
        /// Входящее
        /// </summary>
        Inbound = 4
    }
}
