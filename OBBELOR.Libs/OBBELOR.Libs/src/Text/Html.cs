using System;
using System.Collections.Generic;

namespace OBBELOR.Libs.Text
{
    /// <summary>Cutting of text found between two markers, as in a page or a raw reply.</summary>
    public static class Html
    {
        /// <summary>
        /// The text between the first leftTag and the rightTag after it ("(", "%", "30 дней (0.3%)"
        /// gives "0.3"); an empty string when either is missing.
        /// </summary>
        public static string GetTagText(string leftTag, string rightTag, string text)
        {
            var all = GetTagsData(leftTag, rightTag, text, 1);
            return all.Count > 0 ? all[0] : "";
        }

        /// <summary>Every text found between leftTag and the next rightTag, in order.</summary>
        public static List<string> GetTagsData(string leftTag, string rightTag, string text)
        {
            return GetTagsData(leftTag, rightTag, text, int.MaxValue);
        }

        private static List<string> GetTagsData(string leftTag, string rightTag, string text, int max)
        {
            var result = new List<string>();
            if (String.IsNullOrEmpty(text) || String.IsNullOrEmpty(leftTag) || String.IsNullOrEmpty(rightTag))
                return result;
            var position = 0;
            while (result.Count < max)
            {
                var start = text.IndexOf(leftTag, position, StringComparison.Ordinal);
                if (start < 0)
                    break;
                start += leftTag.Length;
                var end = text.IndexOf(rightTag, start, StringComparison.Ordinal);
                if (end < 0)
                    break;
                result.Add(text.Substring(start, end - start));
                position = end + rightTag.Length;
            }
            return result;
        }
    }
}
