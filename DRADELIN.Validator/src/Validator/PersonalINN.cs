/*
 * Validates a twelve-digit personal INN by its two check digits, and strips spaces from it for
 * display. Validate removes spaces and then every non-digit, requires exactly twelve digits and
 * computes two weighted sums. The first sum covers digits 0 to 9 and is checked against digit 10;
 * the second covers digits 0 to 10 and is checked against digit 11. Format removes only spaces, so
 * other separators remain. A null argument throws from ClearData.
 */
namespace DRADELIN.Validator
{
    using System;
    using System.Linq;

    /// <summary>
    /// Утилиты для ИНН
    /// </summary>
    public class PersonalINN
    {
        /// <summary>
        /// Проверка правильности ИНН
        /// </summary>
        public static bool Validate(string number)
        {
            var res = false;

            number = ClearData(number);

            var r = new System.Text.RegularExpressions.Regex("[^\\d]");
            // After this step "1234-5678 9047" and "123456789047" are treated alike.
            number = r.Replace(number, "");

            // Ten-digit numbers and every other length return false.
            if (number.Length == 12)
            {
                // Each character is parsed on its own into its numeric value.
                short[] digits = number.Select(x => Convert.ToInt16(x.ToString())).ToArray();
                var chk1 = 0;
                var chk2 = 0;

                // chk1 uses weights 7,2,4,10,3,5,9,4,6,8 on indexes 0 to 9; chk2 uses weights
                // 3,7,2,4,10,3,5,9,4,6,8 on indexes 0 to 10.
                for (var i = 0; i < digits.Length; ++i)
                {
                    switch (i)
                    {
                        // The last digit is the second check digit itself and is never weighted.
                        case 11:

                            continue;

                        case 0:
                            chk1 += digits[i] * 7;
                            chk2 += digits[i] * 3;
                            break;

                        case 1:
                            chk1 += digits[i] * 2;
                            chk2 += digits[i] * 7;
                            break;

                        case 2:
                            chk1 += digits[i] * 4;
                            chk2 += digits[i] * 2;
                            break;

                        case 3:
                            chk1 += digits[i] * 10;
                            chk2 += digits[i] * 4;
                            break;

                        case 4:
                            chk1 += digits[i] * 3;
                            chk2 += digits[i] * 10;
                            break;

                        case 5:
                            chk1 += digits[i] * 5;
                            chk2 += digits[i] * 3;
                            break;

                        case 6:
                            chk1 += digits[i] * 9;
                            chk2 += digits[i] * 5;
                            break;

                        case 7:
                            chk1 += digits[i] * 4;
                            chk2 += digits[i] * 9;
                            break;

                        case 8:
                            chk1 += digits[i] * 6;
                            chk2 += digits[i] * 4;
                            break;

                        case 9:
                            chk1 += digits[i] * 8;
                            chk2 += digits[i] * 6;
                            break;

                        // Index 10 is the first check digit, so it enters only the second sum.
                        case 10:
                            chk2 += digits[i] * 8;
                            break;

                        default:

                            continue;
                    }
                }

                // Each check digit equals its sum mod 11 and then mod 10, so a remainder of 10
                // becomes 0. For "123456789047", chk1 = 257 and 257 % 11 = 4 matches digit 10;
                // chk2 = 282 and 282 % 11 = 7 matches digit 11, so the number is valid.
                if (digits[10] == ((chk1 % 11) % 10) && digits[11] == ((chk2 % 11) % 10))
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Очистка ИНН (удаление пробелов)
        /// </summary>
        public static string ClearData(string number)
        {
            // Removes only the space character; tabs and other separators remain.
            return number.Replace(" ", "");
        }

        /// <summary>
        /// Приводит введенный номер к стандартному формату
        /// </summary>
        public static string Format(string number)
        {
            var res = number;

            // Only spaces are removed, and the result is not validated.
            res = ClearData(res);

            return res;
        }
    }
}
