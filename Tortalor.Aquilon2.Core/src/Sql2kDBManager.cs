/*
 * Creates nonclustered indexes through DataQueries, always inside the transaction passed to the
 * constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Tortalor.KORM.ORM;
using System.Data;

namespace Tortalor.Aquilon2.Core
{
    public class Sql2kDBManager : IDBManager
    {
        private IDbTransaction _tran;

        public Sql2kDBManager(IDbTransaction tran)
        {
            _tran = tran;
        }
        
      
        

        #region IDBManager Members
        /// <summary>
        /// Names the index IX_ followed by the table name and each field name. Each field is listed
        /// ASC when its flag is true and DESC otherwise. For example, table Items with (Title,
        /// true) and (SortIndex, false) gives CREATE NONCLUSTERED INDEX IX_Items_Title_SortIndex ON
        /// Items(Title ASC,SortIndex DESC ) ON [PRIMARY].
        /// </summary>
        public void CreateIndex(string tableName, params KeyValuePair<string, bool>[] fields)
        {
            StringBuilder indexName = new StringBuilder();
            indexName.AppendFormat("IX_{0}", tableName);
            foreach (KeyValuePair<string, bool> pair in fields)
            {
                indexName.Append("_");
                indexName.Append(pair.Key);
            }
            StringBuilder query = new StringBuilder();
            query.AppendFormat("CREATE NONCLUSTERED INDEX {1} ON {0}", tableName, indexName);
            query.Append("(");
            foreach (KeyValuePair<string, bool> pair in fields)
            {
                query.AppendFormat("{0} {1},", pair.Key, pair.Value?"ASC":"DESC");
            }
            // Drops the comma left after the last field.
            query.Remove(query.Length - 1, 1);
            query.Append(" ) ON [PRIMARY]");
            DataQueries.Command(query.ToString(), _tran);
        }

        #endregion
    }
}
