using System.Threading.Tasks;
using Telegram.Bot.Args;
using Telegram.Bot.Types;

namespace DRADELIN.Base.Bots.Telegram
{
    /// <summary>
    /// Основа бота Telegram: прослушивание сообщений и ответ на них.
    /// </summary>
    public abstract class TelegramBotCore : ITelegramBot
    {
        public abstract void Listen();

        public abstract void StopListen();

        /// <summary>
        /// Обработчик входящего сообщения; наследник вызывает его первым и отвечает сам.
        /// </summary>
        protected virtual void OnMessageHandler(object sender, MessageEventArgs e)
        {
        }

        /// <summary>
        /// Ответ авторизованному пользователю на его сообщение.
        /// </summary>
        protected abstract Task SendMessage(Message msg);
    }
}
