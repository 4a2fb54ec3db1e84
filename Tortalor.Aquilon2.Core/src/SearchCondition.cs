/*
 * Represents one query condition as a tree: a field compared with a value, joined to earlier
 * conditions by a logic operator, with optional nested sub conditions. Constructors build it from
 * a standard field, a property id, an alias, SQL text or the XML form. Serialize writes that XML
 * recursively, and the XmlNode constructor and ReadValue rebuild it, so both must agree on element
 * and attribute names. Clone makes a copy whose table, sub conditions and field value are
 * independent of the original.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// One condition of a query: a field (standard field or property) compared with a value, joined
    /// to the conditions before it by a logic operator. A condition with sub conditions stands for
    /// their bracketed group; one made from plain SQL text (PropertyId Int32.MinValue) is added as
    /// it is.
    /// </summary>
    [Serializable]
    public class SearchCondition
    {
        private long _propertyId;
        private SearchSign _searchSign = SearchSign.Equal;
        private LogicOperators _logicOperator = LogicOperators.AND;
        private object _value;
        private List<SearchCondition> _subConditions = new List<SearchCondition>();
        /// <summary>
        /// Each condition starts with its own table object; the SearchField constructor instead
        /// shares the field's table by reference.
        /// </summary>
        internal SearchTable _searchTable = new SearchTable();

        #region Constructors
        public SearchCondition(DbItemField field, SearchSign searchSign, LogicOperators logicOperator, object value)
            : this((long)field, searchSign, logicOperator, value)
        {
        }

        public SearchCondition(long propertyId, SearchSign searchSign, LogicOperators logicOperator, object value)
        {
            _propertyId = propertyId;
            _searchSign = searchSign;
            _logicOperator = logicOperator;
            _value = value;
        }

        /// <summary>
        /// Condition on the property with the given alias in the catalog.
        /// </summary>
        public SearchCondition(string propertyAlias, long catalogId, SearchSign searchSign, LogicOperators logicOperator, object value)
            : this(new SearchField(propertyAlias, catalogId), searchSign, logicOperator, value)
        {
        }

        public SearchCondition(SearchField field, SearchSign searchSign, LogicOperators logicOperator, object value)
            : this(field.PropertyId, searchSign, logicOperator, value)
        {
            // A field without a table keeps the default table.
            if (field.Table != null)
                _searchTable = field.Table;
        }

        /// <summary>
        /// Condition given as SQL text, added to the query as it is.
        /// </summary>
        public SearchCondition(string sqlCondition)
            : this(Int32.MinValue, SearchSign.Equal, LogicOperators.AND, sqlCondition)
        {
        }

        /// <summary>
        /// Condition read back from the form Serialize writes.
        /// </summary>
        public SearchCondition(XmlNode node, ContentLanguage currentLanguage, long catalogId)
        {
            // The pid, ss and lo attributes must be present and valid, or this throws; the enums
            // are parsed from the names Serialize writes.
            _propertyId = long.Parse(node.Attributes["pid"].Value, CultureInfo.InvariantCulture);
            _searchSign = (SearchSign)Enum.Parse(typeof(SearchSign), node.Attributes["ss"].Value);
            _logicOperator = (LogicOperators)Enum.Parse(typeof(LogicOperators), node.Attributes["lo"].Value);
            // Serialize always writes ta and tc, and an alias written from null reads back as an
            // empty string.
            if (node.Attributes["ta"] != null)
                _searchTable.Alias = node.Attributes["ta"].Value;
            if (node.Attributes["tc"] != null)
                _searchTable.CatalogId = long.Parse(node.Attributes["tc"].Value, CultureInfo.InvariantCulture);
            // Children may come in any order; a missing v element leaves the value null, and each
            // sc child is read recursively as a sub condition.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name == "v")
                    _value = ReadValue(child);
                else if (child.Name == "sc")
                    _subConditions.Add(new SearchCondition(child, currentLanguage, catalogId));
            }
        }
        #endregion

        #region Properties
        public long PropertyId
        {
            get { return _propertyId; }
            set { _propertyId = value; }
        }

        public SearchSign SearchSign
        {
            get { return _searchSign; }
            set { _searchSign = value; }
        }

        public LogicOperators LogicOperator
        {
            get { return _logicOperator; }
            set { _logicOperator = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public List<SearchCondition> SubConditions
        {
            get { return _subConditions; }
            set { _subConditions = value; }
        }

        /// <summary>
        /// The table whose field the condition tests; "maintable" by default.
        /// </summary>
        public SearchTable SearchTable
        {
            get { return _searchTable; }
            set { _searchTable = value; }
        }
        #endregion

        /// <summary>
        /// Value for an In condition on GroupId: the group and all groups below it.
        /// </summary>
        public static string AllSubGroups(long catalogId, long groupId)
        {
            // With catalog 3 and group 10 this gives "select id from GetAllSubGroups_3(10)", a
            // subquery to be used as an In value.
            return string.Format("select id from GetAllSubGroups_{0}({1})", catalogId, groupId);
        }

        #region Serialization
        /// <summary>
        /// Writes the condition as an "sc" element: attributes pid, ss, lo, ta, tc, a "v" element
        /// for the value and an "sc" element for each sub condition.
        /// </summary>
        public void Serialize(ref StringBuilder sb, ContentLanguage currentLanguage, long catalogId)
        {
            // Only the alias needs escaping, since the other attributes are numbers or enum names.
            // The value is written before the nested sub conditions, inside the same element.
            sb.AppendFormat(CultureInfo.InvariantCulture, "<sc pid=\"{0}\" ss=\"{1}\" lo=\"{2}\" ta=\"{3}\" tc=\"{4}\">",
                _propertyId, _searchSign, _logicOperator, Escape(_searchTable.Alias), _searchTable.CatalogId);
            WriteValue(sb, _value);
            if (_subConditions != null)
                foreach (SearchCondition sc in _subConditions)
                    sc.Serialize(ref sb, currentLanguage, catalogId);
            sb.Append("</sc>");
        }

        private static void WriteValue(StringBuilder sb, object value)
        {
            // A null value writes no v element, which the reader turns back into a null value.
            if (value == null) return;
            if (value is SearchField)
            {
                var f = (SearchField)value;
                sb.AppendFormat(CultureInfo.InvariantCulture, "<v t=\"field\" ta=\"{0}\" tc=\"{1}\">{2}</v>",
                    Escape(f.Table.Alias), f.Table.CatalogId, f.PropertyId);
            }
            else if (value is IEnumerable<long>)
            {
                // A List<long> of 1, 2 and 3 writes "1,2,3"; an empty list writes an empty element
                // that reads back as an empty list.
                sb.AppendFormat("<v t=\"longs\">{0}</v>", string.Join(",", value as IEnumerable<long>));
            }
            else if (value is IEnumerable<string> && !(value is string))
            {
                sb.Append("<v t=\"strings\">");
                foreach (string s in (IEnumerable<string>)value)
                    sb.AppendFormat("<i>{0}</i>", Escape(s));
                sb.Append("</v>");
            }
            else
            {
                // Any other value is tagged with its full type name for ReadValue: an int 5 gives
                // <v t="System.Int32">5</v>. A DateTime uses the round-trip "o" format so its Kind
                // survives.
                sb.AppendFormat("<v t=\"{0}\">{1}</v>", value.GetType().FullName,
                    Escape(Convert.ToString(value is DateTime ? ((DateTime)value).ToString("o") : value, CultureInfo.InvariantCulture)));
            }
        }

        private static object ReadValue(XmlNode v)
        {
            string t = v.Attributes["t"].Value;
            switch (t)
            {
                case "field":
                    return new SearchField(long.Parse(v.InnerText, CultureInfo.InvariantCulture),
                        new SearchTable
                        {
                            Alias = v.Attributes["ta"].Value,
                            CatalogId = long.Parse(v.Attributes["tc"].Value, CultureInfo.InvariantCulture)
                        });
                case "longs":
                    var longs = new List<long>();
                    foreach (string s in v.InnerText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        longs.Add(long.Parse(s, CultureInfo.InvariantCulture));
                    return longs;
                case "strings":
                    var strings = new List<string>();
                    foreach (XmlNode i in v.ChildNodes)
                        strings.Add(i.InnerText);
                    return strings;
                default:
                    // If Type.GetType cannot resolve the written name, the raw text is returned as
                    // a string.
                    Type type = Type.GetType(t);
                    // DateTime is parsed with RoundtripKind to match the "o" format, and Guid is
                    // built directly because Convert.ChangeType does not handle it.
                    if (type == typeof(DateTime))
                        return DateTime.Parse(v.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    if (type == typeof(Guid))
                        return new Guid(v.InnerText);
                    return type == null ? v.InnerText : Convert.ChangeType(v.InnerText, type, CultureInfo.InvariantCulture);
            }
        }

        private static string Escape(string s)
        {
            // SecurityElement.Escape replaces <, >, &, " and ' with XML entities, so the text fits
            // both attribute values and element content; null becomes an empty string.
            return System.Security.SecurityElement.Escape(s ?? "");
        }
        #endregion

        public SearchCondition Clone()
        {
            // MemberwiseClone copies the id, sign, operator and value reference. The table, each
            // sub condition and a SearchField value are then cloned, so the copy can be changed on
            // its own. Other reference values, such as a list of ids, stay shared with the
            // original.
            var sc = (SearchCondition)MemberwiseClone();
            sc._searchTable = _searchTable == null ? null : _searchTable.Clone();
            sc._subConditions = new List<SearchCondition>();
            if (_subConditions != null)
                foreach (SearchCondition s in _subConditions)
                    sc._subConditions.Add(s.Clone());
            if (_value is SearchField)
                sc._value = ((SearchField)_value).Clone();
            return sc;
        }
    }
}
