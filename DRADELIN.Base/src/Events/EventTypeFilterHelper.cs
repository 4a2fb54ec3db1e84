/*
 * Maps event-tape filter choices to the sets of EventSlaveObjectType values they cover, starting
 * from either a Russian caption string or an AggregatedEventType, and gives the caption for each
 * aggregated type. The list overload flattens the per-type sets, so its result fits the types
 * argument of EventsFactory.GetEvents.
 */
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.Events
{
    public static class EventTypeFilterHelper
    {
        public static IEnumerable<EventSlaveObjectType> GetEventTypesFilter(string type)
        {
            // Only exact captions match. Any other string, including null, falls through the
            // switch and yields an empty sequence.
            switch ( type )
            {
                case "Неважно":
                    // The "any" caption yields every member of the enum, in declaration order.
                    foreach ( EventSlaveObjectType item in EventSlaveObjectType.GetValues(typeof(EventSlaveObjectType)) )
                        yield return item;
                    break;

                case "Комментарий/Сообщение/Изображения":
                    yield return EventSlaveObjectType.Comment;
                    yield return EventSlaveObjectType.Message;
                    yield return EventSlaveObjectType.JSonImagesMessage;
                    break;

                case "Ошибка/Предупреждение":
                    yield return EventSlaveObjectType.Error;
                    yield return EventSlaveObjectType.Warning;
                    break;

                case "Изменения объекта":
                    yield return EventSlaveObjectType.JSonChangesHistoryItem;
                    break;

                case "Обратная связь":
                    yield return EventSlaveObjectType.InCall;
                    yield return EventSlaveObjectType.OutCall;
                    yield return EventSlaveObjectType.Mail;
                    yield return EventSlaveObjectType.Sms;
                    break;

                case "События":
                    yield return EventSlaveObjectType.TpsEvent;
                    break;
            }
        }

        public static IEnumerable<EventSlaveObjectType> GetEventTypesFilter(this AggregatedEventType type)
        {
            // Unlike the caption "Ошибка/Предупреждение", the Warning group here also contains
            // TpsEvent. No group yields TpsEvent alone, and an unlisted value yields nothing.
            switch (type)
            {
                case AggregatedEventType.Message:
                    yield return EventSlaveObjectType.Comment;
                    yield return EventSlaveObjectType.Message;
                    yield return EventSlaveObjectType.JSonImagesMessage;
                    break;

                case AggregatedEventType.Warning:
                    yield return EventSlaveObjectType.Error;
                    yield return EventSlaveObjectType.Warning;
                    yield return EventSlaveObjectType.TpsEvent;
                    break;

                case AggregatedEventType.Change:
                    yield return EventSlaveObjectType.JSonChangesHistoryItem;
                    break;

                case AggregatedEventType.Call:
                    yield return EventSlaveObjectType.InCall;
                    yield return EventSlaveObjectType.OutCall;
                    yield return EventSlaveObjectType.Mail;
                    yield return EventSlaveObjectType.Sms;
                    break;

            }
        }

        /// <summary>
        /// The four captions equal case labels of the string overload. Any other value gives an
        /// empty string, which that overload turns into an empty sequence.
        /// </summary>
        public static string GetViewText(this AggregatedEventType type)
        {
            switch (type)
            {
                case AggregatedEventType.Message:
                    return "Комментарий/Сообщение/Изображения";

                case AggregatedEventType.Warning:
                    return "Ошибка/Предупреждение";

                case AggregatedEventType.Change:
                    return "Изменения объекта";

                case AggregatedEventType.Call:
                    return "Обратная связь";

                default:
                    return "";
            }
        }


        public static IEnumerable<EventSlaveObjectType> GetEventTypesFilter(this IEnumerable<AggregatedEventType> types)
        {
            // A null list gives an empty sequence. Repeated inputs repeat their types: [Call,
            // Call] yields InCall, OutCall, Mail, Sms twice.
            return types?.SelectMany(item => item.GetEventTypesFilter()) ??
                   Enumerable.Empty<EventSlaveObjectType>();
        }

    }

}
