namespace Tortalor.KORM
{
    using System;
    using System.Data;

    public static partial class ORM
    {
        /// <summary>
        /// Это партиал-класс, в котором указаны функции для получения табличных данных из базы данных.
        /// </summary>
        public static partial class DataQueries
        {

            /// <summary>
            /// Создает и возвращает IDataReader по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базе данных.</param>
            /// <param name="sourceObject">Объект с параметрами для сопровождения SQL-запроса.</param>
            public static IDataReader GetDataReader(string query, Object sourceObject)
            {
                // Arguments are checked before any connection is created, so a rejected call never
                // opens one. An empty query is refused the same way as a null one, with
                // ArgumentException.
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentException("query");
                if (sourceObject ==
                    null)
                    throw new ArgumentNullException("sourceObject");
                // This stays null if anything inside the try fails. For this overload, null is the
                // only way a failure reaches the caller.
                IDataReader dataReader = null;
                IDbConnection dbConnection = ORM.
                    DataProvider.GetNewDbConnection();
                {
                    try
                    {
                        dbConnection.
                            Open();
                        // MetaQueryToSql first expands the query text against the object.
                        // Parameters are then filled from the attribute mapping of the runtime
                        // type, so a subclass is mapped by its own attributes and not by the
                        // declared type of the argument.
                        dataReader = ORM.
                            Core.FillParametersByObject(ORM.
                                DataProvider.GetNewDbCommand(ORM.
                                    Core.MetaQueryToSql(query, sourceObject, sourceObject.
                                        GetType()), dbConnection), sourceObject, ORM.
                                Core.GetMappingByAttributes(sourceObject.
                                    GetType())).
                            ExecuteReader(CommandBehavior.
                                CloseConnection);
                    }
                    catch
                    {
                        // The bare catch turns every failure into a null return, including a
                        // failed Open or a bad query. No exception reaches the caller from this
                        // overload.
                        dataReader = null;
                    }
                    finally
                    {
                        // The connection is released here only when no reader is returned. A
                        // returned reader closes it itself through CommandBehavior.CloseConnection.
                        if (dataReader == null)
                            dbConnection.
                                Dispose();
                    }
                }
                return dataReader;
            }

            /// <summary>
            /// Создает и возвращает IDataReader по заданной базовой команде.
            /// </summary>
            /// <param name="command">Базовая команда.<para>Can`t be null.</para><para>Property 'CommandText' can`t be null or empty.</para></param>
            /// <param name="sourceObject">Объект с параметрами для сопровождения SQL-запроса.</param>
            public static IDataReader GetDataReader(IDbCommand command, Object sourceObject)
            {
                // sourceObject is checked before command here, so a call with both null reports
                // sourceObject.
                if (sourceObject ==
                    null)
                    throw new ArgumentNullException("sourceObject");
                if (command ==
                    null)
                    throw new ArgumentNullException("command");
                if (String.
                    IsNullOrEmpty(command.
                        CommandText))
                    throw new ArgumentException("Property 'CommandText' in argument 'command', can`t be null or empty.");
                // A command without a connection gets a new default connection. A connection
                // already set on the command is kept as it is.
                IDbConnection createdConnection = null;
                if (command.
                        Connection ==
                    null)
                    command.
                        Connection = createdConnection = ORM.
                            DataProvider.GetNewDbConnection();
                // With CommandBehavior.CloseConnection, closing the returned reader also closes
                // the command's connection, so the caller must dispose the reader to release it.
                // Exceptions are passed on to the caller.
                try
                {
                    if (createdConnection != null)
                        createdConnection.
                            Open();
                    return ORM.
                        Core.FillParametersByObject(command, sourceObject, ORM.
                            Core.GetMappingByAttributes(sourceObject.
                                GetType())).
                        ExecuteReader(CommandBehavior.
                            CloseConnection);
                }
                catch
                {
                    if (createdConnection != null)
                        createdConnection.
                            Dispose();
                    throw;
                }
            }

            /// <summary>
            /// Создает и возвращает IDataReader по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базе данных.</param>
            /// <param name="sourceObject">Объект с параметрами для сопровождения SQL-запроса.</param>
            /// <param name="connection">Соедениение к базе данных.</param>
            public static IDataReader GetDataReader(string query, Object sourceObject, IDbConnection connection)
            {
                // All three arguments are required, and they are checked in the order query,
                // sourceObject, connection.
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentException("query");
                if (sourceObject ==
                    null)
                    throw new ArgumentNullException("sourceObject");
                if (connection ==
                    null)
                    throw new ArgumentNullException("connection");
                // The command runs on the caller's connection. Because of
                // CommandBehavior.CloseConnection, closing the reader also closes that connection,
                // so the caller has to reopen it before using it again.
                return ORM.
                    Core.FillParametersByObject(ORM.
                        DataProvider.GetNewDbCommand(ORM.
                            Core.MetaQueryToSql(query, sourceObject, sourceObject.
                                GetType()), connection), sourceObject, ORM.
                        Core.GetMappingByAttributes(sourceObject.
                            GetType())).
                    ExecuteReader(CommandBehavior.
                        CloseConnection);
            }

