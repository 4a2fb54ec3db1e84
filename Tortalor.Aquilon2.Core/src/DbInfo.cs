/*
 * Reads, inserts and updates string settings in the DbInfo table, where each row is addressed by a
 * group and a key. Each operation has a short form that passes a null transaction to its
 * transactional overload, and that overload chooses the DataQueries call with or without the
 * transaction. Group and key are checked before any SQL is built. The group, key and value always
 * go to SQL Server as parameters rather than as part of the query text.
 */
using System;
using static Tortalor.KORM.ORM;
using System.Data;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Summary description for DbInfo.
    /// </summary>
    public static class DbInfo
    {
        #region Methods

        #region Get
        /// <summary>
        /// DbInfo method GetValue().
        /// </summary>	
        /// <param name="group">Info group search string.</param>
        /// <param name="title">Info key search string.</param>
        /// <returns>Info value.</returns>
        public static string GetValue(string group, string title)
        {
            return GetValue(group, title, null);
        }

        /// <summary>
        /// Returns the _Value of the row that matches both group and key. A non-null transaction
        /// sends the read through the transactional GetScalar overload, and a null one sends it
        /// through the plain overload.
        /// </summary>
        public static string GetValue(string group, string title, IDbTransaction tran)
        {
            // Null and empty strings are both refused for group and key, each with an
            // ArgumentNullException that names the argument.
            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentNullException("group");
            }
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException("title");
            }
            string query = @"
                SELECT [_Value] FROM
                    DbInfo
                WHERE
                    [_Group] = @group 
                AND
                    [_Key] = @title
            ";

            System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter("@group",group),
                    new System.Data.SqlClient.SqlParameter("@title",title)
                };
            string value = "";
            if (tran == null)
            {
                // The scalar result is cast directly to string rather than converted, so the
                // column must come back string-typed for the cast to succeed.
                value = (string)DataQueries.GetScalar(query, parameters);
            }
            else
            {
                value = (string)DataQueries.GetScalar(query, parameters, tran);
            }
            return value;
        }

        /// <summary>
        /// DbInfo method Add().
        /// </summary>	
        /// <param name="group">Info group search string.</param>
        /// <param name="title">Info key search string.</param>
        /// <param name="value">Info value.</param>
        
        public static void AddValue(string group, string title, string value)
        {
            AddValue(group, title, value, null);
        }

        /// <summary>
        /// Inserts a new row without looking for an existing row with the same group and key.
        /// Changing a value that is already stored goes through SetValue instead.
        /// </summary>
        public static void AddValue(string group, string title, string value, IDbTransaction transaction)
        {
            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentNullException("group");
            }
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException("title");
            }
            // Unlike group and key, an empty value is accepted; only null is refused.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            string query = @"
                INSERT INTO DbInfo 
                    ([_Group], [_Key], [_Value])
                VALUES
                    (@group, @title, @value)
            ";
            System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter("@group", group),
                    new System.Data.SqlClient.SqlParameter("@title", title),
                    new System.Data.SqlClient.SqlParameter("@value", value)
                };
            // A null transaction sends the insert through the Command overload that takes no
            // transaction.
            if (transaction == null)
            {
                DataQueries.Command(query, parameters);
            }
            else
            {
                DataQueries.Command(query, parameters, transaction);
            }
        }
        #endregion

        #region Set

        /// <summary>
        /// DbInfo method Set().
        /// </summary>	
        /// <param name="group">Info group search string.</param>
        /// <param name="title">Info key search string.</param>
        /// <param name="value">Info value.</param>
        public static void SetValue(string group, string title, string value)
        {
            SetValue(group, title, value, null);
        }
        /// <summary>
        /// Updates _Value on the rows that match group and key. If no row matches, nothing changes,
        /// and no error is raised here because the result of Command is not inspected.
        /// </summary>
        public static void SetValue(string group, string title, string value, IDbTransaction transaction)
        {
            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentNullException("group");
            }
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException("title");
            }
            // As in AddValue, an empty value is allowed and only null is refused.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            string query = @"
                UPDATE DbInfo 
                SET 
                    [_Value] = @value
                WHERE
                    [_Group] = @group 
                AND
                    [_Key] = @title
                
            ";
            System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]
                {
                    new System.Data.SqlClient.SqlParameter("@group", group),
                    new System.Data.SqlClient.SqlParameter("@title", title),
                    new System.Data.SqlClient.SqlParameter("@value", value)
                };
            if (transaction == null)
            {
                DataQueries.Command(query, parameters);
            }
            else
            {
                DataQueries.Command(query, parameters, transaction);
            }
        }
        #endregion

        #endregion
    }
}
