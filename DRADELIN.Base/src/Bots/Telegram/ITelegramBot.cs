namespace DRADELIN.Base.Bots.Telegram
{
    /// <summary>
    /// Бот Telegram
    /// </summary>
    public interface ITelegramBot
    {
        /// <summary>
        /// Начать прослушивание сообщений
        /// </summary>
        void Listen();

        /// <summary>
        /// Остановить прослушивание сообщений
        /// </summary>
        void StopListen();
    }
}
