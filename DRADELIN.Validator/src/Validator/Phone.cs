namespace DRADELIN.Validator
{
    using DRADELIN.Phone;
    using DRADELIN.Phone.Parsing;

    /// <summary>
    /// Утилиты для номера телефона
    /// </summary>
    public class Phone
    {
        /// <summary>
        /// Проверяет, что в строке номер телефона страны countryCode: десять цифр (код страны
        /// подставляется), код страны и десять цифр, либо 8 и десять цифр для России
        /// </summary>
        /// <param name="phone">Номер в любой записи ("+7 (916) 123-45-67")</param>
        /// <param name="countryCode">Код страны ("7")</param>
        /// <returns>True, если номер разобран</returns>
        public static bool IsValid(string phone, string countryCode)
        {
            if (string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(countryCode))
            {
                return false;
            }

            var parser = new DefaultPhoneParser();
            var options = parser.DefaultOptions;
            options.LocalCountryCode = countryCode;
            options.ReplaceEightWithLocalCountryCode = countryCode == PhoneFormatOptions.RussianCode;
            return phone.CreatePhoneNumber(options, parser) != null;
        }
    }
}
