namespace DRADELIN.Phone
{
    using System;

    /// <summary>
    /// Вспомогательные методы для работы с телефонными номерами
    /// </summary>
    public static class PhoneNumberUtils
    {
        /// <summary>
        /// Очищает строку, предназначенную для телефона, от значка собаки
        /// </summary>
        /// <param name="instance"> Очищаемая строка </param>
        /// <returns> Очищенная строка </returns>
        public static string ClearSip(this string instance)
        {
            const string at = "@";

            // Null becomes an empty string so later calls can work on it without a null check.
            if (instance == null)
            {
                return "";
            }

            // Any string containing "@" is dropped entirely, not stripped of the sign, so
            // SIP-style addresses never reach the parser.
            return instance.Contains(at) ? "" : instance;
        }

        /// <summary>
        /// Парсит из строки телефонный номер. Сначала пытается интернациональный, потом - расейский.
        /// </summary>
        /// <param name="instance">Телефонная строка</param>
        /// <returns>Tuple из номера телефона и флага, означающего, установлен ли у номера код страны</returns>
        public static Tuple<PhoneNumber, bool> ParseNumber(this string instance)
        {
            const string Clear = "";

            // ClearSip never returns null, so the fallback to the empty string never applies.
            instance = instance.ClearSip() ?? Clear;

            // Local parsing is tried first; only when it fails is the input reparsed as
            // international, and the flag in the result records which branch succeeded.
            var number = instance.CreatePhoneNumber(false);
            if (number != null)
            {
                return new Tuple<PhoneNumber, bool>(number.Value, false);
            }

            number = instance.CreatePhoneNumber(true);

            // Null is returned, not a tuple, when neither local nor international parsing works.
            return number != null ? new Tuple<PhoneNumber, bool>(number.Value, true) : null;
        }

        /// <summary>
        /// Превращает экземпляр номера телефона в строку
        /// </summary>
        /// <param name="instance">Экземпляр номера телефона</param>
        /// <param name="international">Нужно ли выводить код страны</param>
        /// <param name="defaultValue">При неправильном значении экземпляра - что возвращать</param>
        /// <returns>Клиринговый формат</returns>
        public static string ToClearingNumber(this PhoneNumber? instance, bool international, string defaultValue = "")
        {
            // The format is a letter followed by "i" or "l", e.g. "pi" or "pl"; only the presence
            // of "i" matters to the default formatter.
            return instance?.ToString("p" + (international ? "i" : "l")) ?? defaultValue;
        }

        /// <summary>
        /// Превращает экземпляр номера телефона в строку
        /// </summary>
        /// <param name="instance">Экземпляр номера телефона</param>
        /// <param name="international">Нужно ли выводить код страны</param>
        /// <param name="defaultValue">При неправильном значении экземпляра - что возвращать</param>
        /// <returns>Замаскированный номер</returns>
        public static string ToMaskedNumber(this PhoneNumber? instance, bool international, string defaultValue = "")
        {
            return instance?.ToString("m" + (international ? "i" : "l")) ?? defaultValue;
        }

        /// <summary>
        /// Превращает экземпляр номера телефона в строку
        /// </summary>
        /// <param name="instance">Экземпляр номера телефона</param>
        /// <param name="international">Нужно ли выводить код страны</param>
        /// <param name="defaultValue">При неправильном значении экземпляра - что возвращать</param>
        /// <returns>Форматированный номер</returns>
        public static string ToFormatedNumber(this PhoneNumber? instance, bool international, string defaultValue = "")
        {
            return instance?.ToString("s" + (international ? "i" : "l")) ?? defaultValue;
        }

        /// <summary>
        /// Превращает экземпляр номера телефона в строку
        /// </summary>
        /// <param name="instance">Tuple из телефонного номера и bool-флага, показывающего, установлен ли у номера код страны</param>
        /// <param name="defaultValue">При неправильном значении экземпляра - что возвращать</param>
        /// <returns>Клиринговый формат</returns>
        public static string ToClearingNumber(this Tuple<PhoneNumber, bool> instance, string defaultValue = "")
        {
            // A null tuple yields a null number and a false flag, so the default value is
            // returned.
            return ToClearingNumber(instance?.Item1, instance?.Item2 ?? false, defaultValue) ?? defaultValue;
        }

        /// <summary>
        /// Превращает экземпляр номера телефона в строку
        /// </summary>
        /// <param name="instance">Tuple из телефонного номера и bool-флага, показывающего, установлен ли у номера код страны</param>
        /// <param name="defaultValue">При неправильном значении экземпляра - что возвращать</param>
        /// <returns>Замаскированный номер</returns>
        public static string ToMaskedNumber(this Tuple<PhoneNumber, bool> instance, string defaultValue = "")
        {
            return ToMaskedNumber(instance?.Item1, instance?.Item2 ?? false, defaultValue) ?? defaultValue;
        }

        /// <summary>
        /// Превращает экземпляр номера телефона в строку
        /// </summary>
        /// <param name="instance">Tuple из телефонного номера и bool-флага, показывающего, установлен ли у номера код страны</param>
        /// <param name="defaultValue">При неправильном значении экземпляра - что возвращать</param>
        /// <returns>Форматированный номер</returns>
        public static string ToFormatedNumber(this Tuple<PhoneNumber, bool> instance, string defaultValue = "")
        {
            return ToFormatedNumber(instance?.Item1, instance?.Item2 ?? false, defaultValue) ?? defaultValue;
        }
    }
}
