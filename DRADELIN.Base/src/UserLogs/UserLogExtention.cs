/*
 * Maps the user event and action enums to Russian display labels for the journal views. Each
 * listed member has a fixed label, and any value not listed in a switch, such as an integer cast
 * outside the enum, yields an empty string.
 */
using System;

namespace DRADELIN.Base.UserLogs
{
    public static class UserLogExtention
    {
        /// <summary>
        /// Gives labels for the event category stored in UserLog.EventType; None gets the same
        /// "unknown" label used for actions.
        /// </summary>
        public static string ToBaseViewRepresentation(this UserEventTypes inst)
        {
            switch (inst)
            {
                case UserEventTypes.None:
                    return "Неизвестно";

                case UserEventTypes.UserAction:
                    return "Действие пользователя";

                case UserEventTypes.SystemMessage:
                    return "Сообщение системы";

                case UserEventTypes.Warning:
                    return "Предупреждение";

                case UserEventTypes.Error:
                    return "Ошибка";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Has thirteen cases; Action is the catch-all "other action" label, while an unlisted
        /// value still falls to the empty-string default.
        /// </summary>
        public static string ToBaseViewRepresentation(this UserActionType inst)
        {
            switch (inst)
            {
                case UserActionType.None:
                    return "Неизвестно";

                case UserActionType.Login:
                    return "Вход в систему";

                case UserActionType.Logout:
                    return "Выход из системы";
                case UserActionType.Create:
                    return "Создание объекта";
                case UserActionType.Delete:
                    return "Удаление объекта";
                case UserActionType.Change:
                    return "Изменение объекта";
                case UserActionType.View:
                    return "Просмотр объекта";
                case UserActionType.Open:
                    return "Открытие объекта";

                case UserActionType.Close:
                    return "Закрытие объекта";

                case UserActionType.Start:
                    return "Старт";

                case UserActionType.Stop:
                    return "Стоп";

                case UserActionType.Pause:
                    return "Пауза";

                case UserActionType.Action:
                    return "Прочее действие";

                default:
                    return string.Empty;
            }
        }
    }
}
