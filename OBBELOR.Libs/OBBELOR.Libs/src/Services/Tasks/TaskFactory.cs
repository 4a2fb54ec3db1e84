using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;

namespace OBBELOR.Libs.Services.Tasks
{
    /// <summary>
    /// The task tables on SQL Server (Settings.ConnectionString): creating them and reading
    /// tasks by a TaskFilter.
    /// </summary>
    public static class TaskFactory
    {
        public const string DefaultTableName = "a2_tasks";

        /// <summary>
        /// Creates the task table tableName (the default one for null or empty) with the base
        /// columns when it is missing. False when SQL Server refuses.
        /// </summary>
        public static bool Init(string tableName)
        {
            tableName = String.IsNullOrEmpty(tableName) ? DefaultTableName : tableName;
            var sql = "if object_id(@table, N'U') is null create table " + QuoteName(tableName) + " ("
                + "id bigint identity(1,1) not null primary key, "
                + "clientid uniqueidentifier not null, "
                + "systemid int not null default 0, "
                + "objectid_1 bigint not null default 0, "
                + "objectid_2 bigint not null default 0, "
                + "objectid_3 bigint not null default 0, "
                + "title nvarchar(max) not null default '', "
                + "parentid bigint not null default 0, "
                + "creationtime datetime not null default '1900.01.01', "
                + "state int not null default 0, "
                + "starttime datetime not null default '1900.01.01', "
                + "endtime datetime not null default '1900.01.01', "
                + "timertime datetime not null default '1900.01.01', "
                + "currentseconds bigint not null default 0, "
                + "aproximateseconds bigint not null default 0, "
                + "factseconds bigint not null default 0, "
                + "ownerid bigint not null default 0, "
                + "ownername nvarchar(max) not null default '', "
                + "employeeid bigint not null default 0, "
                + "employeename nvarchar(max) not null default '', "
                + "description nvarchar(max) not null default '', "
                + "resultcomment nvarchar(max) not null default '', "
                + "resultstate int not null default 0, "
                + "lastmodification datetime not null default getdate())";
            return Run(sql, tableName);
        }

        /// <summary>
        /// Adds the lastmodification column to the task table tableName (the default one for
        /// null) when it lacks it. False when SQL Server refuses.
        /// </summary>
        public static bool UpdateLastModificationColumn(string tableName = null)
        {
            tableName = String.IsNullOrEmpty(tableName) ? DefaultTableName : tableName;
            var sql = "if col_length(@table, 'lastmodification') is null alter table " + QuoteName(tableName)
                + " add lastmodification datetime not null default getdate()";
            return Run(sql, tableName);
        }

        /// <summary>
        /// The tasks of filter, in its order and page, each made as taskType (a Task subclass
        /// with a constructor taking a SqlDataReader, or one without arguments). Runs within
        /// transaction, or on its own connection when it is null. When the read fails it gives
        /// null and leaves the error text in filter.LastError.
        /// </summary>
        public static List<Task> GetTasksByPages(TaskFilter filter, Type taskType, SqlTransaction transaction = null)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            taskType = taskType ?? typeof(Task);
            var result = new List<Task>();
            SqlConnection own = null;
            try
            {
                SqlCommand cmd;
                if (transaction != null)
                {
                    cmd = new SqlCommand("", transaction.Connection, transaction);
                }
                else
                {
                    own = new SqlConnection(Settings.ConnectionString);
                    own.Open();
                    cmd = new SqlCommand("", own);
                }
                using (cmd)
                {
                    filter.FillSelect(cmd);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            result.Add(Create(taskType, reader));
                    }
                }
                filter.LastError = "";
            }
            catch (Exception ex)
            {
                filter.LastError = ex.Message;
                return null;
            }
            finally
            {
                own?.Dispose();
            }
            return result;
        }

        /// <summary>A table or column name written as a SQL Server identifier ([name]).</summary>
        internal static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static Task Create(Type taskType, SqlDataReader reader)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var withReader = taskType.GetConstructor(flags, null, new[] { typeof(SqlDataReader) }, null);
            if (withReader != null)
                return (Task)withReader.Invoke(new object[] { reader });
            var task = (Task)Activator.CreateInstance(taskType, true);
            task.LoadRow(reader);
            return task;
        }

        private static bool Run(string sql, string tableName)
        {
            try
            {
                using (var connection = new SqlConnection(Settings.ConnectionString))
                using (var cmd = new SqlCommand(sql, connection))
                {
                    cmd.Parameters.AddWithValue("@table", tableName);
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
    }
}
