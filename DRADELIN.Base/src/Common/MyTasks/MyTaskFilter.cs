/*
 * Builds SQL Server query text for a task table from a table name, an optional where clause, an
 * optional order clause and optional paging values; FilterParams holds the SqlParameter objects
 * that go with the clause text.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DRADELIN.Base.Common.MyTasks
{
    [System.Serializable]
    public class MyTaskFilter
    {
        public List<SqlParameter> FilterParams = new List<SqlParameter>();
        public string TableName = "";
        public string AdditionalFilter { get; set; } = null;
        public string OrderQuery { get; set; } = null;

        public string FilterQuery
        {
            get
            {
                if (!string.IsNullOrEmpty(AdditionalFilter))
                {
                    return " where " + AdditionalFilter;
                }

                return "";
            }
        }

        public string CountQuery => "select count(1) from " + TableName + FilterQuery;

        public string SelectQuery
        {
            get
            {
                var px = "";
                // Without Skip, Take becomes a TOP clause: Take 5 on table T gives "select top 5 *
                // from T".
                if (Skip == null && Take != null)
                {
                    px = $" top {Take.Value}";
                }

                var q = "select" + px + " * from " + TableName + " " + FilterQuery;
                if (!string.IsNullOrEmpty(OrderQuery))
                {
                    q += " " + OrderQuery;
                }

                // SQL Server accepts OFFSET/FETCH only after an ORDER BY, so id ordering is added
                // when none is given; Skip 20 and Take 10 append "order by id asc offset 20 rows
                // fetch next 10 rows only".
                if (Skip != null)
                {
                    if (string.IsNullOrEmpty(OrderQuery))
                    {
                        q += " order by id asc";
                    }

                    q += $" offset {Skip.Value} rows";
                    if (Take != null)
                    {
                        q += $" fetch next {Take.Value} rows only";
                    }
                }

                return q;
            }
        }

        public long? Skip { get; set; }
        public long? Take { get; set; }
    }
}
