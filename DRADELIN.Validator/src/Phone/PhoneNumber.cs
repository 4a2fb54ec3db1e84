namespace DRADELIN.Phone
{
    using System;
    using System.Linq;
    using Newtonsoft.Json;

    using DRADELIN.Base.Common.Utils.Formatting;
    using DRADELIN.Phone.Formatting;

    /// <summary>
    /// Представление номера телефона. Формируется только отсюда
    /// </summary>
    [Serializable]
    public struct PhoneNumber : IFormattable
    {
        /// <summary>
        /// Номер телефона
        /// </summary>
        /// <value>Номер телефона</value>
        [JsonProperty]
        public string Number { get; private set; }

        /// <summary>
        /// Код страны
        /// </summary>
        /// <value>Код страны</value>
        public char? CountryCode
        {
            get
            {
                // Number is null on a default-constructed struct, so CountryCode is null there;
                // otherwise it is the first character of the stored number, e.g. '7' for
                // "79161234567".
                var number = this.Number;
                return number?.FirstOrDefault();
            }
        }

        /// <summary> Инициализирует новый экземпляр PhoneNumber </summary>
        /// <param name="number"> Входной номер </param>
        /// <exception cref="ArgumentNullException"> Вх null }номер телефона </exception>
        /// <exception cref="ArgumentException"> Неправильная длина номра телефона </exception>
        public PhoneNumber(string number)
        {
            // Only null and length are checked here; content is not inspected, so any string of
            // ten or more characters is accepted as a number.
            if (number == null)
            {
                throw new ArgumentNullException(nameof(number));
            }

            if (number.Length < 10)
            {
                throw new ArgumentException("incorrect phone lengthnumber");
            }

            this.Number = number;
        }

        /// <summary>
        /// Переводит телефон в формат по умолчанию
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToString(null, null);
        }

        /// <summary>
        /// Переводит телефон в указанный формат
        /// </summary>
        /// <param name="format">Формат</param>
        /// <returns></returns>
        public string ToString(string format)
        {
            return this.ToString(format, null);
        }

        /// <summary>
        /// Переводит телефон в указанный формат
        /// </summary>
        /// <param name="formatProvider">Формат</param>
        /// <returns></returns>
        public string ToString(IFormatProvider formatProvider)
        {
            return this.ToString(null, formatProvider);
        }

        /// <summary>
        /// Переводит телефон в указанный формат
        /// </summary>
        /// <param name="format">Формат</param>
        /// <param name="formatProvider">Форматтер</param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // A provider that does not supply an ICustomFormatter<PhoneNumber> falls back to the
            // default formatter, so a culture provider alone never changes the output.
            var formatter = formatProvider?.GetFormat(typeof(PhoneNumber)) as ICustomFormatter<PhoneNumber> ?? new DefaultPhoneFormatter();
            return formatter.Format(format, this, formatProvider);
        }
    }
}
