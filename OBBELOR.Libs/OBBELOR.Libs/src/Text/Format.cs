using System;
using System.Globalization;
using System.Text;

namespace OBBELOR.Libs.Text
{
    /// <summary>Number layouts for screens and printed documents.</summary>
    public static class Format
    {
        /// <summary>
        /// number with leading zeros up to length digits (5 and 4 give "00005"); a longer number is
        /// left whole.
        /// </summary>
        public static string AppendZeroToNumber(long number, int length = 6)
        {
            var text = Math.Abs(number).ToString(CultureInfo.InvariantCulture).PadLeft(length, '0');
            return number < 0 ? "-" + text : text;
        }

        /// <summary>
        /// A number with its whole part in groups of three digits joined by separator and, when it
        /// has kopecks, a comma and two digits: 1234567.5 with " " gives "1 234 567,50". val may be
        /// any number or a string holding one (with a point or a comma); anything else gives its
        /// text as it is, and null an empty string.
        /// </summary>
        public static string FormatNumber(object val, string separator)
        {
            if (val == null)
                return "";
            decimal number;
            if (!TryGetDecimal(val, out number))
                return val.ToString();

            var negative = number < 0;
            number = Math.Round(Math.Abs(number), 2, MidpointRounding.AwayFromZero);
            var whole = decimal.Truncate(number);
            var kopecks = (int)((number - whole) * 100);

            var digits = whole.ToString(CultureInfo.InvariantCulture);
            var result = new StringBuilder();
            for (var i = 0; i < digits.Length; i++)
            {
                if (i > 0 && (digits.Length - i) % 3 == 0)
                    result.Append(separator);
                result.Append(digits[i]);
            }
            if (kopecks != 0)
                result.Append(',').Append(kopecks.ToString("00", CultureInfo.InvariantCulture));
            if (negative && (whole != 0 || kopecks != 0))
                result.Insert(0, '-');
            return result.ToString();
        }

        private static bool TryGetDecimal(object val, out decimal number)
        {
            number = 0;
            try
            {
                switch (val)
                {
                    case string text:
                        return decimal.TryParse(text.Replace(" ", "").Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out number);
                    case double d:
                        if (double.IsNaN(d) || double.IsInfinity(d)) return false;
                        number = (decimal)d;
                        return true;
                    case float f:
                        if (float.IsNaN(f) || float.IsInfinity(f)) return false;
                        number = (decimal)f;
                        return true;
                    case IConvertible convertible when val is decimal || val is int || val is long || val is short || val is byte || val is uint || val is ulong || val is ushort || val is sbyte:
                        number = convertible.ToDecimal(CultureInfo.InvariantCulture);
                        return true;
                    default:
                        return false;
                }
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
