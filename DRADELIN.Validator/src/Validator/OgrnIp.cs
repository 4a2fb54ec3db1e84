namespace DRADELIN.Validator
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты ввода для ОГРН ИП
    /// </summary>
    public class OgrnIp
    {
        /// <summary>
        /// Валидация ОГРН ИП
        /// </summary>
        /// <param name="number">ОГРН для валидации</param>
        /// <returns></returns>
        public static bool Validate(string number)
        {
            var res = false;

            number = ClearData(number);

            var r = new Regex("[^\\d]");
            number = r.Replace(number, "");

            // Only fifteen-digit numbers are checked.
            if (number.Length == 15)
            {
                var mainDataLong = Convert.ToInt64(number.Substring(0, 14));
                var checkData = Convert.ToInt32(number.Substring(14));
                // The check digit is the first fourteen digits, as a number, mod 13 and then mod
                // 10; fourteen digits fit in a long without overflow.
                var checkTemp = mainDataLong % 13 % 10;

                if (checkTemp == checkData)
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Очистка ОГРН ИП (удаление пробелов)
        /// </summary>
        public static string ClearData(string number)
        {
            return number.Replace(" ", "");
        }

        /// <summary>
        /// Приводит введенный номер к стандартному формату
        /// </summary>
        public static string Format(string number)
        {
            var res = number;

            res = ClearData(res);

            return res;
        }
    }
}
