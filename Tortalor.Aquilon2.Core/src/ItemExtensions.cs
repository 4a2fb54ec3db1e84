/*
 * Reads an item's property values as string, long, bool, date or double, and writes raw values
 * back, finding the property by numeric id or by alias. Every read finds the property first. It
 * then turns DBNull and the empty string into null, and passes the result to a type-specific
 * converter that returns null instead of throwing when the value cannot be converted. Writes store
 * the object as given, with no conversion, and only when the property exists.
 */
using System;
using System.Globalization;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Typed reads and writes of an item's property values by property id or alias. A property the
    /// item does not have, or a value that is unset (null or empty) or of another kind, reads as null.
    /// </summary>
    public static class ItemExtensions
    {
        /// <summary>
        /// Returns null, rather than throwing, when the item, its property table or the id is
        /// missing, so every getter built on it yields null for such items.
        /// </summary>
        private static Property FindProperty(Item item, long propertyId)
        {
            Property property;
            return item != null && item.Properties != null && item.Properties.TryGetValue(propertyId, out property) ? property : null;
        }

        /// <summary>
        /// The alias null check is needed because a dictionary lookup with a null key throws
        /// ArgumentNullException.
        /// </summary>
        private static Property FindProperty(Item item, string alias)
        {
            Property property;
            return item != null && alias != null && item.AliasProperties != null && item.AliasProperties.TryGetValue(alias, out property) ? property : null;
        }

        /// <summary>
        /// Only DBNull and the empty string count as unset here; a string of spaces passes through
        /// and is left to each converter.
        /// </summary>
        private static object ValueOf(Property property)
        {
            var value = property?.ObjectValue;
            return value is DBNull || (value is string && (string)value == "") ? null : value;
        }

        public static string GetItemPropertyString(this Item item, long propertyId) => ToStringValue(FindProperty(item, propertyId));

        public static string GetItemPropertyString(this Item item, string alias) => ToStringValue(FindProperty(item, alias));

        public static long? GetItemPropertyLong(this Item item, long propertyId) => ToLong(ValueOf(FindProperty(item, propertyId)));

        public static long? GetItemPropertyLong(this Item item, string alias) => ToLong(ValueOf(FindProperty(item, alias)));

        public static bool? GetItemPropertyBool(this Item item, long propertyId) => ToBool(ValueOf(FindProperty(item, propertyId)));

        public static bool? GetItemPropertyBool(this Item item, string alias) => ToBool(ValueOf(FindProperty(item, alias)));

        public static DateTime? GetItemPropertyDate(this Item item, long propertyId) => ToDate(ValueOf(FindProperty(item, propertyId)));

        public static DateTime? GetItemPropertyDate(this Item item, string alias) => ToDate(ValueOf(FindProperty(item, alias)));

        public static double? GetItemPropertyDouble(this Item item, long propertyId) => ToDouble(ValueOf(FindProperty(item, propertyId)));

        public static double? GetItemPropertyDouble(this Item item, string alias) => ToDouble(ValueOf(FindProperty(item, alias)));

        /// <summary>
        /// Sets the value of the item's property (saved with the item's Update); an item without
        /// that property is left as it is.
        /// </summary>
        public static void SetItemProperty(this Item item, long propertyId, object value)
        {
            // The value is stored as given, so writing an empty string or DBNull later reads back
            // as null through ValueOf.
            var property = FindProperty(item, propertyId);
            if (property != null)
                property.ObjectValue = value;
        }

        public static void SetItemProperty(this Item item, string alias, object value)
        {
            var property = FindProperty(item, alias);
            if (property != null)
                property.ObjectValue = value;
        }

        /// <summary>
        /// Checks the normalized object first, then returns the property's own StringValue text, so
        /// a non-string value comes back in that property's text form.
        /// </summary>
        private static string ToStringValue(Property property)
        {
            if (ValueOf(property) == null)
                return null;
            var text = property.StringValue;
            return string.IsNullOrEmpty(text) ? null : text;
        }

        private static long? ToLong(object value)
        {
            if (value == null)
                return null;
            if (value is string)
            {
                long parsed;
                // NumberStyles.Integer allows surrounding white space and a leading sign but no
                // decimal point or group separator: " -42 " gives -42, while "1.5" and "1,000"
                // give null.
                return long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : (long?)null;
            }
            try
            {
                // Non-string values go through Convert, which rounds a fractional double to the
                // nearest integer with halves to even (2.5 gives 2, 3.5 gives 4); an out-of-range
                // or non-convertible value gives null.
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return null;
            }
        }

        private static bool? ToBool(object value)
        {
            if (value == null)
                return null;
            if (value is bool)
                return (bool)value;
            if (value is string)
            {
                // Text is trimmed and lowered, so " TRUE " gives true, while any other word, such
                // as "yes", gives null.
                switch (((string)value).Trim().ToLowerInvariant())
                {
                    case "1":
                    case "true":
                        return true;
                    case "0":
                    case "false":
                        return false;
                    default:
                        return null;
                }
            }
            // Other types count as true when their integer value is non-zero, so 2 gives true and
            // 0.4 gives false because it rounds to 0.
            var number = ToLong(value);
            return number.HasValue ? number.Value != 0 : (bool?)null;
        }

        private static DateTime? ToDate(object value)
        {
            // A null value fails both type tests and falls through to null, and strings are parsed
            // with invariant-culture rules.
            if (value is DateTime)
                return (DateTime)value;
            DateTime parsed;
            return value is string && DateTime.TryParse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed) ? parsed : (DateTime?)null;
        }

        private static double? ToDouble(object value)
        {
            if (value == null)
                return null;
            if (value is string)
            {
                double parsed;
                // Commas become points before parsing, so "1,5" gives 1.5, while text that then
                // holds two points, like "1,000.5", gives null.
                return double.TryParse(((string)value).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out parsed) ? parsed : (double?)null;
            }
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                return null;
            }
        }
    }
}
