/*
 * Holds a catalog filter as a property whose value is a Query. Parce turns filter text into that
 * value in three passes: CheckQuotes tests that parentheses balance, ClearLang normalises the
 * text, and GetConditions builds a tree of search conditions. GetConditions runs a small state
 * machine over tokens that EatChunk cuts off the front of the string it shares by reference.
 * GetLang and GetCatId read the stored Query back. CurrentLink is a separate serializable holder
 * of three strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Описывает свойство фильтра каталога
    /// </summary>
    [Serializable]
    [ClassMap("Properties_{CatalogId}")]
    public class FilterProperty : ObjectProperty<Query>
    {
        #region Инициализация

        /// <summary>
        /// Each of these four constructors runs the matching base constructor and then calls Init
        /// with the same arguments. The full-field constructor below does not call Init.
        /// </summary>
        public FilterProperty()
            : base()
        {
            Init("''", PropertyType.FilterProperty);
        }

        public FilterProperty(ContentLanguage currentLanguage)
            : base(currentLanguage)
        {
            Init("''", PropertyType.FilterProperty);
        }

        public FilterProperty(ContentLanguage currentLanguage, long catalogId)
            : base(currentLanguage, catalogId)
        {
            Init("''", PropertyType.FilterProperty);
        }

        public FilterProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("''", PropertyType.FilterProperty);
        }


        #endregion

        /// <summary>
        /// Passes every value straight to the base constructor and does not call Init. Clone uses
        /// this constructor to rebuild an instance from its stored fields.
        /// </summary>
        public FilterProperty(
            long id,
            string title,
            string description,
            string metaTitle,
            string metaDescription,
            string metaKeywords,
            DateTime creationDate,
            ContentLanguage currentLanguage,
            User lastChangeAuthor,
            long lastChangeAuthorId,
            DateTime lastModification,
            User owner,
            long ownerId,
            long sortIndex,
            EntityMetaStatus metaStatus,
            long catalogId,
            long groupId,
            PropertyType ptype,
            object value,
            PropertiesGroup group,
            bool isGlobal,
            bool isLigual,
            bool isMain,
            bool isGroup,
            long holderId,
            string additionalInfo,
            string defaultValue,
            string alias,
            bool isRequired,
            bool isUnique,
            bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {

        }


        #region ICloneable Members

        /// <summary>
        /// Создает копию данного свойства.
        /// </summary>
        /// <returns>Возвращает FilterProperty - копию этого свойства.</returns>
        public override object Clone()
        {
            // The five text fields are cloned as strings. The author, owner and group objects are
            // passed as null while their ids are kept, so the copy refers to them by id only. The
            // Query value and all other fields are passed as they are.
            return new FilterProperty(_ID,
            (string)_title.Clone(),
            (string)_description.Clone(),
            (string)_metaTitle.Clone(),
            (string)_metaDescription.Clone(),
            (string)_metaKeywords.Clone(),
            _creationDate,
            _currentLanguage,
            null,
            _lastChangeAuthorId,
            _lastModification,
            null,
            _ownerId,
            _sortIndex,
            _metaStatus,
            _catalogId,
            _propertiesGroupId,
            _ptype,
            _value,
            null,
            _isGlobal,
            _isLingual,
            _isMain,
            _isGroup,
            _holderId,
            _additionalInfo,
            _systemDefaultValue,
            _alias,
            _isRequired,
            _isUnique,
            _isSystem);
        }

        #endregion

        /// <summary>
        /// Получает код запроса в фильтре
        /// </summary>
        /// <returns>Код запроса</returns>
        public string GetLang()
        {
            // With no parsed query, an empty string is returned instead of the filter text.
            if (this.TypedValue != null)
            {
                // This is the text given to Parce before ClearLang ran, so it keeps the user's
                // spacing and case.
                return this.TypedValue.GetFilterManager().CodeString;
            }

            return "";
        }

        /// <summary>
        /// Получает Id каталога, в котором определен фильтр
        /// </summary>
        /// <returns>Идентификатор каталога</returns>
        public long GetCatId()
        {
            // Returns -1 when no query has been set, for example after Parce received an empty
            // string.
            if (this.TypedValue != null)
            {
                return this.TypedValue.CatalogID;
            }

            return -1;
        }

        /// <summary>
        /// Разбор запроса из строки и установка в фильтр
        /// </summary>
        /// <param name="lang">Запрос</param>
        /// <param name="language">Язык</param>
        /// <param name="catalogId">Идентификатор каталога</param>
        public void Parce(string lang, ContentLanguage language, long catalogId)
        {
            // When lang is null or empty, q stays null, so the property's value is cleared.
            Query q = null;
            if (!string.IsNullOrEmpty(lang))
            {
                q = new Query(language, catalogId);
                try
                {
                    // Rejects text whose parentheses outside single-quoted strings do not net to
                    // zero.
                    if (!CheckQuotes(lang))
                    {
                        throw new Exception();
                    }

                    // Later steps work on the normalised copy. The original text is kept only for
                    // CodeString.
                    string l = ClearLang(lang);

                    // The cleaned string goes by ref because the parser consumes it as it reads.
                    q.GetFilterManager().Conditions = GetConditions(ref l, catalogId);

                    q.GetFilterManager().CodeString = lang;
                }
                catch
                {
                    // Any failure inside the try is replaced by one generic exception with a fixed
                    // message. This covers the bare throws in the lexer and parser, Enum.Parse
                    // errors and a string with no closing quote. Because the exception is thrown
                    // before the assignment below, TypedValue keeps its previous value when
                    // parsing fails.
                    throw new Exception("Ошибка разбора запроса");
                }
            }

            // Only reached on success or on empty input.
            this.TypedValue = q;
        }

        //Виды лексем
        private enum ChunkType { none, LogOp, Pred, Field, StrConst, IntConst, DoubleConst, QuoteOp, QuoteCl }

        //Массив логических операторов
        private static List<string> LogOps = new List<string>(new string[] { "andnot", "ornot", "and", "or" });

        //Массив предикатов
        private static List<string> Predicates = new List<string>(new string[] { "<=", ">=", "<>", ">", "<", "=", "like", "in" });

        //Массив стандартных полей
        private static List<string> Fields = new List<string>(Enum.GetNames(typeof(DbItemField)));

        /// <summary>
        /// Получение условий поиска из запроса
        /// </summary>
        /// <param name="lang">Запрос</param>
        /// <param name="catalogId">Текущий каталог</param>
        /// <returns>Список условия поиска</returns>
        private static List<SearchCondition> GetConditions(ref string lang, long catalogId)
        {
            // Parser state: 0 expects an operand or "(", 1 a predicate, 2 a value, and 3 a logical
            // operator or ")". A finished condition moves the parser to 3, and a logical operator
            // moves it back to 0.
            int s = 0;
            List<SearchCondition> result = new List<SearchCondition>();

            // The logical operator is stored on the condition that follows it. The first condition
            // therefore gets AND, and each operator applies to the next condition added.
            LogicOperators lop = LogicOperators.AND;
            SearchField f = null;
            SearchSign sgn = SearchSign.Equal;
            object val = null;


            while (lang.Length > 0)
            {
                // In state 0 the operand may be a standard field name, a numeric field id, or a
                // quoted alias resolved against catalogId.
                ChunkType ct;

                string chunk = EatChunk(ref lang, out ct);

                switch (s)
                {
                    case 0:
                        switch (ct)
                        {
                            case ChunkType.Field:
                                f = new SearchField((DbItemField)Enum.Parse(typeof(DbItemField), chunk));
                                s = 1;
                                break;

                            case ChunkType.IntConst:
                                f = new SearchField(Int64.Parse(chunk));
                                s = 1;
                                break;

                            case ChunkType.StrConst:
                                f = new SearchField(chunk, catalogId);
                                s = 1;
                                break;

                            case ChunkType.QuoteOp:
                                // On "(" the parser calls itself on the same shared string, and
                                // the call returns at the matching ")". The result becomes one
                                // condition with an empty name and these sub-conditions, under the
                                // current logical operator.
                                List<SearchCondition> lst = GetConditions(ref lang, catalogId);
                                SearchCondition cnd = new SearchCondition("");
                                cnd.LogicOperator = lop;
                                cnd.SubConditions = lst;
                                result.Add(cnd);
                                s = 3;
                                break;

                            default:
                                throw new Exception();
                        }
                        break;

                    case 1:
                        // The token is compared with the lower-cased text that FilterManager gives
                        // for each SearchSign. If no text matches, sgn keeps its previous value,
                        // which starts as Equal.
                        if (ct == ChunkType.Pred)
                        {
                            foreach (string pr in Enum.GetNames(typeof(SearchSign)))
                            {
                                SearchSign sign = (SearchSign)Enum.Parse(typeof(SearchSign), pr);
                                if (FilterManager.GetSearchSignString(sign).ToLower() == chunk)
                                {
                                    sgn = sign;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            throw new Exception();
                        }
                        s = 2;
                        break;

                    case 2:
                        switch (ct)
                        {
                            case ChunkType.IntConst:
                                val = Int64.Parse(chunk);
                                break;

                            case ChunkType.DoubleConst:
                                val = Double.Parse(chunk);
                                break;

                            case ChunkType.StrConst:
                                val = chunk;
                                break;

                            // A "(" after a predicate, as in an "in" list, is not parsed. The text
                            // up to the next ")" becomes a string value, so "in(1,2,3)" yields
                            // "1,2,3". This text has already lost its spaces and been lower-cased
                            // outside quotes.
                            case ChunkType.QuoteOp:
                                int q = lang.IndexOf(')');
                                string t = lang.Substring(0, q);
                                lang = lang.Remove(0, q + 1);
                                val = t;
                                break;

                            default:
                                throw new Exception();
                        }
                        // Example: "5 >= 10 AND 'Price' < 3" becomes "5>=10and'Price'<3". This
                        // gives two conditions: field id 5 >= 10 with AND, then alias Price < 3
                        // with AND, the operator set by the "and" token.
                        result.Add(new SearchCondition(f, sgn, lop, val));
                        s = 3;
                        break;

                    case 3:
                        switch (ct)
                        {
                            case ChunkType.LogOp:
                                // Lower-case tokens such as "ornot" are upper-cased to match
                                // LogicOperators member names.
                                lop = (LogicOperators)Enum.Parse(typeof(LogicOperators), chunk.ToUpper());
                                break;

                            // ")" ends a nested call and hands its conditions back to the caller's
                            // "(" branch. At top level, in any other state, or after an operand, a
                            // ")" goes to the default branch and throws.
                            case ChunkType.QuoteCl:
                                return result;

                            default:
                                throw new Exception();
                        }
                        s = 0;
                        break;
                }
            }
            // Reached when the text runs out. A trailing field or predicate without a value adds
            // no condition.
            return result;
        }

        /// <summary>
        /// Проверка скобочной структуры запроса
        /// </summary>
        /// <param name="lang">Запрос</param>
        /// <returns>true - структура верна</returns>
        private static bool CheckQuotes(string lang)
        {
            // s is 1 while inside a single-quoted string, and b is the net count of "(" minus ")"
            // outside quotes. Example: "('a)')" ignores the quoted ")" and ends with b == 0. Only
            // the final count is checked, so ")(" also passes here; the parser rejects it later.
            int s = 0;
            int b = 0;
            foreach (char ch in lang)
            {
                if (s == 0)
                {
                    if (ch == '\'')
                    {
                        s = 1;
                    }
                    if (ch == '(')
                    {
                        b = b + 1;
                    }
                    if (ch == ')')
                    {
                        b = b - 1;
                    }
                }
                else
                {
                    if (ch == '\'')
                    {
                        s = 0;
                    }
                }
            }
            return (b == 0);
        }

        /// <summary>
        /// Укорачивает запрос (удаляет пробелы, табуляции, заменяет большие буквы на маленькие)
        /// </summary>
        /// <param name="lang">Запрос</param>
        /// <returns></returns>
        private static string ClearLang(string lang)
        {
            // Outside quotes, whitespace and control characters are dropped and letters are
            // lower-cased. Inside quotes, characters are copied as they are. Example: "Id = 'New
            // York'" becomes "id='New York'". Both quote characters are kept, so EatChunk can
            // still find string limits. Removing spaces is why tokens can sit next to each other.
            int s = 0;
            StringBuilder sb = new StringBuilder();
            foreach (char ch in lang)
            {
                char outChar;
                switch (s)
                {
                    case 0:
                        if (Char.IsControl(ch) || Char.IsWhiteSpace(ch))
                        {
                            continue;
                        }
                        if (ch == '\'')
                        {
                            s = 1;
                        }
                        outChar = Char.ToLower(ch);
                        break;
                    case 1:
                        if (ch == '\'')
                        {
                            s = 0;
                        }
                        outChar = ch;
                        break;
                    default:
                        throw new Exception();
                }
                sb.Append(outChar);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Получить очередную лексему из запроса
        /// </summary>
        /// <param name="lang">Запрос, из которого удаляется подстрока, соответствующая лексеме.</param>
        /// <param name="ct">Тип лексемы</param>
        /// <returns></returns>
        private static string EatChunk(ref string lang, out ChunkType ct)
        {
            ct = ChunkType.none;


            // Checks run in a fixed order: parentheses, quoted string, logical operators,
            // predicates, field names, then numbers. Anything else throws. The caller only calls
            // this while lang is not empty, so lang[0] exists.
            if (lang[0] == '(')
            {
                lang = lang.Remove(0, 1);
                ct = ChunkType.QuoteOp;
                return "(";
            }

            if (lang[0] == ')')
            {
                lang = lang.Remove(0, 1);
                ct = ChunkType.QuoteCl;
                return ")";
            }

            if (lang.StartsWith("'"))
            {
                lang = lang.Remove(0, 1);
                // The returned string has no quotes, and both quotes are removed from lang.
                // Without a closing quote, IndexOf gives -1 and Substring throws.
                int q = lang.IndexOf('\'');
                string r = lang.Substring(0, q);
                lang = lang.Remove(0, q + 1);
                ct = ChunkType.StrConst;
                return r;
            }


            foreach (String op in LogOps)
            {
                if (lang.StartsWith(op))
                {
                    lang = lang.Remove(0, op.Length);
                    ct = ChunkType.LogOp;
                    return op;
                }
            }

            foreach (String op in Predicates)
            {
                if (lang.StartsWith(op))
                {
                    lang = lang.Remove(0, op.Length);
                    ct = ChunkType.Pred;
                    return op;
                }
            }

            foreach (String op in Fields)
            {
                // Fields are matched in lower case because ClearLang lowered the text. The same
                // length is then removed from the front of lang.
                if (lang.StartsWith(op.ToLower()))
                {
                    lang = lang.Remove(0, op.Length);
                    ct = ChunkType.Field;
                    return op;
                }
            }

            // Grows the prefix one character at a time while it still parses as Int64 or Double,
            // using the current culture. ct records the last successful kind. Example: "42and"
            // gives "4" then "42" as IntConst, then "42a" fails, so "42" is returned and "and"
            // stays in lang.
            if (Char.IsDigit(lang[0]))
            {
                StringBuilder ch = new StringBuilder();
                StringBuilder ret = new StringBuilder();
                Int64 i = 0;
                double d = 0.0;
                while (true)
                {
                    if (lang.Length == 0)
                    {
                        return ret.ToString();
                    }
                    ch.Append(lang[0]);
                    if (Int64.TryParse(ch.ToString(), out i))
                    {
                        ct = ChunkType.IntConst;
                    }
                    else if (Double.TryParse(ch.ToString(), out d))
                    {
                        ct = ChunkType.DoubleConst;
                    }
                    if (!Int64.TryParse(ch.ToString(), out i) && !Double.TryParse(ch.ToString(), out d))
                    {
                        return ret.ToString();
                    }
                    ret.Append(lang[0]);
                    lang = lang.Remove(0, 1);
                }
            }
            throw new Exception();
        }
    }

    /// <summary>
    /// A plain serializable holder of three strings, each starting as empty. The three-argument
    /// constructor sets them through the properties, so a null argument is stored as null.
    /// </summary>
    [Serializable]
    public class CurrentLink
    {
        private string _value1 = "";
        private string _value2 = "";
        private string _value3 = "";

        public CurrentLink()
        {
        }

        public CurrentLink(string value1, string value2, string value3)
        {
            this.Value1 = value1;
            this.Value2 = value2;
            this.Value3 = value3;
        }

        public string Value1
        {
            get { return _value1; }
            set { _value1 = value; }
        }

        public string Value2
        {
            get { return _value2; }
            set { _value2 = value; }
        }

        public string Value3
        {
            get { return _value3; }
            set { _value3 = value; }
        }
    }
}
