/*
 * Finds fragmented indexes in the current database, rebuilds them one at a time and logs the
 * outcome. One transaction reads index statistics and collects candidates whose fragmentation
 * exceeds the threshold and whose names lack the IX_, PK_ or UNQ_ prefixes. Each candidate is then
 * rebuilt in its own transaction, so one failed rebuild does not stop the rest. Every attempt adds
 * a line to a text log, which is written to the user log only if at least one index was tried.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web.UI;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.SysHealth
{
    // Перестроение фрагментированных индексов базы данных
    public class RebuildIndexes
    {
        public static void Run()
        {
            // An index must exceed this fragmentation percent to be rebuilt: 35.2 qualifies, while
            // exactly 20.0 does not because the test is strict.
            var max_fragmentation = 20d;
            // Start time, used to report the elapsed seconds for the query and all rebuilds
            // together.
            var start = DateTime.Now;
            var tobuild = new List<Triplet>();

            // The query lists named indexes of user tables with fragmentation above zero, most
            // fragmented first. Heaps have a null index name, so they are left out.
            string cmdText =
                "SELECT S.name as 'Schema',\r\n" +
                "                    T.name as 'Table',\r\n" +
                "                    I.name as 'Index',\r\n" +
                "                    DDIPS.avg_fragmentation_in_percent,\r\n" +
                "                    DDIPS.page_count\r\n" +
                "                    FROM sys.dm_db_index_physical_stats (DB_ID(), NULL, NULL, NULL, NULL) AS DDIPS\r\n" +
                "                    INNER JOIN sys.tables T on T.object_id = DDIPS.object_id\r\n" +
                "                    INNER JOIN sys.schemas S on T.schema_id = S.schema_id\r\n" +
                "                    INNER JOIN sys.indexes I ON I.object_id = DDIPS.object_id\r\n" +
                "                    AND DDIPS.index_id = I.index_id\r\n" +
                "                    WHERE DDIPS.database_id = DB_ID()\r\n" +
                "                    and I.name is not null\r\n" +
                "                    AND DDIPS.avg_fragmentation_in_percent > 0\r\n" +
                "                    ORDER BY DDIPS.avg_fragmentation_in_percent desc";

            // All candidates are collected first, which keeps the statistics read apart from the
            // ALTER statements.
            TransactionHelper.InTransaction(t =>
            {
                var cmd = new SqlCommand(cmdText, t.Connection as SqlConnection) { Transaction = t as SqlTransaction};

                SqlDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    var avg_fragmentation_in_percent = Convert.ToDouble(rdr["avg_fragmentation_in_percent"]);
                    var index = rdr["Index"].ToString();

                    // Indexes named with these prefixes are never rebuilt, however fragmented they
                    // are.
                    if (!index.StartsWith("IX_") &&
                        !index.StartsWith("PK_") &&
                        !index.StartsWith("UNQ_") &&
                        avg_fragmentation_in_percent > max_fragmentation)
                    {
                        // Triplet holds ((schema, table), index, fragmentation percent), read back below as
                        // First, Second and Third.
                        tobuild.Add(new Triplet(new Pair(rdr["Schema"].ToString(), rdr["Table"].ToString()), rdr["Index"].ToString(), avg_fragmentation_in_percent));
                    }
                }

                rdr.Close();
            });

            // The log gets one line per attempted index.
            string log = "";
            foreach (var index in tobuild)
            {
                var schema_name = ((Pair)index.First).First.ToString();
                var table_name = ((Pair)index.First).Second.ToString();
                var index_name = index.Second.ToString();

                // The log line has the form table;index;percent, for example Orders;IX_Date;35.2.
                // The schema is not included.
                var line = table_name + ";" + index_name + ";" + index.Third.ToString() + Environment.NewLine;

                try
                {
                    TransactionHelper.InTransaction(t =>
                    {
                        // The ALTER names the table together with the schema read by the query.
                        cmdText = "ALTER INDEX [" + index_name.Replace("]", "]]") + "] ON [" + schema_name.Replace("]", "]]") + "].[" + table_name.Replace("]", "]]") + "] REBUILD";
                        var cmd = new SqlCommand(cmdText, t.Connection as SqlConnection) { Transaction = t as SqlTransaction };
                        cmd.ExecuteNonQuery();
                    });
                }
                catch (Exception e)
                {
                    // A failed rebuild is still logged, with the error message placed in front of
                    // its usual line.
                    line = "ERROR: " + e.Message +";" + line;
                }

                log += line;
            }

            // The log stays empty only when no index passed the filters.
            if (!string.IsNullOrEmpty(log))
            {
                var elapsed = (DateTime.Now - start).TotalSeconds.ToString();
                UserLogManager.Instance.AddMessageLog("RebuildIndexes", UserActionType.None, elapsed, log, "", "");
            }
        }
    }
}
