namespace DRADELIN.Phone.Formatting
{
    using DRADELIN.Base.Common.Utils.Formatting;

    /// <inheritdoc />
    public abstract class PhoneFormatterBase : CommonCustomFormatter<PhoneNumber>
    {
        /// <summary> Формат открытого телефона </summary>
        public const char Plain = 'p';

        /// <summary> Стандартный формат (от пользователя) </summary>
        public const char Standart = 's';

        /// <summary>
        /// Маскированный формат
        /// </summary>
        public const char Masked = 'm';

        /// <summary> Интернациональный номер телефона </summary>
        public const char International = 'i';

        /// <summary> Локальный номер телефона </summary>
        public const char Local = 'l';
    }
}
