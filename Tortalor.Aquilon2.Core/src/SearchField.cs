/*
 * Holds one query field as a numeric ID plus the SearchTable it belongs to; the ID comes from a
 * DbItemField cast, a given number, or a property looked up by alias in the configured default
 * language.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// A field of a query: a standard field (negative DbItemField value) or a property (its ID),
    /// of a table of the query.
    /// </summary>
    [Serializable]
    public class SearchField
    {
        private long _propertyId;
        /// <summary>
        /// Defaults to a fresh table, so ID-only constructors never leave it null; table-taking
        /// constructors and the setter may.
        /// </summary>
        private SearchTable _table = new SearchTable();

        public SearchField(DbItemField field)
        {
            _propertyId = (long)field;
        }

        public SearchField(long propertyId)
        {
            _propertyId = propertyId;
        }

        public SearchField(string propertyAlias, long catalogId)
            : this(propertyAlias, catalogId, new SearchTable { CatalogId = catalogId })
        {
        }

        public SearchField(string propertyAlias, long catalogId, SearchTable table)
        {
            _propertyId = Property.GetPropertyObject(BaseInfo.ConfigSettings.DefaultLanguage, catalogId, propertyAlias).ID;
            _table = table;
        }

        public SearchField(long propertyId, SearchTable table)
        {
            _propertyId = propertyId;
            _table = table;
        }

        public long PropertyId
        {
            get { return _propertyId; }
            set { _propertyId = value; }
        }

        public SearchTable Table
        {
            get { return _table; }
            set { _table = value; }
        }

        public SearchField Clone()
        {
            // A null table stays null; otherwise the clone gets the result of SearchTable.Clone.
            return new SearchField(_propertyId, _table == null ? null : _table.Clone());
        }
    }
}
