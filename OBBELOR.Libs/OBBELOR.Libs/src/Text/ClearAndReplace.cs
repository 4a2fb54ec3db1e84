using System;
using System.Text;
using System.Text.RegularExpressions;

namespace OBBELOR.Libs.Text
{
    /// <summary>Cleaning of typed-in text: spaces, signs, digits, length.</summary>
    public static class ClearAndReplace
    {
        /// <summary>Runs of white space become one space, and the ends are trimmed.</summary>
        public static string ReSpace(string text)
        {
            if (String.IsNullOrEmpty(text))
                return text ?? "";
            return Regex.Replace(text, @"\s+", " ").Trim();
        }

        /// <summary>Only the digits of text ("+7 (912) 345-67-89" gives "79123456789").</summary>
        public static string ClearNumericString(string text)
        {
            if (String.IsNullOrEmpty(text))
                return "";
            var result = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (c >= '0' && c <= '9')
                    result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Every sign that is neither a letter, a digit nor white space becomes a space
        /// ("(912) 345-67" gives " 912  345 67").
        /// </summary>
        public static string ReplaceSigns(string text)
        {
            if (String.IsNullOrEmpty(text))
                return text ?? "";
            var result = new StringBuilder(text.Length);
            foreach (var c in text)
                result.Append(Char.IsLetterOrDigit(c) || Char.IsWhiteSpace(c) ? c : ' ');
            return result.ToString();
        }

        /// <summary>text cut to at most maxLength characters; null stays null.</summary>
        public static string TrimString(string text, int maxLength)
        {
            if (text == null || text.Length <= maxLength)
                return text;
            return text.Substring(0, maxLength);
        }
    }
}
