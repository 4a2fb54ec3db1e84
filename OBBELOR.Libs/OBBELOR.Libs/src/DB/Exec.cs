using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace OBBELOR.Libs.DB
{
    /// <summary>
    /// One-statement SQL Server calls. Without a connection string or a transaction a statement
    /// runs on its own connection to Services.Tasks.Settings.ConnectionString; with a
    /// transaction it runs on the transaction's connection.
    /// </summary>
    public static class Exec
    {
        /// <summary>
        /// The first column of the first row as a number; 0 when there is no row or it is NULL.
        /// </summary>
        public static long ExecuteScalar(string connectionString, string sql)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand(sql, connection))
            {
                connection.Open();
                return ToLong(cmd.ExecuteScalar());
            }
        }

        /// <summary>The first value of a prepared command (with its connection and transaction) as a number.</summary>
        public static long ExecuteScalar(SqlCommand cmd)
        {
            var opened = false;
            if (cmd.Connection != null && cmd.Connection.State == ConnectionState.Closed)
            {
                cmd.Connection.Open();
                opened = true;
            }
            try
            {
                return ToLong(cmd.ExecuteScalar());
            }
            finally
            {
                if (opened)
                    cmd.Connection.Close();
            }
        }

        public static long ExecuteScalarLong(string sql, IDbTransaction transaction = null)
        {
            return ToLong(Scalar(sql, transaction));
        }

        /// <summary>The first value as text; an empty string when there is no row or it is NULL.</summary>
        public static string ExecuteScalarString(string sql, IDbTransaction transaction = null)
        {
            var value = Scalar(sql, transaction);
            return value == null || value is DBNull ? "" : Convert.ToString(value);
        }

        /// <summary>Runs sql on its own connection; false when it fails.</summary>
        public static bool ExecuteNoQuery(string connectionString, string sql)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString))
                using (var cmd = new SqlCommand(sql, connection))
                {
                    connection.Open();
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Runs sql in transaction (or on its own connection); false when it fails.</summary>
        public static bool ExecuteNoQuery(string sql, SqlTransaction transaction = null)
        {
            try
            {
                ExecuteNonQuery(sql, transaction);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Runs sql and gives the count of rows it touched; a failure throws.</summary>
        public static int ExecuteNonQuery(string sql, IDbTransaction transaction = null)
        {
            return Run(sql, transaction, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>
        /// A reader over the rows of sql. Without a transaction the reader owns its connection and
        /// closes it when it is closed. A failure throws.
        /// </summary>
        public static SqlDataReader ExecuteReader(string sql, IDbTransaction transaction = null)
        {
            if (transaction != null)
            {
                var cmd = new SqlCommand(sql, (SqlConnection)transaction.Connection, (SqlTransaction)transaction);
                return cmd.ExecuteReader();
            }
            var connection = new SqlConnection(Services.Tasks.Settings.ConnectionString);
            try
            {
                connection.Open();
                var cmd = new SqlCommand(sql, connection);
                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        /// <summary>The first column of every row as numbers (NULL rows left out).</summary>
        public static List<long> GetIdsList(string sql, IDbTransaction transaction = null)
        {
            return GetIdsList(sql, null, transaction);
        }

        /// <summary>As above, with the given parameters added to the command.</summary>
        public static List<long> GetIdsList(string sql, IEnumerable<SqlParameter> parameters, IDbTransaction transaction = null)
        {
            return Run(sql, transaction, cmd =>
            {
                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                        cmd.Parameters.Add(parameter);
                }
                var result = new List<long>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                            result.Add(Convert.ToInt64(reader.GetValue(0)));
                    }
                }
                return result;
            });
        }

        private static object Scalar(string sql, IDbTransaction transaction)
        {
            return Run(sql, transaction, cmd => cmd.ExecuteScalar());
        }

        private static T Run<T>(string sql, IDbTransaction transaction, Func<SqlCommand, T> action)
        {
            if (transaction != null)
            {
                using (var cmd = new SqlCommand(sql, (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
                    return action(cmd);
            }
            using (var connection = new SqlConnection(Services.Tasks.Settings.ConnectionString))
            using (var cmd = new SqlCommand(sql, connection))
            {
                connection.Open();
                return action(cmd);
            }
        }

        private static long ToLong(object value)
        {
            if (value == null || value is DBNull)
                return 0;
            return Convert.ToInt64(value);
        }
    }
}
