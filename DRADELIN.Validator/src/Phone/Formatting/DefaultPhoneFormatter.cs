/*
 * Renders a PhoneNumber's digits in one of three layouts chosen by the first character of the
 * format: 'p' returns them unchanged, 's' groups the last ten as area code, three and four, and
 * 'm' hides most of them. An 'i' anywhere in the format puts the leading country digits in front.
 * Any other first character, or a number too short for the chosen layout, ends in FormatException.
 */
namespace DRADELIN.Phone.Formatting
{
    using System;

    /// <summary>
    /// Самый простой форматтер телефонов
    /// </summary>
    public class DefaultPhoneFormatter : PhoneFormatterBase
    {
        /// <summary> Форматирует телефонный номер </summary>
        /// <param name="format"> Формат </param>
        /// <param name="phone"> Номер телефона </param>
        /// <param name="formatProvider"> Провайдер форматирования </param>
        /// <returns> Отформатированная строка с номером </returns>
        /// <exception cref="FormatException"> Формат не известен </exception>
        public override string Format(string format, PhoneNumber phone, IFormatProvider formatProvider)
        {
            // A null or empty format falls back to plain, so ToString() with no arguments returns
            // the bare digits.
            if (string.IsNullOrEmpty(format))
            {
                format = "p";
            }

            var international = format.Contains("i");
            var number = phone.Number;
            // Count of digits in front of the final ten; "79161234567" gives 1.
            var borderIndex = number.Length - 10;
            var prefix = string.Empty;
            switch (format[0])
            {
                case Plain:
                    return number;

                case Standart:
                    // Together the two checks need borderIndex of at least 1 for local output and
                    // at least 0 for international output, so a ten-digit number in local form
                    // reaches the throw below.
                    if (1 <= borderIndex || international)
                    {
                        if (0 <= borderIndex || !international)
                        {
                            if (international)
                            {
                                prefix = number.Substring(0, borderIndex) + " ";
                            }

                            // "79161234567" becomes "(916) 123-4567", or "7 (916) 123-4567" when
                            // the format contains 'i'.
                            return prefix + "(" + number.Substring(borderIndex, 3) + ") " + number.Substring(borderIndex + 3, 3) + "-"
                                   + number.Substring(borderIndex + 3 + 3, 4);
                        }
                    }

                    break;

                case Masked:
                    if (1 <= borderIndex || international)
                    {
                        if (0 <= borderIndex || !international)
                        {
                            if (international)
                            {
                                prefix = number.Substring(0, borderIndex) + " ";
                            }

                            // Keeps the area code, the first digit after it and the last two:
                            // "79161234567" becomes "(916) 1**-**67".
                            return prefix + "(" + number.Substring(borderIndex, 3) + ") " + number.Substring(borderIndex + 3, 1) + "**-**"
                                   + number.Substring(borderIndex + 3 + 3 + 1 + 1, 2);
                        }
                    }

                    break;
            }

            throw new FormatException($"format {format} not implemented yet");
        }
    }
}
