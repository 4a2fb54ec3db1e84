/*
 * Turns free-form text into a PhoneNumber by keeping only its digits and comparing their count
 * with BasePhoneLength. When international codes are not allowed, the digits must be exactly the
 * base length, which gets LocalCountryCode prepended, or one digit longer. A one-digit-longer
 * number is accepted if it starts with the local code, or if it starts with "8" and
 * ReplaceEightWithLocalCountryCode is set; anything else throws. DefaultOptions builds a new
 * instance on every read, so a caller may change it freely.
 */
namespace DRADELIN.Phone.Parsing
{
    using System;
    using System.Linq;
    using DRADELIN.Base.Common.Utils.Parsing;

    /// <summary>
    /// Самый простой разборщик телефонов
    /// </summary>
    public class DefaultPhoneParser : IParser<PhoneNumber, PhoneFormatOptions>
    {
        /// <summary>
        /// Разбирает строку в номер телефона
        /// </summary>
        /// <param name="phone">номер телефона</param>
        /// <param name="options">Опции последующего форматирования</param>
        /// <returns>телефон</returns>
        public PhoneNumber ParsePhone(string phone, PhoneFormatOptions options)
        {
            if (phone == null)
            {
                throw new ArgumentNullException($"{nameof(phone)}");
            }

            if (options == null)
            {
                throw new ArgumentNullException($"{nameof(options)}");
            }

            // leaving digits
            var oldChars = phone.Where(char.IsDigit).ToArray();
            // Every non-digit, including '+', spaces, brackets and dashes, is dropped.
            var oldNumber = new string(oldChars);

            // check if country code exist
            var codeStartIndex = options.BasePhoneLength;
            // Number of digits in front of the base part; a negative value means the input is
            // shorter than BasePhoneLength.
            var baseStart = oldNumber.Length - codeStartIndex;

            if (0 > baseStart)
            {
                throw new FormatException("phone number too small");
            }

            if (!options.AllowInternationalCountryCodes)
            {
                if (baseStart == 0)
                {
                    return new PhoneNumber(options.LocalCountryCode + oldNumber);
                }

                if (1 == baseStart)
                {
                    if (oldNumber.StartsWith(options.LocalCountryCode))
                    {
                        return new PhoneNumber(oldNumber);
                    }

                    // With default options "8 (916) 123-45-67" gives digits "89161234567" and
                    // becomes "79161234567".
                    if (options.ReplaceEightWithLocalCountryCode && oldNumber.StartsWith(PhoneFormatOptions.Eight))
                    {
                        return new PhoneNumber(options.LocalCountryCode + oldNumber.Substring(1));
                    }

                    throw new FormatException("unexpected country code");
                }

                throw new FormatException("local phone too big");
            }

            // With international codes allowed, any digit string of at least BasePhoneLength is
            // taken as is; PhoneNumber still requires at least ten digits.
            return new PhoneNumber(oldNumber);
        }

        /// <summary>
        /// Опции форматирования по умолчанию
        /// </summary>
        public PhoneFormatOptions DefaultOptions =>
            new PhoneFormatOptions
                {
                    LocalCountryCode = PhoneFormatOptions.RussianCode,
                    ReplaceEightWithLocalCountryCode = true,
                    BasePhoneLength = 10
                };
    }
}
