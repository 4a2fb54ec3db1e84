/*
 * Turns a list of SortCondition objects into a SQL "order by" clause and stores or rebuilds that
 * list as a small XML string. GetSortSqlString passes each condition to WorkOutSortCondition,
 * which appends one term ending in ", ", and then trims the final separator. Ids of zero or below
 * map to DbItemField columns. Ids above zero are resolved through Property.GetPropertyObject, so
 * CurrentLanguage and CatalogId must be set before the SQL is built. The XML form keeps only pid
 * and sm, so Custom and Table are lost on a round trip.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Xml;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    public class SortManager
    {
        #region Members

        private ContentLanguage _language;
        /// <summary>
        /// Defaults to -1 and is only stored and cloned here; the SQL built in this class never
        /// reads it.
        /// </summary>
        private long _top = -1;
        private long _catalogId = -1;
        private List<SortCondition> _conditions = new List<SortCondition>();
        /// <summary>
        /// Used only when the condition list is empty, giving "order by &lt;deftable&gt;.Id".
        /// </summary>
        public string deftable = "maintable";

        #endregion

        #region Constructors
        public SortManager()
        {
            _conditions = new List<SortCondition>();
            CurrentLanguage = BaseInfo.ConfigSettings.DefaultLanguage;
        }
        public SortManager(List<SortCondition> conditions, ContentLanguage language, long catalogId)
        {
            _conditions = conditions;
            if (_conditions == null)
            {
                _conditions = new List<SortCondition>();
            }

            _language = language;
            CatalogId = catalogId;

        }
        public SortManager(ContentLanguage language, long catalogId, string xmlData)
        {
            _language = language;
            CatalogId = catalogId;
            XmlDocument x = new XmlDocument();
            // With no resolver, external DTDs and entities in the XML are not fetched.
            x.XmlResolver = null;
            x.LoadXml(xmlData);
            if (x.DocumentElement != null)
            {
                _conditions = new List<SortCondition>();
                foreach (XmlNode nd in x.GetElementsByTagName("condition"))
                {
                    // Every condition element needs numeric pid and sm attributes; a missing
                    // attribute throws NullReferenceException and a non-numeric value throws
                    // FormatException.
                    long pid = Convert.ToInt64(nd.Attributes["pid"].Value);
                    SortModes sm = (SortModes)Convert.ToInt16(nd.Attributes["sm"].Value);

                    // Rebuilt conditions always use the default table "maintable".
                    SortCondition sc = new SortCondition(pid, sm);
                    _conditions.Add(sc);
                }
            }
        }

        #endregion

        #region Properties

        public long Top
        {
            get { return _top; }
            set { _top = value; }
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
        public List<SortCondition> Conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }
        #endregion

        #region Methods

        public string GetSortSqlString()
        {
            if (_conditions != null)
            {
                var sb = new StringBuilder();
                sb.Append("\n\torder by ");
                if (_conditions.Count > 0)
                {
                    foreach (var sc in _conditions)
                    {
                        WorkOutSortCondition(sc, ref sb);
                    }

                    if (sb.Length != 0)
                    {
                        // Drops the trailing ", " left by the last term, so Title ASC with
                        // language 2 yields "maintable.Title_2  ASC ".
                        sb.Remove((sb.Length - 2), 2);
                    }
                }

                else
                {
                    // A null deftable is reset so the fallback still gives a valid column.
                    if (deftable == null) deftable = "maintable";
                    sb.AppendFormat("{0}.Id", deftable);
                }

                return sb.ToString();
            }


            // A null list gives an empty string, meaning no order by at all.
            return "";
        }

        private void WorkOutSortCondition(SortCondition sc, ref StringBuilder sb)
        {
            if (sc.Custom != null)
            {
                // A custom fragment is appended without any checks and skips all lookups.
                sb.AppendFormat("{0}, ", sc.Custom);
                return;
            }

            var propId = sc.PropertyId;
            var colname = "";
            // global product properties
            if (propId <= 0)
            {
                if (propId == (int)DbItemField.Random)
                {
                    // newid() gives each row a fresh random value, so the order is random and no
                    // table prefix is added below.
                    colname = "newid()";
                }
                else if (propId == (int)DbItemField.Title
                    || propId == (int)DbItemField.ShortDescription
                    || propId == (int)DbItemField.ProductNumber
                    || propId == (int)DbItemField.MetaTitle
                    || propId == (int)DbItemField.MetaDescription)
                {
                    // Lingual columns carry the language id as a suffix; for example,
                    // ShortDescription with language 3 becomes "ShortDescription_3".
                    colname = (DbItemField)propId + "_" + CurrentLanguage.ID; //Lingual fields, needs language ids as suffix
                }
                else
                {
                    colname = ((DbItemField)propId).ToString();
                }
            }
            // When the mode is neither ASC nor DESC, no keyword is written and SQL's ascending
            // default applies.
            var dir = "";
            if (sc.SortMode == SortModes.ASC)
                dir = " ASC ";
            if (sc.SortMode == SortModes.DESC)
                dir = " DESC ";

            // property
            if (propId > 0)
            {
                // Looked up again on every call for each positive id, using the current language
                // and catalog.
                var prop = Property.GetPropertyObject(CurrentLanguage, CatalogId, propId);
                if (prop.IsGlobal)
                {
                    // For example, non-lingual property 15 with default language 1 gives
                    // "Property_1_15"; lingual properties use the current language instead.
                    colname = string.Format("Property_{0}_{1}", (prop.IsLingual ? CurrentLanguage.ID.ToString() : BaseInfo.ConfigSettings.DefaultLanguage.ID.ToString()), prop.ID);
                }
                else
                {
                    // Local properties live in the per-catalog ItemData table, so a subquery is
                    // built, with the direction at its end. It is not stored in sc.Custom but built
                    // again on every call, so the current direction, language and catalog are used.
                    sc.IsLocal = true;
                    // The subquery is tied to the outer row through "<sc.Table>.id" and selects
                    // the column named by the property's _systemColumnType.
                    sb.AppendFormat("(select {0} from ItemData_{1} where languageid = {2} and PropertyId = {3} and ItemId = {4}.id) {5}, "
                                                 , prop._systemColumnType
                                                 , CatalogId
                                                 , CurrentLanguage.ID
                                                 , prop.ID
                                                 , sc.Table, dir);
                    return;
                }
            }

            if (propId != (int)DbItemField.Random)
            {
                // Column, direction, then separator, with the condition's table alias as prefix.
                sb.AppendFormat("{2}.{0} {1}, ", colname, dir, sc.Table);
            }
            else
            {
                sb.AppendFormat("{0} {1}, ", colname, dir);
            }
        }

        public string XmlData
        {
            get
            {
                if (_conditions != null)
                {
                    var sb = new StringBuilder();
                    sb.AppendFormat("<filter>");
                    foreach (var sc in _conditions)
                    {
                        // The mode is written as its integer value to match the Convert.ToInt16
                        // parse in the XML constructor.
                        sb.AppendFormat("<condition pid=\"{0}\" sm=\"{1}\"></condition>", sc.PropertyId, ((int)sc.SortMode).ToString());
                    }
                    sb.Append("</filter>");
                    return sb.ToString();
                }

                return "";
            }
        }
        #region Clone

        public SortManager Clone()
        {
            var x = new SortManager();

            x.CatalogId = CatalogId;
            x.Conditions = new List<SortCondition>();
            foreach (var scond in _conditions)
            {
                x.Conditions.Add(scond.Clone());
            }

            // Both managers then refer to the same language object, while each condition is cloned
            // separately.
            x.CurrentLanguage = CurrentLanguage;// same

            x.Top = Top;
            x.deftable = (string)deftable.Clone();
            return x;
        }

        #endregion
        #endregion
    }
}
