using System;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// A table taking part in a query: the holders' own table ("maintable") or one joined to it
    /// by a condition, e.g. ItemsLinks_5 aliased as "links".
    /// </summary>
    [Serializable]
    public class SearchTable
    {
        private TableTypes _type = TableTypes.Items;
        private long _catalogId = -1;
        private string _alias = "maintable";
        private TableJoinModifiers _modifier = TableJoinModifiers.Join;
        private SearchCondition _on;
        private string _isolationLevel;

        public SearchTable() { }

        public SearchTable(TableTypes type, long catalogId, string alias, TableJoinModifiers modifier, SearchCondition on)
        {
            _type = type;
            _catalogId = catalogId;
            _alias = alias;
            _modifier = modifier;
            _on = on;
        }

        public TableTypes Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public long CatalogId
        {
            get { return _catalogId; }
            set { _catalogId = value; }
        }

        public string Alias
        {
            get { return _alias; }
            set { _alias = value; }
        }

        public TableJoinModifiers Modifier
        {
            get { return _modifier; }
            set { _modifier = value; }
        }

        /// <summary>
        /// The join condition.
        /// </summary>
        public SearchCondition On
        {
            get { return _on; }
            set { _on = value; }
        }

        /// <summary>
        /// Table hint, e.g. "nolock"; empty for none.
        /// </summary>
        public string IsolationLevel
        {
            get { return _isolationLevel; }
            set { _isolationLevel = value; }
        }

        /// <summary>
        /// The table, e.g. "ItemsLinks_5".
        /// </summary>
        public string Table
        {
            get { return string.Format("{0}_{1}", _type, _catalogId); }
        }

        /// <summary>
        /// The table with its alias, as it stands in FROM, e.g. "ItemsLinks_5 links".
        /// </summary>
        public string TableName
        {
            get { return string.Format("{0} {1}", Table, _alias); }
        }

        public SearchTable Clone()
        {
            var st = (SearchTable)MemberwiseClone();
            if (_on != null) st._on = _on.Clone();
            return st;
        }
    }
}
