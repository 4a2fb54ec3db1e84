namespace DRADELIN.Validator
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для СТС РФ (свидетельство о регистрации ТС)
    /// </summary>
    public class STS
    {
        /// <summary>
        /// Проверяет правильность номера СТС РФ: серия из двух цифр и двух цифр или букв, номер из
        /// шести цифр ("77 УА 123456", "99 01 123456")
        /// </summary>
        /// <param name="number">Номер, введенный пользователем</param>
        /// <returns>True, если проверка успешна</returns>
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
        /// Приводит введенный номер к стандартному формату "77 УА 123456"
        /// </summary>
        /// <param name="number">Номер</param>
        /// <returns>Номер в стандартном формате; неверный номер возвращается как есть</returns>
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
