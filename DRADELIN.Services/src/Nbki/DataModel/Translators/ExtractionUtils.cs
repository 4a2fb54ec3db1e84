/*
 * Turns raw string and flag values into nullable results through extension methods. Text that
 * fails to parse becomes null. A date passes through only when its flag is true. Composite strings
 * join the non-empty parts with a separator, or give null if nothing remains.
 */
using System;
using System.Text;

namespace DRADELIN.Services.Nbki.DataModel.Translators
{
    public static class ExtractionUtils
    {
        public static int? ExtractInt(this string instance)
        {
            if (instance == null) return null;
            int result;
            // TryParse uses the current culture, so input like "12a" or a value beyond the int
            // range gives null instead of throwing.
            if (int.TryParse(instance, out result))
                return result;
            return null;
        }

        public static decimal? ExtractDecimal(this string instance)
        {
            if (instance == null) return null;
            decimal result;
            if (Decimal.TryParse(instance, out result))
                return result;
            return null;
        }

        public static DateTime? ExtractDateTime(this bool? instance, DateTime? dateTime)
        {
            // A flag that is null or false gives null, whatever date is passed.
            if (true == instance) return dateTime;
            return null;
        }

        public static DateTime? ExtractDateTime(this bool instance, DateTime? dateTime)
        {
            return ((bool?)instance).ExtractDateTime(dateTime);
        }

        public static string ExtractCompositeString(this string instance, params string[] items)
        {
            if (instance == null
                || items == null
                || items.Length == 0) return null;

            // The first item goes in without a separator. With separator ", " and items ("", "B",
            // null, "C"), the result is "B, C", because the separator is only added once the
            // builder is non-empty.
            var str = new StringBuilder(items[0] ?? "");
            for (var i = 1; i < items.Length; i++)
            {
                var item = items[i];
                if (!string.IsNullOrEmpty(item))
                {
                    if (str.Length > 0)
                        str.Append(instance);
                    str.Append(item);
                }
            }
            // If every item is empty, the result is null, not "".
            return str.Length > 0 ? str.ToString() : null;
        }
    }
}
