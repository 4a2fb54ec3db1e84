/*
 * Validates and normalizes 17-character vehicle identification numbers. CalcNineNumber turns the
 * string into one value per character through GetValuesArray, where digits map to themselves and
 * letters map through LetterCodes. It multiplies those values by the PositionWeight weights and
 * takes the sum modulo 11, and ValidateNineNumber compares that result with the ninth character.
 * SimpleValidate checks only length and allowed characters, while Format only uppercases, trims
 * and collapses spaces, so callers combine the checks they need. The class holds only static
 * read-only tables and keeps no state between calls.
 */
namespace DRADELIN.Validator
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Утилиты для VIN кода
    /// </summary>
    public class VIN
    {
        /// <summary>
        /// Настройки расчета контрольной цифры
        /// </summary>
        protected static readonly List<KeyValuePair<char, int>> LetterCodes = new List<KeyValuePair<char, int>>()
                                                                                  {
                                                                                      new KeyValuePair<char, int>('A', 1),
                                                                                      new KeyValuePair<char, int>('B', 2),
                                                                                      new KeyValuePair<char, int>('C', 3),
                                                                                      new KeyValuePair<char, int>('D', 4),
                                                                                      new KeyValuePair<char, int>('E', 5),
                                                                                      new KeyValuePair<char, int>('F', 6),
                                                                                      new KeyValuePair<char, int>('G', 7),
                                                                                      new KeyValuePair<char, int>('H', 8),
                                                                                      new KeyValuePair<char, int>('J', 1),
                                                                                      new KeyValuePair<char, int>('K', 2),
                                                                                      new KeyValuePair<char, int>('L', 3),
                                                                                      new KeyValuePair<char, int>('M', 4),
                                                                                      new KeyValuePair<char, int>('N', 5),
                                                                                      new KeyValuePair<char, int>('P', 7),
                                                                                      new KeyValuePair<char, int>('R', 9),
                                                                                      new KeyValuePair<char, int>('S', 2),
                                                                                      new KeyValuePair<char, int>('T', 3),
                                                                                      new KeyValuePair<char, int>('U', 4),
                                                                                      new KeyValuePair<char, int>('V', 5),
                                                                                      new KeyValuePair<char, int>('W', 6),
                                                                                      new KeyValuePair<char, int>('X', 7),
                                                                                      new KeyValuePair<char, int>('Y', 8),
                                                                                      new KeyValuePair<char, int>('Z', 9),
                                                                                  };

        /// <summary>
        /// Настройки расчета контрольной цифры
        /// </summary>
        protected static readonly List<KeyValuePair<int, int>> PositionWeight = new List<KeyValuePair<int, int>>()
                                                                                    {
                                                                                        new KeyValuePair<int, int>(1, 8),
                                                                                        new KeyValuePair<int, int>(2, 7),
                                                                                        new KeyValuePair<int, int>(3, 6),
                                                                                        new KeyValuePair<int, int>(4, 5),
                                                                                        new KeyValuePair<int, int>(5, 4),
                                                                                        new KeyValuePair<int, int>(6, 3),
                                                                                        new KeyValuePair<int, int>(7, 2),
                                                                                        new KeyValuePair<int, int>(8, 10),
                                                                                        new KeyValuePair<int, int>(9, 0),
                                                                                        new KeyValuePair<int, int>(10, 9),
                                                                                        new KeyValuePair<int, int>(11, 8),
                                                                                        new KeyValuePair<int, int>(12, 7),
                                                                                        new KeyValuePair<int, int>(13, 6),
                                                                                        new KeyValuePair<int, int>(14, 5),
                                                                                        new KeyValuePair<int, int>(15, 4),
                                                                                        new KeyValuePair<int, int>(16, 3),
                                                                                        new KeyValuePair<int, int>(17, 2),
                                                                                    };

        /// <summary>
        /// Стандартная длина VIN
        /// </summary>
        public const int VINDefaultLength = 17;

        /// <summary>
        /// Получает массив значений для проверки контрольной цифры
        /// </summary>
        /// <param name="vinString">VIN-код</param>
        /// <returns>Массив цифр для расчета контроьной цифры</returns>
        protected static int[] GetValuesArray(string vinString)
        {
            // Values are collected in a list because characters without a mapping add nothing, so
            // the final count can fall short of 17.
            var values = new List<int>();

            // Length is measured before any trimming, so a VIN padded with spaces yields an empty
            // array; the caller must pass a non-null string, since reading Length on null throws.
            if (vinString.Length == VINDefaultLength)
            {
                // Uppercasing lets lowercase letters match the uppercase keys of LetterCodes.
                vinString = vinString.ToUpper();
                var charArray = vinString.ToCharArray();

                // Each character adds at most one value, and a character that is neither a number
                // nor a letter is skipped, so values line up with string positions only when every
                // character maps.
                foreach (var ch in charArray)
                {
                    // char.IsNumber accepts more than ASCII digits; such characters go to Convert,
                    // which may throw.
                    if (char.IsNumber(ch))
                    {
                        // A digit character maps to its own value, for example '7' gives 7.
                        values.Add(System.Convert.ToInt32(ch.ToString()));
                    }
                    else
                        if (char.IsLetter(ch))
                    {
                        // The table is searched linearly, and its keys are unique, so a letter
                        // adds at most one value; I, O, Q and non-Latin letters have no entry and
                        // add nothing.
                        foreach (var key in LetterCodes)
                        {
                            if (key.Key == ch)
                            {
                                values.Add(key.Value);
                            }
                        }
                    }
                }
            }

            // A string of any length other than 17 gives an empty array.
            return values.ToArray();
        }

        /// <summary>
        /// Считает контрольную цифру.
        /// Соответствует ГОСТ Р 50577-93. Сверено с вики (http://en.wikipedia.org/wiki/Vehicle_Identification_Number)
        /// </summary>
        /// <param name="vinString">VIN-код</param>
        /// <returns>Контрольная цифра</returns>
        public static int CalcNineNumber(string vinString)
        {
            // The value -1 marks that no result could be computed, because a real result lies
            // between 0 and 10.
            var res = -1;
            // The string is passed exactly as given, without trimming.
            var vinValues = GetValuesArray(vinString);

            // Any character without a value drops the count below 17, and the result stays -1.
            if (vinValues.Length == VINDefaultLength)
            {
                var total = 0;
                for (var i = 0; i < vinValues.Length; i++)
                {
                    // The list is read by index i, which is 0-based, while each Key holds the
                    // 1-based position; the ninth entry weighs 0, so the check character itself
                    // never affects the total.
                    var positionWeight = PositionWeight[i].Value;
                    var tempPositionValue = positionWeight * vinValues[i];
                    // For "11111111111111111" the weights add up to 89, and 89 % 11 = 1, which
                    // matches the ninth character '1'.
                    total += tempPositionValue;
                }

                // The remainder ranges from 0 to 10; 10 is written as the letter X in the VIN.
                res = total % 11;
            }

            return res;
        }

        /// <summary>
        /// Валидация контрольной цифры
        /// </summary>
        /// <param name="vinString">VIN-код</param>
        /// <returns>True, если все валидно</returns>
        public static bool ValidateNineNumber(string vinString)
        {
            // The result stays false on a wrong length and on any mismatch.
            var res = false;

            if (vinString.Length == VINDefaultLength)
            {
                // A result of -1 from an unmapped character can equal neither a digit nor 10, so
                // such strings fail.
                var clcNinenumber = CalcNineNumber(vinString);
                // Uppercasing also accepts a lowercase 'x' in the ninth place.
                var charArray = vinString.ToUpper().ToCharArray();

                // The ninth character must be a digit equal to the computed value; an "X" there
                // stands for 10.
                if ((char.IsNumber(charArray[8]) && System.Convert.ToInt32(charArray[8].ToString()) == clcNinenumber)
                    || (charArray[8] == 'X' && clcNinenumber == 10))
                {
                    res = true;
                }
            }

            // Only the check character is compared here; the other characters are not checked
            // against the allowed alphabet beyond what CalcNineNumber needs to reach 17 values.
            return res;
        }

        /// <summary>
        /// Простая проверка на валидность
        /// </summary>
        /// <param name="vinString">VIN-код</param>
        /// <returns>True, если все валидно</returns>
        public static bool SimpleValidate(string vinString)
        {
            var res = false;

            // This method trims, but ValidateNineNumber and CalcNineNumber take the string
            // untrimmed, so a string that passes here may still need trimming before it is passed
            // to them.
            vinString = vinString.ToUpper().Trim();

            // The length is checked after trimming; the check digit is not verified here.
            if (vinString.Length == VINDefaultLength && vinString.Contains("I") == false && vinString.Contains("O") == false
                && vinString.Contains("Q") == false && Regex.IsMatch(vinString, "^[A-Z0-9]+$"))
            {
                // A string that passes contains only ASCII digits and letters that LetterCodes
                // maps, so CalcNineNumber on the same trimmed, uppercased string gets 17 values
                // and never returns -1.
                res = true;
            }

            return res;
        }

        /// <summary>
        /// Простое форматирование строки с кодом VIN
        /// </summary>
        /// <param name="vinString">VIN-код</param>
        /// <returns>Строка с отформатированным кодом VIN</returns>
        public static string Format(string vinString)
        {
            // No length or character check is done, so the output need not be a valid VIN.
            var res = vinString.ToUpper().Trim();

            // Repeated spaces collapse to one: "ab  c" becomes "AB C".
            while (res.Contains("  "))
            {
                // One Replace pass is not enough, because matches do not overlap: three spaces
                // become two, so the loop repeats until no pair remains.
                res = res.Replace("  ", " ");
            }

            // Single spaces inside the string are kept, and a result that still contains one fails
            // the character check in SimpleValidate.
            return res;
        }
    }
}
