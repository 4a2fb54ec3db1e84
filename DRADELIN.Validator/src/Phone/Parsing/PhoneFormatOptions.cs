namespace DRADELIN.Phone.Parsing
{
    /// <summary>
    /// Опции форматирование телефона
    /// </summary>
    public class PhoneFormatOptions
    {
        /// <summary>
        /// Восьмерка
        /// </summary>
        public const string Eight = "8";

        /// <summary>
        /// Код России
        /// </summary>
        public const string RussianCode = "7";
        
        /// <summary>
        /// Нужно ли заменить 8 на код страны local
        /// </summary>
        public bool ReplaceEightWithLocalCountryCode { get; set; }

        /// <summary>
        /// Нужно ли выводить международный код страны
        /// </summary>
        public bool AllowInternationalCountryCodes { get; set; }

        /// <summary>
        /// Код локальной страны
        /// </summary>
        public string LocalCountryCode { get; set; }

        /// <summary>
        /// Базовая длина телефона
        /// </summary>
        public int BasePhoneLength { get; set; }
    }
}
