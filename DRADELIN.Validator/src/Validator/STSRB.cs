namespace DRADELIN.Validator
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для свидетельства о регистрации ТС РБ
    /// </summary>
    public class STSRB
    {
        /// <summary>
        /// Проверяет правильность номера: серия из трех букв и номер из шести или семи цифр
        /// ("ВАА 1234567")
        /// </summary>
        /// <param name="number">Номер, введенный пользователем</param>
        /// <returns>True, если проверка успешна</returns>
        public static bool Validate(string number)
        {
            if (number == null)
            {
                return false;
            }

            return Regex.IsMatch(ClearData(number), @"^[A-ZА-ЯЁ]{3}[0-9]{6,7}$");
        }

        /// <summary>
        /// Очищает введенный пользователем номер от лишних знаков
        /// </summary>
        public static string ClearData(string number)
        {
            return number.Replace("№", "").Replace(" ", "").ToUpper();
        }

        /// <summary>
        /// Приводит введенный номер к стандартному формату "ВАА 1234567"
        /// </summary>
        /// <param name="number">Номер</param>
        /// <returns>Номер в стандартном формате; неверный номер возвращается как есть</returns>
        public static string Format(string number)
        {
            var res = number;

            if (Validate(res))
            {
                res = ClearData(res);
                res = res.Substring(0, 3) + " " + res.Substring(3);
            }

            return res;
        }
    }
}
