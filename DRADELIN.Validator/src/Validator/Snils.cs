namespace DRADELIN.Validator
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для СНИЛС
    /// </summary>
    public class Snils
    {
        /// <summary>
        /// Очищает строку от всего кроме цифр.
        /// </summary>
        /// <param name="value">Строка-источник</param>
        /// <returns>Строка, очищенная от всего кроме цифр</returns>
        protected static string Clear(string value)
        {
            return Regex.Replace(value, "[^\\d]", string.Empty);
        }

        /// <summary>
        /// Проверка корректности СНИЛС
        /// </summary>
        /// <param name="value">СНИЛС</param>
        public static bool Validate(string value)
        {
            var res = false;

            // Only the count of digits is checked, not the check sum; "123-456-789 01" passes.
            if (Clear(value).Length == 11)
            {
                res = true;
            }

            return res;
        }

        /// <summary>
        /// Форматирование СНИЛС
        /// </summary>
        /// <param name="value">Чистый СНИЛС</param>
        /// <returns>Форматированный СНИЛС</returns>
        public static string Format(string value)
        {
            var res = Clear(value);

            // res is already digits only, so validation here checks the cleaned value.
            if (Validate(res))
            {
                // "12345678901" becomes "123-456-789 01" with dashes: "123-456-789-01".
                res = res.Substring(0, 3) + "-" + res.Substring(3, 3) + "-" + res.Substring(6, 3) + "-" + res.Substring(9, 2);
            }
            else
            {
                // Invalid input is returned in its original form, not cleaned.
                res = value;
            }

            return res;
        }
    }
}
