/*
 * Transliterates Russian text to Latin characters by mapping each input character through a fixed
 * table built in the constructor and dropping any character the table does not contain.
 */
using System.Collections.Generic;
using System.Text;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Translitirization of string. From Rus to Eng
    /// </summary>
    public class TranslitRus : ITranslit
    {
        /// <summary>
        /// Maps one source character to its replacement, which may be empty or several letters
        /// long.
        /// </summary>
        Dictionary<char, string> _translit = new Dictionary<char, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TranslitRus"/> class.
        /// </summary>
        public TranslitRus()
        {
            // Every lower-case Russian letter has an entry; the hard and soft signs map to empty
            // strings and disappear from the output.
            _translit.Add('ё', "yo");
            _translit.Add('й', "j");
            _translit.Add('ц', "c");
            _translit.Add('у', "u");
            _translit.Add('к', "k");
            _translit.Add('е', "e");
            _translit.Add('н', "n");
            _translit.Add('г', "g");
            _translit.Add('ш', "sh");
            _translit.Add('щ', "sch");
            _translit.Add('з', "z");
            _translit.Add('х', "h");
            _translit.Add('ъ', "");
            _translit.Add('ф', "f");
            _translit.Add('ы', "y");
            _translit.Add('в', "v");
            _translit.Add('а', "a");
            _translit.Add('п', "p");
            _translit.Add('р', "r");
            _translit.Add('о', "o");
            _translit.Add('л', "l");
            _translit.Add('д', "d");
            _translit.Add('ж', "zh");
            _translit.Add('э', "e");
            _translit.Add('я', "ya");
            _translit.Add('ч', "ch");
            _translit.Add('с', "s");
            _translit.Add('м', "m");
            _translit.Add('и', "i");
            _translit.Add('т', "t");
            _translit.Add('ь', "");
            _translit.Add('б', "b");
            _translit.Add('ю', "yu");

            // Upper-case letters produce fully upper-case output, so Ш gives SH, not Sh.
            _translit.Add('Ё', "YO");
            _translit.Add('Й', "J");
            _translit.Add('Ц', "C");
            _translit.Add('У', "U");
            _translit.Add('К', "K");
            _translit.Add('Е', "E");
            _translit.Add('Н', "N");
            _translit.Add('Г', "G");
            _translit.Add('Ш', "SH");
            _translit.Add('Щ', "SCH");
            _translit.Add('З', "Z");
            _translit.Add('Х', "H");
            _translit.Add('Ъ', "");
            _translit.Add('Ф', "F");
            _translit.Add('Ы', "Y");
            _translit.Add('В', "V");
            _translit.Add('А', "A");
            _translit.Add('П', "P");
            _translit.Add('Р', "R");
            _translit.Add('О', "O");
            _translit.Add('Л', "L");
            _translit.Add('Д', "D");
            _translit.Add('Ж', "ZH");
            _translit.Add('Э', "E");
            _translit.Add('Я', "YA");
            _translit.Add('Ч', "CH");
            _translit.Add('С', "S");
            _translit.Add('М', "M");
            _translit.Add('И', "I");
            _translit.Add('Т', "T");
            _translit.Add('Ь', "");
            _translit.Add('Б', "B");
            _translit.Add('Ю', "YU");

            // A space becomes an underscore, a hyphen is kept, and the other listed punctuation is
            // removed.
            _translit.Add('.', "");
            _translit.Add('-', "-");
            _translit.Add(' ', "_");
            _translit.Add(',', "");
            _translit.Add('=', "");
            _translit.Add('+', "");
            _translit.Add('?', "");

            // ASCII digits 0-9 (codes 48-57) and Latin letters A-Z (65-90) and a-z (97-122) pass
            // through unchanged.
            for (int i = 48; i <= 57; i++)
                _translit.Add((char)i, ((char)i).ToString());
            for (int i = 65; i <= 90; i++)
                _translit.Add((char)i, ((char)i).ToString());
            for (int i = 97; i <= 122; i++)
                _translit.Add((char)i, ((char)i).ToString());
        }

        /// <summary>
        /// Translates the specified val.
        /// </summary>
        /// <param name="val">The val.</param>
        /// <returns></returns>
        public string Translate(string val)
        {
            StringBuilder sb = new StringBuilder();
            // Example: Привет мир becomes Privet_mir; characters without an entry, such as '!' or
            // accented letters, are dropped.
            foreach (char c in val)
                if (_translit.ContainsKey(c))
                    sb.Append(_translit[c]);

            return sb.ToString();
        }
    }
}
