namespace DRADELIN.Validator.Utils
{
    using System.Globalization;

    /// <summary>
    /// Разбор чисел из строк, введенных пользователем
    /// </summary>
    public static class ParseUtils
    {
        /// <summary>
        /// Число из строки (пробелы не учитываются); errorValue, если строка пуста или не число
        /// </summary>
        public static long GetLong(this string instance, long errorValue)
        {
            var clear = instance?.Replace('\u00A0', ' ').Replace(" ", "");
            return long.TryParse(clear, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : errorValue;
        }
    }
}
