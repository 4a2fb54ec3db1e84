namespace DRADELIN.Validator
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для ОСАГО РФ
    /// </summary>
    public class Osago
    {
        /// <summary>
        /// Проверяет правильность номера полиса РФ
        /// </summary>
        /// <param name="number">Номер, введенный пользователем</param>
        /// <returns>True, если проверка успешна</returns>
        public static bool Validate(string number)
        {
            bool res = false;

            // Null input throws here, since cleaning calls methods on the string.
            number = ClearData(number);

            if (number.Length > 3)
            {
                string digitsString = number.Replace(" ", "").Replace("№", "");

                string series = number.Substring(0, 3);

                // The pattern is anchored at both ends, so only three Cyrillic letters
                // followed by ten digits match.
                if (Regex.IsMatch(digitsString, @"^[А-Я]{3}[0-9]{10}$"))
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Очищает введенный пользователем номер от лишних знаков
        /// </summary>
        public static string ClearData(string number)
        {
            return number.Replace("№", "").Replace(" ", "").ToUpper();
        }

        /// <summary>
        /// Приводит введенный номер к стандартному формату
        /// </summary>
        /// <param name="number">Номер</param>
        /// <returns>Номер в стандартном формате</returns>
        public static string Format(string number)
        {
            var res = number;

            if (Validate(res))
            {
                res = ClearData(res);

                var series = res.Substring(0, 3);
                var digits = res.Substring(3, res.Length - 3);

                // "ХХХ0123456789" is formatted as "ХХХ № 0123456789"; everything after the first
                // three characters is treated as the digits.
                res = series + " № " + digits;
            }

            return res;
        }

        /// <summary>
        /// Разделяет строку серии и номера полиса
        /// </summary>
        /// <param name="number">Полная строка с серией и номером</param>
        /// <param name="series">Выходной параметр, куда пишется серия</param>
        /// <param name="digits">Выходной параметр, куда пишется номер</param>
        /// <returns>True, если номер соответствует формату</returns>
        public static bool Split(string number, out string series, out string digits)
        {
            var res = Validate(number);

            series = "";
            digits = "";

            if (res == true)
            {
                number = ClearData(number);
                // The series is always the first three characters of the cleaned value.
                series = number.Substring(0, 3);
                digits = number.Substring(3, number.Length - 3);
            }

            return res;
        }
    }
}
