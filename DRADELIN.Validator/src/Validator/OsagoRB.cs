namespace DRADELIN.Validator
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для ОСАГО РБ
    /// </summary>
    public class OsagoRB
    {
        /// <summary>
        /// Проверяет правильность номера полиса РБ
        /// </summary>
        /// <param name="number">Номер, введенный пользователем</param>
        /// <returns>True, если проверка успешна</returns>
        public static bool Validate(string number)
        {
            var res = false;

            // Spaces and the "№" sign are removed first, so "AB № 1234567" becomes "AB1234567".
            number = ClearData(number);

            // Если напечатанные 2 буквы соответствуют регулярному выражению
            if (number.Length == 9 && Regex.IsMatch(number.Substring(0, 2).ToUpper(), "^[A-Z]+$"))
            {
                number = number.Substring(2, number.Length - 2);

                // Если напечатанные 7 цифр соответствуют регулярному выражению
                if (number.Length == 7 && Regex.IsMatch(number, "^[0-9]+$"))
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

            // Unvalidated input is returned unchanged, not cleaned.
            if (Validate(res))
            {
                res = ClearData(res);

                var series = res.Substring(0, 2);
                var digits = res.Substring(2, res.Length - 2);

                // "ab1234567" is formatted as "AB № 1234567".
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

            // On failure both outputs are empty strings, never null.
            series = "";
            digits = "";

            if (res == true)
            {
                number = ClearData(number);
                series = number.Substring(0, 2);
                digits = number.Substring(2, number.Length - 2);
            }

            return res;
        }
    }
}
