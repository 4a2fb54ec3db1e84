namespace DRADELIN.Validator
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Инструменты валидации
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Фикс строчки, хранящей дату. В результате получается дата вида YYYY-MM-DD
        /// </summary>
        /// <param name="dateString">Строка, которую надо проверить</param>
        /// <returns>Строка, проверенная на адекватность преобразования JSon</returns>
        public static string FixDateJSONString(string dateString)
        {
            var newVal = dateString;
            // Null and empty input both give an empty result.
            if (string.IsNullOrEmpty(newVal))
            {
                newVal = "";
            }

            // Only text before the first "T" is kept, so "2020-01-02T00:00:00" becomes
            // "2020-01-02"; a "T" at position zero is left in place.
            var sepsIndex = newVal.IndexOf("T");
            if (sepsIndex > 0)
            {
                newVal = newVal.Substring(0, sepsIndex);
            }

            return newVal;
        }

        /// <summary>
        /// Проверка даты на корректность (для строк, вводимых пользователем)
        /// </summary>
        /// <param name="val">Строка для проверки</param>
        /// <returns>True, если дата введена правильно</returns>
        public static bool DateValid(string val)
        {
            var res = DateTime.MinValue;

            try
            {
                // Only the exact "dd.MM.yyyy" pattern is accepted, e.g. "05.03.2019"; "5.3.2019"
                // fails.
                if (!DateTime.TryParseExact(val, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out res))
                {
                    res = DateTime.MinValue;
                }
            }
            catch
            {
                res = DateTime.MinValue;
            }

            // A parsed DateTime.MinValue counts as invalid, the same as a failed parse.
            if (res > DateTime.MinValue)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Производим разбор строки с датой (для строк, вводимых пользователем)
        /// </summary>
        /// <param name="val">Строка для проверки</param>
        /// <returns>Дата, получающаяся из выражения val</returns>
        public static DateTime GetDate(string val)
        {
            // Unparseable input returns the system minimum date rather than throwing.
            var result = Constants.MinSystemDateTime;

            Base.Common.Utils.Exceptions.ExceptionsEater.CallDefault(
                () =>
                {
                    if (DateTime.TryParseExact(val, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var res))
                    {
                        result = res;
                    }
                });

            return result;
        }

        /// <summary>
        /// Простая валидация пустых значений
        /// Значения "нет" и "отсутствует" будут считаться пустыми
        /// </summary>
        /// <returns></returns>
        public static bool CheckEmptyFieldValue(string val)
        {
            var res = false;

            // Null input throws here; the comparison ignores case and surrounding spaces.
            val = val.ToUpper().Trim();

            if (val == "НЕТ" || val == "ОТСУТСТВУЕТ")
            {
                res = true;
            }

            return res;
        }
    }
}
