/*
 * Serves the event tape over JSON-RPC: adding a message to a base object's tape, reading a page of
 * its events and deleting one event by id. Each method checks the caller and its arguments itself
 * and throws plain exceptions with parameter-specific text before touching EventsFactory.
 * AddMessage packs the text and images into an ImagesMessage, serializes it with Newtonsoft.Json
 * and stores it as a JSonImagesMessage event authored by the current user. GetMessages turns
 * PageSize and the type filter into the optional forms EventsFactory.GetEvents takes. The static
 * list names the operation codes treated as void processors.
 */
using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Events;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.EventTape;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    /// <summary>
    /// методы связанные с работой с лентой событий
    /// </summary>
    public class EventTapeApi
    {
        /// <summary>
        /// AddMessage - добавить событие в ленту
        /// </summary>
        public VoidRequestParams AddMessage(AddMesssageInputDto parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // Only the id is checked; BaseObjectType is passed on unvalidated.
            if (parameters.BaseObjectId <= 0)
            {
                throw new Exception("не задан код базового объекта в параметре BaseObjectId");
            }

            // IsNullOrEmpty lets whitespace-only text through.
            if (string.IsNullOrEmpty(parameters.MessageText))
            {
                throw new Exception("не задан текст сообщения в параметре MessageText");
            }

            // Valid tape types are 0, 1 and 2; for example 3 or -1 are rejected.
            if (parameters.EventTapeType < 0 || parameters.EventTapeType > 2)
            {
                throw new Exception("код типа ленты событий в параметре EventTapeType задан некорректно, ожидается значение от 0 до 2 включительно");
            }

            // добавляем событие
            var msg = new ImagesMessage
            {
                MessageText = parameters.MessageText,
                Images = parameters.Images
            };

            // Initialized to null so the check below reads null when AddEvent never assigns it
            // through its out parameter. The lambda captures this local and fills it.
            Exception errMessage = null;

            // The event is stamped with local server time from DateTime.Now and attributed to the
            // current user's ID and FIO. The result is tested for null right after the call.
            var ev = ExceptionsEater.CallDefault(() => EventsFactory.AddEvent(
                parameters.EventTapeType,
                parameters.BaseObjectType,
                parameters.BaseObjectId,
                EventSlaveObjectType.JSonImagesMessage,
                "",
                parameters.CurrentUser.ID,
                parameters.CurrentUser.FIO,
                "",
                JsonConvert.SerializeObject(msg),
                DateTime.Now,
                out errMessage, parameters.IsImportant),
                null);
            // A null event is turned into an exception, and the message includes errMessage's text
            // when AddEvent reported one.
            if (ev == null)
            {
                if (errMessage != null)
                {
                    throw new Exception("при добавлении сообщения произошли ошибки: " + errMessage.Message);
                }
                else
                {
                    throw new Exception("при добавлении сообщения произошла неизвестная ошибка");
                }
            }

            return new VoidRequestParams();
        }
        /// <summary>
        /// GetMessages - получить сообщения из ленты событий
        /// </summary>
        public List<EventInfo> GetMessages(GetMesssagesInputDto parameters)
        {
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            if (parameters.BaseObjectId <= 0)
            {
                throw new Exception("не задан код базового объекта в параметре BaseObjectId");
            }


            // Same 0 to 2 range as in AddMessage.
            if (parameters.EventTapeType < 0 || parameters.EventTapeType > 2)
            {
                throw new Exception("код типа ленты событий в параметре EventTapeType задан некорректно, ожидается значение от 0 до 2 включительно");
            }

            // Per the error text, 0 seeks events with ids greater than LastEventId and 1 seeks ids
            // less than it; no other value is accepted.
            if (parameters.SeekDirection < 0 || parameters.SeekDirection > 1)
            {
                throw new Exception("направление поиска записей ленты задано некорректно в параметре SeekDirection. ожидаются значения 0 для поиска значений бОльших чем LastEventId, и 1 - для поиска значений меньших чем LastEventId");
            }

            // запрашиваем сообщения
            int? pageSize = null;
            // A PageSize of 0 or below becomes null, so no size is passed; for example, 0 gives
            // null and 25 gives 25.
            if (parameters.PageSize > 0)
            {
                pageSize = parameters.PageSize;
            }

            // A null EventTypesFilter means no filter at all. An empty one yields an empty,
            // non-null list, which is passed on as such.
            List<EventSlaveObjectType> eventSlaveTypesFilter = null;
            if (parameters.EventTypesFilter != null)
            {
                eventSlaveTypesFilter = new List<EventSlaveObjectType>();
                foreach (var eventType in parameters.EventTypesFilter)
                {
                    // Each requested type expands to one or more slave types, and overlaps between
                    // them are kept as duplicates.
                    var listTypes = EventTypeFilterHelper.GetEventTypesFilter(eventType);
                    eventSlaveTypesFilter.AddRange(listTypes);
                }
            }

            return EventsFactory.GetEvents(
                parameters.EventTapeType,
                parameters.BaseObjectType,
                parameters.BaseObjectId,
                parameters.LastEventId,
                parameters.SeekDirection,
                eventSlaveTypesFilter,
                "",
                null,
                false,
                pageSize);
        }

        /// <summary>
        /// удалить событие
        /// </summary>
        public VoidRequestParams DeleteEvent(ValidateObjectInputParams parameters)
        {
            // Here ObjectId is the event's own id, not a base object id.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // проверяем тип объекта
            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код события должен быть > 0");
            }

            // удаляем событие
            EventsFactory.DeleteEventById(parameters.ObjectId);

            // Nothing confirms an event was actually found and removed before this empty result
            // returns.
            return new VoidRequestParams();
        }
        /// <summary>
        /// GetVoidValidationProcessors - список процессоров которые нужно выполнить без сохранения результата
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            // These strings are returned exactly as written and are not derived from the method
            // names.
            return new List<string>
            {
                "EventTape.AddMessage",
                "EventTape.GetMessages",
                "Events.DeleteEvent"
            };
        }
    }
}
