using System.Collections.Generic;
using System.Linq;

namespace RennoLio
{
    /// <summary>
    /// Upper-casing of the field blocks of the credit-bureau export (field title to value).
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// A copy of the block with every value upper-cased, in the same key order.
        /// </summary>
        public static Dictionary<string, string> ToUpper(this Dictionary<string, string> values)
        {
            return values.ToDictionary(x => x.Key, x => x.Value?.ToUpper());
        }

        /// <summary>
        /// A copy of the block with the value under key upper-cased and the others as they are.
        /// </summary>
        public static Dictionary<string, string> ToUpperByKey(this Dictionary<string, string> values, string key)
        {
            return values.ToDictionary(x => x.Key, x => x.Key == key ? x.Value?.ToUpper() : x.Value);
        }
    }
}
