using System;
using System.Data;
using System.Data.SqlClient;

namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static partial class DataQueries
        {
            /// <summary>
            /// Command witch aggregate last exception
            /// </summary>
            public static Exception LastException;

            #region Methods

            /// <summary>
            /// Execute command and return recordet
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <returns> Number of recordet </returns>
            public static int Command(string query)
            {
                return Command(query, false);
            }

            /// <summary>
            /// Execute command and return recordet
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sqlParameters"> SQLParameter array to fill into command The SQL parameters will replace meta parameters in query string</param>
            /// <returns> Number of recordet </returns>
            public static int Command(string query, SqlParameter[] sqlParameters)
            {
                return Command(Build.BuildCommand(query, sqlParameters));
            }

            /// <summary>
            /// Execute command and return recordet
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sqlParameters"> SQLParameter array to fill into command The SQL parameters will replace meta parameters in query string</param>
            /// <param name="transaction"> Transaction object </param>
            /// <returns> Number of recordet </returns>
            public static int Command(string query, SqlParameter[] sqlParameters, IDbTransaction transaction)
            {
                return Command(Build.BuildCommand(DataProvider.GetNewDbCommand(query, transaction), sqlParameters));
            }

            /// <summary>
            /// Execute command and return recordet
            /// </summary>
            /// <param name="query"> The SQL query</param>
            /// <param name="connection"> Connection object</param>
            /// <returns> Number of recordet</returns>
            public static int Command(string query, IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (connection == null) throw new ArgumentNullException("connection");

                return Core.ExecuteNonQuery(query, connection);
            }

            /// <summary>
            /// Execute command and return recordet
            /// </summary>
            /// <param name="query"> The SQL query</param>
            /// <param name="transaction"> Transaction object</param>
            /// <returns> Number of recordet</returns>
            public static int Command(string query, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (transaction == null) throw new ArgumentNullException("transaction");

                return DataProvider.GetNewDbCommand(query, transaction).ExecuteNonQuery();
            }

            /// <summary>
            /// Execute command and return recordet
            /// </summary>
            /// <param name="command"> The command to execute</param>
            /// <returns> Number of recordet</returns>
            public static int Command(IDbCommand command)
            {
                // -1 is returned when execution fails on a connection opened here.
                int rowResult = -1;


                if (command == null) throw new ArgumentNullException("command");

                // With no connection a temporary one is opened, used and disposed; a connection
                // already set is used as it is and must be open already.
                if (command.Connection == null)
                {
                    using (command.Connection = DataProvider.GetNewDbConnection())
                    {
                        try
                        {
                            command.Connection.Open();

                            rowResult = command.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // Errors on the temporary connection are swallowed; the exception is
                            // kept in the shared static LastException, which later failures
                            // overwrite.
                            rowResult = -1;
                            LastException = ex;
                        }
                        finally
                        {
                            if (command.Connection.State == ConnectionState.Open)
                            {
                                command.Connection.Close();
                            }
                        }
                    }
                }
                else
                {
                    // On a caller's connection exceptions propagate instead of being stored.
                    rowResult = command.ExecuteNonQuery();
                }

                return rowResult;
            }

            /// <summary>
            /// Execute command and return recordet
            /// </summary>
            /// <param name="query"> The SQL query</param>
            /// <param name="autoRollBackTransaction"> Transaction is automatically aborted if error </param>
            /// <returns> Number of recordet</returns>
            public static int Command(string query, bool autoRollBackTransaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                if (autoRollBackTransaction)
                {
                    // The rollback variant runs inside a transaction it owns.
                    return Core.ExecuteNonQueryAutoTransactionRollBack(query);
                }

                return Core.ExecuteNonQuery(query);
            }

            /// <summary>
            /// Execute command and return number of recordets
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <returns> The number of recordets affected </returns>
            public static int Command(string query, object sourceObject)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");


                // The command gets no connection here, so Command opens, uses and disposes a
                // temporary one.
                return
                    Command(Core.FillParametersByObject(
                        DataProvider.GetNewDbCommand(
                            Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType())),
                        sourceObject,
                        Core.GetMappingByAttributes(sourceObject.GetType())
                    ));
            }

            /// <summary>
            /// Execute command and return number of recordets
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <param name="sqlParamters"> Additional SQL paramters </param>
            /// <returns> The number of recordets affected </returns>
            public static int Command(string query, object sourceObject, SqlParameter[] sqlParameters)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                // Explicit parameters are added first; mapped properties with the same names
                // overwrite their values.
                return
                    Command(Core.FillParametersByObject(
                        Build.BuildCommand(
                            DataProvider.GetNewDbCommand(
                                Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType())),
                            sqlParameters),
                        sourceObject,
                        Core.GetMappingByAttributes(sourceObject.GetType())
                    ));
            }

            /// <summary>
            /// Execute command and return number of recordets
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <param name="sqlParamters"> Additional SQL paramters </param>
            /// <param name="transaction"> Transaction object </param>
            /// <returns> Number of recordets </returns>
            public static int Command(string query, object sourceObject, SqlParameter[] sqlParameters, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");
                if (transaction == null) throw new ArgumentNullException("transaction");
                // Checked before the command is built because GetNewDbCommand reads the
                // transaction's connection.
                if (transaction.Connection == null) throw new ArgumentNullException("transaction.Connection");

                return
                    Core.FillParametersByObject(
                        Build.BuildCommand(
                            DataProvider.GetNewDbCommand(
                                Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()),
                                transaction),
                            sqlParameters),
                        sourceObject,
                        Core.GetMappingByAttributes(sourceObject.GetType())
                    )
                    .ExecuteNonQuery();
            }

            /// <summary>
            /// Execute command and return number of recordets
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <param name="connection"> Connection object </param>
            /// <returns> Number of recordets </returns>
            public static int Command(string query, object sourceObject, IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (connection == null) throw new ArgumentNullException("connection");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                return Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), connection),
                    sourceObject,
                    Core.GetMappingByAttributes(sourceObject.GetType()))
                    .ExecuteNonQuery();
            }

            /// <summary>
            /// Execute command and return number of recordets
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <param name="transaction"> Transaction object </param>
            /// <returns> Number of recordets </returns>
            public static int Command(string query, object sourceObject, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (transaction == null) throw new ArgumentNullException("transaction");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                // The transaction's connection is not checked for null here, unlike the overload
                // with a parameter array.
                return Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), transaction),
                    sourceObject,
                    Core.GetMappingByAttributes(sourceObject.GetType()))
                    .ExecuteNonQuery();
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="command"> The command to execute </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(IDbCommand command)
            {
                object result = null;

                if (command == null) throw new ArgumentNullException("command");

                if (command.Connection == null)
                {
                    // A temporary connection is assigned, opened and disposed; any failure gives
                    // null, indistinguishable from a null scalar.
                    using (command.Connection = DataProvider.GetNewDbConnection())
                    {
                        try
                        {
                            command.Connection.Open();

                            result = command.ExecuteScalar();
                        }
                        catch
                        {
                            // Unlike Command, the exception is discarded and LastException is left
                            // unchanged.
                            result = null;
                        }
                        finally
                        {
                            if (command.Connection.State == ConnectionState.Open)
                            {
                                command.Connection.Close();
                            }
                        }
                    }
                }
                else
                {
                    // A connection already on the command must be open; exceptions propagate.
                    result = command.ExecuteScalar();
                }
                return result;
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                return Core.ExecuteScalar(query);
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sqlParameters"> Additional SQL paramters </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query, SqlParameter[] sqlParameters)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                object result = null;

                var command = Build.BuildCommand(query, sqlParameters);

                // The built command always gets a new connection, replacing any it had.
                using (command.Connection = DataProvider.GetNewDbConnection())
                {
                    try
                    {
                        command.Connection.Open();

                        // Any failure, including on open, returns null.
                        result = Core.ExecuteScalar(command);
                    }
                    catch
                    {
                        result = null;
                    }

                    finally   // Try finaly za zatwaranje konekcije ako je uspesna konekcija
                    {
                        if (command.Connection.State == ConnectionState.Open)
                        {
                            command.Connection.Close();
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sqlParameters"> Additional SQL paramters </param>
            /// <param name="transaction"> Transaction object </param> 
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query, SqlParameter[] sqlParameters, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (transaction == null) throw new ArgumentNullException("transaction");
                if (transaction.Connection == null) throw new ArgumentNullException("transaction.Connection");


                return Core.ExecuteScalar(Build.BuildCommand(DataProvider.GetNewDbCommand(query, transaction), sqlParameters));
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="connection"> Connection object </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query, IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (connection == null) throw new ArgumentNullException("connection");

                return Core.ExecuteScalar(query, connection);
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="transaction"> Transaction object </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (transaction == null) throw new ArgumentNullException("transaction");

                // Runs within the transaction on its connection; no error is swallowed.
                return DataProvider.GetNewDbCommand(query, transaction).ExecuteScalar();
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <param name="connection"> Connection object </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query, object sourceObject, IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (connection == null) throw new ArgumentNullException("connection");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                return Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), connection),
                    sourceObject,
                    Core.GetMappingByAttributes(sourceObject.GetType()))
                    .ExecuteScalar();
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <param name="transaction"> Transaction object </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query, object sourceObject, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (transaction == null) throw new ArgumentNullException("transaction");
                if (transaction.Connection == null)  throw new ArgumentNullException("transaction.Connection");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                return Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), transaction),
                    sourceObject,
                    Core.GetMappingByAttributes(sourceObject.GetType()))
                    .ExecuteScalar();
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query, object sourceObject)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                // The command has no connection here, so GetScalar opens a temporary one.
                return GetScalar(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType())),
                    sourceObject,
                    Core.GetMappingByAttributes(sourceObject.GetType())));
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <param name="sqlParameters"> Additional SQL paramters </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query, object sourceObject, SqlParameter[] sqlParameters)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                // The command has no connection either, so GetScalar opens a temporary one; explicit
                // parameters are added before the mapped ones, which overwrite them by name.
                return GetScalar(Core.FillParametersByObject(Build.BuildCommand(DataProvider.GetNewDbCommand(Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType())), sqlParameters),
                    sourceObject,
                    Core.GetMappingByAttributes(sourceObject.GetType())));
            }

            /// <summary>
            /// Execute query and return first element of first tuple of resulting table
            /// </summary>
            /// <param name="query"> The SQL query </param>
            /// <param name="sourceObject"> Source object instance </param>
            /// <param name="sqlParameters"> Additional SQL paramters </param>
            /// <param name="transaction"> Transaction object </param>
            /// <returns> Value, first attribute of first returned tuple </returns>
            public static object GetScalar(string query, object sourceObject, SqlParameter[] sqlParameters, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (transaction == null) throw new ArgumentNullException("transaction");
                if (transaction.Connection == null) throw new ArgumentNullException("transaction.Connection");
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                return Core.FillParametersByObject(Build.BuildCommand(DataProvider.GetNewDbCommand(Core.MetaQueryToSql(query, sourceObject, sourceObject.GetType()), transaction), sqlParameters),
                    sourceObject,
                    Core.GetMappingByAttributes(sourceObject.GetType()))
                    .ExecuteScalar();
            }

            #endregion
        }
    }
}
