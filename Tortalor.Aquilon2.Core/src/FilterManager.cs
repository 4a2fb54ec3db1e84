/*
 * Builds the search-condition, join and GROUP BY fragments of an item query from a tree of
 * SearchCondition objects, and keeps the SQL parameters those fragments refer to. Conditions come
 * from a constructor list, from a filter XML document or from the Conditions property.
 * GetFilterSqlString and GetAddTablesString walk them through WorkOutSearchCondition, which
 * appends text to a shared StringBuilder and registers values through AddSqlParameter, so the
 * parameter list is complete only after the strings are built. The counter tt is bumped for every
 * visited condition, which keeps each generated parameter name distinct within one instance.
 * XmlData and Clone give the serialised and copied forms of the same state.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Xml;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    public class FilterManager
    {
        public string MainIsolationLevel;
        private ContentLanguage _language;

        private string _codeString = "";
        /// <summary>
        /// Starts at -1; a condition whose own search table has a catalog id above zero uses that
        /// id instead of this one.
        /// </summary>
        private long _catalogId = -1;
        private string _name = "";

        [NonSerialized]
        public string LastExecQuery = "";
        private List<SearchCondition> _conditions = new List<SearchCondition>();
        private List<SearchTable> _tables = new List<SearchTable>();
        private List<GroupByField> _groupBy = new List<GroupByField>();
        /// <summary>
        /// Parameters are kept only as name/value pairs, so any type, size or direction set on an
        /// added SqlParameter is not kept.
        /// </summary>
        private List<Pair<string, object>> _sqlParameters4Serialise = new List<Pair<string, object>>();

        public FilterManager() { }

        public FilterManager(ContentLanguage language, long catalogId)
        {
            CurrentLanguage = language;
            CatalogId = catalogId;
        }

        /// <summary>
        /// A null list becomes an empty one, so Clone, which loops over _conditions without a null
        /// check, can still run.
        /// </summary>
        public FilterManager(ContentLanguage language, long catalogId, List<SearchCondition> conditions)
        {
            _conditions = conditions;
            if (_conditions == null) {
                _conditions = new List<SearchCondition>();
            }
            CurrentLanguage = language;
            CatalogId = catalogId;
        }

        /// <summary>
        /// CatalogId and CurrentLanguage are set before parsing because each SearchCondition is
        /// built with them. Malformed XML makes LoadXml throw XmlException. Every child node of the
        /// first "filter" element becomes one condition, in document order.
        /// </summary>
        public FilterManager(ContentLanguage language, long catalogId, string xmlData)
        {
            CatalogId = catalogId;
            CurrentLanguage = language;
            var xdoc = new XmlDocument();
            xdoc.LoadXml(xmlData);
            if (xdoc.DocumentElement != null)
            {
                _conditions = new List<SearchCondition>();
                foreach (XmlNode xnode in xdoc.GetElementsByTagName("filter")[0].ChildNodes)
                {
                    var sc = new SearchCondition(xnode, CurrentLanguage, CatalogId);
                    _conditions.Add(sc);
                }
            }
        }

        public string CodeString
        {
            get { return _codeString; }
            set { _codeString = value; }
        }

        public ContentLanguage CurrentLanguage
        {
            get { return _language; }
            set { _language = value; }
        }

        public long CatalogId
        {
            get { return _catalogId; }
            set { _catalogId = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public List<SearchCondition> Conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }
        public List<SearchTable> AdditionalTables
        {
            get { return _tables; }
            set { _tables = value; }
        }
        public List<GroupByField> GroupBy
        {
            get { return _groupBy; }
            set { _groupBy = value; }
        }

        /// <summary>
        /// Only the name and value are stored. Names are not checked for duplicates, so adding the
        /// same name twice keeps both entries.
        /// </summary>
        public void AddSqlParameter(SqlParameter sqlParameter)
        {
            _sqlParameters4Serialise.Add(new Pair<string, object>(sqlParameter.ParameterName, sqlParameter.Value));
        }

        /// <summary>
        /// The getter builds new SqlParameter objects on every read, so changing the returned list
        /// or its items does not change this filter; use AddSqlParameter or the setter. The setter
        /// replaces the whole stored list with name/value copies.
        /// </summary>
        public List<SqlParameter> SqlParameters
        {
            get
            {
                var result = new List<SqlParameter>();
                foreach (var _sqlParameter in _sqlParameters4Serialise) {
                    result.Add(new SqlParameter(_sqlParameter.FirstObject, _sqlParameter.SecondObject));
                }
                return result;
            }
            set
            {
                var sqlParameters4Serialise = new List<Pair<string, object>>();
                foreach (var sqlParameter in value) {
                    sqlParameters4Serialise.Add(new Pair<string, object>(sqlParameter.ParameterName, sqlParameter.Value));
                }

                _sqlParameters4Serialise = sqlParameters4Serialise;
            }
        }

        /// <summary>
        /// Получает строку запроса групппировки
        /// </summary>
        /// <returns></returns>
        public string GetGroupByString()
        {
            // Joins the group-by fields with ", ". The special field "AllSelectedFields" is
            // written as a literal "{0}" placeholder instead of a column. Example: A,
            // AllSelectedFields, B gives "A, {0}, B".
            StringBuilder sb = new StringBuilder();

            if (_groupBy != null)
            {
                foreach (GroupByField gf in _groupBy)
                {
                    if (gf.Field == "AllSelectedFields")
                    {
                        sb.Append("{0}, ");
                    }
                    else
                    {
                        sb.AppendFormat("{0}, ", gf.Field);
                    }
                }
            }
            if (sb.Length > 0)
            {
                // Drops the trailing ", " left by the loop. With no fields the result is an empty
                // string.
                sb.Remove(sb.Length - 2, 2);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Получает строку запроса дополнительных таблиц
        /// </summary>
        /// <returns></returns>
        public string GetAddTablesString()
        {
            // Writes one line per extra table: the join keyword, the table name and an optional
            // table hint. Comma tables get no ON clause. An unknown modifier leaves the keyword
            // empty.
            StringBuilder sb = new StringBuilder();

            if (_tables != null)
            {
                foreach (SearchTable st in _tables)
                {
                    string m = "";
                    switch (st.Modifier)
                    {
                        case TableJoinModifiers.Comma: m = ","; break;
                        case TableJoinModifiers.Join: m = "Join"; break;
                        case TableJoinModifiers.LeftJoin: m = "Left Join"; break;
                        case TableJoinModifiers.RightJoin: m = "Right Join"; break;
                        case TableJoinModifiers.FullJoin: m = "Full Join"; break;
                    }
                    // Becomes " with (X) " when the table has an isolation level X, and a single
                    // space otherwise.
                    var strlev = " with ({0}) ";
                    if (!string.IsNullOrEmpty(st.IsolationLevel))
                        strlev = string.Format(strlev, st.IsolationLevel);
                    else strlev = " ";

                    sb.AppendFormat("\n\t{0} {1} {2}", m, st.TableName, strlev);
                    if (st.Modifier != TableJoinModifiers.Comma)
                    {
                        sb.AppendFormat(" on ");
                        // A leaf condition renders as "\n\tAND ...". The Replace below removes
                        // that leading AND so the clause reads "on t.Id = ..." or "on (...".
                        // Replace scans the whole builder, not just this table's text.
                        WorkOutSearchCondition(st.On, ref sb);
                        sb.Replace("on \n\tAND ", "on ");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Получает строку запроса
        /// </summary>
        /// <returns></returns>
        public string GetFilterSqlString()
        {
            // The result is not a standalone predicate: it starts with the first condition's
            // operator, e.g. "\n\tAND t.Property_1_12 = @value12i3". Each call registers a new set
            // of parameters under new tt suffixes, so the parameter list grows with every call.
            if (_conditions != null)
            {
                StringBuilder sb = new StringBuilder();
                
                foreach (SearchCondition sc in _conditions)
                {
                    WorkOutSearchCondition(sc, ref sb);
                }

                return sb.ToString();
            }
            return "";
        }

        /// <summary>
        /// Метод созадет конечный строку запроса на основе данных SearchCondition
        /// Производит важную раоботу по делению типов свойств на глобальные и локальные
        /// Добавление их в параметры и возможно, в будущем, изменит работу с ними
        /// </summary>
        /// <param name="sc">Условие поиска</param>
        /// <param name="sb">Строка вывода</param>
        public void WorkOutSearchCondition(SearchCondition sc, ref StringBuilder sb)
        {
            // A top-level call, so the condition's own logical operator is written.
            WorkOutSearchCondition(sc, ref sb, false);
        }

        /// <summary>
        /// Метод созадет конечный строку запроса на основе данных SearchCondition
        /// Производит важную раоботу по делению типов свойств на глобальные и локальные
        /// Добавление их в параметры и возможно, в будущем, изменит работу с ними
        /// </summary>
        /// <param name="sc">Условие поиска</param>
        /// <param name="sb">Строка вывода</param>
        /// <param name="subSC">Флаг если ствойство - подусловие</param>
        private void WorkOutSearchCondition(SearchCondition sc, ref StringBuilder sb, bool subSC)
        {
            // Each visited condition gets its own tt value. That value is used as the "i{tt}"
            // suffix in every parameter name the condition produces.
            tt++;
            string logOp = GetLogicOperatorString(sc.LogicOperator);
            // A group writes its operator and "(", then its children. Only the first child is
            // passed subSC = true, so its operator is dropped. Example: a group with AND and
            // children X(AND), Y(OR) gives "AND ( X ... OR Y ... )".
            if (sc.SubConditions != null && sc.SubConditions.Count != 0)
            {
                string firstlogOp = GetLogicOperatorString(sc.LogicOperator);
                if (subSC) firstlogOp = "";
                sb.AppendFormat("\n\t{0} (", firstlogOp);

                bool first = true;
                foreach (SearchCondition subCondition in sc.SubConditions)
                {
                    WorkOutSearchCondition(subCondition, ref sb, first);
                    first = false;
                }

                sb.Append(" ) ");
            }
            else
            {
                // A PropertyId of Int32.MinValue marks a condition whose Value text is itself the
                // SQL. It is appended after AND with no parameter, and its LogicOperator and subSC
                // are ignored.
                if (sc.PropertyId == Int32.MinValue) {
                    sb.AppendFormat("\n\tAND {0}", sc.Value.ToString());
                    return;
                }

                if (subSC) logOp = "";
               
                Property prop = null;
                var catalog = CatalogId;
                if(sc.SearchTable != null && sc._searchTable.CatalogId > 0) 
                    catalog = sc._searchTable.CatalogId;
                // This fallback is kept on the instance, so later calls and XmlData also use the
                // default language.
                if (CurrentLanguage == null)
                    CurrentLanguage = BaseInfo.ConfigSettings.DefaultLanguage;

                // A positive id is a catalog property that is looked up here. Zero or negative ids
                // are fixed item columns and are read as DbItemField.
                if (sc.PropertyId > 0) 
                    prop = Property.GetPropertyObject(CurrentLanguage, catalog, sc.PropertyId);

                // Collects the parenthesised right-hand side used for IN/NOT IN and for
                // field-to-field comparisons. It replaces the placeholder further down.
                StringBuilder sbPairValue = new StringBuilder("(");

                if (sc.SearchSign == SearchSign.In || sc.SearchSign == SearchSign.NotIn)
                {
                    // Example: In on {5, 7} with PropertyId 12 and tt 3 gives "(@Value12i3k0,
                    // @Value12i3k1)" and two parameters. Math.Abs keeps a minus sign out of names
                    // for fixed-field ids, which are zero or negative.
                    if (sc.Value is IEnumerable<long>)
                    {
                        var i = 0L;
                        foreach (var v in sc.Value as IEnumerable<long>)
                        {
                            object val = v;
                            
                            sbPairValue.AppendFormat("@Value{0}{1}{2}", Math.Abs(sc.PropertyId), "i" + tt, "k" + i);
                            sbPairValue.Append(", ");

                            AddSqlParameter(new SqlParameter(string.Format("@Value{0}{1}{2}", Math.Abs(sc.PropertyId), "i" + tt, "k" + i), val));
                            ++i;
                        }
                        // An empty list gives "(select null where 1=0)", so IN matches nothing and
                        // NOT IN matches everything.
                        if (i > 0) sbPairValue.Remove(sbPairValue.Length - 2, 2);
                        else sbPairValue.Append("select null where 1=0");
                    }
                    if (sc.Value is IEnumerable<string>)
                    {
                        var i = 0L;
                        foreach (string v in sc.Value as IEnumerable<string>)
                        {
                            object val = v;
                            
                            sbPairValue.AppendFormat("@Value{0}{1}{2}", Math.Abs(sc.PropertyId), "i" + tt, "k" + i);
                            sbPairValue.Append(", ");

                            AddSqlParameter(new SqlParameter(string.Format("@Value{0}{1}{2}", Math.Abs(sc.PropertyId), "i" + tt, "k" + i), val));
                            ++i;
                        }
                        if (i > 0) sbPairValue.Remove(sbPairValue.Length - 2, 2);
                        else sbPairValue.Append("select null where 1=0");
                    }
                    // A string value is inserted as raw SQL, such as a subquery. An empty string
                    // returns before anything is written, so the condition is dropped.
                    if (sc.Value is string)
                    {
                        if (!string.IsNullOrEmpty(sc.Value as string)) sbPairValue.Append(sc.Value as string);
                        else return;
                    }
                }
                else if (sc.Value is SearchField)
                {
                    // Compares against a column of another table. A property maps to
                    // Property_{language}_{id}, and a fixed field maps to its DbItemField name.
                    // Example: alias t2, field Title, language 2 gives "(t2.Title_2)".
                    var _value = sc.Value as SearchField;
                    string fieldN = "";
                    if (_value.PropertyId > 0)
                    {
                        var valProp = Property.GetPropertyObject(CurrentLanguage, _value.Table.CatalogId, _value.PropertyId);
                        fieldN = string.Format("Property_{0}_{1}", valProp.IsLingual ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID, _value.PropertyId);
                    }
                    else
                    {
                        fieldN = string.Format("{0}", (DbItemField)_value.PropertyId);
                    }
                    sbPairValue.AppendFormat("{0}.{1}", _value.Table.Alias, fieldN);
                    if ((int)_value.PropertyId == (int)DbItemField.Title || (int)_value.PropertyId == (int)DbItemField.Text || (int)_value.PropertyId == (int)DbItemField.Name || (int)_value.PropertyId == (int)DbItemField.Description || (int)_value.PropertyId == (int)DbItemField.Url)
                        sbPairValue.AppendFormat("_{0}", CurrentLanguage.ID);
                }
                else
                {
                    // The value goes through the property's ObjectValue setter and getter, so the
                    // parameter receives whatever form the property type produces.
                    if (prop != null)
                    {
                        prop.ObjectValue = sc.Value;
                        sc.Value = prop.ObjectValue;
                    }
                }

                sbPairValue.Append(")");

                string signString = GetSearchSignString(sc.SearchSign);

                // LIKE is allowed only for ILikable properties or the listed text fields; anything
                // else throws before this condition writes any text. Asterisks become SQL
                // wildcards, so "ab*" becomes "ab%".
                if (sc.SearchSign == SearchSign.LIKE)
                {
                    if (sc.PropertyId > 0)
                    {
                        if (!(prop is ILikable)) throw new ArgumentException("LIKE keyword cannot be implement to property type not a string");
                    }
                    else
                    {
                        if (sc.PropertyId != (int)DbItemField.KeyWords &&
                            sc.PropertyId != (int)DbItemField.Name &&
                            sc.PropertyId != (int)DbItemField.Title &&
                            sc.PropertyId != (int)DbItemField.Description &&
                            sc.PropertyId != (int)DbItemField.Text &&
                            sc.PropertyId != (int)DbItemField.Url)
                            throw new ArgumentException("LIKE keyword cannot be implement to property type not a string");
                    }
                    sc.Value = sc.Value.ToString().Replace('*', '%');
                }

                if (sc.PropertyId > 0)
                {
                    // A global property is a column on the searched table. Example: AND, language
                    // 1, id 12, Equal, tt 3, alias t gives "\n\tAND t.Property_1_12 = @value12i3
                    // ".
                    if (prop.IsGlobal)
                    {
                        sb.AppendFormat("\n\t{0} {5}.Property_{1}_{2} {3} @value{2}{4} ",
                                        logOp,
                                        prop.IsLingual ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID,
                                        sc.PropertyId,
                                        signString,
                                        "i" + tt,
                                        sc._searchTable.Alias);
                    }
                    else
                    {
                        // A non-global property is stored as rows in ItemData_{catalog}. It is
                        // matched by a subquery on property id and language, comparing the column
                        // named by _systemColumnType.
                        sb.AppendFormat(
                            "\n\t{0} {7}.Id in (select ItemId from ItemData_{1} where PropertyId = {2}  and LanguageId = {3} and {4} {5} @value{2}{6})",
                            logOp,
                            catalog,
                            sc.PropertyId,
                            (prop.IsLingual) ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID,
                            prop._systemColumnType,
                            signString,
                            "i" + tt,
                            sc._searchTable.Alias);
                    }
                    
                    // For IN lists and field comparisons, the placeholder is replaced by the
                    // collected text. Otherwise the value becomes a parameter with exactly the
                    // placeholder's name.
                    if (sc.SearchSign == SearchSign.In || sc.SearchSign == SearchSign.NotIn || sc.Value is SearchField)
                        sb = sb.Replace(string.Format("@value{0}{1}", sc.PropertyId, "i" + tt), sbPairValue.ToString());
                    else
                        AddSqlParameter(new SqlParameter("@value" + sc.PropertyId + "i" + tt, sc.Value)); //@value!x1, где х1 - свойство
                }
                else
                {
                    // Localised text fields get a "_{languageId}" suffix. The parameter is then
                    // named like "@value_Title_2_i4".
                    string fieldName = ((DbItemField)sc.PropertyId).ToString();
                    if ((int)sc.PropertyId == (int)DbItemField.Title || (int)sc.PropertyId == (int)DbItemField.Text || sc.PropertyId == (int)DbItemField.Name || sc.PropertyId == (int)DbItemField.Description || sc.PropertyId == (int)DbItemField.Url)
                        fieldName = fieldName + "_" + CurrentLanguage.ID;

                    sb.AppendFormat("\n\t{0} {3}.{1} {2} @value_{1}_{4} ",
                                    logOp,
                                    fieldName,
                                    signString,
                                    sc._searchTable.Alias,
                                    "i" + tt);
                    if (sc.SearchSign == SearchSign.In || sc.SearchSign == SearchSign.NotIn || sc.Value is SearchField)
                        sb = sb.Replace(string.Format("@value_{0}_{1}", fieldName, "i" + tt), sbPairValue.ToString());
                    else
                        AddSqlParameter(new SqlParameter(string.Format("@value_{0}_{1}",fieldName , "i" + tt), sc.Value));
                }
            }
        }

        /// <summary>
        /// Returns an empty string for any sign not listed.
        /// </summary>
        internal static string GetSearchSignString(SearchSign ss)
        {
            string search_sign = "";
            switch (ss)
            {
                case SearchSign.Equal: search_sign = "="; break;
                case SearchSign.Greater: search_sign = ">"; break;
                case SearchSign.LIKE: search_sign = "LIKE"; break;
                case SearchSign.Lower: search_sign = "<"; break;
                case SearchSign.GreaterOrEqual: search_sign = ">="; break;
                case SearchSign.LowerOrEqual: search_sign = "<="; break;
                case SearchSign.In: search_sign = "IN"; break;
                case SearchSign.NotIn: search_sign = "NOT IN"; break;
                case SearchSign.NotEqual: search_sign = "<>"; break;
            }
            return search_sign;
        }

        /// <summary>
        /// Returns an empty string for any operator not listed. This is the same text written when
        /// a first sub-condition drops its operator.
        /// </summary>
        protected string GetLogicOperatorString(LogicOperators loperator)
        {
            string lop = "";
            switch (loperator)
            {
                case LogicOperators.AND: lop = "AND"; break;
                case LogicOperators.OR: lop = "OR"; break;
                case LogicOperators.ANDNOT: lop = "AND NOT"; break;
                case LogicOperators.ORNOT: lop = "OR NOT"; break;
            }
            return lop;
        }
        /// <summary>
        /// Only ever incremented in this class. It grows across calls and instances keep their own
        /// count.
        /// </summary>
        public long tt = 0;

        /// <summary>
        /// The reverse of the XML constructor: each condition serialises itself inside a "filter"
        /// element. A null list gives an empty string.
        /// </summary>
        public string XmlData
        {
            get
            {
                if (_conditions != null)
                {
                    var sb = new StringBuilder();

                    sb.AppendFormat("<filter>", CurrentLanguage.ID);
                    foreach (SearchCondition sc in _conditions)
                    {
                        sc.Serialize(ref sb, CurrentLanguage, CatalogId);
                    }
                    sb.Append("</filter>");
                    return sb.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// Conditions, group-by fields and tables are copied through their own Clone methods, the
        /// language is shared, and parameters are copied by name and value. tt, LastExecQuery and
        /// MainIsolationLevel are not copied, so the clone's tt starts again from zero.
        /// </summary>
        public FilterManager Clone()
        {
            FilterManager fm = new FilterManager();
            fm._catalogId = _catalogId;
            fm._conditions = new List<SearchCondition>();
            foreach (SearchCondition s in _conditions)
            {
                fm._conditions.Add(s.Clone());
            }
            fm._codeString = (string)_codeString.Clone();
            fm._groupBy = new List<GroupByField>();
            foreach (GroupByField gb in _groupBy)
            {
                fm._groupBy.Add(gb.Clone());
            }
            fm._language = _language;
            fm._name = (string)_name.Clone();
            fm._tables = new List<SearchTable>();
            foreach (SearchTable st in _tables)
            {
                fm._tables.Add(st.Clone());
            }
            // Starts the copy with an empty parameter list before copying each source parameter.
            fm.SqlParameters = new List<SqlParameter>();
            if (SqlParameters != null)
            {
                foreach (SqlParameter sp in SqlParameters)
                {
                    fm.AddSqlParameter(new SqlParameter(sp.ParameterName, sp.Value));        
                }
            }
            return fm;
        }
    }
}
