namespace DRADELIN.Validator
{
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для ФИО
    /// </summary>
    public class Fio
    {
        /// <summary>
        /// Разбивает ФИО на слова, оставляя в словах только русские буквы и дефис, и приводит
        /// каждую часть слова к виду "Иванов-Петров"
        /// </summary>
        /// <param name="fio">ФИО, введенное пользователем</param>
        /// <returns>Части ФИО по порядку; пустой массив для пустой строки</returns>
        public static string[] Format(string fio)
        {
            return Split(fio)
                .Select(word => Regex.Replace(word, "[^А-Яа-яЁё-]", "").Trim('-'))
                .Where(word => word.Length > 0)
                .Select(Capitalize)
                .ToArray();
        }

        /// <summary>
        /// То же, что Format, но буквы любого алфавита сохраняются (иностранные имена)
        /// </summary>
        /// <param name="fio">ФИО</param>
        /// <returns>Части ФИО по порядку; пустой массив для пустой строки</returns>
        public static string[] FormatAny(string fio)
        {
            return Split(fio)
                .Select(word => new string(word.Where(c => char.IsLetter(c) || c == '-' || c == '\'').ToArray()).Trim('-'))
                .Where(word => word.Length > 0)
                .Select(Capitalize)
                .ToArray();
        }

        private static string[] Split(string fio)
        {
            return (fio ?? "").Split(new char[0], System.StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Capitalize(string word)
        {
            return string.Join("-", word.Split('-').Select(part => part.Length == 0 ? part : char.ToUpper(part[0]) + part.Substring(1).ToLower()));
        }
    }
}
