namespace DRADELIN.Validator
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для В/У РФ
    /// </summary>
    public class DriverLicence
    {
        /// <summary>
        /// Проверка на правильность введенного номера: серия из двух цифр и двух цифр или букв,
        /// номер из шести цифр ("99 01 123456", "77 УА 123456")
        /// </summary>
        public static bool Validate(string number)
        {
            if (number == null)
            {
                return false;
            }

            return Regex.IsMatch(ClearData(number), @"^[0-9]{2}[0-9А-ЯЁ]{2}[0-9]{6}$");
        }

        /// <summary>
        /// Очищает введенный пользователем номер от лишних знаков
        /// </summary>
        public static string ClearData(string number)
        {
            return number.Replace("№", "").Replace(" ", "").ToUpper();
        }

        /// <summary>
        /// Форматирует номер до стандартного вида "99 01 123456"; неверный номер возвращается как есть
        /// </summary>
        public static string Format(string number)
        {
            var res = number;

            if (Validate(res))
            {
                res = ClearData(res);
                res = res.Substring(0, 2) + " " + res.Substring(2, 2) + " " + res.Substring(4);
            }

            return res;
        }
    }
}
