/*
 * Creates provider-specific ADO.NET objects (adapters, connections and commands) and reads reader
 * state, choosing the ODBC, OLE DB or SQL Server classes from the one shared Type setting. Each
 * factory switches on Type, casts any connection, command, transaction or reader passed in to that
 * provider's concrete class, and throws UnsupportedDataProviderTypeException for any other value.
 * Overloads that build their own connection from ORM.Core.ConnectionString call
 * Core.ConnectionAccessibleCheck first; those that receive a connection or transaction skip it.
 * Type must therefore be set before any call, and every object passed in must come from the same
 * provider.
 */
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static class DataProvider
        {
            #region Variables

            /// <summary>
            /// Process-wide and unsynchronized; every method here reads it at call time, so
            /// changing it affects all later calls, including those handed objects made under the
            /// old provider.
            /// </summary>
            private static ProviderType _provider;
            public static ProviderType Type
            {
                get { return _provider; }
                set { _provider = value; }
            }

            #endregion

            #region Methods


            /// <summary>
            /// Get instance of new data adapter
            /// </summary>
            /// <param name="selectQuery">The SQL query, which data adapters bind to</param>
            /// <returns><c>IDbDataAdapter</c> instance</returns>
            public static IDbDataAdapter
                GetNewDataAdapter(string selectQuery)
            {
                // Called first so its check runs before anything is built; GetNewDbConnection
                // below calls it a second time.
                Core.ConnectionAccessibleCheck();

                switch (Type)
                {
                    case ProviderType.ODBC:
                        // The adapter gets a new, closed connection; DbDataAdapter.Fill opens and
                        // closes a closed connection itself, and nothing here disposes it.
                        return new OdbcDataAdapter(selectQuery, (OdbcConnection)GetNewDbConnection());
                    case ProviderType.OleDb:
                        return new OleDbDataAdapter(selectQuery, (OleDbConnection)GetNewDbConnection());
                    case ProviderType.SQL:
                        return new SqlDataAdapter(selectQuery, (SqlConnection)GetNewDbConnection());
                    default:
                        // Any ProviderType value other than the three above ends here.
                        throw new Exceptions.UnsupportedDataProviderTypeException();
                }
            }

            /// <summary>
            /// Get instance of new data adapter
            /// </summary>
            /// <returns><c>IDbDataAdapter</c> instance</returns>
            public static IDbDataAdapter
                GetNewDataAdapter(IDbCommand command)
            {
                Core.ConnectionAccessibleCheck();

                switch (Type)
                {
                    case ProviderType.ODBC:
                        // The cast needs command to be of the current provider's class: with Type
                        // set to SQL, passing an OdbcCommand throws InvalidCastException.
                        return new OdbcDataAdapter((OdbcCommand)command);
                    case ProviderType.OleDb:
                        return new OleDbDataAdapter((OleDbCommand)command);
                    case ProviderType.SQL:
                        return new SqlDataAdapter((SqlCommand)command);
                    default:
                        throw new Exceptions.UnsupportedDataProviderTypeException();
                }
            }


            /// <summary>
            /// Get instance of new data adapter
            /// </summary>
            /// <param name="selectQuery">The SQL query, which data adapters bind to</param>
            /// <returns><c>IDbDataAdapter</c> instance</returns>
            public static IDbDataAdapter
                GetNewDataAdapter(string selectQuery, IDbConnection connection)
            {
                // No ConnectionAccessibleCheck here, because the connection comes from the caller,
                // who owns its state and lifetime.
                switch (Type)
                {
                    case ProviderType.ODBC:
                        return new OdbcDataAdapter(selectQuery, (OdbcConnection)connection);
                    case ProviderType.OleDb:
                        return new OleDbDataAdapter(selectQuery, (OleDbConnection)connection);
                    case ProviderType.SQL:
                        return new SqlDataAdapter(selectQuery, (SqlConnection)connection);
                    default:
                        throw new Exceptions.UnsupportedDataProviderTypeException();
                }
            }


            /// <summary>
            /// Get instance of new <c>IDbConnection</c>
            /// </summary>
            /// <returns><c>IDbConnection</c> instance</returns>
            public static IDbConnection
                GetNewDbConnection()
            {
                Core.ConnectionAccessibleCheck();

                switch (Type)
                {
                    case ProviderType.ODBC:
                        // Each call returns a fresh, unopened connection; the caller opens and
                        // disposes it, as DataQueries.Command(IDbCommand) does inside a using
                        // block.
                        return new OdbcConnection(ORM.Core.ConnectionString);
                    case ProviderType.OleDb:
                        return new OleDbConnection(ORM.Core.ConnectionString);
                    case ProviderType.SQL:
                        return new SqlConnection(ORM.Core.ConnectionString);
                    default:
                        throw new Exceptions.UnsupportedDataProviderTypeException();
                }
            }

            /// <summary>
            /// Get instance of new <c>IDbCommand</c>
            /// </summary>
            /// <returns><c>IDbCommand</c> instance</returns>
            public static IDbCommand
                GetNewDbCommand(string query, IDbConnection connection)
            {
                // Same cast rule as the adapter overloads: connection must match Type, while a
                // null connection casts to null without error.
                switch (Type)
                {
                    case ProviderType.ODBC:
                        return new OdbcCommand(query, (OdbcConnection)connection);
                    case ProviderType.OleDb:
                        return new OleDbCommand(query, (OleDbConnection)connection);
                    case ProviderType.SQL:
                        return new SqlCommand(query, (SqlConnection)connection);
                    default:
                        throw new Exceptions.UnsupportedDataProviderTypeException();
                }
            }

            /// <summary>
            /// Get instance of new <c>IDbCommand</c>
            /// </summary>
            /// <returns><c>IDbCommand</c> instance</returns>
            public static IDbCommand
                GetNewDbCommand(string query)
            {
                switch (Type)
                {
                    case ProviderType.ODBC:
                        // The command is built with no connection; DataQueries.Command(IDbCommand)
                        // and GetScalar(IDbCommand) see the null Connection and open a temporary
                        // one from GetNewDbConnection.
                        return new OdbcCommand(query, null);
                    case ProviderType.OleDb:
                        return new OleDbCommand(query, null);
                    case ProviderType.SQL:
                        return new SqlCommand(query, null);
                    default:
                        throw new Exceptions.UnsupportedDataProviderTypeException();
                }
            }

            /// <summary>
            /// Get instance of new <c>IDbCommand</c>
            /// </summary>
            /// <returns><c>IDbCommand</c> instance</returns>
            public static IDbCommand
                GetNewDbCommand(string query, IDbTransaction transaction)
            {
                switch (Type)
                {
                    case ProviderType.ODBC:
                        // Both the connection and the transaction are taken from transaction, so
                        // the two always match; transaction itself must not be null.
                        return new OdbcCommand(query, (OdbcConnection)transaction.Connection, (OdbcTransaction)transaction);
                    case ProviderType.OleDb:
                        return new OleDbCommand(query, (OleDbConnection)transaction.Connection, (OleDbTransaction)transaction);
                    case ProviderType.SQL:
                        return new SqlCommand(query, (SqlConnection)transaction.Connection, (SqlTransaction)transaction);
                    default:
                        throw new Exceptions.UnsupportedDataProviderTypeException();
                }
            }

            /// <summary>
            /// Check if data reader has rows
            /// </summary>
            /// <param name="dataReader"><c>IDataReader</c> from witch want to check data</param>
            public static bool
                IsHasRows(IDataReader dataReader)
            {
                // Checked before the switch, so a null reader fails with ArgumentNullException
                // even when Type is unsupported.
                if (dataReader == null) throw new System.ArgumentNullException("dataReader");

                switch (Type)
                {
                    case ProviderType.ODBC:
                        // IDataReader has no HasRows member, so the reader is cast to the current
                        // provider's concrete class; a reader from another provider throws
                        // InvalidCastException.
                        return ((OdbcDataReader)dataReader).HasRows;
                    case ProviderType.OleDb:
                        return ((OleDbDataReader)dataReader).HasRows;
                    case ProviderType.SQL:
                        return ((SqlDataReader)dataReader).HasRows;
                    default:
                        throw new Exceptions.UnsupportedDataProviderTypeException();
                }
            }
            #endregion
        }
    }
}
