/*
 * Checks Belarusian and Russian passport fields and the PassportResidence number by length and
 * digit patterns, plus a shared check on issue and expiry dates. The nested classes hold only
 * static methods with no shared state. The string checks read Length or call Trim or ToUpper on
 * their argument, so null throws NullReferenceException instead of returning false.
 * SplitPassportData is the exception: it catches the error and returns null.
 */
namespace DRADELIN.Validator
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Общие данные для паспорта
    /// </summary>
    public class Passport
    {
        /// <summary>
        /// Валидация дат паспорта
        /// </summary>
        public static bool ValidatePassportDates(DateTime registryDate, DateTime expirationDate)
        {
            // The issue date must be strictly before the expiry date, and this comparison includes
            // the time of day.
            var res = registryDate < expirationDate;

            // Uses the local clock, and the expiry day itself already counts as expired.
            if (res && DateTime.Now.Date >= expirationDate.Date)
            {
                res = false;
            }

            // An issue date later than today fails, while a document issued today passes.
            if (res && DateTime.Now.Date < registryDate.Date)
            {
                res = false;
            }

            // The issue date must also lie strictly after DateTime2.MinSystemDate.
            return (OBBELOR.Libs.DateTime2.MinSystemDate < registryDate) && res;
        }

        /// <summary>
        /// Утилиты для паспорта РБ
        /// </summary>
        public class RB
        {
            /// <summary>
            /// Провека правильности давунх паспорта РБ (номер)
            /// </summary>
            public static bool ValidateNumber(string number)
            {
                var result = false;
                // Only the total length of 9 and the last seven characters are checked, so
                // "XY1234567" passes.
                if (number.Length == 9)
                {
                    var code = number.Substring(0, 2);
                    // The last seven characters pass only if removing non-digits leaves all seven
                    // in place.
                    var digits = Regex.Replace(number.Substring(2, 7), "[^\\d]", string.Empty);

                    if (digits?.Length == 7)
                    {
                        result = true;
                    }
                }

                return result;
            }

            /// <summary>
            /// Провека правильности давных паспорта РБ (серия)
            /// </summary>
            public static bool ValidateSeria(string seria)
            {
                // The comparison ignores case only through ToUpper, so "blr" and "Blr" also pass.
                return seria.ToUpper() == "BLR";
            }

            /// <summary>
            /// Провека правильности паспорта РБ (идентификационный номер)
            /// </summary>
            public static bool ValidateIdentityNumber(string number)
            {
                // Any 14 characters pass, whatever they are.
                return number.Length == 14;
            }
        }

        /// <summary>
        /// Утилиты для паспорта РФ
        /// </summary>
        public class RF
        {
            /// <summary>
            /// Провека правильности давных паспорта РФ (номер)
            /// </summary>
            public static bool ValidateNumber(string number)
            {
                var result = false;
                // Exactly six characters, all of them digits, since removing non-digits must leave
                // the length unchanged.
                if (number.Length == 6)
                {
                    var digits = Regex.Replace(number, "[^\\d]", string.Empty);

                    if (digits?.Length == 6)
                    {
                        result = true;
                    }
                }

                return result;
            }

            /// <summary>
            /// Провека правильности паспорта РФ (серия)
            /// </summary>
            public static bool ValidateSeria(string seria)
            {
                var result = false;
                // Same rule as the number check, but with four digits.
                if (seria.Length == 4)
                {
                    var digits = Regex.Replace(seria, "[^\\d]", string.Empty);

                    if (digits?.Length == 4)
                    {
                        result = true;
                    }
                }

                return result;
            }

            /// <summary>
            /// Провека правильности паспорта РФ (код подразделения, выдавшего паспорт)
            /// </summary>
            public static bool ValidateIssuedPlaceNo(string placeNo)
            {
                // The accepted form is three digits, a dash and three digits, as in "123-456". The
                // dash is looked up at index 3 of the input as given, before trimming.
                var cleanNumber = Regex.Replace(placeNo.Trim(), "[^\\d]", string.Empty);

                if (placeNo.Trim().Length == 7 && cleanNumber?.Length == 6 && placeNo[3] == '-')
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Получение серии и номера паспорта
            /// </summary>
            /// <param name="value">Проверяемое значение</param>
            /// <returns>Строка с серией и номером паспорта</returns>
            public static string[] SplitPassportData(string value)
            {
                string[] result = null;

                try
                {
                    // Spaces are removed anywhere, so "4510 123456" splits into "4510" and
                    // "123456". The characters are not checked to be digits.
                    value = value.Replace(" ", "").Trim();

                    // Any length other than 10 leaves the result null.
                    if (value.Length == 10)
                    {
                        var serial = value.Substring(0, 4);
                        var number = value.Substring(4, 6);
                        result = new[] { serial, number };
                    }
                }
                catch
                {
                    result = null;
                }

                return result;
            }
        }

        /// <summary>
        /// Валидация паспорта ВУ
        /// </summary>
        public class PassportResidence
        {
            /// <summary>
            /// Валидация номера паспорта ВУ
            /// </summary>
            public static bool ValidateNumber(string number)
            {
                var res = false;
                var newNumber = number.Trim();

                // Accepts three shapes of two plus seven digits, tried in this order after
                // trimming: "12№1234567", "12 1234567" and "123456789".
                res = System.Text.RegularExpressions.Regex.IsMatch(newNumber, "^\\d{2}№\\d{7}$");

                if (res == false)
                {
                    res = System.Text.RegularExpressions.Regex.IsMatch(newNumber, "^\\d{2} \\d{7}$");
                }

                if (res == false)
                {
                    res = System.Text.RegularExpressions.Regex.IsMatch(newNumber, "^\\d{9}$");
                }

                return res;
            }
        }
    }
}
