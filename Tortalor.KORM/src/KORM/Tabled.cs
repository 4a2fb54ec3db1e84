using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Linq;
using System.Reflection;

using Tortalor.KORM.Exceptions;

namespace Tortalor.KORM
{
    public static partial class ORM
    {
        /// <summary>
        /// Sql queries with data tables.
        /// <remarks>Sql queries (or parts of queries) Rules.<para/>
        /// You should use words 'TABLE' and 'COLUMN' for table name or column name in SQL Query. After execution this words will be replased.<para/>
        /// You should use constant symbols for paramaters ("@") its symbols will not be replacement. In using ADO.NET parameters
        /// these symbols will become provider-specific object. Column name will be determinate by attribute ColumnAttribute or by object field name.
        /// </remarks>
        /// </summary>
        public static partial class DataQueries
        {
            /// <summary>
            /// Operation with one selected table.
            /// <remarks>Sql queries (or parts of queries) Rules.<para/>
            /// You should use words 'TABLE' and 'COLUMN' for table name or column name in SQL Query. After execution this words will be replased.<para/>
            /// You should use constant symbols for paramaters ("@") its symbols will not be replacement. In using ADO.NET parameters
            /// these symbols will become provider-specific object. Column name will be determinate by attribute ColumnAttribute or by object field name.
            /// </remarks>
            /// </summary>
            public static partial class Tabled
            {
                #region primary generator
                /// <summary>
                /// Generate SQL INSERT command with identity and return this object with key field, setting by insert identity.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="tableName">Name of table.</param>
                /// <param name="connection">Database connection.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentity(object sourceObject, string tableName, IDbConnection connection)
                {
                    // Only the connection is checked here; a null sourceObject fails on the next
                    // line with NullReferenceException, not ArgumentNullException.
                    if (connection == null)
                        throw new ArgumentNullException("connection");
                    Type objectType = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");

                    //insert new
                    object objScalar = null;
                    // The provider decides the shape of the round trip. SqlClient gets a query
                    // built with the last flag true and reads the identity from the same command,
                    // while every other provider runs a plain insert and then asks for the
                    // identity in a second command.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        // The mapping is fetched twice, once to build the SQL text and once to
                        // bind the parameters. Both calls use the same type, so the parameter
                        // names match the placeholders in the generated query.
                        objScalar = Core.ExecuteScalar(
                            Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, true),
                                connection), sourceObject, Core.GetMappingByAttributes(sourceObject.GetType())));
                    }
                    else
                    {
                        // The insert runs first and the identity is read afterwards. Reversing the
                        // two commands would return the identity of an earlier insert, or none at
                        // all.
                        Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, false),
                                connection), sourceObject, Core.GetMappingByAttributes(sourceObject.GetType())));

                        // The identity query must run on the same connection as the insert,
                        // because the session-scoped identity is only visible there.
                        objScalar = Core.ExecuteScalar("SELECT @@IDENTITY;", connection);
                    }

                    // The key is looked up only after the row is written. A type with zero or
                    // several key properties therefore still gets its row inserted before this
                    // throws.
                    List<PropertyInfo> keyFields = Core.GetKeyFieldsList(objectType);
                    // Exactly one key property is required, so keyFields[0] below is the only key.
                    if (keyFields.Count > 1)
                        throw new AnAmbigiosKeyFieldException(objectType.Name);
                    else if (keyFields.Count == 0)
                        throw new KeyFieldAttributeNotFoundException(objectType.Name);

                    //setting key field identity
                    if (keyFields[0].PropertyType.IsValueType && objScalar == null)
                        return null;
                    // Below, a null scalar for a value-type key returns null instead of the
                    // object. The row may already exist, so callers must treat null as "identity
                    // unknown", not "nothing inserted".
                    try
                    {
                        // Convert.ChangeType narrows the provider's identity type, often decimal
                        // for @@IDENTITY, to the key's type; for example 42m becomes int 42. A
                        // value outside the key type's range throws OverflowException, which is
                        // not caught here. A nullable key type also fails here, because ChangeType
                        // cannot target Nullable<T>, and that InvalidCastException is rethrown
                        // below.
                        keyFields[0].SetValue(sourceObject, Convert.ChangeType(objScalar, keyFields[0].PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        // objScalar is non-null on this path, because ChangeType(null, T) either
                        // returns null for a reference type or throws something other than
                        // InvalidCastException for a value type.
                        throw new KeyFieldInvalidTypeException(objectType.Name, keyFields[0].PropertyType.Name, objScalar.GetType().Name);
                    }
                    // The same instance that was passed in is returned, now carrying its new key.
                    return sourceObject;
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and return this object with key field, setting by insert identity.<para/>
                /// Table name is taken from the 'ClassMap' attribute of the object class.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="transaction">Sql transaction.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentity(object sourceObject, IDbTransaction transaction)
                {
                    // Table name comes from the ClassMap attribute; a class without it is rejected
                    // before any SQL is built.
                    if (transaction == null)
                        throw new ArgumentNullException("transaction");
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    // Delegates to the overload below that takes a table name and a transaction,
                    // so an explicit ID is not inserted on this path.
                    return InsertIdentity(sourceObject, tableName, transaction);
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and return this object with key field, setting by insert identity.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="tableName">Name of table.</param>
                /// <param name="transaction">Sql transaction.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentity(object sourceObject, string tableName, IDbTransaction transaction)
                {
                    // Passing false keeps identity generation on the database side.
                    return InsertIdentity(sourceObject, tableName, transaction, false);
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and return this object with key field, setting by insert identity.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="tableName">Name of table.</param>
                /// <param name="transaction">Sql transaction.</param>
                /// <param name="needInsertID">If true - insert ID in table.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentity(object sourceObject, string tableName, IDbTransaction transaction, bool needInsertID)
                {
                    // Only SqlClient is handled below; any other provider reaches
                    // NotImplementedException after these argument checks pass.
                    if (transaction == null)
                        throw new ArgumentNullException("transaction");
                    Type objectType = sourceObject.GetType();
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");

                    //insert new
                    String sqlTransactionQuery = null;
                    object objScalar = null;
                    // Only SqlClient is handled below; any other provider throws
                    // NotImplementedException, so this overload is SqlClient-only.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        // To insert an explicit key, IDENTITY_INSERT is switched on and off around
                        // the insert in the same batch. Outside that window, SQL Server rejects
                        // any value supplied for an identity column.
                        if (needInsertID)
                        {
                            // The mapping returned here is mutated by adding "ID", and that change
                            // is cleared below.
                            var mapping = Core.GetMappingByAttributes(sourceObject.GetType());
                            // This relies on a public property literally named "ID". If there is
                            // none, GetProperty returns null and a null PropertyInfo is added to
                            // the mapping.
                            if (!mapping.ContainsKey("ID"))
                                mapping.Add("ID", sourceObject.GetType().GetProperty("ID"));
                            // The table name is concatenated into the statement text, not bound as
                            // a parameter, so it must be a valid identifier as given.
                            sqlTransactionQuery = "SET IDENTITY_INSERT " +
                                tableName +
                                " ON " +
                                Core.GetInsertQuery(sourceObject, mapping, tableName, true) +
                                "SET IDENTITY_INSERT " +
                                tableName +
                                " OFF";
                        }
                        else
                        {
                            sqlTransactionQuery = Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, true);
                        }
                        // Parameters are bound from a freshly fetched mapping, not from the local
                        // mapping variable, so "ID" is only bound if that fetch reflects the
                        // addition above.
                        try
                        {
                            objScalar = Core.ExecuteScalar(Core.FillParametersByObject(DataProvider.GetNewDbCommand(
                                sqlTransactionQuery,
                                transaction),
                                sourceObject,
                                Core.GetMappingByAttributes(sourceObject.GetType())));
                        }
                        finally
                        {
                            // The added "ID" entry must not stay in the attribute mapping cache, or later
                            // plain inserts of this type would also write ID, even if the command throws.
                            if (needInsertID)
                                Core.ClearAttributeMappingCache();
                        }
                    }
                    else
                    {
                        // This fires after the transaction argument and table name have passed
                        // their checks.
                        throw new NotImplementedException("Insert identity with ID not implementd.");
                    }

                    // Same key checks as the connection overload: one key property exactly, and it
                    // is resolved after the insert has already run.
                    List<PropertyInfo> keyFields = Core.GetKeyFieldsList(objectType);
                    if (keyFields.Count > 1)
                        throw new AnAmbigiosKeyFieldException(objectType.Name);
                    else if (keyFields.Count == 0)
                        throw new KeyFieldAttributeNotFoundException(objectType.Name);

                    //setting key field identity
                    if (keyFields[0].PropertyType.IsValueType && objScalar == null)
                        return null;
                    // A null scalar for a value-type key returns null above. A cast failure is
                    // rethrown as KeyFieldInvalidTypeException.
                    try
                    {
                        keyFields[0].SetValue(sourceObject, Convert.ChangeType(objScalar, keyFields[0].PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        throw new KeyFieldInvalidTypeException(objectType.Name, keyFields[0].PropertyType.Name, objScalar.GetType().Name);
                    }
                    return sourceObject;
                }
                #endregion

                #region primary by propertyName overloads
                /// <summary>
                /// Generate SQL INSERT command with identity by selected field name and return selected field with value, 
                /// setting by insert identity.<para/>
                /// This function create database connection inside. 
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="propertyName">Field, which valued by insert identity.</param>
                /// <returns>Object itself with selected field, setting by insert identity.</returns>
                public static object InsertIdentityBy(object sourceObject, string propertyName)
                {
                    // Only the table name is resolved here; propertyName is validated by the
                    // overload it forwards to.
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    return InsertIdentityBy(sourceObject, tableName, propertyName);
                }

                /// <summary>
                /// Generate SQL INSERT command with identity by selected field name and return selected field with value, 
                /// setting by insert identity.<para/>
                /// This function create database connection inside. 
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="tableName">Name of table.</param>
                /// <param name="propertyName">Field, which valued by insert identity.</param>
                /// <returns>Object itself with selected field, setting by insert identity.</returns>
                public static object InsertIdentityBy(object sourceObject, string tableName, string propertyName)
                {
                    // Unlike the key-field overloads, the target is any public property named by
                    // propertyName, and no key attribute is required.
                    Type objectType = sourceObject.GetType();
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");

                    if (propertyName == null || propertyName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'propertyName'. ");

                    //Insert new
                    String sqlIString = null;
                    object objScalar = null;
                    // SqlClient builds its query before the connection opens; other providers
                    // build theirs inside the try, so a build failure there passes the catch too.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        sqlIString = Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, true);
                        
                        // This overload owns its connection: it opens one per call and disposes
                        // it. No caller transaction can include the insert.
                        using (IDbConnection sqlConnection = DataProvider.GetNewDbConnection())
                        {
                            try
                            {
                                sqlConnection.Open();


                                // Every exception from open, insert or identity read is rethrown
                                // to the caller after the connection is closed.
                                objScalar = Core.ExecuteScalar(Core.FillParametersByObject(DataProvider.GetNewDbCommand(sqlIString, sqlConnection), sourceObject, Core.GetMappingByAttributes(sourceObject.GetType())));
                            }
                            catch
                            {
                                objScalar = null;
                                throw;
                            }
                            finally
                            {
                                // Close is guarded by State, so a connection that failed to open
                                // is not closed twice; the using block still disposes it.
                                if (sqlConnection.State == ConnectionState.Open)
                                    sqlConnection.Close();
                            }
                        }
                    }
                    else
                    {
                        // The insert and SELECT @@IDENTITY share this one open connection, which
                        // the identity read needs.
                        using (IDbConnection sqlConnection = DataProvider.GetNewDbConnection())
                        {
                            try
                            {
                                sqlConnection.Open();

                                sqlIString = Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, false);
                                Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(sqlIString, sqlConnection),
                                    sourceObject, Core.GetMappingByAttributes(sourceObject.GetType())));

                                // A failure at this step is also rethrown, even though the row
                                // has already been committed without a transaction.
                                objScalar = Core.ExecuteScalar("SELECT @@IDENTITY;", sqlConnection);
                            }
                            catch
                            {
                                objScalar = null;
                                throw;
                            }
                            finally
                            {
                                if (sqlConnection.State == ConnectionState.Open)
                                    sqlConnection.Close();
                            }
                        }
                    }

                    //Setting key field identity
                    PropertyInfo tProperty = objectType.GetProperty(propertyName);
                    // The property is resolved only after the insert has run, so an unknown name
                    // still leaves a new row behind.
                    if (tProperty == null)
                        throw new PropertyNotFoundException(objectType.Name, propertyName);

                    // Null for a value-type property signals a missing identity here.
                    if (tProperty.PropertyType.IsValueType && objScalar == null)
                        return null;
                    try
                    {
                        // Same narrowing as the key path: a decimal identity of 7 becomes 7 in an
                        // int property, and a nullable property type is rejected as an invalid
                        // cast.
                        tProperty.SetValue(sourceObject, Convert.ChangeType(objScalar, tProperty.PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        // This reports the property name as well as both type names, because the
                        // property was chosen by the caller.
                        throw new PostedPropertyNameHasInvalidTypeException(objectType.Name, tProperty.Name, tProperty.PropertyType.Name, objScalar.GetType().Name);
                    }
                    return sourceObject;
                }

                /// <summary>
                /// Generate SQL INSERT command with identity by selected field name and return selected field with value, 
                /// setting by insert identity.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="propertyName">Field, which valued by insert identity.</param>
                /// <param name="connection">Database connection.</param>
                /// <returns>Object itself with selected field, setting by insert identity.</returns>
                public static object InsertIdentityBy(object sourceObject, string propertyName, IDbConnection connection)
                {
                    // The table name is taken from ClassMap; propertyName is checked by the
                    // overload it forwards to.
                    if (connection == null)
                        throw new ArgumentNullException("connection");
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    return InsertIdentityBy(sourceObject, tableName, propertyName, connection);
                }


                /// <summary>
                /// On a caller-supplied connection, database exceptions propagate, as in the
                /// owning-connection overload. The connection is expected to be
                /// open already, because it is never opened here.
                /// </summary>
                public static object InsertIdentityBy(object sourceObject, string tableName, string propertyName, IDbConnection connection)
                {
                    if (connection == null)
                        throw new ArgumentNullException("connection");
                    Type objectType = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");

                    if (propertyName == null || propertyName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'propertyName'. ");

                    //Insert new
                    object objScalar = null;
                    // SqlClient reads the identity from the insert command itself; other providers
                    // issue SELECT @@IDENTITY afterwards on the same connection.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        objScalar = Core.ExecuteScalar(
                            Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, true),
                                connection), sourceObject, Core.GetMappingByAttributes(sourceObject.GetType())));
                    }
                    else
                    {
                        Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, false),
                                connection), sourceObject, Core.GetMappingByAttributes(sourceObject.GetType())));

                        // Must stay on the same connection as the insert just above.
                        objScalar = Core.ExecuteScalar("SELECT @@IDENTITY;", connection);
                    }

                    //setting key field identity
                    PropertyInfo tProperty = objectType.GetProperty(propertyName);
                    // A missing property is detected only after the row exists.
                    if (tProperty == null)
                        throw new PropertyNotFoundException(objectType.Name, propertyName);

                    // A null return means the identity could not be read into a value-type
                    // property.
                    if (tProperty.PropertyType.IsValueType && objScalar == null)
                        return null;
                    try
                    {
                        // ChangeType converts the provider's identity value to the property's
                        // type; out-of-range values throw OverflowException, which is not caught.
                        tProperty.SetValue(sourceObject, Convert.ChangeType(objScalar, tProperty.PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        // Only InvalidCastException is translated; other conversion errors surface
                        // unchanged.
                        throw new PostedPropertyNameHasInvalidTypeException(objectType.Name, tProperty.Name, tProperty.PropertyType.Name, objScalar.GetType().Name);
                    }
                    return sourceObject;
                }

                /// <summary>
                /// Generate SQL INSERT command with identity by selected field name and return selected field with value, 
                /// setting by insert identity.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="propertyName">Field, which valued by insert identity.</param>
                /// <param name="transaction">Sql transaction.</param>
                /// <returns>Object itself with selected field, setting by insert identity.</returns>
                public static object InsertIdentityBy(object sourceObject, string propertyName, IDbTransaction transaction)
                {
                    // Table name comes from ClassMap; propertyName is checked by the overload it
                    // forwards to.
                    if (transaction == null)
                        throw new ArgumentNullException("transaction");
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    return InsertIdentityBy(sourceObject, tableName, propertyName, transaction);
                }

                /// <summary>
                /// Both commands are bound to the caller's transaction, so the insert and the
                /// identity read commit or roll back with it. Errors propagate to the caller.
                /// </summary>
                public static object InsertIdentityBy(object sourceObject, string tableName, string propertyName, IDbTransaction transaction)
                {
                    if (transaction == null)
                        throw new ArgumentNullException("transaction");
                    Type objectType = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");

                    if (propertyName == null || propertyName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'propertyName'. ");

                    //Insert new
                    object objScalar = null;
                    // Unlike the key-field transaction overload, this one supports non-SqlClient
                    // providers and has no explicit-ID option.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        objScalar = Core.ExecuteScalar(
                            Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, true),
                                transaction), sourceObject, Core.GetMappingByAttributes(sourceObject.GetType())));
                    }
                    else
                    {
                        Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, false),
                                transaction), sourceObject, Core.GetMappingByAttributes(sourceObject.GetType())));

                        // The identity read runs inside the same transaction as the insert;
                        // running it outside could miss the session's last identity.
                        objScalar = Core.ExecuteScalar("SELECT @@IDENTITY;", transaction);
                    }

                    //setting key field identity
                    PropertyInfo tProperty = objectType.GetProperty(propertyName);
                    // The property is resolved after the insert, but the caller can still roll the
                    // transaction back.
                    if (tProperty == null)
                        throw new PropertyNotFoundException(objectType.Name, propertyName);

                    // A null return leaves the transaction open with the row inserted; the caller
                    // decides whether to roll back.
                    if (tProperty.PropertyType.IsValueType && objScalar == null)
                        return null;
                    try
                    {
                        // Same conversion rules as the other property overloads.
                        tProperty.SetValue(sourceObject, Convert.ChangeType(objScalar, tProperty.PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        // Only cast failures are translated here.
                        throw new PostedPropertyNameHasInvalidTypeException(objectType.Name, tProperty.Name, tProperty.PropertyType.Name, objScalar.GetType().Name);
                    }
                    return sourceObject;
                }

                #endregion

                #region primary by set overloads
                /// <summary>
                /// Generate SQL INSERT command with identity and set of columns and return this object with key field, setting by insert identity.<para/>
                /// This function create database connection inside.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="propertiesSetName">Properties set name.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentitySet(object sourceObject, string propertiesSetName)
                {
                    // The table name comes from ClassMap; propertiesSetName is validated by the
                    // overload it forwards to.
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    return InsertIdentitySet(sourceObject, tableName, propertiesSetName);
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and set of columns and return this object with key field, setting by insert identity.<para/>
                /// This function create database connection inside.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="tableName">Name of table.</param>
                /// <param name="propertiesSetName">Properties set name.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentitySet(object sourceObject, string tableName, string propertiesSetName)
                {
                    // The set overloads map columns through the named properties set rather than
                    // through every attributed field, so only that subset is inserted.
                    Type objectType = sourceObject.GetType();
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    // An empty set name is rejected before any connection is opened.
                    if (string.IsNullOrEmpty(propertiesSetName))
                        throw new ArgumentException("propertiesSetName");

                    //Insert new
                    String sqlIString = null;
                    object objScalar = null;
                    // The SqlClient query is built outside the try, so a bad set name throws to
                    // the caller. On other providers the build sits inside the try and is
                    // rethrown from the catch.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        sqlIString = Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, true);

                        // This overload owns and disposes its connection; nothing here runs in a
                        // caller transaction.
                        using (IDbConnection sqlConnection = DataProvider.GetNewDbConnection())
                        {
                            try
                            {
                                sqlConnection.Open();

                                // The set mapping is fetched again for parameter binding; it must
                                // match the mapping used to build the query text.
                                objScalar = Core.ExecuteScalar(Core.FillParametersByObject(DataProvider.GetNewDbCommand(sqlIString, sqlConnection),
                                    sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));
                            }
                            catch
                            {
                                // Any failure resets objScalar and is rethrown to the caller.
                                objScalar = null;
                                throw;
                            }
                            finally
                            {
                                // Close is skipped when Open failed; the using block still
                                // disposes the connection.
                                if (sqlConnection.State == ConnectionState.Open)
                                    sqlConnection.Close();
                            }
                        }
                    }
                    else
                    {
                        // The insert and the identity read share this connection, as @@IDENTITY
                        // requires.
                        using (IDbConnection sqlConnection = DataProvider.GetNewDbConnection())
                        {
                            try
                            {
                                sqlConnection.Open();

                                sqlIString = Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, false);
                                Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(sqlIString, sqlConnection),
                                    sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));

                                // Failures here can leave a committed row with no key written
                                // back; they are rethrown to the caller.
                                objScalar = Core.ExecuteScalar("SELECT @@IDENTITY;", sqlConnection);
                            }
                            catch
                            {
                                objScalar = null;
                                throw;
                            }
                            finally
                            {
                                if (sqlConnection.State == ConnectionState.Open)
                                    sqlConnection.Close();
                            }
                        }
                    }
                    // The key is checked only after the insert, so a class without exactly one
                    // key still gets its row written before this throws.
                    List<PropertyInfo> keyFields = Core.GetKeyFieldsList(objectType);
                    if (keyFields.Count > 1)
                        throw new AnAmbigiosKeyFieldException(objectType.Name);
                    else if (keyFields.Count == 0)
                        throw new KeyFieldAttributeNotFoundException(objectType.Name);

                    // Null for a value-type key means a missing identity.
                    if (keyFields[0].PropertyType.IsValueType && objScalar == null)
                        return null;
                    try
                    {
                        // The identity value is converted to the key property's type, for example
                        // decimal 15 to long 15.
                        keyFields[0].SetValue(sourceObject, Convert.ChangeType(objScalar, keyFields[0].PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        // objScalar is non-null on this path, for the same reason as in the other
                        // key overloads.
                        throw new KeyFieldInvalidTypeException(objectType.Name, keyFields[0].PropertyType.Name, objScalar.GetType().Name);
                    }
                    return sourceObject;
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and set of columns and return this object with key field, setting by insert identity.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="propertiesSetName">Properties set name.</param>
                /// <param name="connection">Database connection.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentitySet(object sourceObject, string propertiesSetName, IDbConnection connection)
                {
                    // The table name is taken from ClassMap before forwarding.
                    if (connection == null)
                        throw new ArgumentNullException("connection");
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    return InsertIdentitySet(sourceObject, tableName, propertiesSetName, connection);
                }


                /// <summary>
                /// The caller owns the connection, which must already be open. Errors propagate.
                /// </summary>
                public static object InsertIdentitySet(object sourceObject, string tableName, string propertiesSetName, IDbConnection connection)
                {
                    if (connection == null)
                        throw new ArgumentNullException("connection");
                    Type objectType = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    if (string.IsNullOrEmpty(propertiesSetName))
                        throw new ArgumentException("propertiesSetName");

                    //Insert new
                    object objScalar = null;
                    // The set mapping controls which columns are written; the key is still found
                    // through the key attributes, not through the set.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        objScalar = Core.ExecuteScalar(
                            Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, true),
                                connection), sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));
                    }
                    else
                    {
                        Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, false),
                                connection), sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));

                        // Must use the same connection as the insert just above.
                        objScalar = Core.ExecuteScalar("SELECT @@IDENTITY;", connection);
                    }
                    // Key validation happens after the row is written.
                    List<PropertyInfo> keyFields = Core.GetKeyFieldsList(objectType);
                    if (keyFields.Count > 1)
                        throw new AnAmbigiosKeyFieldException(objectType.Name);
                    else if (keyFields.Count == 0)
                        throw new KeyFieldAttributeNotFoundException(objectType.Name);

                    // A null return means no usable identity for a value-type key.
                    if (keyFields[0].PropertyType.IsValueType && objScalar == null)
                        return null;
                    try
                    {
                        // Same ChangeType narrowing and overflow behaviour as the other overloads.
                        keyFields[0].SetValue(sourceObject, Convert.ChangeType(objScalar, keyFields[0].PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        throw new KeyFieldInvalidTypeException(objectType.Name, keyFields[0].PropertyType.Name, objScalar.GetType().Name);
                    }
                    return sourceObject;
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and set of columns and return this object with key field, setting by insert identity.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="propertiesSetName">Properties set name.</param>
                /// <param name="transaction">Sql transaction.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentitySet(object sourceObject, string propertiesSetName, IDbTransaction transaction)
                {
                    // The table name comes from ClassMap before forwarding.
                    if (transaction == null)
                        throw new ArgumentNullException("transaction");
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    return InsertIdentitySet(sourceObject, tableName, propertiesSetName, transaction);
                }

                /// <summary>
                /// Runs inside the caller's transaction; failures propagate and rollback is left to
                /// the caller.
                /// </summary>
                public static object InsertIdentitySet(object sourceObject, string tableName, string propertiesSetName, IDbTransaction transaction)
                {
                    if (transaction == null)
                        throw new ArgumentNullException("transaction");
                    Type objectType = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    if (string.IsNullOrEmpty(propertiesSetName))
                        throw new ArgumentException("propertiesSetName");

                    //Insert new
                    object objScalar = null;
                    // Other providers run the insert and then SELECT @@IDENTITY in the same
                    // transaction.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        objScalar = Core.ExecuteScalar(
                            Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, true),
                                transaction), sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));
                    }
                    else
                    {
                        Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, false),
                                transaction), sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));

                        // The identity read must share the insert's transaction and connection.
                        objScalar = Core.ExecuteScalar("SELECT @@IDENTITY;", transaction);
                    }
                    // Even if this throws, the row remains inside the transaction until the caller
                    // commits or rolls back.
                    List<PropertyInfo> keyFields = Core.GetKeyFieldsList(objectType);
                    if (keyFields.Count > 1)
                        throw new AnAmbigiosKeyFieldException(objectType.Name);
                    else if (keyFields.Count == 0)
                        throw new KeyFieldAttributeNotFoundException(objectType.Name);

                    // A null return leaves the inserted row pending in the transaction.
                    if (keyFields[0].PropertyType.IsValueType && objScalar == null)
                        return null;
                    try
                    {
                        // Conversion follows the same rules as the other key overloads.
                        keyFields[0].SetValue(sourceObject, Convert.ChangeType(objScalar, keyFields[0].PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        throw new KeyFieldInvalidTypeException(objectType.Name, keyFields[0].PropertyType.Name, objScalar.GetType().Name);
                    }
                    return sourceObject;
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and setting set of columns and field, which will be returned.<para/>
                /// This function create database connection inside.
                /// <remarks>If setting identity column are explicitly inserted in the INSERT command then the next operation will set identity. 
                /// This function create database connection inside.
                /// </remarks>
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="propertiesSetName">Properties set name.</param>
                /// <param name="propertyName">Field, which valued by insert identity.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentitySetBy(object sourceObject, string propertiesSetName, string propertyName)
                {
                    // The table name comes from ClassMap; the set name and property name are
                    // checked downstream.
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    return InsertIdentitySetBy(sourceObject, tableName, propertiesSetName, propertyName);
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and setting set of columns and field, which will be returned.
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="tableName">Name of table.</param>
                /// <param name="propertiesSetName">Properties set name.</param>
                /// <param name="propertyName">Field, which valued by insert identity.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentitySetBy(object sourceObject, string tableName, string propertiesSetName, string propertyName)
                {
                    // Combines a column set for the insert with an arbitrary property as the
                    // target, and needs no key attribute.
                    Type objectType = sourceObject.GetType();
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    if (propertyName == null || propertyName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'propertyName'. ");
                    if (string.IsNullOrEmpty(propertiesSetName))
                        throw new ArgumentException("propertiesSetName");

                    //Insert new
                    String sqlIString = null;
                    object objScalar = null;
                    // On SqlClient the query build sits outside the try, so mapping errors throw.
                    // Other providers build inside the try, where errors are rethrown.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        sqlIString = Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, true);

                        // This overload owns its connection for the duration of the call.
                        using (IDbConnection sqlConnection = DataProvider.GetNewDbConnection())
                        {
                            try
                            {
                                sqlConnection.Open();

                                objScalar = Core.ExecuteScalar(Core.FillParametersByObject(DataProvider.GetNewDbCommand(sqlIString, sqlConnection),
                                    sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));
                            }
                            catch
                            {
                                // Errors are rethrown to the caller after objScalar is reset.
                                objScalar = null;
                                throw;
                            }
                            finally
                            {
                                if (sqlConnection.State == ConnectionState.Open)
                                    sqlConnection.Close();
                            }
                        }
                    }
                    else
                    {
                        // The insert and the identity read must share this connection.
                        using (IDbConnection sqlConnection = DataProvider.GetNewDbConnection())
                        {
                            try
                            {
                                sqlConnection.Open();

                                sqlIString = Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, false);
                                Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(sqlIString, sqlConnection),
                                    sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));

                                objScalar = Core.ExecuteScalar("SELECT @@IDENTITY;", sqlConnection);
                            }
                            catch
                            {
                                objScalar = null;
                                throw;
                            }
                            finally
                            {
                                if (sqlConnection.State == ConnectionState.Open)
                                    sqlConnection.Close();
                            }
                        }
                    }

                    //setting key field identity
                    PropertyInfo tProperty = objectType.GetProperty(propertyName);
                    // An unknown property name is reported only after the insert has run.
                    if (tProperty == null)
                        throw new PropertyNotFoundException(objectType.Name, propertyName);

                    // Null for a value-type property means no identity was returned.
                    if (tProperty.PropertyType.IsValueType && objScalar == null)
                        return null;
                    try
                    {
                        // The property receives the converted identity, for example decimal 3 to
                        // int 3.
                        tProperty.SetValue(sourceObject, Convert.ChangeType(objScalar, tProperty.PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        throw new PostedPropertyNameHasInvalidTypeException(objectType.Name, tProperty.Name, tProperty.PropertyType.Name, objScalar.GetType().Name);
                    }
                    return sourceObject;
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and setting set of columns and field, which will be returned.
                /// <remarks>If setting identity column are explicitly inserted in the INSERT command then the next operation will set identity. 
                /// This function target connection.
                /// </remarks>
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="propertiesSetName">Properties set name.</param>
                /// <param name="propertyName">Field, which valued by insert identity.</param>
                /// <param name="connection">Database connection.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentitySetBy(object sourceObject, string propertiesSetName, string propertyName, IDbConnection connection)
                {
                    // The table name comes from ClassMap before forwarding.
                    if (connection == null)
                        throw new ArgumentNullException("connection");
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    return InsertIdentitySetBy(sourceObject, tableName, propertiesSetName, propertyName, connection);
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and setting set of columns and field, which will be returned.
                /// <remarks>If setting identity column are explicitly inserted in the INSERT command then the next operation will set identity. 
                /// </remarks>
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="tableName">Name of table.</param>
                /// <param name="propertiesSetName">Properties set name.</param>
                /// <param name="propertyName">Field, which valued by insert identity.</param>
                /// <param name="connection">Database connection.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentitySetBy(object sourceObject, string tableName, string propertiesSetName, string propertyName, IDbConnection connection)
                {
                    // The connection is used as given and must be open; errors propagate.
                    if (connection == null)
                        throw new ArgumentNullException("connection");
                    Type objectType = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    if (propertyName == null || propertyName.Length == 0)
                        throw new ArgumentException("Wrong value of argument: 'propertyName'. ");
                    if (string.IsNullOrEmpty(propertiesSetName))
                        throw new ArgumentException("propertiesSetName");

                    //Insert new
                    object objScalar = null;
                    // SqlClient reads the identity in one command; other providers use a second
                    // command on the same connection.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        objScalar = Core.ExecuteScalar(
                            Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, true),
                                connection), sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));
                    }
                    else
                    {
                        Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, false),
                                connection), sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));

                        // Must be the same connection as the insert.
                        objScalar = Core.ExecuteScalar("SELECT @@IDENTITY;", connection);
                    }

                    //setting key field identity
                    PropertyInfo tProperty = objectType.GetProperty(propertyName);
                    // Checked after the row already exists.
                    if (tProperty == null)
                        throw new PropertyNotFoundException(objectType.Name, propertyName);

                    if (tProperty.PropertyType.IsValueType && objScalar == null)
                        return null;
                    try
                    {
                        // Same conversion rules; overflow is not translated.
                        tProperty.SetValue(sourceObject, Convert.ChangeType(objScalar, tProperty.PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        throw new PostedPropertyNameHasInvalidTypeException(objectType.Name, tProperty.Name, tProperty.PropertyType.Name, objScalar.GetType().Name);
                    }
                    return sourceObject;
                }

                /// <summary>
                /// Generate SQL INSERT command with identity and setting set of columns and field, which will be returned.
                /// <remarks>If setting identity column are explicitly inserted in the INSERT command then the next operation will set identity. 
                /// </remarks>
                /// </summary>
                /// <param name="sourceObject">Object which need to be inserted.</param>
                /// <param name="propertiesSetName">Properties set name.</param>
                /// <param name="propertyName">Field, which valued by insert identity.</param>
                /// <param name="transaction">Sql transaction.</param>
                /// <returns>Object itself with key field, setting by insert identity.</returns>
                public static object InsertIdentitySetBy(object sourceObject, string propertiesSetName, string propertyName, IDbTransaction transaction)
                {
                    // No transaction overload taking an explicit table name is shown for this
                    // family, so this forwards by name to the set-and-property transaction
                    // variant.
                    if (transaction == null)
                        throw new ArgumentNullException("transaction");
                    Type objectType = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

                    return InsertIdentitySetBy(sourceObject, tableName, propertiesSetName, propertyName, transaction);
                }

                #endregion
            }
        }
    }
}
