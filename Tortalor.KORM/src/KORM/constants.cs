/*
 * Declares shared callback delegate signatures, enums for database actions, entity state, sort
 * order and provider kind, and internal error message text.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace Tortalor.KORM
{
    /// <summary>
    /// Receives the target after assignment, with the mapped data and a dictionary for the values
    /// that were not assigned.
    /// </summary>
    public delegate void AfterAssigment(object target, Map mappedData, Dictionary<string, object> unassigmentData);

    internal static class Constants
    {
        public const string CommandTextCantBeNullOrEmpty = "Property 'CommandText' in argument 'command', can`t be null or empty.";

        public const string PropertyTransactionCantBeNull = "Property 'transaction.Connection' can`t be null.";
    }

    public delegate object CustomObjectCreator();

    public delegate object CustomObjectInitializer(Map mappedData, Dictionary<string, object> unassigmentData);

    public delegate void DBAction(TableBinding sourceObject, DBActions action);

    public enum DBActions
    {
        Select,
        Insert,
        Update,
        Delete
    }

    /// <summary>
    /// None is the first member, so default(EntityLastAction) means nothing has happened yet.
    /// </summary>
    public enum EntityLastAction
    {
        None,
        Selected,
        Inserted,
        Updated,
        Deleted,
        CustomQuery
    }

    public delegate void OnKeyDublicated(Dictionary<object, object> results, object currentResult);

    public enum OrderByType
    {
        /// <summary>
        /// As the first member, None is the default value, so no sort direction is set.
        /// </summary>
        None,
        ASC,
        DESC
    }

    public enum ProviderType
    {
        /// <summary>
        /// SQL is the first member and therefore the default value of ProviderType.
        /// </summary>
        SQL,
        OleDb,
        ODBC
    }
}