            /// <summary>
            /// Создает и возвращает IDataReader по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базе данных.</param>
            /// <param name="sourceObject">Объект с параметрами для сопровождения SQL-запроса.</param>
            /// <param name="transaction">Транзакция, которая будет использована для этой команды.</param>
            public static IDataReader GetDataReader(string query, Object sourceObject, IDbTransaction transaction)
            {
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentException("query");
                if (sourceObject ==
                    null)
                    throw new ArgumentNullException("sourceObject");
                if (transaction ==
                    null)
                    throw new ArgumentNullException("transaction");
                // A transaction whose Connection is null is rejected before any other work starts.
                if (transaction.
                        Connection ==
                    null)
                    throw new ArgumentException("Property 'transaction.Connection' can`t be null.");
                IDataReader dataReader = null;
                try
                {
                    // The command runs inside the transaction on its connection. Closing the
                    // reader does not close that connection.
                    dataReader = ORM.
                        Core.FillParametersByObject(ORM.
                            DataProvider.GetNewDbCommand(ORM.
                                Core.MetaQueryToSql(query, sourceObject, sourceObject.
                                    GetType()), transaction), sourceObject, ORM.
                            Core.GetMappingByAttributes(sourceObject.
                                GetType())).
                        ExecuteReader();
                }
                catch
                {
                    // As in the overload without a transaction, any failure gives a null
                    // result instead of an exception.
                    dataReader = null;
                }
                return dataReader;
            }

            #region GetDataReader-WithoutParameters
            /// <summary>
            /// Создает и возвращает IDataReader по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базе данных.</param>
            public static IDataReader GetDataReader(string query)
            {
                // This is a plain query with no parameter object. Failures are reported by a null
                // return, as in the overloads above.
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentException("query");
                IDataReader dataReader = null;
                IDbConnection dbConnection = ORM.
                    DataProvider.GetNewDbConnection();
                {
                    try
                    {
                        dbConnection.
                            Open();
                        // The command is bound to the connection opened just above.
                        dataReader = ORM.
                            DataProvider.GetNewDbCommand(query, dbConnection).
                            ExecuteReader(CommandBehavior.
                                CloseConnection);
                    }
                    catch
                    {
                        dataReader = null;
                    }
                    finally
                    {
                        // A returned reader closes the connection itself through
                        // CommandBehavior.CloseConnection.
                        if (dataReader == null)
                            dbConnection.
                                Dispose();
                    }
                }
                return dataReader;
            }

            /// <summary>
            /// Создает и возвращает IDataReader по заданному запросу.
            /// </summary>
            /// <param name="command">Базовая команда.
            /// <para>Can`t be null.</para>
            /// <para>Property 'CommandText' can`t be null or empty.</para>
            /// </param>
            /// <param name="connection">Соедениение к базе данных.</param>
            public static IDataReader GetDataReader(IDbCommand command, IDbConnection connection)
            {
                if (command ==
                    null)
                    throw new ArgumentNullException("command");
                if (String.
                    IsNullOrEmpty(command.
                        CommandText))
                    throw new ArgumentException("Property 'CommandText' in argument 'command', can`t be null or empty.");
                if (connection ==
                    null)
                    throw new ArgumentNullException("connection");
                // The supplied connection replaces any connection the command already had.
                command.
                    Connection = connection;
                // No CommandBehavior is given, so closing the reader leaves the caller's
                // connection open. The caller owns both the reader and the connection.
                return command.
                    ExecuteReader();
            }

            /// <summary>
            /// Создает и возвращает IDataReader по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базе данных.</param>
            /// <param name="connection">Соедениение к базе данных.</param>
            public static IDataReader GetDataReader(string query, IDbConnection connection)
            {
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentException("query");
                if (connection ==
                    null)
                    throw new ArgumentNullException("connection");
                // The reader is opened without CommandBehavior.CloseConnection, so the connection
                // stays under the caller's control after the reader is closed.
                return ORM.
                    DataProvider.GetNewDbCommand(query, connection).
                    ExecuteReader();
            }

            /// <summary>
            /// Создает и возвращает IDataReader по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базе данных.</param>
            /// <param name="transaction">Транзакция, которая будет использована для этой команды.</param>
            public static IDataReader GetDataReader(string query, IDbTransaction transaction)
            {
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentException("query");
                if (transaction ==
                    null)
                    throw new ArgumentNullException("transaction");
                if (transaction.
                        Connection ==
                    null)
                    throw new ArgumentException("Property 'transaction.Connection' can`t be null.");
                // The command is created from the transaction. Closing the reader does not close
                // the transaction's connection.
                return ORM.
                    DataProvider.GetNewDbCommand(query, transaction).
                    ExecuteReader();
            }
            #endregion

