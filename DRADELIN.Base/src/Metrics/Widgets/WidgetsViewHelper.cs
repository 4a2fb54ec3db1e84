/*
 * Turns widget type, difference view and comparison detail enum values into the Russian labels
 * used for display. Each mapping is a switch with one case per listed value, and any other value
 * gives an empty string.
 */
namespace DRADELIN.Base.Metrics.Widgets
{
    public static class WidgetsViewHelper
    {
        /// <summary>
        /// Получить строчное представление типа виджета
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ToBaseViewRepresentation(this WidgetTypes type)
        {
            // WidgetTypes.SimpleValue and DifferenceViewType.SimpleValue get the same label, so
            // the text alone does not tell them apart.
            switch (type)
            {
                case WidgetTypes.SimpleValue: return "Значение";
                case WidgetTypes.DetailValue: return "Значение с детализацией";
                case WidgetTypes.Chart: return "График";
                case WidgetTypes.Table: return "Таблица";
                default: return "";
            }
        }

        /// <summary>
        /// Получить строчное представление типа отображения разницы
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ToBaseViewRepresentation(this DifferenceViewType type)
        {
            switch (type)
            {
                case DifferenceViewType.SimpleValue: return "Значение";
                case DifferenceViewType.DifferenceValue: return "Значение разницы";
                case DifferenceViewType.DifferencePercent: return "Разница в процентах";
                default: return "";
            }
        }

        /// <summary>
        /// Получить строчное представление типа детализации сравнения виджетов
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string ToBaseViewRepresentation(this DifferenceDetailedType type)
        {
            switch (type)
            {
                // None has its own label, which keeps it apart from unlisted values that fall
                // through to the empty string.
                case DifferenceDetailedType.None: return "Без детализации";
                case DifferenceDetailedType.MoreIsGood: return "Больше это хорошо";
                case DifferenceDetailedType.MoreIsBad: return "Больше это плохо";
                default: return "";
            }
        }
    }
}
