/*
 * Static helpers and extension methods for money amounts, list chunking, parsing user-entered
 * strings into numbers, booleans and dates, and building Russian display text for names, sums,
 * phones, dates and time spans. The parsers share one convention: failure returns a sentinel
 * instead of throwing, such as long.MinValue, int.MinValue, double.MinValue, decimal.MinValue or
 * the library minimum system date. The Check*, Set* and errorValue overloads test for that
 * sentinel. Number parsers read the grouping separator from Config.EditSummSeparator and strip it,
 * together with ordinary and non-breaking spaces, before parsing. The span formatters build on
 * each other: GetTimeIntervalString calls GetPeriodLengthString, which calls GetPeriodDaysCount
 * and the day, month and hour word helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml.XPath;
using System.Security.Cryptography;
using DRADELIN.Base.FinTech.PaymentGraph;
using System.Linq;

namespace DRADELIN.Base.Utils
{
    /// <summary>
    /// Several members are extension methods, which requires this class to stay static and
    /// top-level.
    /// </summary>
    public static class CommonTools
    {
        /// <summary>
        /// Shared generator, created once when the class is first used; only GetRandomHexNumber
        /// draws from it.
        /// </summary>
        private static readonly Random random = new Random();


        #region Округления




        public static List<decimal> SplitSum(decimal sum, decimal firstPay, int countResultItems)
        {
            // With one item or fewer, the whole sum comes back as a single element and firstPay is
            // ignored. This also keeps the later division away from a zero divisor.
            if (countResultItems <= 1)
            {
                return new List<decimal>() { sum };
            }
            var result = new List<decimal>();
            // The first payment is rounded to kopecks before it is subtracted, so the remaining
            // shares are computed against exactly what is left.
            firstPay = Math.Round(firstPay, 2);
            // A zero or negative first payment is not emitted, and all items are then equal
            // shares. Because countResultItems is at least 2 here, the decrement still leaves at
            // least one share to divide by.
            if (firstPay > 0)
            {
                result.Add(firstPay);
                sum = sum - firstPay;
                countResultItems--;
            }
            // Math.Round without a mode uses banker's rounding, so an exact half kopeck goes to
            // the even neighbour.
            decimal itemVal = Math.Round((sum / countResultItems), 2);
            // kopPart is the rounding remainder and may be negative. It is added to the last
            // element so the list sums exactly to the input. Example: 100 in 6 items gives 16.67
            // five times, kopPart -0.02 and a last item of 16.65. 100 in 3 items gives 33.33,
            // 33.33 and 33.34.
            var kopPart = sum - itemVal * countResultItems;
            for (int i = 0; i < countResultItems - 1; i++)
            {
                result.Add(itemVal);
            }
            result.Add(itemVal + kopPart);
            return result;
        }

        /// <summary>
        /// Проверка значения на возможное пустое значение
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static bool IsEmptyValue(string val)
        {
            var result = false;
            if (string.IsNullOrEmpty(val))
            {
                return true;
            }
            // Null, blank, a dash and three Russian placeholder words (for no, empty and absent)
            // count as empty. The words are matched case-insensitively after trimming.
            val = val.Trim().ToLower();
            if (string.IsNullOrEmpty(val) || val == "-" || val == "нет" || val == "пусто" || val == "отсутствует")
            {
                result = true;
            }
            return result;
        }


        #region round

        /// <summary>
        /// Округление суммы
        /// </summary>
        /// <param name="roundType"></param>
        /// <param name="sum"></param>
        /// <returns></returns>
        public static double CustomRound(Money.RoundTypes roundType, double sum)
        {
            double result = sum;
            // The enum is compared with zero, so a zero rounding type returns sum untouched. Top1
            // rounds to a whole number with banker's rounding. Every other type is first rounded
            // to a whole number, then to its step by the long overload, and comes back as a
            // whole-valued double.
            if (roundType > 0)
            {
                if (roundType == DRADELIN.Base.Money.RoundTypes.Top1)
                {
                    result = Math.Round(sum);
                }
                else
                {
                    // Convert.ToInt64 throws OverflowException for NaN or for values outside the
                    // long range.
                    result = CustomRound(roundType, Convert.ToInt64(Math.Round(sum)));
                }
            }
            return result;
        }

        /// <summary>
        /// Округление суммы
        /// </summary>
        /// <param name="roundType"></param>
        /// <param name="sum"></param>
        /// <returns></returns>
        public static long CustomRound(Money.RoundTypes roundType, long sum)
        {
            long result = sum;
            long roundFactor = 0;
            // Top1, and any type without a case here, leave roundFactor at 0, so sum is returned
            // unchanged.
            switch (roundType)
            {
                case DRADELIN.Base.Money.RoundTypes.Top1:
                    roundFactor = 0;
                    break;
                case DRADELIN.Base.Money.RoundTypes.To10:
                    roundFactor = 10;
                    break;
                case DRADELIN.Base.Money.RoundTypes.To50:
                    roundFactor = 50;
                    break;
                case DRADELIN.Base.Money.RoundTypes.To100:
                    roundFactor = 100;
                    break;
            }
            if (roundFactor > 0)
            {
                // Integer division truncates toward zero, so round is sum with its remainder cut
                // off in the direction of zero, and balance keeps the sign of sum.
                var round = result / roundFactor * roundFactor;
                var balance = result - round;
                // A remainder of half a step or more moves one step away from zero. With To50,
                // 1224 becomes 1200, 1225 and 1234 become 1250, and -1234 becomes -1250.
                if (Math.Abs(balance) >= (roundFactor / 2))
                {
                    round = round + (roundFactor * Math.Sign(balance));
                }

                // Adding a step close to long.MaxValue or long.MinValue wraps around and flips the
                // sign. That case is reported as an exception rather than returning the wrapped
                // value. A zero result is accepted for any input, for example 4 with To10 gives 0.
                if (Math.Sign(round) != 0 && Math.Sign(round) != Math.Sign(sum))
                {
                    throw new Exception("переполнение результата");
                }
                result = round;
            }
            return result;
        }

        #endregion

        #endregion


        #region Работа с массивами


        /// <summary>
        /// Cuts the list into consecutive chunks of count elements, in the original order, with any
        /// remainder in the last chunk. Example: 7 values with count 3 give chunks of 3, 3 and 1. A
        /// null or empty list gives no chunks. With a zero or negative count, currentCount never
        /// equals count, so everything lands in one chunk.
        /// </summary>
        public static List<List<long>> SplitArray(this List<long> values, int count)
        {
            var result = new List<List<long>>();
            if (values == null)
                return result;

            List<long> current = null;
            var currentCount = 0;
            for (var i = 0; i < values.Count; i++)
            {
                // A chunk is opened only when its first element arrives, so no empty trailing
                // chunk appears when the length is an exact multiple of count.
                if (currentCount == 0)
                {
                    current = new List<long>();
                    result.Add(current);
                }
                current.Add(values[i]);
                currentCount++;
                if (currentCount == count)
                    currentCount = 0;
            }
            return result;
        }

        /// <summary>
        /// Same chunking for any element type. A List&lt;long&gt; argument binds to the non-generic
        /// overload above, with the same results.
        /// </summary>
        public static List<List<T>> SplitArray<T>(this List<T> values, int count)
        {
            var result = new List<List<T>>();
            if (values == null)
                return result;

            List<T> current = null;
            var currentCount = 0;
            for (var i = 0; i < values.Count; i++)
            {
                if (currentCount == 0)
                {
                    current = new List<T>();
                    result.Add(current);
                }
                current.Add(values[i]);
                currentCount++;
                if (currentCount == count)
                    currentCount = 0;
            }
            return result;
        }


        /// <summary>
        /// Same chunking for strings; a List&lt;string&gt; binds here rather than to the generic
        /// overload. This overload has no null guard, so a null list throws NullReferenceException
        /// at values.Count.
        /// </summary>
        public static List<List<string>> SplitArray(this List<string> values, int count)
        {
            var result = new List<List<string>>();

            List<string> current = null;
            var currentCount = 0;
            for (var i = 0; i < values.Count; i++)
            {
                if (currentCount == 0)
                {
                    current = new List<string>();
                    result.Add(current);
                }
                current.Add(values[i]);
                currentCount++;
                if (currentCount == count)
                    currentCount = 0;
            }
            return result;
        }


        #endregion



        #region Текстовые функции

        public static string GetSummString(object val)
        {
            // Always groups digits with a single space, whatever the configured separator is.
            return OBBELOR.Libs.Text.Format.FormatNumber(val, " ");
        }

        public static string FormatSumm(this object val, string sumSeparator = null)
        {
            // Only a null separator falls back to Config.EditSummSeparator; an empty string is
            // passed through as given.
            if (sumSeparator == null)
            {
                sumSeparator = Config.EditSummSeparator;
            }
            return OBBELOR.Libs.Text.Format.FormatNumber(val, sumSeparator);
        }

        public static string GetShortFio(string fullFio)
        {
            string result = "";
            if (!string.IsNullOrEmpty(fullFio))
            {
                string clearString = OBBELOR.Libs.Text.ClearAndReplace.ReSpace(fullFio);
                clearString = clearString.Trim();
                string[] fioParts = clearString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Builds surname plus initials. Parts after the third are dropped, and only the
                // first letter of each part is raised, with the rest kept as typed. Example:
                // "иванов  иван петрович" gives "Иванов И. П.", and "иванов иван" gives "Иванов
                // И.".
                if (fioParts.Length >= 3)
                {
                    result = FirstCharToUpper(fioParts[0]) + (fioParts[1].Length > 0 ? " " + FirstCharToUpper(fioParts[1][0].ToString()) + "." : "")
                        + (fioParts[2].Length > 0 ? " " + FirstCharToUpper(fioParts[2][0].ToString()) + "." : "");
                }
                else if (fioParts.Length == 2)
                {
                    result = FirstCharToUpper(fioParts[0]) + (fioParts[1].Length > 0 ? " " + FirstCharToUpper(fioParts[1][0].ToString()) + "." : "");
                }
                else if (fioParts.Length == 1)
                {
                    result = FirstCharToUpper(fioParts[0]);
                }
                else
                {
                    // Reached only when nothing but whitespace was left, so the trimmed, empty
                    // text is returned.
                    result = clearString;
                }
            }
            return result;
        }

        public static string GetShortFioReversed(string fullFio)
        {
            string result = "";
            if (!string.IsNullOrEmpty(fullFio))
            {
                string clearString = OBBELOR.Libs.Text.ClearAndReplace.ReSpace(fullFio);
                clearString = clearString.Trim();
                string[] fioParts = clearString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Same parsing as GetShortFio, but the initials come first: "иванов иван петрович"
                // gives "И. П. Иванов". A single part gives just the capitalised surname.
                if (fioParts.Length >= 3)
                {
                    var sumResult = (fioParts[1].Length > 0 ? FirstCharToUpper(fioParts[1][0].ToString()) + "." : "")
                        + (fioParts[2].Length > 0 ? " " + FirstCharToUpper(fioParts[2][0].ToString()) + "." : "");
                    if (!string.IsNullOrEmpty(sumResult))
                    {
                        sumResult = sumResult + " ";
                    }
                    result = sumResult + FirstCharToUpper(fioParts[0]);
                }
                else if (fioParts.Length == 2)
                {
                    var sumResult = (fioParts[1].Length > 0 ? FirstCharToUpper(fioParts[1][0].ToString()) + "." : "");
                    if (!string.IsNullOrEmpty(sumResult))
                    {
                        sumResult = sumResult + " ";
                    }
                    result = sumResult + FirstCharToUpper(fioParts[0]);
                }
                else if (fioParts.Length == 1)
                {
                    result = FirstCharToUpper(fioParts[0]);
                }
                else
                {
                    result = clearString;
                }
            }
            return result;
        }

        public static void SplitSum(object sum, out int rub, out int kop)
        {
            rub = 0;
            kop = 0;
            // Splits the text form of a number into whole rubles and kopecks. Both a comma and a
            // point work as the decimal mark, and text with neither is read as whole rubles.
            // Unparsable parts become 0, and a null sum throws at ToString.
            string summVal = sum.ToString().Replace(",", ".");
            var pointPos = summVal.IndexOf(".");
            if (pointPos >= 0)
            {
                if (!Int32.TryParse(summVal.Substring(0, pointPos), out rub)) rub = 0;
                string kopString = summVal.Substring(pointPos + 1, summVal.Length - (pointPos + 1)).Trim();
                // Digits beyond two are cut off, not rounded: "12.349" gives 34 kopecks.
                if (kopString.Length > 2) kopString = kopString.Substring(0, 2);
                if (!Int32.TryParse(kopString, out kop)) kop = 0;
                // A single kopeck digit means tenths, so it is scaled up. "12.5" gives 12 and 50,
                // while "12.05" gives 12 and 5 because of its leading zero. The kopeck value
                // carries no sign, so "-12.5" gives -12 and 50.
                if (kop < 10 && !kopString.StartsWith("0"))
                {
                    kop = kop * 10;
                }
            }
            else
            {
                if (!Int32.TryParse(summVal, out rub)) rub = 0;
            }
        }

        public static bool IsSumm(string value)
        {
            var result = false;
            try
            {
                // Accepts at most one point and then requires a whole number once the point and
                // the configured separator are removed. The point's position is not checked, so
                // "12." and "1.2345" both pass while "." fails. A null value throws inside the try
                // and yields false.
                var count = value.ToCharArray().Count(x => x == '.');
                if (count == 0 || count == 1)
                {
                    value = value.Replace(".", "").Replace(Config.EditSummSeparator, "");
                    long res = 0;
                    if (long.TryParse(value, out res))
                    {
                        result = true;
                    }
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }



        public static int MonthDifference(this DateTime lValue, DateTime rValue)
        {
            // Counts whole calendar months and ignores the day of month and the direction. 31
            // January to 1 February is 1, and swapping the arguments gives the same value.
            return Math.Abs((lValue.Month - rValue.Month) + 12 * (lValue.Year - rValue.Year));
        }


        public static List<long> GetLongArray(string value)
        {
            var result = new List<long>();
            if (string.IsNullOrEmpty(value))
                return result;
            // Spaces are removed before splitting on commas. Items that fail to parse are skipped
            // silently, so "1, 2,x,,3" gives 1, 2, 3.
            var parts = value.Replace(" ", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var val in parts)
            {
                var intVal = 0L;
                if (long.TryParse(val, out intVal))
                {
                    result.Add(intVal);
                }
            }
            return result;
        }

        public static string GetYearMonthStringBetween(DateTime date1, DateTime date2)
        {
            string result = "";
            // Example: a 14-month difference gives "1" with the year word, then ", ", then "2"
            // with the month word. Whole years have no month part, and 0 months give an empty
            // string.
            int totalMonths = MonthDifference(date1, date2);
            if (totalMonths >= 12)
            {
                result += totalMonths / 12 + " " + GetYearsCountString(totalMonths / 12);
            }
            if (totalMonths % 12 > 0)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += ", ";
                }
                result += (totalMonths % 12) + " " + GetMonthCountString(totalMonths % 12);
            }
            return result;
        }



        public static string GetTimeIntervalString(this TimeSpan interval, bool withMinutes = false, bool shortTitleFormat = false, bool compressShortTitle = false)
        {
            string result = "";
            string minString = "";
            string hourString = "";
            string daysString = "";
            // Only the Days, Hours and Minutes components are read, as absolute values. Seconds
            // are therefore ignored, and a negative span prints like its positive.
            if (Math.Abs(interval.Minutes) > 0)
            {
                minString = Math.Abs(interval.Minutes).ToString();
                // The full form lets the morphology helper choose the ending from the count. The
                // short form uses a fixed abbreviation, shortened further when compressShortTitle
                // is set.
                if (!shortTitleFormat)
                {
                    minString = minString + " " + OBBELOR.Libs.Text.Morfology.GetNumericWordForm("минут", "а", "ы", "", Math.Abs(interval.Minutes));
                }
                else
                {
                    if (!compressShortTitle)
                    {
                        minString = minString + " мин.";
                    }
                    else
                    {
                        minString = minString + " м.";
                    }
                }
            }
            int hours = Math.Abs(interval.Hours);
            if (hours > 0)
            {
                // Without minutes, the hour figure comes from DateTools.GetUpperCountHours instead
                // of the Hours component. That call is made only when Hours is nonzero.
                if (!withMinutes)
                {
                    hours = DateTools.GetUpperCountHours(interval);
                }

                hourString = hours.ToString();
                if (!shortTitleFormat)
                {
                    hourString = hourString + " " + OBBELOR.Libs.Text.Morfology.GetNumericWordForm("час", "", "а", "ов", hours);
                }
                else
                {
                    hourString = hourString + " ч.";
                }
            }

            int days = Math.Abs(interval.Days);
            // An hour figure of 24 is folded into one more day, and its text is dropped. The Hours
            // component is at most 23, so only the figure from DateTools.GetUpperCountHours can
            // reach 24.
            if (hours == 24)
            {
                days++;
                hourString = "";
            }
            if (days > 0)
            {
                // Days go through the period formatter with the Day type, which honours
                // shortTitleFormat.
                daysString = GetPeriodLengthString(days, PayPeriodType.Day, 0, shortTitleFormat);
            }
            // Days come first, followed by hours, and minutes are added only when withMinutes is
            // set. Without days, hours are followed by minutes on the same condition. With
            // neither, the minute text is returned alone, even when withMinutes is false. Example
            // with withMinutes: 1 day 3 h 15 min prints all three parts; a zero span gives an
            // empty string.
            if (daysString.Length > 0)
            {
                result = daysString + (hourString.Length > 0 ? ", " + hourString : "");
                if (withMinutes && minString.Length > 0)
                {
                    result = result + ", " + minString;
                }
            }
            else if (hourString.Length > 0)
            {
                result = hourString + ((withMinutes && minString.Length > 0) ? ", " + minString : "");
            }
            else
            {
                result = minString;
            }
            return result;
        }


        /// <summary>
        /// Получить продолжительность для канбана (без минут)
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="shortTitleFormat"></param>
        /// <param name="compressShortTitle"></param>
        /// <returns></returns>
        public static string GetTimeIntervalStringForKanban(TimeSpan interval, bool withMinutes = false, bool shortTitleFormat = false, bool compressShortTitle = false)
        {
            string result = "";
            string minString = "";
            string hourString = "";
            string daysString = "";

            if (Math.Abs(interval.Minutes) > 0)
            {
                minString = Math.Abs(interval.Minutes).ToString();
                if (!shortTitleFormat)
                {
                    minString = minString + " " + OBBELOR.Libs.Text.Morfology.GetNumericWordForm("минут", "а", "ы", "", Math.Abs(interval.Minutes));
                }
                else
                {
                    if (!compressShortTitle)
                    {
                        minString = minString + " мин.";
                    }
                    else
                    {
                        minString = minString + " м.";
                    }
                }
            }
            // Unlike GetTimeIntervalString, hours here always come from the Hours component.
            int hours = Math.Abs(interval.Hours);
            if (hours > 0)
            {
                hourString = hours.ToString();
                if (!shortTitleFormat)
                {
                    hourString = hourString + " " + OBBELOR.Libs.Text.Morfology.GetNumericWordForm("час", "", "а", "ов", hours);
                }
                else
                {
                    hourString = hourString + " ч.";
                }
            }

            int days = Math.Abs(interval.Days);
            if (hours == 24)
            {
                days++;
                hourString = "";
            }
            if (days > 0)
            {
                daysString = GetPeriodLengthString(days, PayPeriodType.Day, 0, shortTitleFormat);
            }
            // When days are present the minute text is left out. Otherwise minutes follow hours
            // whenever both exist, and minutes stand alone when there are no hours.
            if (daysString.Length > 0)
            {
                result = daysString + (hourString.Length > 0 ? ", " + hourString : "");
            }
            else if (hourString.Length > 0)
            {
                result = hourString + ((minString.Length > 0) ? ", " + minString : "");
            }
            else
            {
                result = minString;
            }
            return result;
        }

        public static string GetTimeIntervalString(DateTime beginTime, DateTime endTime)
        {
            // The span is end minus begin. Because the formatter uses absolute component values,
            // swapping the arguments gives the same text.
            return GetTimeIntervalString(endTime - beginTime, false, false, false);
        }


        public static string GetSmartTimeString(this Nullable<DateTime> date)
        {
            if (!date.HasValue)
                return "";

            string result = "";
            // Dates at or before the library minimum system date, which is the sentinel the
            // parsers below return, print as the Russian word for now. Otherwise a today,
            // yesterday or tomorrow prefix is followed by the time, and any other date gets the
            // full day, month, year and time.
            if (date > OBBELOR.Libs.DateTime2.MinSystemDate)
            {
                result = GetTimePrefix(date.Value);
                if (!string.IsNullOrEmpty(result))
                    result = result + date.Value.ToString("HH:mm");
                else
                    result = date.Value.ToString("dd.MM.yyyy HH:mm");
            }
            else
                result = "сейчас";

            return result;
        }

        public static string GetSmartYearTimeString(this Nullable<DateTime> date)
        {
            // Null and sentinel dates give an empty string. The format, taken from Config, depends
            // on whether the date falls in the current local year.
            if (date.HasValue && date != null)
            {
                if (date.Value > OBBELOR.Libs.DateTime2.MinSystemDate)
                {
                    if (date.Value.Year == DateTime.Now.Year)
                    {
                        return date.Value.ToString(Config.NotYearTimeMediumFormat);
                    }
                    else
                    {
                        return date.Value.ToString(Config.ShortYearTimeMediumFormat);
                    }
                }
            }
            return "";
        }

        public static string GetSmartTimeSpan(this TimeSpan span, bool shortFormat = false)
        {
            // Minutes are included, so the hour figure is the plain Hours component and the
            // DateTools path is not used.
            return GetTimeIntervalString(span, true, shortFormat, false);
        }

        public static string GetSmartTimeSpan(this TimeSpan? span, bool shortFormat = false, string defaultValue = "")
        {
            // A null span returns defaultValue instead of being formatted.
            if (span != null && span.HasValue)
            {
                return GetTimeIntervalString(span.Value, true, shortFormat, false);
            }
            return defaultValue;
        }

        public static string GetTimePrefix(DateTime date)
        {
            string result = "";

            // The calendar date is compared with the local DateTime.Now, so the result depends on
            // the server clock and time zone. Other dates give an empty prefix, which
            // GetSmartTimeString takes as the signal to print the full date.
            if (date.Date == DateTime.Now.Date)
                result = "сегодня в ";
            else if (date.Date == DateTime.Now.Date.AddDays(-1))
                result = "вчера в ";
            else if (date.Date == DateTime.Now.Date.AddDays(1))
                result = "завтра в ";
            return result;
        }

        public static string ConvertFromHexString(string hexString)
        {
            string result = "";
            try
            {
                if (!string.IsNullOrEmpty(hexString))
                {

                    hexString = hexString.Replace("\\u", "");
                    for (int i = 0; i < hexString.Length; i += 4)
                    {
                        result = result + (char)Int16.Parse(hexString.Substring(i, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a length that is not a multiple of four or a non-hex digit,
                // discards the partial text and returns an empty string.
                var a = e.ToString();
                result = "";
            }

            return result;
        }

        public static string MaskMail(this string mail)
        {
            string result = mail;
            if (result != Config.NoMailValue && !string.IsNullOrEmpty(result) && Config.EmptyDefaultString != result)
            {
                result = MaskData(result, 2, 5);
            }
            return result;
        }

        public static string MaskData(string phone, int opennedStart, int oppenedEnd)
        {
            string result = "";
            if (!string.IsNullOrEmpty(phone))
            {
                char[] chars = phone.ToCharArray();
                // Stars every character from index opennedStart up to, but not including, Length
                // minus oppenedEnd. When that end is not past the start, nothing is masked, so a
                // string no longer than both open parts combined comes back unchanged. Null or
                // empty gives an empty string.
                int end_begin = opennedStart;
                int end_end = phone.Length - oppenedEnd;
                if (end_end > 0)
                {
                    for (int i = 0; i < chars.Length; i++)
                    {
                        if (i >= end_begin && i < end_end)
                            chars[i] = '*';
                    }
                }
                result = new string(chars);
            }
            return result;
        }


        public static string ClearPhone(string phone, string prefixNumber, int resultLength, out bool isValid)
        {
            isValid = false;
            string result = "";

            if (!string.IsNullOrEmpty(phone))
            {
                phone = phone.Trim().Replace(" ", "");
                if (phone.Length > 0)
                {
                    result = OBBELOR.Libs.Text.ClearAndReplace.ClearNumericString(phone);

                    // Accepts cleaned strings whose length is within one of resultLength, so 11
                    // allows 10, 11 or 12. Longer than 10 keeps the last 10 characters, and
                    // prefixNumber is then put in front. Example: resultLength 11, prefix "8" and
                    // digits 79123456789 give 89123456789. A length outside the window returns the
                    // cleaned string with isValid false.
                    if (result.Length == resultLength || result.Length == resultLength - 1 || result.Length == resultLength + 1)
                    {
                        if (result.Length > 10)
                        {
                            result = result.Substring(result.Length - 10, 10);
                        }
                        if (result.Length < 10)
                        {
                            // A result shorter than 10 inside the window becomes empty, but
                            // isValid is still set to true below.
                            result = "";
                        }
                        if (prefixNumber.Length > 0 && result.Length == 10)
                        {
                            result = prefixNumber + result;
                        }
                        isValid = true;
                    }
                }
            }
            return result;
        }

        public static string FormatPhone(string phone, string template, out bool valid)
        {
            string result = "";
            valid = true;
            string originalPhone = phone;
            phone = OBBELOR.Libs.Text.ClearAndReplace.ReplaceSigns(phone).Replace(" ", "");
            long tempVal = 0;
            // After the library sign cleanup and space removal, the phone must parse as Int64.
            // Otherwise the result is empty and valid is false.
            if (Int64.TryParse(phone, out tempVal))
            {
                int stars = 0;
                for (int i = 0; i < template.Length; i++)
                {
                    if (template[i] == '*')
                    {
                        stars++;
                    }
                }
                // The number of '*' in the template must equal the digit count. Each star takes
                // the next digit and every other character is copied: "+7 (***) ***-**-**" with
                // 9123456789 gives "+7 (912) 345-67-89". On a count mismatch, the unmodified input
                // phone is returned with valid false.
                if (stars == phone.Length)
                {
                    var count = 0;
                    for (int i = 0; i < template.Length; i++)
                    {
                        if (template[i] != '*')
                        {
                            result = result + template[i];
                        }
                        else if (count < phone.Length)
                        {
                            result = result + phone[count];
                            count++;
                        }
                        else
                        {
                            valid = false;
                            break;
                        }
                    }
                }
                else
                {
                    valid = false;
                }
                if (!valid)
                {
                    result = originalPhone;
                }
            }
            else
            {
                valid = false;
            }

            return result;
        }

        public static DateTime ParseDate(string dateString)
        {
            DateTime result = OBBELOR.Libs.DateTime2.MinSystemDate;
            if (!string.IsNullOrEmpty(dateString))
            {
                try
                {
                    // Only the exact day.month.four-digit-year pattern is accepted. Unparsable
                    // text gives the library minimum system date instead of throwing.
                    result = DateTime.ParseExact(dateString, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    var v = e.ToString();
                    result = OBBELOR.Libs.DateTime2.MinSystemDate;
                }
            }
            return result;
        }



        /// <summary>
        /// Функция возвращает одичественное число для строки определенное по числу, любое целое положительное число
        /// </summary>
        /// <returns></returns>
        public static string GetDaysCountString(int count, bool shortTitleFormat)
        {
            // The full form asks the morphology helper to pick a stem-plus-ending variant by
            // count. The short form is a fixed abbreviation whatever the count.
            if (!shortTitleFormat)
            {
                return OBBELOR.Libs.Text.Morfology.GetNumericWordForm("д", "ень", "ня", "ней", count);
            }
            else
            {
                return "д.";
            }
        }


        /// <summary>
        /// Функция возвращает одичественное число для строки определенное по числу, любое целое положительное число
        /// </summary>
        /// <returns></returns>
        public static string GetYearsCountString(int count)
        {
            // The stem is empty because the year words differ entirely rather than only in their
            // endings.
            return OBBELOR.Libs.Text.Morfology.GetNumericWordForm("", "год", "года", "лет", count);
        }

        public static string GetDaysAndNightCountString(int count)
        {
            // Same three-way selection for the days-and-nights word.
            return OBBELOR.Libs.Text.Morfology.GetNumericWordForm("сут", "ки", "ок", "ок", count);
        }

        public static string GetMonthCountString(int count)
        {
            // Stem plus endings for the month word, chosen by count.
            return OBBELOR.Libs.Text.Morfology.GetNumericWordForm("месяц", "", "а", "ев", count);
        }

        public static string GetPaymentsCountString(int count)
        {
            // Stem plus endings for the payment word, chosen by count.
            return OBBELOR.Libs.Text.Morfology.GetNumericWordForm("платеж", "", "а", "ей", count);
        }

        /// <summary>
        /// Функция возвращает количественное число для строки определенное по числу, любое целое положительное число
        /// </summary>
        /// <param name="count"></param>
        /// <param name="shortTitleFormat"></param>
        /// <returns></returns>
        public static string GetHoursCountString(int count, bool shortTitleFormat = false)
        {
            if (!shortTitleFormat)
            {
                // Same rule as the day word; the short form is a fixed abbreviation.
                return OBBELOR.Libs.Text.Morfology.GetNumericWordForm("час", "", "а", "ов", count);
            }
            else
            {
                return "ч.";
            }
        }

        /// <summary>
        /// Получение строки для колличества периодов по типу и продолжительности периода
        /// </summary>
        /// <param name="countPeriods"></param>
        /// <param name="periodType"></param>
        /// <param name="intervalLength"></param>
        /// <param name="shortTitleFormat"></param>
        /// <returns></returns>
        public static string GetPeriodLengthString(int countPeriods, PayPeriodType periodType, int intervalLength, bool shortTitleFormat = false)
        {
            string result = "";
            // Period types without a case give an empty string. Only the Day case honours
            // shortTitleFormat.
            switch (periodType)
            {
                case PayPeriodType.Day:
                    result = countPeriods + " " + GetDaysCountString(countPeriods, shortTitleFormat);
                    break;
                case PayPeriodType.TwoWeek:
                case PayPeriodType.Week:
                case PayPeriodType.Interval:
                    // Week-based and custom intervals are reported in days, always with the full
                    // day word. Example: Week with 3 periods gives 21, and Interval with length 10
                    // and 2 periods gives 20.
                    result = (GetPeriodDaysCount(periodType, intervalLength) * countPeriods) + " " + GetDaysCountString((GetPeriodDaysCount(periodType, intervalLength) * countPeriods), false);
                    break;
                case PayPeriodType.Month:
                    result = countPeriods + " " + GetMonthCountString(countPeriods);
                    break;
                case PayPeriodType.Hour:
                    result = countPeriods + " " + GetHoursCountString(countPeriods, false);
                    break;
            }
            return result;
        }

        public static TimeSpan? GetPeriodByString(string periodString)
        {
            // A few fixed phrases, lower-cased and trimmed, map to a span: half an hour, one to
            // three hours, the several spellings of midday or half a day to 12 hours, and end of
            // day to a zero span. Anything else gives null, and a null argument throws at ToLower.
            var str = periodString.ToLower().Trim();
            if (str == "Неопределенный срок")
            {
                return null;
            }
            switch (str)
            {
                case "полчаса":
                    return new TimeSpan(0, 30, 0);
                case "1 час":
                    return new TimeSpan(1, 0, 0);
                case "2 часа":
                    return new TimeSpan(2, 0, 0);
                case "3 часа":
                    return new TimeSpan(3, 0, 0);
                case "полдень":
                case "середина дня":
                case "середину дня":
                case "половина дня":
                case "половину дня":
                    return new TimeSpan(12, 0, 0);
                case "до конца дня":
                    return new TimeSpan(0, 0, 0);
                default:
                    return null;
            }
        }

        public static int GetPeriodDaysCount(PayPeriodType periodType, int intervalLength)
        {
            int result = 0;
            switch (periodType)
            {
                case PayPeriodType.Day:
                    result = 1;
                    break;
                case PayPeriodType.Week:
                    result = 7;
                    break;
                case PayPeriodType.TwoWeek:
                    result = 14;
                    break;
                case PayPeriodType.Month:
                    // Month counts as a flat 30 days and Interval as intervalLength days. Hour and
                    // any other type give 0.
                    result = 30;
                    break;
                case PayPeriodType.Interval:
                    result = intervalLength;
                    break;
            }
            return result;
        }

        public static string GetDaysCountString(long count, bool shortTitleFormat = false)
        {
            // Convert.ToInt32 throws OverflowException for counts outside the int range.
            return GetDaysCountString(Convert.ToInt32(count), shortTitleFormat);
        }

        public static string FirstCharToUpper(this string input)
        {
            string result = "";
            // Only the first character is raised, using the current culture's rules; the rest is
            // left as is. Null or empty gives an empty string.
            if (!string.IsNullOrEmpty(input))
            {
                if (input.Length > 1)
                {
                    result = char.ToUpper(input[0]).ToString() + input.Substring(1);
                }
                else
                {
                    result = input.ToUpper();
                }
            }
            return result;
        }


        #endregion

        #region Конвертирование данных Property

        /// <summary>
        /// The item overloads look the property up by id or alias through the item's indexers and
        /// delegate to the property overload.
        /// </summary>
        public static bool SetDoubleValue(Tortalor.Aquilon2.Core.Item item, long propertyId, string value)
        {
            return SetDoubleValue(item.Properties[propertyId], value);
        }

        public static bool SetDoubleValue(Tortalor.Aquilon2.Core.Item item, string propertyAlias, string value)
        {
            return SetDoubleValue(item.AliasProperties[propertyAlias], value);
        }

        public static bool SetDoubleValue(Tortalor.Aquilon2.Core.Property property, string value)
        {
            bool result = false;
            double corVal = GetDouble(value);
            // double.MinValue is the failure sentinel of GetDouble, so unparsable text stores 0.0
            // and returns false. Text that parses to exactly double.MinValue is treated the same
            // way.
            if (corVal > double.MinValue)
            {
                property.ObjectValue = corVal;
                result = true;
            }
            else
            {
                property.ObjectValue = 0.0;
            }
            return result;
        }

        public static bool SetLongValue(Tortalor.Aquilon2.Core.Item item, long propertyId, string value)
        {
            return SetLongValue(item.Properties[propertyId], value);
        }

        public static bool SetLongValue(Tortalor.Aquilon2.Core.Item item, string propertyAlias, string value)
        {
            return SetLongValue(item.AliasProperties[propertyAlias], value);
        }

        public static bool SetLongValue(Tortalor.Aquilon2.Core.Property property, string value)
        {
            bool result = false;
            long corVal = GetLong(value);
            // Same scheme with the long.MinValue sentinel of GetLong: a failed parse writes zero
            // and returns false.
            if (corVal > long.MinValue)
            {
                property.ObjectValue = corVal;
                result = true;
            }
            else
            {
                property.ObjectValue = 0;
            }
            return result;
        }

        #endregion


        /// <summary>
        /// Проверка строки, что в ней длинное число
        /// </summary>
        /// <param name="value">string</param>
        /// <returns>bool</returns>
        public static bool CheckLongValue(string value)
        {
            bool result = false;
            long val = GetLong(value);
            // True when GetLong succeeds, so spaces and a configured grouping separator are
            // tolerated; "1 000" passes.
            if (val > long.MinValue)
            {
                result = true;
            }
            return result;
        }


        /// <summary>
        /// Возмещает либо значение 1, либо значение 2. Первоначалбное значение в приоритете
        /// </summary>
        /// <param name="val1"></param>
        /// <param name="val2"></param>
        /// <returns></returns>
        public static string GetAnyValue(string val1, string val2)
        {
            // Whitespace-only strings count as values here; only null and empty fall through.
            if (!string.IsNullOrEmpty(val1))
            {
                return val1;
            }
            else if (!string.IsNullOrEmpty(val2))
            {
                return val2;
            }
            return "";
        }

        /// <summary>
        /// Проверка строки, что в ней вещественное число
        /// </summary>
        /// <param name="value">string</param>
        /// <returns>bool</returns>
        public static bool CheckDoubleValue(string value)
        {
            var result = false;
            var val = GetDouble(value);
            // True when GetDouble succeeds; a comma decimal mark is accepted because GetDouble
            // turns it into a point first.
            if (val > double.MinValue)
            {
                result = true;
            }
            return result;
        }


        public static int GetFloorPart(double value)
        {
            // Returns the fractional digits as an int, not the integer part. The fraction is taken
            // on absolute values, so the sign is dropped, and it is rounded to two places.
            // Examples: 12.34 gives 34, -3.25 gives 25, and 7.0 gives 0.
            var result = (int)value;
            var floatPart = Math.Abs(value) - Math.Abs(result);
            floatPart = Math.Round(floatPart, 2);
            if (floatPart > 0)
            {
                floatPart = Math.Round(floatPart * 100);
                result = (int)floatPart;
                //Проблема с округлением. Решение ниже
                if (result.ToString().Length == 2 && result.ToString().EndsWith("0"))
                {
                    // A two-digit result ending in zero is divided by ten, so 12.5, whose fraction
                    // becomes 50, gives 5.
                    result = result / 10;
                }
            }
            else
            {
                result = 0;
            }
            return result;
        }


        #region Функции кодирования и декодирования

        public static string EncodeTo64(string toEncode)
        {
            // The bytes are UTF-16 little-endian (Encoding.Unicode), not UTF-8, so only a UTF-16
            // decoder such as DecodeFrom64 reads them back correctly. A null argument throws.
            return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(toEncode));
        }

        public static string DecodeFrom64(string encodedData)
        {
            // Convert.FromBase64String throws FormatException on invalid input. The bytes are read
            // as UTF-16 little-endian to mirror EncodeTo64.
            byte[] todecode_byte = Convert.FromBase64String(encodedData);
            return System.Text.Encoding.Unicode.GetString(todecode_byte);
        }

        #endregion



        /// <summary>
        /// Форматирование строки для вставки в JSON строку
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetJSONString(string value)
        {
            // Trims through GetString, so null becomes empty, then turns every apostrophe into a
            // double quote. No other characters are escaped.
            return GetString(value).Replace("'", "\"");
        }

        /// <summary>
        /// Получить строку из значения
        /// </summary>
        /// <param name="value">значение</param>
        /// <returns>строка</returns>
        public static string GetString(string value)
        {
            string result = "";
            if (!string.IsNullOrEmpty(value))
            {
                result = value.Trim();
            }
            return result;
        }

        /// <summary>
        /// Получить булево значение из строки
        /// </summary>
        /// <param name="value">значение</param>
        /// <returns>булево значение</returns>
        public static bool GetBool(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // Case-insensitive after trimming. Only "1", "true" and the Russian word for yes give
            // true; everything else, including null, gives false.
            value = value.ToLower().Trim();
            if (value == "1" || value == "true" || value == "да")
            {
                return true;
            }
            return false;
        }

        public static bool? GetBoolNulable(string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return null;
            }
            // Word forms are mapped to 1 or 0 before parsing. The value is not trimmed, so " true"
            // stays unrecognised, while Int64.TryParse itself accepts surrounding spaces around
            // plain digits.
            val = val.ToLower();
            if (val == "true" || val == "да")
            {
                val = "1";
            }
            if (val == "false" || val == "нет")
            {
                val = "0";
            }

            long valLong;
            if (Int64.TryParse(val, out valLong))
            {
                // Numbers other than 0 and 1, such as 2, and any non-numeric text give null. A
                // null result therefore means "not a boolean" as well as "missing".
                if (valLong != 1 && valLong != 0)
                {
                    return null;
                }

                if (valLong == 1)
                {
                    return true;
                }
                else if (valLong == 0)
                {
                    return false;
                }
            }
            return null;
        }

        /// <summary>
        /// Получить long значение из строки
        /// </summary>
        /// <param name="value">строка</param>
        /// <returns>значение</returns>
        public static long GetLong(string value, bool returnZero = false)
        {
            // long.MinValue is the failure sentinel unless returnZero turns it into 0. A genuine
            // long.MinValue input cannot be told apart from a failure.
            long result = long.MinValue;
            if (!string.IsNullOrEmpty(value))
            {
                // Non-breaking spaces (char 160) become ordinary spaces, then all spaces are
                // removed, so "1 234 567" parses as 1234567. The separator is removed only when
                // configured, because String.Replace rejects an empty search string.
                value = value.Trim().Replace(Convert.ToChar(160).ToString(), " ").Replace(" ", "");
                if (!string.IsNullOrEmpty(Config.EditSummSeparator))
                {
                    value = value.Replace(Config.EditSummSeparator, "");
                }
                // Decimal text such as "12.5" fails long.TryParse and yields the sentinel.
                if (!long.TryParse(value, out result))
                {
                    result = long.MinValue;
                }
            }
            if (result == long.MinValue && returnZero)
            {
                result = 0;
            }
            return result;
        }

        public static long GetLong(string value, long errorValue)
        {
            // The exact text of long.MinValue is returned before parsing. Its parse result equals
            // the failure sentinel and would otherwise be replaced by errorValue.
            if (value == long.MinValue.ToString())
            {
                return long.MinValue;
            }
            var val = GetLong(value);
            if (val == long.MinValue)
            {
                val = errorValue;
            }
            return val;
        }


        public static long GetLongFromString(this string instance, long defaultValue = 0)
        {
            // Unlike GetLong, there is no separator removal or space stripping inside the number.
            // Only what long.TryParse accepts, such as a sign and surrounding whitespace, is read;
            // anything else returns defaultValue.
            if (string.IsNullOrEmpty(instance))
            {
                return defaultValue;
            }
            else
            {
                long val = 0;
                if (!long.TryParse(instance, out val))
                {
                    return defaultValue;
                }
                return val;
            }
        }



        /// <summary>
        /// Получить int значение из строки
        /// </summary>
        /// <param name="value">строка</param>
        /// <returns>значение</returns>
        public static int GetInt(string value, bool returnZero = false)
        {
            // Mirror of GetLong for int, with int.MinValue as the sentinel. Values outside the int
            // range also fail and give the sentinel.
            int result = int.MinValue;
            if (!string.IsNullOrEmpty(value))
            {
                value = value.Trim().Replace(Convert.ToChar(160).ToString(), " ").Replace(" ", "");
                if (!string.IsNullOrEmpty(Config.EditSummSeparator))
                {
                    value = value.Replace(Config.EditSummSeparator, "");
                }
                if (!int.TryParse(value, out result))
                {
                    result = int.MinValue;
                }
            }
            if (returnZero && result == int.MinValue)
            {
                result = 0;
            }
            return result;
        }

        public static int GetInt(string value, int errorValue)
        {
            // Same sentinel pass-through as the long overload, so the text of int.MinValue is not
            // replaced by errorValue.
            if (value == int.MinValue.ToString())
            {
                return int.MinValue;
            }
            var val = GetInt(value);
            if (val == int.MinValue)
            {
                val = errorValue;
            }
            return val;
        }

        /// <summary>
        /// Добавление денежной части в строку денег, при условии, что kop.Length меньше 2
        /// </summary>
        /// <param name="sumString"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string AppendKopToSumSring(string sumString, string separator)
        {
            if (string.IsNullOrEmpty(separator))
            {
                separator = ".";
            }
            string result = sumString;
            // Pads the fraction to at least two digits: "100" gives "100.00", "100.5" gives
            // "100.50", and "100." gives "100.00". Longer fractions such as "100.567" are kept. A
            // null sumString throws here.
            int pointPos = result.IndexOf(separator);
            if (pointPos < 0)
            {
                result = result + separator + "00";
            }
            else
            {
                string rub = result.Substring(0, pointPos);
                string kop = result.Substring(pointPos + 1, result.Length - (pointPos + 1));
                if (kop.Length == 0)
                {
                    kop = "00";
                }
                else if (kop.Length == 1)
                {
                    kop = kop + "0";
                }
                result = rub + separator + kop;
            }
            return result;
        }


        /// <summary>
        /// Функция, склеивающая строки, но в конце проверяющая конец первой строки на наличие указанного значения
        /// </summary>
        /// <param name="current"></param>
        /// <param name="value"></param>
        /// /// <param name="separator"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        public static string AppendStringValueToString(string current, string value, string separator = "", string prefix = "")
        {
            string result = current;
            // An empty value leaves current unchanged. The separator, defaulting to a space, is
            // added only when current already has text, and the prefix always precedes the value.
            // Example: ("a", "b", ",", "#") gives "a,#b", and ("", "b", ",", "#") gives "#b".
            if (!string.IsNullOrEmpty(value))
            {
                if (!string.IsNullOrEmpty(result))
                {
                    if (string.IsNullOrEmpty(separator))
                    {
                        separator = " ";
                    }
                    result = result + separator;
                }
                if (!string.IsNullOrEmpty(prefix))
                {
                    result = result + prefix;
                }
                result = result + value;
            }
            return result;
        }

        public static DateTime GetTime(string value, string format = "")
        {
            // Always parses the exact hours:minutes:seconds pattern and keeps the time. The
            // pattern has no date part, so ParseExact fills in the current local date.
            return GetDate(value, true, "HH:mm:ss");
        }

        /// <summary>
        /// Получение даты из строки
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime GetDate(this string value, bool needTime = false, string format = "")
        {
            DateTime result = OBBELOR.Libs.DateTime2.MinSystemDate;
            if (!string.IsNullOrEmpty(value))
            {
                var formatString = "";
                if (string.IsNullOrEmpty(format))
                {
                    // Without an explicit format, the number of colons picks one from Config: one
                    // colon selects the medium time format, two the full time format, and any
                    // other count the date format.
                    var charCount = value.ToArray().Count(x => x == ':');
                    if (charCount == 1)
                    {
                        formatString = Config.DefaultTimeMediumFormat;
                    }
                    else if (charCount == 2)
                    {
                        formatString = Config.DefaultTimeFormat;
                    }
                    else
                    {
                        formatString = Config.DefaultDateFormat;
                    }
                }
                else
                {
                    formatString = format;
                }
                try
                {
                    result = DateTime.ParseExact(value, formatString, System.Globalization.CultureInfo.InvariantCulture);
                    // Without needTime, the parsed value is truncated to midnight.
                    if (!needTime)
                    {
                        result = result.Date;
                    }
                }
                catch
                {
                    result = OBBELOR.Libs.DateTime2.MinSystemDate;
                }
            }
            // Any result earlier than the library minimum system date, parsed or not, is raised to
            // it, so callers test a single sentinel.
            if (result < OBBELOR.Libs.DateTime2.MinSystemDate)
                result = OBBELOR.Libs.DateTime2.MinSystemDate;
            return result;
        }

        /// <summary>
        /// Перевод вещественного значения из строки в вещественные данные
        /// </summary>
        /// <param name="value">строка</param>
        /// <returns></returns>
        public static double GetDouble(this string value)
        {
            var result = double.MinValue;
            if (!string.IsNullOrEmpty(value))
            {
                // The comma is turned into a point before parsing, so a comma decimal mark is
                // accepted. Then non-breaking and ordinary spaces and the configured grouping
                // separator are removed. A failure gives double.MinValue, which CheckDoubleValue,
                // SetDoubleValue and the errorValue overload test for.
                value = value.Trim().Replace(",", ".").Replace(Convert.ToChar(160).ToString(), " ").Replace(" ", "");
                if (!string.IsNullOrEmpty(Config.EditSummSeparator))
                {
                    value = value.Replace(Config.EditSummSeparator, "");
                }

                try
                {
                    result = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    var var = e.ToString();
                    result = double.MinValue;
                }
            }
            return result;
        }

        public static double GetDouble(this string value, double errorValue)
        {
            double val = GetDouble(value);
            // The exact sentinel gives a difference of zero, while any other value lies far more
            // than Epsilon away from double.MinValue. In effect this is an equality test.
            if (Math.Abs(val - double.MinValue) < double.Epsilon)
            {
                val = errorValue;
            }
            return val;
        }

        public static decimal GetDecimal(this string value)
        {
            var result = decimal.MinValue;
            if (!string.IsNullOrEmpty(value))
            {
                value = value.Trim().Replace(",", ".").Replace(Convert.ToChar(160).ToString(), " ").Replace(" ", "");
                if (!string.IsNullOrEmpty(Config.EditSummSeparator))
                {
                    value = value.Replace(Config.EditSummSeparator, "");
                }

                try
                {
                    // Same cleanup as GetDouble. Convert.ToDecimal uses the plain number style,
                    // which rejects exponent notation, and values outside the decimal range also
                    // end in the decimal.MinValue sentinel.
                    result = Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    var var = e.ToString();
                    result = decimal.MinValue;
                }
            }
            return result;
        }

        public static decimal GetDecimal(this string value, decimal errorValue)
        {
            var val = GetDecimal(value);
            // Only the exact sentinel is replaced by errorValue.
            if (val == decimal.MinValue)
            {
                val = errorValue;
            }
            return val;
        }


        #region Вычисления

        public static long GetPercentSumWithRound(double value, double percent)
        {
            long result = 0;
            if (percent > 0)
            {
                // The percent of value is rounded to a whole number with halves away from zero:
                // 1250 at 13 percent is 162.5 and gives 163. A zero or negative percent gives 0
                // without computing.
                result = Convert.ToInt64(Math.Round(value * percent / 100.0, 0, MidpointRounding.AwayFromZero));
            }
            return result;
        }

        public static long GetPercentSumWithRound(decimal value, decimal percent)
        {
            long result = 0;
            if (percent > 0)
            {
                // Decimal counterpart; decimal arithmetic holds values like 162.5 exactly, so
                // halves are always recognised.
                result = Convert.ToInt64(Math.Round(value * percent / 100.0M, 0, MidpointRounding.AwayFromZero));
            }
            return result;
        }

        public static double GetFloatPercentSumm(this double value, double percent)
        {
            double result = 0;
            if (percent > 0)
            {
                result = value * percent / 100.0;
                // Rounded to kopecks with halves away from zero: 1234.56 at 5 percent is 61.728
                // and gives 61.73. A non-positive percent gives 0.
                result = Math.Round(result, 2, MidpointRounding.AwayFromZero);
            }
            return result;
        }

        public static decimal GetFloatPercentSumm(this decimal value, decimal percent)
        {
            decimal result = 0;
            if (percent > 0)
            {
                result = value * percent / 100.0M;
                // Decimal counterpart of the kopeck rounding above.
                result = Math.Round(result, 2, MidpointRounding.AwayFromZero);
            }
            return result;
        }

        public static double GetPercentSummWithKop(double value, double percent)
        {
            double result = 0;
            if (percent > 0)
            {
                // Same computation as GetFloatPercentSumm, offered as a plain static method rather
                // than an extension.
                result = value * percent / 100.0;
                result = Math.Round(result, 2, MidpointRounding.AwayFromZero);
            }
            return result;
        }

        public static decimal GetPercentSummWithKop(decimal value, decimal percent)
        {
            decimal result = 0;
            if (percent > 0)
            {
                // Same computation as the decimal GetFloatPercentSumm.
                result = value * percent / 100.0M;
                result = Math.Round(result, 2, MidpointRounding.AwayFromZero);
            }
            return result;
        }

        public static double GetPercentSummWithoutRound(double value, double percent)
        {
            double result = 0;
            if (percent > 0)
            {
                // No rounding is applied; a non-positive percent still gives 0.
                result = value * percent / 100.0;
            }
            return result;
        }

        /// <summary>
        /// Возведение в корень любой степени из числа
        /// </summary>
        /// <param name="pow">степень</param>
        /// <param name="val">число</param>
        /// <returns></returns>
        public static double SqrN(int pow, double val)
        {
            // The n-th root is computed as val raised to 1/pow, so pow 3 and val 27 give 3 up to
            // floating-point error. A pow of 0 makes the exponent infinite. A negative val gives
            // NaN whenever 1/pow is not a whole number.
            return Math.Pow(val, 1 / (double)pow);
        }

        /// <summary>
        /// Вычисление сложных процентов
        /// </summary>
        /// <param name="firstSum"></param>
        /// <param name="simplePercent"></param>
        /// <param name="countPeriods"></param>
        /// <returns></returns>
        public static double CompoundInterest(double firstSum, double simplePercent, int countPeriods)
        {
            // simplePercent is a fraction per period, not a percent: 1000 at 0.05 for 2 periods
            // gives 1102.5.
            return firstSum * Math.Pow((1 + simplePercent), countPeriods);
        }

        /// <summary>
        /// Вычисление простого процента из сложных процентов
        /// </summary>
        /// <param name="firstSum"></param>
        /// <param name="resultSum"></param>
        /// <param name="countPeriods"></param>
        /// <returns></returns>
        public static double CalcSimplePercentFromCompoundInterests(double firstSum, double resultSum, int countPeriods)
        {
            // Inverse of CompoundInterest: 1000 growing to 1102.5 over 2 periods gives the square
            // root of 1.1025 minus 1, that is 0.05. Double division by a zero firstSum does not
            // throw; it gives infinity or NaN.
            return SqrN(countPeriods, (resultSum / firstSum)) - 1;
        }


        public static double GetPercent(int total, int val)
        {
            if (total > 0)
            {
                // The share of val in total, as a percentage rounded to two places with halves
                // away from zero: val 1 of total 3 gives 33.33. A total of zero or below gives 0.
                return Math.Round(((double)(val * 100)) / ((double)total), 2, MidpointRounding.AwayFromZero);
            }
            return 0;
        }

        public static double GetPercent(double total, double val)
        {
            if (total > 0)
            {
                // Same formula for doubles, with the same rule for non-positive totals.
                return Math.Round(((double)(val * 100)) / ((double)total), 2, MidpointRounding.AwayFromZero);
            }
            return 0;
        }

        public static decimal GetPercent(decimal total, decimal val)
        {
            // Unlike the int and double overloads, only a zero total is rejected, so a negative
            // total still produces a percentage.
            if (total != 0)
            {
                return Math.Round(val * 100 / total, 2, MidpointRounding.AwayFromZero);
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Определение принадлежит ли число диапазону
        /// </summary>
        /// <param name="value">значение</param>
        /// <param name="rangeBegin">начало диапазона</param>
        /// <param name="rangeEnd">конец диапазона</param>
        /// <returns></returns>
        public static bool ValueInRange(int value, int rangeBegin, int rangeEnd)
        {
            bool result = false;
            // A bound of zero or less counts as absent. Two positive bounds form an inclusive
            // range, one positive bound is a one-sided limit, and none means every value is in
            // range. Examples: 5 with (0, 10) is true, 15 with (0, 10) is false, and 15 with (0,
            // 0) is true.
            if (rangeBegin > 0 && rangeEnd > 0)
            {
                if (value >= rangeBegin && value <= rangeEnd)
                {
                    result = true;
                }
            }
            else if (rangeEnd > 0)
            {
                if (value <= rangeEnd)
                {
                    result = true;
                }
            }
            else if (rangeBegin > 0)
            {
                if (value >= rangeBegin)
                {
                    result = true;
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Генерация Hex случайного значения
        /// </summary>
        /// <returns></returns>
        public static string GetRandomHexNumber(int digits)
        {
            // Each random byte gives two upper-case hex digits, and an odd count adds one more
            // digit from a value below 16. Example: 5 digits come from 2 bytes plus one extra
            // digit; 0 gives an empty string.
            byte[] buffer = new byte[digits / 2];
            random.NextBytes(buffer);
            string result = String.Concat(buffer.Select(x => x.ToString("X2")).ToArray());
            if (digits % 2 == 0)
                return result;
            return result + random.Next(16).ToString("X");
        }

        #region расширения

        public static string GetPaymentState(this Money.PaymentResultStates status)
        {
            switch (status)
            {
                case Money.PaymentResultStates.Payd: return "Оплачено";
                case Money.PaymentResultStates.NotPayd: return "Не оплачено";
                case Money.PaymentResultStates.NotNeedPay: return "Начисление не требует оплаты";
                case Money.PaymentResultStates.PartPayd: return "Частично оплачено";
                case Money.PaymentResultStates.Over: return "Переплата";
                // States not listed above give an empty string.
                default: return string.Empty;
            }
        }

        #endregion


        #region Old

        /// <summary>
        /// Получение строки без специальных символов для msu
        /// </summary>
        /// <param name="value">Первоначальная строка</param>
        /// <returns>Строка без разрешенных специальных символов</returns>
        public static string GetStringWithoutSpecialCharacters(string value)
        {
            string resultValue = string.Empty;
            if (!string.IsNullOrEmpty(value))
            {
                // Keeps letters, digits, symbol-category characters such as + and $, whitespace
                // and separators, plus the hyphen, which is punctuation and so needs its own test.
                // Other punctuation such as . , ! and quotes is dropped. Tab and newline are
                // dropped too, because they are control characters even though they count as
                // whitespace. Example: "A.b, c-d!" gives "Ab c-d".
                resultValue = new string(value.Where(
                    x => (char.IsSymbol(x) || char.IsWhiteSpace(x) || char.IsLetterOrDigit(x) || char.IsSeparator(x) || x == '-')
                    && !char.IsControl(x)).ToArray());
            }
            return resultValue;
        }

        /// <summary>
        /// Генерация номера телефона
        /// </summary>
        /// <param name="localCountryCode">Код страны</param>
        /// <returns></returns>
        public static string GeneratePhoneNumber(string localCountryCode = "7")
        {
            var countryCode = "7";
            // Any code other than "7" has '+' and spaces trimmed from its ends. A code that trims
            // to nothing returns an empty string.
            if (localCountryCode != "7")
            {
                countryCode = localCountryCode.Trim(new char[] { '+', ' ' });
            }
            if (string.IsNullOrEmpty(countryCode))
            {
                return string.Empty;
            }
            // Random.Next excludes its upper bound, so the ten digits after the code are 920 to
            // 938, then 100 to 998, then two pairs from 10 to 98.
            var rnd = new Random();
            var p1 = rnd.Next(920, 939);
            var p2 = rnd.Next(100, 999);
            var p3 = rnd.Next(10, 99);
            var p4 = rnd.Next(10, 99);
            return countryCode + p1.ToString() + p2.ToString() + p3.ToString() + p4.ToString();
        }

        /// <summary>
        /// Преобразование Dictionary в строку, где пара ключ-значение преобразуется в "key! value", пары разделяются ";"
        /// </summary>
        /// <param name="dictValues"></param>
        /// <returns></returns>
        public static string GetStringFromDictValuesSystem(Dictionary<string, string> dictValues)
        {
            if (dictValues == null || dictValues.Count == 0)
            {
                return string.Empty;
            }
            // Each pair becomes the key, "!", a space and the value, and pairs are joined by ";".
            // Example: {a: 1, b: 2} gives "a! 1;b! 2", in the dictionary's enumeration order.
            IEnumerable<string> values = dictValues.Select(x => x.Key + "! " + x.Value);
            return string.Join(";", values);
        }

        /// <summary>
        /// Получение Dictionary из строки, где пары разделены ";", а ключ и значение разделены "!"
        /// </summary>
        /// <param name="dictValuesString">Строка для преобразования</param>
        /// <returns></returns>
        public static Dictionary<string, string> GetDictValuesFromString(string dictValuesString)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (String.IsNullOrEmpty(dictValuesString))
            {
                return result;
            }
            string[] keyValues = dictValuesString.Split(';');
            foreach (string item in keyValues)
            {
                // Pieces without exactly one "!" are skipped. Nothing is trimmed, so "a! 1" yields
                // key "a" with value " 1". A repeated key makes Dictionary.Add throw
                // ArgumentException.
                string[] splitedKeyValue = item.Split('!');
                if (splitedKeyValue.Length == 2)
                {
                    result.Add(splitedKeyValue[0], splitedKeyValue[1]);
                }
            }
            return result;
        }


        /// <summary>
        /// Time zone
        /// </summary>
        /// <param name="utc"></param>
        /// <param name="returnIfUtcNull"></param>
        /// <returns></returns>
        public static string FormatNowWithUtcOffset(int? utc, string returnIfUtcNull = "")
        {
            if (utc == null)
            {
                return returnIfUtcNull;
            }
            // The offset in hours is added to the current UTC time, and the result is shown as
            // hours and minutes.
            return DateTime.UtcNow.AddHours((int)utc).ToString("HH:mm");
        }

        /// <summary>
        /// Time zone
        /// </summary>
        /// <param name="utc"></param>
        /// <param name="returnIfUtcNull"></param>
        /// <returns></returns>
        public static string FormatNowWithUtcOffset(this long utc, string returnIfUtcNull = "")
        {
            // -100 is the no-zone marker for this overload, playing the role that null plays in
            // the int? overload.
            if (utc == -100)
            {
                return returnIfUtcNull;
            }
            return DateTime.UtcNow.AddHours(utc).ToString("HH:mm");
        }

        /// <summary>
        /// Time zone
        /// </summary>
        /// <param name="utc"></param>
        /// <returns></returns>
        public static int CurrentHourOfTimeZone(long utc = -100)
        {
            if (utc == -100)
            {
                // Without a zone, the -100 marker itself is returned. Otherwise the result is the
                // hour of the current UTC time shifted by utc hours.
                return -100;
            }
            int result = DateTime.UtcNow.AddHours(utc).Hour;
            if (result < 0)
            {
                result = result + 24;
            }
            if (result >= 24)
            {
                result = result - 24;
            }
            return result;
        }

        /// <summary>
        /// Возвращает строку из коллекции, разделенную переданным разделителем
        /// </summary>
        /// <param name="collection">Коллекция с элементами для join</param>
        /// <param name="separator">Разделитель</param>
        /// <param name="boundarySeparator">Нужно ли разделителем окружить строку с обоих краев</param>
        /// <returns></returns>
        public static string JoinSeparator<T>(this IEnumerable<T> collection, string separator = ",", bool boundarySeparator = false)
        {
            string result = "";
            if (collection == null)
            {
                // A null collection gives null rather than an empty string.
                return null;
            }
            // Elements are joined through their ToString. With boundarySeparator the text is
            // wrapped, so [1, 2] with "," gives ",1,2,". An empty join result is never wrapped.
            result = String.Join(separator, collection);
            if (!string.IsNullOrEmpty(result))
            {
                if (boundarySeparator)
                {
                    result = separator + result + separator;
                }
            }
            return result;
        }

        #endregion
    }
}
