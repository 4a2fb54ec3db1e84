namespace DRADELIN.Base.Chat
{
    /// <summary>
    /// Типы причин смены состояния начала/завершения диалога.
    /// </summary>
    public enum ChangedDialogReasonTypes
    {
        /// <summary>
        /// Не определено
        /// </summary>
        None = 0,

        /// <summary>
        /// Диалог начат
        /// </summary>
        Started,

        /// <summary>
        /// Диалог завершен
        /// </summary>
        Finished,

        /// <summary>
        /// Диалог завершен другим пользователем в результате обновления базы данных или его неактуальности
        /// </summary>
        Released,

        /// <summary>
        /// Не начат. Неизвестная причина
        /// </summary>
        NonStartedUnlnown,

        /// <summary>
        /// Не начат. Диалог уже в работе у другого пользователя
        /// </summary>
        NonStartedOtherUser,

        /// <summary>
        /// Не начат. Данного пользователь уже работает с данным диалогом.
        /// </summary>
        NonStartedCurrentUser,

        /// <summary>
        /// Не закрыт. 
        /// </summary>
        NonFinishedByCurrentUser,

        /// <summary>
        /// Диалог обновлен.
        /// </summary>
        Updated,

        /// <summary>
        /// Нельзя взять, но отказать можно, т.к. это непринятый фриланс
        /// </summary>
        NonTakeButFinished,

        /// <summary>
        /// Принял обработку.
        /// </summary>
        Taken,

        /// <summary>
        /// Диалог не начат, но зато разрешено удалить как пустой
        /// </summary>
        RemoveAsEmpty

    }
}
