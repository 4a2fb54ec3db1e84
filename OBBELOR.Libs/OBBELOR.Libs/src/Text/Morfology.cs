using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace OBBELOR.Libs.Text
{
    /// <summary>
    /// Russian words for numbers as printed documents write them ("сто двадцать одна тысяча
    /// триста"), plural forms of a word after a number, endings and transliteration.
    /// </summary>
    public static class Morfology
    {
        private static readonly string[] UnitsMale = { "", "один", "два", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
        private static readonly string[] UnitsFemale = { "", "одна", "две", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
        private static readonly string[] Teens = { "десять", "одиннадцать", "двенадцать", "тринадцать", "четырнадцать", "пятнадцать", "шестнадцать", "семнадцать", "восемнадцать", "девятнадцать" };
        private static readonly string[] Tens = { "", "", "двадцать", "тридцать", "сорок", "пятьдесят", "шестьдесят", "семьдесят", "восемьдесят", "девяносто" };
        private static readonly string[] Hundreds = { "", "сто", "двести", "триста", "четыреста", "пятьсот", "шестьсот", "семьсот", "восемьсот", "девятьсот" };

        // Groups of three digits above the units: feminine flag and the three word forms.
        private static readonly Tuple<bool, string, string, string>[] Groups =
        {
            Tuple.Create(true, "тысяча", "тысячи", "тысяч"),
            Tuple.Create(false, "миллион", "миллиона", "миллионов"),
            Tuple.Create(false, "миллиард", "миллиарда", "миллиардов"),
            Tuple.Create(false, "триллион", "триллиона", "триллионов"),
            Tuple.Create(false, "квадриллион", "квадриллиона", "квадриллионов"),
            Tuple.Create(false, "квинтиллион", "квинтиллиона", "квинтиллионов")
        };

        private static readonly string[][] FractionNames =
        {
            new[] { "десятая", "десятых" },
            new[] { "сотая", "сотых" },
            new[] { "тысячная", "тысячных" }
        };

        /// <summary>A whole number in words, masculine ("один", "два"); 0 gives "ноль".</summary>
        public static string ConvertNumericToText(long value, bool withFraction = false)
        {
            return ConvertNumericToText((decimal)value, withFraction);
        }

        /// <summary>
        /// A number in words. Without withFraction only its whole part is written. With it, a
        /// fractional part (up to thousandths) is written the way documents write rates and
        /// sums: 0.5 gives "ноль целых пять десятых", 1.25 "одна целая двадцать пять сотых".
        /// </summary>
        public static string ConvertNumericToText(double value, bool withFraction = false)
        {
            return ConvertNumericToText((decimal)Math.Round(value, 3), withFraction);
        }

        public static string ConvertNumericToText(decimal value, bool withFraction = false)
        {
            var negative = value < 0;
            value = Math.Abs(value);
            var whole = decimal.Truncate(value);
            var fractionDigits = "";
            if (withFraction)
            {
                fractionDigits = Math.Round(value - whole, 3).ToString("0.###", CultureInfo.InvariantCulture);
                fractionDigits = fractionDigits.Length > 2 ? fractionDigits.Substring(2) : "";
                if (fractionDigits == "" && Math.Round(value - whole, 3) == 1)
                    whole += 1;
            }

            var result = new StringBuilder();
            if (negative && (whole != 0 || fractionDigits != ""))
                result.Append("минус ");
            if (fractionDigits == "")
            {
                result.Append(WholeToText((long)whole, false));
            }
            else
            {
                var fraction = long.Parse(fractionDigits);
                result.Append(WholeToText((long)whole, true));
                result.Append(' ').Append(GetForm((long)whole, "целая", "целых", "целых"));
                result.Append(' ').Append(WholeToText(fraction, true));
                var names = FractionNames[fractionDigits.Length - 1];
                result.Append(' ').Append(GetForm(fraction, names[0], names[1], names[1]));
            }
            return result.ToString();
        }

        /// <summary>
        /// The word after a number: root plus the ending for 1 (and 21, 31...), for 2-4 (22-24...)
        /// or for 5-20 and 0. For example ("рубл", "ь", "я", "ей", 3) gives "рубля".
        /// </summary>
        public static string GetNumericWordForm(string root, string endingOne, string endingTwo, string endingFive, long number)
        {
            return (root ?? "") + GetForm(number, endingOne, endingTwo, endingFive);
        }

        /// <summary>
        /// Endings of Russian adjectives and nouns, longest first, so the first one a word ends with
        /// is the whole ending ("российская" gives "ская" before "ая").
        /// </summary>
        public static List<string> GetRussianEndingList()
        {
            return new List<string>
            {
                "ская", "ский", "ское", "ские", "ской", "скую", "ского", "скому", "ских",
                "ого", "его", "ому", "ему", "ыми", "ими", "ами", "ями",
                "ая", "яя", "ое", "ее", "ые", "ие", "ый", "ий", "ой", "ей", "ую", "юю", "ия", "ья", "ов", "ев", "ам", "ям", "ах", "ях", "ом", "ем",
                "а", "я", "о", "е", "ы", "и", "у", "ю", "ь", "й"
            };
        }

        private static readonly Dictionary<char, string> TranslitTable = new Dictionary<char, string>
        {
            { 'а', "a" }, { 'б', "b" }, { 'в', "v" }, { 'г', "g" }, { 'д', "d" }, { 'е', "e" }, { 'ё', "e" },
            { 'ж', "zh" }, { 'з', "z" }, { 'и', "i" }, { 'й', "i" }, { 'к', "k" }, { 'л', "l" }, { 'м', "m" },
            { 'н', "n" }, { 'о', "o" }, { 'п', "p" }, { 'р', "r" }, { 'с', "s" }, { 'т', "t" }, { 'у', "u" },
            { 'ф', "f" }, { 'х', "kh" }, { 'ц', "ts" }, { 'ч', "ch" }, { 'ш', "sh" }, { 'щ', "shch" },
            { 'ъ', "ie" }, { 'ы', "y" }, { 'ь', "" }, { 'э', "e" }, { 'ю', "iu" }, { 'я', "ia" }
        };

        /// <summary>
        /// Cyrillic written in Latin letters as in a passport ("Щукин Юрий" gives "Shchukin
        /// Iurii"); other characters stay as they are, and a capital stays capital.
        /// </summary>
        public static string Translit(string text)
        {
            if (String.IsNullOrEmpty(text))
                return text;
            var result = new StringBuilder(text.Length * 2);
            foreach (var c in text)
            {
                var lower = Char.ToLowerInvariant(c);
                string latin;
                if (!TranslitTable.TryGetValue(lower, out latin))
                {
                    result.Append(c);
                    continue;
                }
                if (c != lower && latin.Length > 0)
                    latin = Char.ToUpperInvariant(latin[0]) + latin.Substring(1);
                result.Append(latin);
            }
            return result.ToString();
        }

        private static string GetForm(long number, string one, string two, string five)
        {
            number = Math.Abs(number) % 100;
            if (number >= 11 && number <= 19)
                return five;
            switch (number % 10)
            {
                case 1: return one;
                case 2:
                case 3:
                case 4: return two;
                default: return five;
            }
        }

        private static string WholeToText(long value, bool female)
        {
            if (value == 0)
                return "ноль";
            var words = new List<string>();
            // Units first, then each higher group of three digits, put in front.
            words.Add(TripleToText((int)(value % 1000), female));
            value /= 1000;
            for (var i = 0; value > 0; i++, value /= 1000)
            {
                var triple = (int)(value % 1000);
                if (triple == 0)
                    continue;
                var group = Groups[i];
                words.Insert(0, TripleToText(triple, group.Item1) + " " + GetForm(triple, group.Item2, group.Item3, group.Item4));
            }
            return String.Join(" ", words.FindAll(w => w.Length > 0));
        }

        private static string TripleToText(int value, bool female)
        {
            var words = new List<string>();
            if (value / 100 > 0)
                words.Add(Hundreds[value / 100]);
            var rest = value % 100;
            if (rest >= 10 && rest <= 19)
            {
                words.Add(Teens[rest - 10]);
            }
            else
            {
                if (rest / 10 > 0)
                    words.Add(Tens[rest / 10]);
                if (rest % 10 > 0)
                    words.Add((female ? UnitsFemale : UnitsMale)[rest % 10]);
            }
            return String.Join(" ", words);
        }
    }
}
