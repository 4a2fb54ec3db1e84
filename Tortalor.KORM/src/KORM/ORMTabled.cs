/*
 * Maps objects to database rows through static helpers. Each UPDATE, UPDATE-by-property, set-based
 * UPDATE and INSERT comes in up to three flavours: one that uses the provider's own connection,
 * one that takes an IDbConnection, and one that takes an IDbTransaction. Short overloads look up
 * the table name for the object's class with Core.GetDefaultTableName and pass it to the longer
 * overload, which does all the work. The longer overloads build a WHERE clause from key or chosen
 * properties, get SQL from Core, create a command through DataProvider, bind the object's values
 * with Core.FillParametersByObject and report success when at least one row is affected.
 * InsertIdentity also reads back the generated identity and writes it into the object's single key
 * property.
 */
#region Import Refenreces
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using Tortalor.KORM.Exceptions;
#endregion
namespace Tortalor.KORM
{
    /// <summary>
    /// Set of classes which are working as simple adapter pattern through database tables.
    /// </summary>
    partial class ORM
    {
        partial class DataQueries
        {
            /// <summary>
            /// Provides sets of methods which are working with data adapter.
            /// </summary>
            public static partial class Tabled
            {
                #region SelectIndexed

                /// <summary>
                /// Reads rows into a dictionary. Core.GetMappingByAttributes gives the class
                /// mapping, Core.GetSelectQuery turns it into SELECT text for the table and the
                /// optional where and order-by expressions, Core.ExecuteDataReader runs it on the
                /// given connection, and Core.CreateObjectsByDataReader builds the returned
                /// dictionary using dictionaryColumnName. Only tableName and connection are checked
                /// here; classType, whereExpression, orderbyExpression and dictionaryColumnName go
                /// through to Core unchanged.
                /// </summary>
                public static Dictionary<object, object> SelectIndexed(string tableName, Type classType, string whereExpression, string orderbyExpression, string dictionaryColumnName, IDbConnection connection)
                {
                    // A null tableName throws ArgumentException, not ArgumentNullException, so
                    // callers that catch by exception type must catch the base ArgumentException.
                    if (tableName == null)
                    {
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    }
                    if (tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    }
                    // The connection is checked after the table name, so when both are bad the
                    // table-name error is the one reported.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    // The mapping is computed twice, once to build the SELECT text and once to map
                    // the reader back into objects. Both calls use the same classType, so the
                    // columns selected and the columns read line up.
                    return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.GetMappingByAttributes(classType), tableName, whereExpression, orderbyExpression), connection), dictionaryColumnName, classType, Core.GetMappingByAttributes(classType));

                }
                #endregion

                #region Update
                /// <summary>
                /// Executes UPDATE query without using with sets and tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <returns></returns>
                public static bool Update(object sourceObject)
                {
                    // A null sourceObject fails here with NullReferenceException before any
                    // argument check runs, and the same holds in every overload below that calls
                    // GetType first.
                    Type type = sourceObject.GetType();
                    // The table name comes from the object's class mapping. A class whose mapping
                    // yields null or an empty name is turned away with an ArgumentException before
                    // any SQL is built.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }
                    // Delegates to the two-argument overload, which repeats the table-name check
                    // and does the work on the provider's own connection.
                    return Update(sourceObject, tableName);
                }
                /// <summary>
                /// Executes UPDATE query without using with sets.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <returns></returns>
                public static bool Update(object sourceObject, string tableName)
                {
                    // Updates the row whose key columns match the object's key properties. It
                    // builds the WHERE text from the key values, gets the UPDATE statement from
                    // Core.GetUpdateQuery, binds the object's mapped values as parameters and runs
                    // the statement without an explicit connection or transaction.
                    Type type = sourceObject.GetType();

                    // GetKeyFields maps a column name to the property that holds that key's value.
                    // The dictionary key is written into the WHERE clause as the column name, and
                    // the property is read for the value.
                    Dictionary<string, PropertyInfo> keyfields = Core.GetKeyFields(type);
                    // Without at least one key property the WHERE clause would stay empty, so the
                    // method stops with KeyFieldAttributeNotFoundException and no SQL is built.
                    if (keyfields.Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }



                    // The key check comes before the table-name check, so a class with no key
                    // fields reports that error even when the table name is also empty.
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    // The key conditions are joined with AND in the dictionary's enumeration
                    // order. For keys Id = 5 and Code = "O'Neil" the text becomes: Id = 5 AND Code
                    // = 'O''Neil'.
                    string where = "";
                    foreach (KeyValuePair<string, PropertyInfo> val in keyfields)
                    {

                        // String keys are quoted and inner single quotes are doubled. A null
                        // string value goes through Convert.ToString as an empty string, so it
                        // becomes Code = ''. Other types are appended with their ToString text.
                        if (val.Value.PropertyType == typeof(String))
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = '" + Convert.ToString(val.Value.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                        }
                        else
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = " + val.Value.GetValue(sourceObject, null);
                        }

                    }