            /// <summary>
            /// Создает и возращает IDataAдapter по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базае данных.</param>
            public static IDataAdapter GetDataAdapter(string query)
            {
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentException("query");
                // Nothing is opened here. The adapter works with whatever connection
                // GetNewDataAdapter gives it.
                return ORM.
                    DataProvider.GetNewDataAdapter(query);
            }

            /// <summary>
            /// Создает и возвращает IDataAdapter по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базае данных.</param>
            /// <param name="sourceObject">Объект с параметрами для сопровождения SQL-запроса.</param>
            public static IDataAdapter GetDataAdapter(string query, Object sourceObject)
            {
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentException("query");
                if (sourceObject ==
                    null)
                    throw new ArgumentNullException("sourceObject");
                // The parameterized command is created without an explicit connection and handed
                // to the adapter. No connection is opened or closed in this method.
                return ORM.
                    DataProvider.GetNewDataAdapter(ORM.
                        Core.FillParametersByObject(ORM.
                            DataProvider.GetNewDbCommand(ORM.
                                Core.MetaQueryToSql(query, sourceObject, sourceObject.
                                    GetType())), sourceObject, ORM.
                            Core.GetMappingByAttributes(sourceObject.
                                GetType())));
            }

            /// <summary>
            /// Создает и возвращает IDataAdapter по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базае данных.</param>
            /// <param name="sourceObject">Объект с параметрами для сопровождения SQL-запроса.</param>
            /// <param name="connection">Соедениение к базе данных.</param>
            public static IDataAdapter GetDataAdapter(string query, Object sourceObject, IDbConnection connection)
            {
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentException("query");
                if (sourceObject ==
                    null)
                    throw new ArgumentNullException("sourceObject");
                if (connection ==
                    null)
                    throw new ArgumentNullException("connection");
                // The adapter's command uses the caller's connection, and its state is left as it
                // is.
                return ORM.
                    DataProvider.GetNewDataAdapter(ORM.
                        Core.FillParametersByObject(ORM.
                            DataProvider.GetNewDbCommand(ORM.
                                Core.MetaQueryToSql(query, sourceObject, sourceObject.
                                    GetType()), connection), sourceObject, ORM.
                            Core.GetMappingByAttributes(sourceObject.
                                GetType())));
            }

            /// <summary>
            /// Создает и возвращает IDataAdapter по заданному запросу.
            /// </summary>
            /// <param name="command">Базовая команда.
            /// <para>Can`t be null.</para>
            /// <para>Property 'CommandText' can`t be null or empty.</para>
            /// </param>
            public static IDataAdapter GetDataAdapter(IDbCommand command)
            {
                if (command ==
                    null)
                    throw new ArgumentNullException("command");
                if (String.
                    IsNullOrEmpty(command.
                        CommandText))
                    throw new ArgumentException("Property 'CommandText' in argument 'command', can`t be null or empty.");
                IDataAdapter dataAdapter = null;
                // Only a command without a connection gets one here. A command that already has a
                // connection goes straight to GetNewDataAdapter, and no exception handling applies
                // on that path.
                if (command.
                        Connection ==
                    null)
                {
                    // The assignment stores the new connection on the command. The command keeps
                    // this connection as its Connection after the method returns.
                    command.
                        Connection = ORM.
                        DataProvider.GetNewDbConnection();
                    {
                        try
                        {
                            command.
                                Connection.Open();
                            dataAdapter = ORM.
                                DataProvider.GetNewDataAdapter(command);
                        }
                        catch
                        {
                            // Any failure while opening the connection or creating the adapter
                            // gives a null result.
                            dataAdapter = null;
                        }
                        finally
                        {
                            if (command.
                                    Connection.State == ConnectionState.Open)
                                command.
                                    Connection.Close();
                        }
                    }
                }
                else
                    dataAdapter = ORM.
                        DataProvider.GetNewDataAdapter(command);
                return dataAdapter;
            }

            /// <summary>
            /// Создает и возвращает IDataAdapter по заданному запросу.
            /// </summary>
            /// <param name="query">SQL-запрос к базае данных.</param>
            /// <param name="connection">Открытое соедениение к базе данных.</param>
            public static IDataAdapter GetDataAdapter(string query, IDbConnection connection)
            {
                // This overload throws ArgumentNullException for an empty query as well. Since
                // that type derives from ArgumentException, callers catching ArgumentException
                // still receive it.
                if (String.
                    IsNullOrEmpty(query))
                    throw new ArgumentNullException("query");
                if (connection ==
                    null)
                    throw new ArgumentNullException("connection");
                return ORM.
                    DataProvider.GetNewDataAdapter(query, connection);
            }
        }
    }
}
