
/*
 * Turns each CommonPermitionLevels value into a fixed Russian label for the base UI, one label per
 * named level through a single switch.
 */
namespace DRADELIN.Base.UserRoles.RoleModuleSettings.View
{
    public static class RoleModuleSettingsExtension
    {
        /// <summary>
        /// Представление только для UI базового
        /// </summary>
        public static string ToBaseViewRepresentation(this CommonPermitionLevels instance)
        {
            switch (instance)
            {
                case CommonPermitionLevels.None:
                    return "Нет";
                case CommonPermitionLevels.Minimal:
                    return "Минимальный";
                case CommonPermitionLevels.Limited:
                    return "Ограниченный";
                case CommonPermitionLevels.Basiс:
                    return "Базовый";
                case CommonPermitionLevels.Extended:
                    return "Расширенный";
                case CommonPermitionLevels.Full:
                    return "Полный";
                case CommonPermitionLevels.Super:
                    return "СуперАдмин";
                // Any value with no case above lands here and gets a fallback label, for example a
                // stored long that matches no named level, so the method never throws and never
                // returns null.
                default:
                    return "Неважно";
            }
        }
    }
}