                    // Runs from the inside out: build the UPDATE text with the WHERE clause, wrap
                    // it in a new command, fill the command's parameters from the object using the
                    // attribute mapping, then execute. The same mapping drives both the SET list
                    // and the parameters, so their names agree.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingByAttributes(sourceObject.GetType()),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         )
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                           ) == 0
                       )
                    {
                        // A result of zero affected rows becomes false, for example when no row
                        // matches the key values. Any nonzero count, including more than one
                        // matched row, gives true.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <returns></returns>
                public static object UpdateBy(object sourceObject, string propertyName)
                {
                    // Like Update, but the row is chosen by one named property instead of the key
                    // fields. The table name comes from the class mapping, and the work is passed
                    // to the three-argument overload.
                    Type type = sourceObject.GetType();

                    // GetDefaultTableName must give a non-empty name, or an ArgumentException is
                    // thrown before propertyName is looked at.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    // The result is typed object but is always a boxed bool, returned by the
                    // overload called here.
                    return UpdateBy(sourceObject, propertyName, tableName);
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <returns></returns>
                public static object UpdateBy(object sourceObject, string propertyName, string tableName)
                {
                    // The WHERE clause tests a single column named after the given property,
                    // compared with that property's current value. Key fields are not consulted,
                    // so a class without key attributes can still be updated this way.
                    Type type = sourceObject.GetType();
                     
                    
                    // Get the property info by column name

                    if (propertyName == null || propertyName.Length == 0)
                    {
                        throw new ArgumentException("Invalid argument value: 'columnName'");
                    }
                    
                    // Type.GetProperty finds a public property by exact, case-sensitive name. A
                    // misspelled or non-public name yields null and the ArgumentException below.
                    PropertyInfo propInfo = type.GetProperty(propertyName);

                    if (propInfo == null)
                    {
                        throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");
                    }

                    // The table name is checked only after the property lookup succeeds, so a bad
                    // property name is reported first.
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    // The property's own name is used as the column name. For Status = 3 the
                    // clause is Status = 3, and for Name = "Ann" it is Name = 'Ann'.
                    string where = "";

                    // String values are quoted with doubled single quotes. Non-string values are
                    // appended as their ToString text, so a null non-string value leaves nothing
                    // after the equals sign.
                    if (propInfo.PropertyType == typeof(String))
                    {
                        where = propInfo.Name + " = '" + Convert.ToString(propInfo.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                    }
                    else
                    {
                        where = propInfo.Name + " = " + propInfo.GetValue(sourceObject, null);
                    }


                    // The execution of the query

                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingByAttributes(sourceObject.GetType()),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         )
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                            ) == 0)
                    {
                        // Returns false, boxed as object, when the UPDATE touched no rows. The
                        // caller has to unbox to bool.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="connection">IDbConnection current object.</param>
                /// <returns></returns>
                public static bool Update(object sourceObject, IDbConnection connection)
                {
                    // The connection is checked before anything else, so a null connection is
                    // reported even when sourceObject is also null.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    // Resolves the table from the class mapping and hands the connection through
                    // unchanged to the overload that executes.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }
                    // The three-argument overload checks the connection again and then builds and
                    // runs the statement.
                    return Update(sourceObject, tableName, connection);
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <param name="connection">IDbConnection current object.</param>
                /// <returns></returns>
                public static bool Update(object sourceObject, string tableName, IDbConnection connection)
                {
                    // Same key-based UPDATE as the overload without a connection, except that the
                    // command is created on the caller's connection. This method does not open or
                    // close that connection.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    // Each entry's key is the column name written into WHERE, and its PropertyInfo
                    // is read from sourceObject for the value.
                    Dictionary<string, PropertyInfo> keyfields = Core.GetKeyFields(type);
                    if (keyfields.Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }


                    // The table name is validated after the key lookup, so a class without key
                    // attributes fails first on the key check.
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";
                    // The AND separator is added only once the clause is non-empty. With a single
                    // key the result is just Id = 5, and a second key gives Id = 5 AND Code = 'x'.
                    foreach (KeyValuePair<string, PropertyInfo> val in keyfields)
                    {

                        if (val.Value.PropertyType == typeof(String))
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = '" + Convert.ToString(val.Value.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                        }
                        else
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = " + val.Value.GetValue(sourceObject, null);
                        }

                    }

                    // The connection is handed to GetNewDbCommand together with the SQL text.
                    // Parameter filling and execution then work on that command.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingByAttributes(sourceObject.GetType()),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         ),
                                                                                                      connection
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                           ) == 0
                       )
                    {
                        // Zero affected rows means false and anything else true, which matches the
                        // other Update overloads.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="connection">IDbConnection current object.</param>
                /// <returns></returns>
                public static object UpdateBy(object sourceObject, string propertyName, IDbConnection connection)
                {
                    // A null connection is rejected before the table lookup. The property name is
                    // validated later, in the four-argument overload.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    // The table comes from the class mapping. A class without that mapping fails
                    // here with ArgumentException.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }


                    // Forwards to the overload that validates propertyName, builds the
                    // single-column WHERE clause and runs it on the connection.
                    return UpdateBy(sourceObject, propertyName, tableName, connection);
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <param name="connection">IDbConnection current object.</param>
                /// <returns></returns>
                public static object UpdateBy(object sourceObject, string propertyName, string tableName, IDbConnection connection)
                {
                    // The checks run in a fixed order (connection, then property name, then
                    // property lookup, then table name), and the first failure is the one
                    // reported.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();
                    
                    // Both a null and an empty property name are refused, because GetProperty
                    // could not resolve either to a column.
                    if (propertyName == null || propertyName.Length == 0)
                    {
                        throw new ArgumentException("Invalid argument value: 'columnName'");
                    }

                    // The PropertyInfo supplies both the column name, through Name, and the value
                    // used in the comparison.
                    PropertyInfo propInfo = type.GetProperty(propertyName);

                    if (propInfo == null)
                    {
                        throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");
                    }

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";

                    // Example: a string property Title holding It's gives Title = 'It''s'. An int
                    // property Id holding 12 gives Id = 12.
                    if (propInfo.PropertyType == typeof(String))
                    {
                        where = propInfo.Name + " = '" + Convert.ToString(propInfo.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                    }
                    else
                    {
                        where = propInfo.Name + " = " + propInfo.GetValue(sourceObject, null);
                    }



                    // The UPDATE text is bound to the caller's connection through GetNewDbCommand.
                    // Parameters for the SET list come from the attribute mapping of the object's
                    // runtime type.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingByAttributes(sourceObject.GetType()),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         ),
                                                                                                      connection
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                            ) == 0)
                    {
                        // Returns a boxed false when no row matched the single-property condition.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="transaction">IDBTransaction current object.</param>
                /// <returns></returns>
                public static bool Update(object sourceObject, IDbTransaction transaction)
                {
                    // A null transaction is rejected first. The table name then comes from the
                    // class mapping.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();

                    // The table lookup uses the object itself, so a derived instance resolves
                    // through its runtime class, the same as in every other overload.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }
                    // Forwards to the transaction overload that builds the key-based WHERE clause.
                    return Update(sourceObject, tableName, transaction);
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <param name="transaction">IDBTransaction current object.</param>
                /// <returns></returns>
                public static bool Update(object sourceObject, string tableName, IDbTransaction transaction)
                {
                    // Key-based UPDATE whose command is created with the caller's transaction.
                    // Committing or rolling back that transaction is left to the caller.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();

                    // At least one key property is required, because an UPDATE with an empty WHERE
                    // clause is never produced here.
                    Dictionary<string, PropertyInfo> keyfields = Core.GetKeyFields(type);
                    if (keyfields.Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }



                    // The table-name check follows the key check, the same order used by the other
                    // key-based overloads.
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";
                    // Builds the same AND-joined key condition as the other overloads. For
                    // example, keys OrderId = 7 and Line = 2 give OrderId = 7 AND Line = 2.
                    foreach (KeyValuePair<string, PropertyInfo> val in keyfields)
                    {

                        if (val.Value.PropertyType == typeof(String))
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = '" + Convert.ToString(val.Value.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                        }
                        else
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = " + val.Value.GetValue(sourceObject, null);
                        }

                    }

                    // The transaction goes to GetNewDbCommand together with the SQL text. The row
                    // count from ExecuteNonQuery decides the result.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingByAttributes(sourceObject.GetType()),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         ),
                                                                                                      transaction
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                           ) == 0
                       )
                    {
                        // Zero affected rows inside the transaction returns false. No rollback
                        // happens here.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="transaction">IDBTransaction current object.</param>
                /// <returns></returns>
                public static object UpdateBy(object sourceObject, string propertyName, IDbTransaction transaction)
                {
                    // Validates the transaction, resolves the table from the class mapping and
                    // passes the work to the five-parameter form.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();
   
                    // A class without a table mapping fails here, before the property name is
                    // examined.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }


                    // The overload called returns a boxed bool, which is passed straight back as
                    // object.
                    return UpdateBy(sourceObject, propertyName, tableName, transaction);
                }
                /// <summary>
                /// Executes UPDATE query without using with sets and tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <param name="transaction">IDBTransaction current object.</param>
                /// <returns></returns>
                public static object UpdateBy(object sourceObject, string propertyName, string tableName, IDbTransaction transaction)
                {

                    // Single-property UPDATE inside the caller's transaction. The validation order
                    // is transaction, property name, property lookup, then table name.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();

                    // Get the property info by column name
                    if (propertyName == null || propertyName.Length == 0)
                    {
                        throw new ArgumentException("Invalid argument value: 'columnName'");
                    }

                    // An exact, case-sensitive public property name is needed. Otherwise propInfo
                    // is null and ArgumentException is thrown.
                    PropertyInfo propInfo = type.GetProperty(propertyName);

                    if (propInfo == null)
                    {
                        throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");
                    }

                    // A non-empty table name is required even when the other arguments are valid.
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";

                    // Strings are quoted with doubled single quotes, and other values are appended
                    // as their ToString text, as in the other UpdateBy overloads.
                    if (propInfo.PropertyType == typeof(String))
                    {
                        where = propInfo.Name + " = '" + Convert.ToString(propInfo.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                    }
                    else
                    {
                        where = propInfo.Name + " = " + propInfo.GetValue(sourceObject, null);
                    }



                    // The execution of the query

                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingByAttributes(sourceObject.GetType()),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         ),
                                                                                                      transaction
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                            ) == 0)
                    {
                        // A boxed false means the statement ran in the transaction but changed no
                        // rows.
                        return false;
                    }
                    return true;
                }





                /// <summary>
                /// Executes UPDATE query without using with tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <returns></returns>
                public static bool UpdateSet(object sourceObject, string setName)
                {
                    // Set-based UPDATE on the provider's own connection. The table name comes from
                    // the class mapping, and setName chooses which mapped columns are written.
                    Type type = sourceObject.GetType();
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }
                    // setName is not checked here. It reaches Core.GetMappingBySet in the
                    // three-argument overload.
                    return UpdateSet(sourceObject, setName, tableName);
                }
                /// <summary>
                /// Executes UPDATE query without using with tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <returns></returns>
                public static bool UpdateSet(object sourceObject, string setName, string tableName)
                {
                    // Key-based WHERE clause as in Update, but the SET list comes from the named
                    // set's mapping instead of the full attribute mapping.
                    Type type = sourceObject.GetType();

                    // Key properties come from the class attributes whatever set is named, so the
                    // row is always chosen by the full key.
                    Dictionary<string, PropertyInfo> keyfields = Core.GetKeyFields(type);
                    if (keyfields.Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }


                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";
                    // The loop yields the same AND-joined key condition as in Update, for example
                    // Id = 5 AND Code = 'A'.
                    foreach (KeyValuePair<string, PropertyInfo> val in keyfields)
                    {

                        if (val.Value.PropertyType == typeof(String))
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = '" + Convert.ToString(val.Value.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                        }
                        else
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = " + val.Value.GetValue(sourceObject, null);
                        }

                    }

                    // The UPDATE text is built from GetMappingBySet, while FillParametersByObject
                    // receives the full attribute mapping. The set's columns then draw on
                    // parameters filled from the whole class mapping, and Core decides which of
                    // those the command uses.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingBySet(sourceObject.GetType(), setName),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         )),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                           ) == 0
                       )
                    {
                        // false when the set-based UPDATE touched no rows.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <returns></returns>
                public static object UpdateSetBy(object sourceObject, string setName, string propertyName)
                {
                    // Resolves the table from the class mapping, then chooses the row by one
                    // property and writes only the named set's columns.
                    Type type = sourceObject.GetType();

                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }


                    // Argument order is setName, then propertyName, then tableName, which differs
                    // from UpdateBy, where propertyName comes right after the object.
                    return UpdateSetBy(sourceObject, setName, propertyName, tableName);
                }
                /// <summary>
                /// Executes UPDATE query without using with tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <returns></returns>
                public static object UpdateSetBy(object sourceObject, string setName, string propertyName, string tableName)
                {

                    // Checks the property name, finds the property, checks the table name, builds
                    // a single-column WHERE clause and runs a set-restricted UPDATE.
                    Type type = sourceObject.GetType();

                    if (propertyName == null || propertyName.Length == 0)
                    {
                        throw new ArgumentException("Invalid argument value: 'columnName'");
                    }
                    // The property found here gives both the column name and the compared value.
                    // It does not have to belong to the named set.
                    PropertyInfo propInfo = type.GetProperty(propertyName);

                    if (propInfo == null)
                    {
                        throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");
                    }

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";

                    // Example: a property Email holding a@b gives Email = 'a@b'. A numeric Version
                    // holding 4 gives Version = 4.
                    if (propInfo.PropertyType == typeof(String))
                    {
                        where = propInfo.Name + " = '" + Convert.ToString(propInfo.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                    }
                    else
                    {
                        where = propInfo.Name + " = " + propInfo.GetValue(sourceObject, null);
                    }

                    // As in UpdateSet, the SET text comes from the named set's mapping and the
                    // parameters are filled from the full attribute mapping.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingBySet(sourceObject.GetType(), setName),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         )
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                            ) == 0)
                    {
                        // A boxed false means no row matched the property condition.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="connection">IDbConnection current object.</param>
                /// <returns></returns>
                public static bool UpdateSet(object sourceObject, string setName, IDbConnection connection)
                {
                    // The connection is checked before the table lookup. The set name is passed
                    // through unchecked.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    // The table name comes from the object's class mapping. A missing name throws
                    // ArgumentException.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }
                    // Forwards to the four-argument overload, which builds the key condition and
                    // runs it on this connection.
                    return UpdateSet(sourceObject, setName, tableName, connection);
                }
                /// <summary>
                /// Executes UPDATE query without using with tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <param name="connection">IDbConnection current object.</param>
                /// <returns></returns>
                public static bool UpdateSet(object sourceObject, string setName, string tableName, IDbConnection connection)
                {
                    // Set-based, key-matched UPDATE on the caller's connection. The connection is
                    // used as given and is neither opened nor closed here.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    // A class needs key attributes even for a set update, because the WHERE clause
                    // is always built from the keys.
                    Dictionary<string, PropertyInfo> keyfields = Core.GetKeyFields(type);
                    if (keyfields.Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }




                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";
                    // The AND-joined key condition is built exactly as in the non-set overloads,
                    // with string values quoted.
                    foreach (KeyValuePair<string, PropertyInfo> val in keyfields)
                    {

                        if (val.Value.PropertyType == typeof(String))
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = '" + Convert.ToString(val.Value.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                        }
                        else
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = " + val.Value.GetValue(sourceObject, null);
                        }

                    }

                    // GetMappingBySet chooses the SET columns, the command is created on the
                    // caller's connection, and the full attribute mapping fills the parameters.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingBySet(sourceObject.GetType(), setName),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         ),
                                                                                                      connection
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                           ) == 0
                       )
                    {
                        // Returns false when the connection ran the UPDATE but no row matched the
                        // keys.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="connection">IDbConnection current object.</param>
                /// <returns></returns>
                public static object UpdateSetBy(object sourceObject, string setName, string propertyName, IDbConnection connection)
                {
                    // Validates the connection and resolves the table from the class mapping.
                    // Property and set validation happen in the overload called next.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    // The five-argument overload runs the single-property, set-restricted UPDATE
                    // on this connection.
                    return UpdateSetBy(sourceObject, setName, propertyName, tableName, connection);
                }
                /// <summary>
                /// Executes UPDATE query without using with tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <param name="connection">IDbConnection current object.</param>
                /// <returns></returns>
                public static object UpdateSetBy(object sourceObject, string setName, string propertyName, string tableName, IDbConnection connection)
                {
                    // The checks run in order: connection, property name, property lookup, table
                    // name. setName reaches Core without being checked here.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();
                    

                    if (propertyName == null || propertyName.Length == 0)
                    {
                        throw new ArgumentException("Invalid argument value: 'columnName'");
                    }
                    // The property is looked up on the runtime type of sourceObject, so properties
                    // declared in a derived class can be found.
                    PropertyInfo propInfo = type.GetProperty(propertyName);

                    if (propInfo == null)
                    {
                        throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");
                    }

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";

                    // Builds Name = value from the property. String values are quoted, and other
                    // values are appended as their ToString text.
                    if (propInfo.PropertyType == typeof(String))
                    {
                        where = propInfo.Name + " = '" + Convert.ToString(propInfo.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                    }
                    else
                    {
                        where = propInfo.Name + " = " + propInfo.GetValue(sourceObject, null);
                    }

                    // Creates the command on the caller's connection from the set-restricted
                    // UPDATE text, fills its parameters from the full mapping and runs it.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingBySet(sourceObject.GetType(), setName),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         ),
                                                                                                      connection
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                            ) == 0)
                    {
                        // A boxed false is returned when no row was changed.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="transaction">IDBTransaction current object.</param>
                /// <returns></returns>
                public static bool UpdateSet(object sourceObject, string setName, IDbTransaction transaction)
                {
                    // Checks the transaction, resolves the table from the class mapping and
                    // forwards to the key-based set update.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();
   
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }
                    // The four-argument overload does the key lookup and runs the statement inside
                    // the transaction.
                    return UpdateSet(sourceObject, setName, tableName, transaction);
                }
                /// <summary>
                /// Executes UPDATE query without using with tables.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <param name="transaction">IDBTransaction current object.</param>
                /// <returns></returns>
                public static bool UpdateSet(object sourceObject, string setName, string tableName, IDbTransaction transaction)
                {

                    // Set-restricted UPDATE matched on the key fields and run inside the caller's
                    // transaction. Committing it is left to the caller.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();
                    
                    // Key fields are needed whatever set is named. Without any,
                    // KeyFieldAttributeNotFoundException is thrown.
                    Dictionary<string, PropertyInfo> keyfields = Core.GetKeyFields(type);
                    if (keyfields.Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }



                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";
                    // Builds the AND-joined key condition, for example TenantId = 1 AND Name =
                    // 'Main'.
                    foreach (KeyValuePair<string, PropertyInfo> val in keyfields)
                    {

                        if (val.Value.PropertyType == typeof(String))
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = '" + Convert.ToString(val.Value.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                        }
                        else
                        {
                            where += (where.Length > 0 ? " AND " : "") + val.Key + " = " + val.Value.GetValue(sourceObject, null);
                        }

                    }

                    // The transaction goes to GetNewDbCommand with the set-restricted UPDATE text,
                    // and the full attribute mapping fills the parameters.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingBySet(sourceObject.GetType(), setName),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         ),
                                                                                                      transaction
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                           ) == 0
                       )
                    {
                        // false means no row in the transaction matched the keys.
                        return false;
                    }
                    return true;
                }
                /// <summary>
                /// Executes UPDATE query without using with tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="transaction">IDBTransaction current object.</param>
                /// <returns></returns>
                public static object UpdateSetBy(object sourceObject, string setName, string propertyName, IDbTransaction transaction)
                {
                    
                    // The transaction is checked first, then the class mapping must supply a table
                    // name.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();
   
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    // Forwards to the six-parameter overload, which validates propertyName and
                    // runs the statement.
                    return UpdateSetBy(sourceObject, setName, propertyName, tableName, transaction);
                }
                /// <summary>
                /// Executes UPDATE query without using with tables. Uses data from the column by indicated name as WHERE condition.
                /// </summary>
                /// <param name="sourceObject">An object which copies data row to the table and is using as parameters src.</param>
                /// <param name="setName">Name of the table set.</param>
                /// <param name="propertyName">Name of the property which as value is using for WHERE condition.</param>
                /// <param name="tableName">Name of the table into which data is injected.</param>
                /// <param name="transaction">IDBTransaction current object.</param>
                /// <returns></returns>
                public static object UpdateSetBy(object sourceObject, string setName, string propertyName, string tableName, IDbTransaction transaction)
                {

                    // Single-property, set-restricted UPDATE in the caller's transaction, checked
                    // in the order transaction, property name, property lookup, table name.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();

                    if (propertyName == null || propertyName.Length == 0)
                    {
                        throw new ArgumentException("Invalid argument value: 'columnName'");
                    }
                    // Case-sensitive public property lookup. A missing property throws
                    // ArgumentException before the table name is examined.
                    PropertyInfo propInfo = type.GetProperty(propertyName);

                    if (propInfo == null)
                    {
                        throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");
                    }

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    string where = "";

                    // The condition uses the property's name as the column name. For example Code
                    // = 'X1' for a string, or Level = 3 for an int.
                    if (propInfo.PropertyType == typeof(String))
                    {
                        where = propInfo.Name + " = '" + Convert.ToString(propInfo.GetValue(sourceObject, null)).Replace("'", "''") + "'";
                    }
                    else
                    {
                        where = propInfo.Name + " = " + propInfo.GetValue(sourceObject, null);
                    }

                    // The set mapping builds the UPDATE text, the transaction is handed to the
                    // command factory, and the full mapping fills the parameters.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetUpdateQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingBySet(sourceObject.GetType(), setName),
                                                                                                                          tableName,
                                                                                                                          where
                                                                                                                         ),
                                                                                                      transaction
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                            ) == 0)
                    {
                        // A boxed false is returned when the statement changed no rows.
                        return false;
                    }
                    return true;
                }


                #endregion

                #region Insert



                /// <summary>
                /// Executes INSERT query without using with tables.
                /// </summary>
                /// <param name="sourceObject">An object which source data is using for query executing.</param>
                /// <returns></returns>
                public static bool Insert(object sourceObject)
                {
                    // INSERT on the provider's own connection into the table named by the class
                    // mapping. A class without that mapping throws before any SQL is built.
                    Type type = sourceObject.GetType();

                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }
                    // The two-argument overload builds and runs the INSERT.
                    return Insert(sourceObject, tableName);
                }
                /// <summary>
                /// Executes INSERT query.
                /// </summary>
                /// <param name="sourceObject">An object which source data is using for query executing.</param>
                /// <param name="tableName">A name of using table.</param>
                /// <returns></returns>
                public static bool Insert(object sourceObject, string tableName)
                {
                    // Builds the INSERT from the full attribute mapping, binds the object's values
                    // and runs it. No key fields are needed for a plain insert.
                    Type type = sourceObject.GetType();
                    
                    // Only the table name is validated here. Mapping problems surface from Core.
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }
                                        
                    // The last GetInsertQuery argument is false here and true only in the
                    // SQL-provider branch of InsertIdentity, which reads the identity back with
                    // ExecuteScalar in the same round trip.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetInsertQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingByAttributes(sourceObject.GetType()),
                                                                                                                          tableName,
                                                                                                                          false
                                                                                                                         )
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                            ) == 0)
                    {
                        // false when the INSERT reports zero affected rows.
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Executes INSERT query without using with tables.
                /// </summary>
                /// <param name="sourceObject">An object which source data is using for query executing.</param>
                /// <param name="connection">IDbConnection current connection</param>
                /// <returns></returns>
                public static bool Insert(object sourceObject, IDbConnection connection)
                {
                    // Checks the connection, resolves the table from the class mapping and
                    // forwards the INSERT to the connection overload.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }
                    // The connection is passed along unchanged. The overload called checks it
                    // again.
                    return Insert(sourceObject, tableName, connection);
                }
                /// <summary>
                /// Executes INSERT query.
                /// </summary>
                /// <param name="sourceObject">An object which source data is using for query executing.</param>
                /// <param name="tableName">A name of using table.</param>
                /// <param name="connection">IDbConnection current connection</param>
                /// <returns></returns>
                public static bool Insert(object sourceObject, string tableName, IDbConnection connection)
                {
                    // INSERT on the caller's connection. The connection is given to
                    // GetNewDbCommand and its state is not changed here.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();
                    
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }
                                        
                    // Builds the INSERT with the false flag, creates the command on the caller's
                    // connection, fills the parameters from the attribute mapping and runs it.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetInsertQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingByAttributes(sourceObject.GetType()),
                                                                                                                          tableName,
                                                                                                                          false
                                                                                                                         ),
                                                                                                      connection
                                                                                                      ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                            ) == 0)
                    {
                        // false when no row was inserted according to the returned count.
                        return false;
                    }
                    return true;
                }

                /// <summary>
                /// Executes INSERT query.
                /// </summary>
                /// <param name="sourceObject">An object which source data is using for query executing.</param>
                /// <param name="transaction">IDbTransaction current transaction</param>
                /// <returns></returns>
                public static bool Insert(object sourceObject, IDbTransaction transaction)
                {

                    // Rejects a null transaction, then takes the table name from the class
                    // mapping.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();

                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }
                    // Forwards to the overload that creates the command with this transaction.
                    return Insert(sourceObject, tableName, transaction);
                }
                /// <summary>
                /// Executes INSERT query.
                /// </summary>
                /// <param name="sourceObject">An object which source data is using for query executing.</param>
                /// <param name="tableName">A name of using table.</param>
                /// <param name="transaction">IDbTransaction current transaction</param>
                /// <returns></returns>
                public static bool Insert(object sourceObject, string tableName, IDbTransaction transaction)
                {
                    // INSERT run inside the caller's transaction. Whether the row persists depends
                    // on the caller committing.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    // The INSERT text goes to GetNewDbCommand together with the transaction, and
                    // parameters come from the object's attribute mapping.
                    if (Core.ExecuteNonQuery(
                                             Core.FillParametersByObject(
                                                                         DataProvider.GetNewDbCommand(
                                                                                                      Core.GetInsertQuery(
                                                                                                                          sourceObject,
                                                                                                                          Core.GetMappingByAttributes(sourceObject.GetType()),
                                                                                                                          tableName,
                                                                                                                          false
                                                                                                                         ),
                                                                                                      transaction
                                                                                                     ),
                                                                         sourceObject,
                                                                         Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                           ) == 0)
                    {
                        // Returns false if the INSERT reported no affected rows.
                        return false;
                    }
                    return true;
                }
                
                #endregion

                #region InsertIndentity

                /// <summary>
                /// Executes INSERT query and gives indentity value.
                /// </summary>
                /// <param name="sourceObject">An object which source data is using for query executing.</param>
                /// <returns>Identity or null if execution was finished incorrectly.</returns>
                public static object InsertIdentity(object sourceObject)
                {
                    // Inserts the object into the table named by its class mapping, then writes
                    // the generated identity into its key property.
                    Type type = sourceObject.GetType();

                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    // The two-argument overload returns either sourceObject with its key set or
                    // null.
                    return InsertIdentity(sourceObject, tableName);
                }
                /// <summary>
                /// Executes INSERT query and gives indentity value.
                /// </summary>
                /// <param name="sourceObject">An object which source data is using for query executing.</param>
                /// <param name="tableName">A name of using table.</param>
                /// <returns>Identity or null if execution was finished incorrectly.</returns>
                public static object InsertIdentity(object sourceObject, string tableName)
                {
                    // Runs the INSERT on a fresh provider connection, fetches the new identity,
                    // and stores it into the single key property. It returns the same object, or
                    // null when a value-type key gets no identity back. The key checks come after
                    // the database call, so an INSERT is attempted even for a class with zero or
                    // several key fields.
                    Type type = sourceObject.GetType();
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    // cmdText and scalar are shared by both provider branches. scalar stays null
                    // if a branch fails.
                    string cmdText = null;
                    object scalar = null;



                    // The two branches get the identity in different ways. For ProviderType.SQL
                    // the INSERT text itself, built with the flag set to true, returns the
                    // identity through ExecuteScalar. For other providers a plain INSERT is
                    // followed by a separate SELECT @@IDENTITY on the same connection.
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        // The true flag asks GetInsertQuery for text that yields the identity as a
                        // scalar result.
                        cmdText = Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, true);
                        // A new connection is used every time, so this INSERT never joins a
                        // caller's connection or transaction.
                        using (IDbConnection conn = DataProvider.GetNewDbConnection())
                        {

                            // Any failure while opening, inserting or reading the scalar is
                            // swallowed in the catch below and leaves scalar null.
                            try
                            {
                                conn.Open();
                                scalar = Core.ExecuteScalar(
                                                Core.FillParametersByObject(
                                                            DataProvider.GetNewDbCommand(
                                                                                         cmdText,
                                                                                         conn
                                                                                        ),
                                                                                        sourceObject,
                                                                                        Core.GetMappingByAttributes(sourceObject.GetType())
                                                                        )
                                                                    );

                            }
                            catch
                            {
                                // The cause of the error is discarded. The caller sees only a null
                                // result for value-type keys, or a key set to null for
                                // reference-type keys.
                                scalar = null;
                            }
                            finally
                            {
                                // Closes the connection only when it actually opened, so a failed
                                // Open does not call Close. The using block then disposes it.
                                if (conn.State == ConnectionState.Open)
                                {
                                    conn.Close();
                                }
                            }
                        }
                    }
                    

                    else
                    {
                        // The non-SQL path also uses a new connection, which both statements
                        // share, so @@IDENTITY is read on the session that did the INSERT.
                        using (IDbConnection conn = DataProvider.GetNewDbConnection())
                        {

                            try
                            {
                                conn.Open();
                                // The INSERT is built with the flag false here, because the
                                // identity is fetched by a second statement.
                                cmdText = Core.GetInsertQuery(sourceObject, Core.GetMappingByAttributes(sourceObject.GetType()), tableName, false);
                                // The row count returned is ignored. Only the scalar from the next
                                // statement decides the outcome.
                                Core.ExecuteNonQuery(
                                            Core.FillParametersByObject(
                                                        DataProvider.GetNewDbCommand(
                                                                                     cmdText,
                                                                                     conn
                                                                                    ),
                                                                                    sourceObject,
                                                                                    Core.GetMappingByAttributes(sourceObject.GetType())
                                                                    )
                                                                );
                                // @@IDENTITY returns the last identity value generated on this
                                // connection. That is why it runs on the same conn right after the
                                // INSERT.
                                scalar = Core.ExecuteScalar(
                                                @"SELECT @@IDENTITY;",
                                                conn
                                                                    );
                            }
                            catch
                            {
                                // Any exception from either statement, or from the open, ends up
                                // as a null scalar.
                                scalar = null;
                            }
                            finally
                            {
                                // The same state-guarded close as in the SQL branch, followed by
                                // disposal when the using block ends.
                                if (conn.State == ConnectionState.Open)
                                {
                                    conn.Close();
                                }
                            }
                        }
                    }
                    

                    // Exactly one key property is required, because the identity is written into
                    // it. The list is read after the insert has already run.
                    List<PropertyInfo> key = Core.GetKeyFieldsList(type);

                    // Two or more key properties throw AnAmbigiosKeyFieldException, because the
                    // single identity cannot be assigned to more than one of them.
                    if (key.Count > 1)
                    {
                        throw new AnAmbigiosKeyFieldException(type.Name);
                    }
                    else if (key.Count == 0)
                    {
                        // No key property throws KeyFieldAttributeNotFoundException, even if the
                        // insert itself succeeded.
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }
                    else if (key[0].PropertyType.IsValueType && scalar == null)
                    {
                        // A value-type key cannot hold null, so a missing identity makes the
                        // method return null and leaves the key unchanged. With a reference-type
                        // key and a null scalar, execution goes on and the key is set to null.
                        return null;
                    }

                    try
                    {

                        // Convert.ChangeType converts the database value to the key's type. For
                        // example, an identity read back as decimal 42 becomes int 42 for an int
                        // key. A null scalar with a reference-type key becomes null.
                        key[0].SetValue(sourceObject, Convert.ChangeType(scalar, key[0].PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        // Only InvalidCastException is translated. Here scalar is non-null,
                        // because a null scalar with a value-type key has already returned, so
                        // GetType is valid. FormatException or OverflowException from the
                        // conversion pass through unchanged.
                        throw new KeyFieldInvalidTypeException(type.Name, key[0].PropertyType.Name, scalar.GetType().Name);
                    }


                    // The same instance is returned with its key now holding the identity, not the
                    // identity value itself.
                    return sourceObject;
                }
                /// <summary>
                /// Executes INSERT query and gives indentity value.
                /// </summary>
                /// <param name="sourceObject">An object which source data is using for query executing.</param>
                /// <param name="connection">IDbConnection current connection</param>
                /// <returns>Identity or null if execution was finished incorrectly.</returns>
                public static object InsertIdentity(object sourceObject, IDbConnection connection)
                {
                    // Checks the connection, then resolves the table from the class mapping before
                    // passing both on.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    // A class without a table mapping fails with ArgumentException before the
                    // connection is used.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    // Delegates with the caller's connection to the overload taking the object,
                    // table name and connection, and returns its result unchanged.
                    return InsertIdentity(sourceObject, tableName, connection);
                }
                #endregion
            }
        }
    }
}
