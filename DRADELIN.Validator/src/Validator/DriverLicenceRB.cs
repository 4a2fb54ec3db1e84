namespace DRADELIN.Validator
{
    /// <summary>
    /// Утилиты для В/У РБ
    /// </summary>
    public class DriverLicenceRB
    {
        /// <summary>
        /// Проверка на правильность введенного номера
        /// </summary>
        public static bool Validate(string number)
        {
            // Only length is checked; any nine characters pass.
            return number != null && number.Length == 9;
        }

        /// <summary>
        /// Форматирует номер до стандартного вида (большие буквы)
        /// </summary>
        public static string Format(string number)
        {
            // Null input gives an empty string.
            return number?.ToUpper() ?? "";
        }
    }
}
