namespace DRADELIN.Validator
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для ПТС РФ (паспорт транспортного средства)
    /// </summary>
    public class PTS
    {
        /// <summary>
        /// Проверяет правильность номера ПТС: бумажный - серия из двух цифр и двух букв и номер из
        /// шести цифр ("77 ТС 123456"), электронный - пятнадцать цифр
        /// </summary>
        /// <param name="number">Номер, введенный пользователем</param>
        /// <returns>True, если проверка успешна</returns>
        public static bool Validate(string number)
        {
            if (number == null)
            {
                return false;
            }

            var clear = ClearData(number);
            return Regex.IsMatch(clear, @"^[0-9]{2}[А-ЯЁ]{2}[0-9]{6}$") || Regex.IsMatch(clear, @"^[0-9]{15}$");
        }

        /// <summary>
        /// Очищает введенный пользователем номер от лишних знаков
        /// </summary>
        public static string ClearData(string number)
        {
            return number.Replace("№", "").Replace(" ", "").ToUpper();
        }

        /// <summary>
        /// Приводит введенный номер к стандартному формату: "77 ТС 123456" для бумажного ПТС,
        /// пятнадцать цифр подряд для электронного
        /// </summary>
        /// <param name="number">Номер</param>
        /// <returns>Номер в стандартном формате; неверный номер возвращается как есть</returns>
        public static string Format(string number)
        {
            var res = number;

            if (Validate(res))
            {
                res = ClearData(res);
                if (res.Length == 10)
                {
                    res = res.Substring(0, 2) + " " + res.Substring(2, 2) + " " + res.Substring(4);
                }
            }

            return res;
        }
    }
}
