using OBBELOR.Libs.Services.Tasks;

namespace DRADELIN.Base.Smses
{
    /// <summary>
    /// Заголовки состояния отправки и вида сообщения для списков сообщений.
    /// </summary>
    public static class SmsTaskExtension
    {
        /// <summary>
        /// Accepted - в очереди на отправку, SendedToClient и Completed - отправлено, InError - ошибка
        /// (с ее текстом, если он есть); прочие состояния дают пустую строку.
        /// </summary>
        public static string GetSendStateTitle(this SmsTask instance)
        {
            if (instance == null)
                return null;
            switch (instance.State)
            {
                case TaskStates.Accepted:
                    return "В очереди на отправку";
                case TaskStates.SendedToClient:
                case TaskStates.Completed:
                    return "Отправлено";
                case TaskStates.InError:
                    return string.IsNullOrEmpty(instance.SmsSendError) ? "Ошибка отправки" : "Ошибка отправки: " + instance.SmsSendError;
                case TaskStates.Cancelled:
                    return "Отменено";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Вид сообщения; None и значения вне списка дают пустую строку.
        /// </summary>
        public static string GetSmsTaskTypeTitle(this SmsTask instance)
        {
            if (instance == null)
                return null;
            switch (instance.SmsType)
            {
                case SmsTaskTypes.Personal:
                    return "Персональная рассылка";
                case SmsTaskTypes.Mass:
                    return "Групповая рассылка";
                case SmsTaskTypes.Event:
                    return "Уведомление о событии";
                case SmsTaskTypes.Delivery:
                    return "Рассылка";
                case SmsTaskTypes.Reminder:
                    return "Напоминание";
                case SmsTaskTypes.ClientRules:
                    return "Рассылка по правилам для клиентов";
                default:
                    return "";
            }
        }
    }
}
