/*
 * Extension methods that turn notification counts and enum values into Russian display text. The
 * count methods pass three noun forms to WordFormUtils.GetCorrectCountForm, and their int
 * overloads widen to long and call the long version. ToBaseViewRepresentation maps event types and
 * group types to labels, and any value not listed returns Неизвестно.
 */
using DRADELIN.Base.Common.Utils.Text.Ru;

namespace DRADELIN.Base.Notifications.View
{
    public static class NotificationsHelper
    {
        /// <summary>
        /// Получить корректное окончание для фразы оповещения 
        /// </summary>
        public static string GetNotificationsWord(this long count)
        {
            // The forms are passed in the order used for counts like 1, 2 and 5, and
            // GetCorrectCountForm picks one of them for the count.
            return WordFormUtils.GetCorrectCountForm(count, "Напоминание", "Напоминания", "Напоминаний");
        }
        /// <summary>
        /// Получить корректное окончание для фразы оповещения 
        /// </summary>
        public static string GetNotificationsWord(this int count)
        {
            // Widening to long means int and long counts give the same word.
            return GetNotificationsWord((long)count);
        }

        /// <summary>
        /// Получить корректное окончание для фразы оповещения 
        /// </summary>
        public static string GetNotificationsSynonimWord(this long count)
        {
            // Same rule as above, but using the Уведомление noun forms.
            return WordFormUtils.GetCorrectCountForm(count, "Уведомление", "Уведомления", "Уведомлений");
        }
        /// <summary>
        /// Получить корректное окончание для фразы оповещения 
        /// </summary>
        public static string GetNotificationsSynonimWord(this int count)
        {
            return GetNotificationsSynonimWord((long)count);
        }

        public static string ToBaseViewRepresentation(this NotificationEventTypes instance)
        {
            // Seven event types have labels; any other value, including ones added to the enum
            // later, falls to the default.
            switch (instance)
            {
                case NotificationEventTypes.ClientRecall:
                    return "Успешный дозвон клиенту";
                case NotificationEventTypes.FeedBack:
                    return "Связаться с клиентом";
                case NotificationEventTypes.MissedCall:
                    return "Пропущенный звонок";
                case NotificationEventTypes.NewItem:
                    return "Новая заявка";
                case NotificationEventTypes.ItemChange:
                    return "Изменение полей";
                case NotificationEventTypes.TaskFinished:
                    return "Задача завершена";
                case NotificationEventTypes.TaskStarted:
                    return "Задача началась";

                default:
                    return "Неизвестно";
            }
        }

        public static string ToBaseViewRepresentation(this NotificationGroupTypes instance)
        {
            // Group labels are separate from event labels: FeedBack shows Обратная связь as a
            // group but Связаться с клиентом as an event.
            switch (instance)
            {
                case NotificationGroupTypes.MissedCall:
                    return "Пропущенный звонок";
                case NotificationGroupTypes.NewItem:
                    return "Новые объекты";
                case NotificationGroupTypes.FeedBack:
                    return "Обратная связь";
                case NotificationGroupTypes.Monitoring:
                    return "Мониторинг";
                case NotificationGroupTypes.OtherEvets:
                    return "Прочие уведомления";
                case NotificationGroupTypes.TasksForUser:
                    return "Задачи для сотрудника";

                default:
                    return "Неизвестно";
            }
        }
    }
}
