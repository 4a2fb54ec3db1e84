/*
 * Builds IDbCommand objects from either a meta-query or plain SQL. The meta-query overloads pass
 * the text through Core.MetaQueryToSql, which rewrites it using either NameValuePair values or a
 * source object and its runtime type. The resulting SQL goes to DataProvider.GetNewDbCommand with
 * one of three things: a new connection, the caller's connection or the caller's transaction.
 * Overloads that take a source object then pass the command through Core.FillParametersByObject,
 * using a mapping from either the type's attributes or a named property set, and return its
 * result. Overloads with SqlParameter arrays append each non-null entry to the command's
 * Parameters collection. None of them opens a connection or executes the command.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static partial class DataQueries
        {
            public static class Build
            {
                /// <summary>
                /// Create command with text [query] and specified parameters.
                /// Text query must has this view: {propName1={val1}, propName2={val2}}
                /// or this: {propName1={valueFromPropName1}, propName2={valueFromPropName2}}
                /// </summary>
                public static IDbCommand BuildCommand(String query, Type classType, NameValuePair[] dynamicalValues)
                {
                    // All three arguments are checked before any rewriting. An empty query or an
                    // empty dynamicalValues array passes these checks and goes on to
                    // Core.MetaQueryToSql.
                    if (query == null)
                    {
                        throw new ArgumentNullException("query");
                    }

                    if (classType == null)
                    {
                        throw new ArgumentNullException("classType");
                    }

                    if (dynamicalValues == null)
                    {
                        throw new ArgumentNullException("dynamicalValues");
                    }

                    // This overload adds no parameters, so the command text is whatever
                    // MetaQueryToSql produces from dynamicalValues. The new connection is attached
                    // but not opened here.
                    return DataProvider.GetNewDbCommand(Core.MetaQueryToSql(query, classType, dynamicalValues), DataProvider.GetNewDbConnection());
                }

                /// <summary>
                /// Appends parameters to an existing command and returns the same instance, so the
                /// call can be chained.
                /// </summary>
                public static IDbCommand BuildCommand(IDbCommand command, SqlParameter[] sqlParams)
                {
                    if (command == null)
                    {
                        throw new ArgumentNullException("command");
                    }

                    if (sqlParams == null)
                    {
                        throw new ArgumentNullException("sqlParams");
                    }

                    // An empty array leaves the command unchanged. The loop below would do the
                    // same, so this is only an early return.
                    if (sqlParams.Length == 0)
                    {
                        return command;
                    }

                    // Null entries are skipped rather than rejected. The others are added in array
                    // order.
                    foreach (SqlParameter param in sqlParams.Where(param => param != null))
                    {
                        command.Parameters.Add(param);
                    }

                    return command;
                }

                /// <summary>
                /// The text is used as given, without meta-query rewriting. This overload also uses
                /// the single-argument GetNewDbCommand, so no connection is passed here.
                /// </summary>
                public static IDbCommand BuildCommand(String query, SqlParameter[] sqlParams)
                {
                    // Unlike the meta-query overloads, which reject only null, this one also
                    // rejects empty text.
                    if (String.IsNullOrEmpty(query))
                    {
                        throw new ArgumentException("command");
                    }

                    if (sqlParams == null)
                    {
                        throw new ArgumentNullException("sqlParams");
                    }

                    IDbCommand command = DataProvider.GetNewDbCommand(query);

                    if (sqlParams.Length == 0)
                    {
                        return command;
                    }

                    foreach (SqlParameter param in sqlParams.Where(param => param != null))
                    {
                        command.Parameters.Add(param);
                    }

                    return command;
                }

                /// <summary>
                /// Two sources of parameters are combined. The caller's SqlParameter entries are
                /// added first, and then FillParametersByObject runs with sourceObject and its
                /// attribute mapping.
                /// </summary>
                public static IDbCommand BuildCommand(String query, object sourceObject, SqlParameter[] sqlParams)
                {
                    if (query == null)
                    {
                        throw new ArgumentNullException("query");
                    }

                    if (sourceObject == null)
                    {
                        throw new ArgumentNullException("sourceObject");
                    }

                    if (sqlParams == null)
                    {
                        throw new ArgumentNullException("sqlParams");
                    }

                    // The runtime type of sourceObject drives both the SQL rewrite and the
                    // mapping, so a derived instance is mapped by its own type's attributes.
                    IDbCommand command =
                        DataProvider.GetNewDbCommand(
                            Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), DataProvider.GetNewDbConnection());

                    foreach (SqlParameter param in sqlParams.Where(param => param != null))
                    {
                        command.Parameters.Add(param);
                    }

                    return Core.FillParametersByObject(command, sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()));
                }

                /// <summary>
                /// Same as the previous overload but without extra parameters: the query is
                /// rewritten from sourceObject, a new unopened connection is attached, and
                /// parameters are filled from the attribute mapping.
                /// </summary>
                public static IDbCommand BuildCommand(String query, object sourceObject)
                {
                    if (query == null)
                    {
                        throw new ArgumentNullException("query");
                    }

                    if (sourceObject == null)
                    {
                        throw new ArgumentNullException("sourceObject");
                    }

                    IDbCommand command =
                        DataProvider.GetNewDbCommand(
                            Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), DataProvider.GetNewDbConnection());

                    return Core.FillParametersByObject(command, sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()));
                }

                /// <summary>
                /// Uses the caller's connection instead of creating one. Nothing here opens or
                /// closes it.
                /// </summary>
                public static IDbCommand BuildCommand(String query, object sourceObject, IDbConnection connection)
                {
                    if (query == null)
                    {
                        throw new ArgumentNullException("query");
                    }

                    if (sourceObject == null)
                    {
                        throw new ArgumentNullException("sourceObject");
                    }

                    IDbCommand command = DataProvider.GetNewDbCommand(
                            Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), connection);

                    return Core.FillParametersByObject(command, sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()));
                }

                /// <summary>
                /// Passes the caller's transaction to GetNewDbCommand instead of a connection. The
                /// rewrite and the attribute mapping are the same as above.
                /// </summary>
                public static IDbCommand BuildCommand(String query, object sourceObject, IDbTransaction transaction)
                {
                    if (query == null)
                    {
                        throw new ArgumentNullException("query");
                    }

                    if (sourceObject == null)
                    {
                        throw new ArgumentNullException("sourceObject");
                    }

                    IDbCommand command =
                        DataProvider.GetNewDbCommand(
                            Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), transaction);

                    return Core.FillParametersByObject(command, sourceObject,
                        Core.GetMappingByAttributes(sourceObject.GetType()));
                }

                /// <summary>
                /// In the named-set variants the query rewrite is unchanged, but parameters are
                /// filled from the mapping that Core.GetMappingBySet returns for propertiesSetName.
                /// The set name itself is passed to GetMappingBySet without any check here.
                /// </summary>
                public static IDbCommand BuildCommand(String query, object sourceObject, String propertiesSetName)
                {
                    if (query == null)
                    {
                        throw new ArgumentNullException("query");
                    }

                    if (sourceObject == null)
                    {
                        throw new ArgumentNullException("sourceObject");
                    }

                    IDbCommand command = DataProvider.GetNewDbCommand(
                        Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), DataProvider.GetNewDbConnection());

                    return Core.FillParametersByObject(command, sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName));
                }

                /// <summary>
                /// Named-set variant that uses the caller's connection.
                /// </summary>
                public static IDbCommand BuildCommand(String query, object sourceObject, String propertiesSetName, IDbConnection connection)
                {
                    if (query == null)
                    {
                        throw new ArgumentNullException("query");
                    }

                    if (sourceObject == null)
                    {
                        throw new ArgumentNullException("sourceObject");
                    }

                    IDbCommand command = DataProvider.GetNewDbCommand(
                            Core.MetaQueryToSql(query, sourceObject,
                                sourceObject.GetType()), connection);

                    return Core.FillParametersByObject(command, sourceObject,
                        Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName));
                }

                /// <summary>
                /// Named-set variant that uses the caller's transaction.
                /// </summary>
                public static IDbCommand BuildCommand(String query, object sourceObject, String propertiesSetName, IDbTransaction transaction)
                {
                    if (query == null)
                    {
                        throw new ArgumentNullException("query");
                    }

                    if (sourceObject == null)
                    {
                        throw new ArgumentNullException("sourceObject");
                    }

                    IDbCommand command =
                        DataProvider.GetNewDbCommand(
                            Core.MetaQueryToSql(query, sourceObject,
                                sourceObject.GetType()), transaction);

                    return Core.FillParametersByObject(command, sourceObject,
                        Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName));
                }
            }
        }
    }
}
