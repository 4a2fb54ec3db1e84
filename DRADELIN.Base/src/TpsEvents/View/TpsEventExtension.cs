/*
 * Turns TPS provider and event type enum values into the Russian display text shown in views. The
 * non-nullable event type overload lifts its value to nullable and reuses the nullable switch, so
 * both overloads share one mapping table.
 */
using DRADELIN.Services.TpsEventsCommon;

namespace DRADELIN.Base.TpsEvents.View
{
    public static class TpsEventExtension
    {
        /// <summary>
        /// Display names for providers; any value not listed here shows as "Нет", the same as None.
        /// </summary>
        public static string ToBaseViewRepresentation(this TpsEventProviders instance)
        {
            switch (instance)
            {
                // None and the default branch return the same text, so the display cannot tell an
                // explicit None from an unknown provider value.
                case TpsEventProviders.None:
                    return "Нет";
                case TpsEventProviders.Stels:
                    return "СТЭЛС";
                case TpsEventProviders.Gelios:
                    return "Gelios";
                case TpsEventProviders.Wialon:
                    return "Wialon";
                default:
                    return "Нет";
            }
        }

        public static string ToBaseViewRepresentation(this TpsEventTypes instance)
        {
            // The cast to nullable is what picks the other overload; without it the call would
            // resolve to this same method and recurse endlessly.
            return ToBaseViewRepresentation((TpsEventTypes?)instance);
        }

        /// <summary>
        /// A null value matches no case and falls to default, so it shows as "Нет".
        /// </summary>
        public static string ToBaseViewRepresentation(this TpsEventTypes? instance)
        {
            switch (instance)
            {
                case TpsEventTypes.None:
                    return "Нет";
                case TpsEventTypes.SpeedOver:
                    return "Скорость";
                case TpsEventTypes.ConnectionLost:
                    return "Связь";
                case TpsEventTypes.ZoneChanged:
                    return "Зона";
                case TpsEventTypes.SpeedOverGis:
                    return "Скорость GIS";
                case TpsEventTypes.BeaconChanged:
                    return "Замена устройства";
                case TpsEventTypes.Idle:
                    return "Бездействие";
                case TpsEventTypes.ParamaterInMessage:
                    return "Тип в сообщении";
                case TpsEventTypes.Maintenance:
                    return "Обслуживание";
                // A number cast to the enum that matches no named member also lands here and shows
                // as "Нет".
                default:
                    return "Нет";
            }
        }
    }
}
