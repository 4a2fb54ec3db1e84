namespace DRADELIN.Validator
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для государственного регистрационного знака РФ
    /// </summary>
    public class RegNumber
    {
        /// <summary>
        /// Вид регистрационного знака
        /// </summary>
        public enum NumberType
        {
            /// <summary> Не распознан </summary>
            Undefined,

            /// <summary> Легковой и грузовой: А123ВС </summary>
            Standard,

            /// <summary> Такси и маршрутный транспорт: АВ123 </summary>
            Taxi,

            /// <summary> Прицеп: АВ1234 </summary>
            Trailer,

            /// <summary> Мотоцикл: 1234АВ </summary>
            Moto,

            /// <summary> Транзитный: АВ123С </summary>
            Transit,
        }

        /// <summary> Буквы, допустимые на знаке (кириллица и их латинские двойники) </summary>
        private const string Letters = "АВЕКМНОРСТУХABEKMHOPCTYX";

        private const string Region = "[0-9]{2,3}";

        /// <summary>
        /// Проверяет знак, записанный вместе с кодом региона ("А123ВС77", "а 123 вс 777")
        /// </summary>
        /// <param name="number">Знак с кодом региона</param>
        /// <param name="type">Вид знака, Undefined если знак неверен</param>
        /// <returns>True, если знак верен</returns>
        public static bool Validate(string number, out NumberType type)
        {
            type = NumberType.Undefined;
            if (number == null)
            {
                return false;
            }

            var clear = ClearData(number);
            var letter = "[" + Letters + "]";
            var patterns = new[]
            {
                new { Type = NumberType.Standard, Pattern = $"^{letter}[0-9]{{3}}{letter}{{2}}{Region}$" },
                new { Type = NumberType.Transit, Pattern = $"^{letter}{{2}}[0-9]{{3}}{letter}{Region}$" },
                new { Type = NumberType.Taxi, Pattern = $"^{letter}{{2}}[0-9]{{3}}{Region}$" },
                new { Type = NumberType.Trailer, Pattern = $"^{letter}{{2}}[0-9]{{4}}{Region}$" },
                new { Type = NumberType.Moto, Pattern = $"^[0-9]{{4}}{letter}{{2}}{Region}$" },
            };

            foreach (var item in patterns)
            {
                if (Regex.IsMatch(clear, item.Pattern))
                {
                    type = item.Type;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Проверяет знак, у которого код региона записан отдельно
        /// </summary>
        /// <param name="number">Знак без кода региона ("А123ВС")</param>
        /// <param name="region">Код региона (две или три цифры)</param>
        /// <param name="type">Вид знака, Undefined если знак неверен</param>
        /// <returns>True, если знак и регион верны</returns>
        public static bool Validate(string number, string region, out NumberType type)
        {
            type = NumberType.Undefined;
            if (number == null || region == null || !Regex.IsMatch(region.Trim(), "^" + Region + "$"))
            {
                return false;
            }

            return Validate(number + region.Trim(), out type);
        }

        /// <summary>
        /// Очищает введенный знак от пробелов и дефисов и переводит буквы в верхний регистр
        /// </summary>
        public static string ClearData(string number)
        {
            return number.Replace(" ", "").Replace("-", "").ToUpper();
        }
    }
}
