namespace DRADELIN.Validator
{
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для нотариальной доверенности
    /// </summary>
    public static class Attortney
    {
        /// <summary>
        /// Проверяет номер в реестре нотариальных действий ("77/123-н/77-2021-1-456", "1-1234"):
        /// цифры и буквы, разделенные "/" и "-", хотя бы одна цифра
        /// </summary>
        public static bool ValidateRegisterNumber(string value)
        {
            var number = FormatRegisterNumber(value);
            return !string.IsNullOrEmpty(number)
                   && number.Any(char.IsDigit)
                   && Regex.IsMatch(number, @"^[0-9A-Za-zА-Яа-яЁё]+([/\-][0-9A-Za-zА-Яа-яЁё]+)*$");
        }

        /// <summary>
        /// Убирает пробелы по краям и вокруг разделителей "/" и "-"
        /// </summary>
        public static string FormatRegisterNumber(string value)
        {
            if (value == null)
            {
                return "";
            }

            return Regex.Replace(value.Trim(), @"\s*([/\-])\s*", "$1");
        }
    }
}
