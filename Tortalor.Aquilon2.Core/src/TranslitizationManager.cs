using System;
using System.Collections.Generic;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Performs translitirization of strings
    /// </summary>
    public class TranslitizationManager
    {
        /// <summary>
        /// Keyed by a three-letter language code. Only "rus" is registered by default.
        /// </summary>
        private static Dictionary<string, ITranslit> _langCache;

        /// <summary>
        /// Initializes the <see cref="TranslitizationManager"/> class.
        /// </summary>
        static TranslitizationManager()
        {
            _langCache = new Dictionary<string, ITranslit>();

            RegisterNewTranslitizator("rus", new TranslitRus());
        }

        /// <summary>
        /// Registers the new translitizator.
        /// </summary>
        /// <param name="langName">Name of the lang.</param>
        /// <param name="translitizator">The translitizator.</param>
        public static void RegisterNewTranslitizator(string langName, ITranslit translitizator)
        {
            // Registering a code twice throws ArgumentException.
            _langCache.Add(langName,translitizator);
        }

        /// <summary>
        /// Transliterizes the it.
        /// </summary>
        /// <param name="inNonEngLan">In non eng lan.</param>
        /// <param name="threeLetterLang">The three letter lang.</param>
        /// <returns></returns>
        public static string TransliterizeIt(string inNonEngLan, string threeLetterLang)
        {
            // Calling TrimStart and TrimEnd with an empty array trims whitespace. Throws if the
            // input is null.
            string ret = inNonEngLan.TrimStart(new char[] { }).TrimEnd(new char[] { });

            // The code lookup is case-sensitive, so "RUS" is not found.
            if (_langCache.ContainsKey(threeLetterLang))
            {
                return _langCache[threeLetterLang].Translate(ret);
            }
            else
            {
                // no transliterator registered: string is returned unchanged
                return ret;
            }
        }
    }
}
