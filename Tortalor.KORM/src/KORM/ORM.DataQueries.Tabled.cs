/*
 * Writes and removes table rows for a mapped object. The insert methods build an INSERT with
 * Core.GetInsertQuery for a named property set, fill its parameters from the object with
 * Core.FillParametersByObject, and report whether any row was affected. InsertIdentitySetBy also
 * reads back the generated key and stores it in a chosen property. The delete methods build a
 * WHERE clause from either every key field of the type or one named property, using positional
 * placeholders @p0, @p1 and so on; GetParameterValue reads the values and AddParameters attaches
 * them in the same order. InsertSet, Delete and DeleteBy each have overloads that take the table
 * name either from Core.GetDefaultTableName or from the caller, and that run on a default command,
 * the caller's connection or the caller's transaction. The shorter overloads only check any
 * connection or transaction for null, resolve the table name and delegate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Tortalor.KORM.Exceptions;

namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static partial class DataQueries
        {
            public static partial class Tabled
            {
                /// <summary>
                /// Create new row in table and set object's ID.
                /// IMPORTANT: parameters specified in params as string must be 
                /// like this: ":parameterName". TableName must be include all
                /// structure of path i.e 'dbo.something'
                /// PERFORMANCE: For MYSQL all key-identity fields must be one row, 
                /// or else you need to select identity not like 
                /// 'SELECT @@IDENTITY' or 'SCOPE_IDENTITY()', but like
                /// 'SELECT LAST_INSERT_ID()'
                /// </summary>
                public static object InsertIdentitySetBy(object sourceObject, string tableName, string propertiesSetName, string propertyName,
                    IDbTransaction transaction)
                {
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    if (propertyName == null || propertyName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'propertyName'. ");
                    }

                    // The three names are checked for null or empty before any SQL runs. Whether
                    // propertyName names a real property is only checked after the insert.
                    if (String.IsNullOrEmpty(propertiesSetName))
                    {
                        throw new ArgumentException("propertiesSetName");
                    }

                    // Holds the scalar returned by the database, which is then treated as the new
                    // row's key.
                    object o = null;

                    // сохраняем объект
                    if (DataProvider.Type == ProviderType.SQL)
                    {
                        // For ProviderType.SQL, the insert text is built with the last
                        // GetInsertQuery argument set to true and run through ExecuteScalar, so a
                        // single call both inserts and yields the key. The mapping for
                        // propertiesSetName is fetched twice with the same arguments, once for
                        // GetInsertQuery and once for FillParametersByObject.
                        o = Core.ExecuteScalar(
                            Core.FillParametersByObject(
                                DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject,
                                    Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, true), transaction),
                                sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));
                    }
                    else
                    {
                        // Other providers build the text with that flag set to false and execute
                        // it without reading a result. The key is then fetched by a separate
                        // SELECT @@IDENTITY on the same transaction.
                        Core.ExecuteNonQuery(
                            Core.FillParametersByObject(
                                DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject,
                                    Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName), tableName, false), transaction),
                                sourceObject, Core.GetMappingBySet(sourceObject.GetType(), propertiesSetName)));

                        o = Core.ExecuteScalar("SELECT @@IDENTITY;", transaction);
                    }

                    // Type.GetProperty finds a public property by exact, case-sensitive name. A
                    // miss raises PropertyNotFoundException even though the row has already been
                    // written inside the transaction.
                    PropertyInfo pInfo = type.GetProperty(propertyName);
                    if (pInfo == null)
                    {
                        throw new PropertyNotFoundException(type.Name, propertyName);
                    }

                    // особый случай, когда нужно проигнорировать ошибку
                    if (pInfo.PropertyType.IsValueType && o == null)
                    {
                        // A null scalar cannot be stored in a value-type property, so the method
                        // returns null instead of the object and the key stays unset. Callers can
                        // take a null result to mean that no key was written.
                        return null;
                    }

                    try
                    {
                        // Convert.ChangeType converts the database value to the property type; for
                        // example, a decimal scalar of 42 becomes Int32 42 for an int property. An
                        // InvalidCastException is rewrapped below with the type, property and
                        // value type names. Other conversion errors, such as an OverflowException
                        // for 3000000000 into Int32, are not caught here.
                        pInfo.SetValue(sourceObject, Convert.ChangeType(o, pInfo.PropertyType), null);
                    }
                    catch (InvalidCastException)
                    {
                        throw new PostedPropertyNameHasInvalidTypeException(type.Name, pInfo.Name,
                            pInfo.PropertyType.Name, o.GetType().Name);
                    }

                    // On success the same instance is returned, with its key property now set.
                    return sourceObject;
                }

                /// <summary>
                /// ATTENTION! Read documentation about sending custom command type with sending such kind of requests.
                /// In default behavior, we send 'CommandType.Text' command.
                /// Create a new row in table.
                /// Throws exception, if type, tableName or propertiesSetName has wrong value.
                /// First parameter - class object with data.
                /// IMPORTANT: type must be marked with ClassMapAttribute
                /// </summary>
                public static Boolean InsertSet(object sourceObject, string setName)
                {
                    Type type = sourceObject.GetType();


                    // The table name comes from the type's ClassMap mapping. A null or empty
                    // result is rejected before any SQL is built.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException(
                            "Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    return InsertSet(sourceObject, setName, tableName);
                }

                /// <summary>
                /// Create new row in table.
                /// Throws exception, if type, tableName or propertiesSetName has wrong value.
                /// First parameter - class object with data.
                /// Properties described in class with atribute "FieldName" - prior to properties in propertiesSetName. 
                /// </summary>
                public static Boolean InsertSet(object sourceObject, string setName, String tableName)
                {
                    Type type = sourceObject.GetType();


                    // Inserting still requires at least one key field on the type. This check runs
                    // before the tableName check, so a type with no key fields reports that first,
                    // even when the table name is also bad.
                    if (Core.GetKeyFields(type).Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    // сохраняем объект
                    if (
                        Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject,
                            Core.GetMappingBySet(sourceObject.GetType(), setName), tableName, false)),
                            sourceObject, Core.GetMappingBySet(sourceObject.GetType(), setName))) == 0)
                    {
                        // ExecuteNonQuery's affected-row count decides the result: 0 gives false
                        // and any other count gives true. This overload uses the single-argument
                        // GetNewDbCommand, so no connection or transaction is passed.
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Create new row in table.
                /// </summary>
                public static Boolean InsertSet(object sourceObject, string setName, IDbConnection connection)
                {
                    // The connection is checked here before the table name is resolved, and then
                    // checked again in the overload it delegates to.
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();


                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException(
                            "Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    return InsertSet(sourceObject, setName, tableName, connection);
                }

                /// <summary>
                /// Create new row in table.
                /// </summary>
                public static Boolean InsertSet(object sourceObject, string setName, String tableName, IDbConnection connection)
                {
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();


                    // Same steps as the overload that takes only a table name, but the command is
                    // created on the caller's connection. Nothing here opens or closes that
                    // connection.
                    if (Core.GetKeyFields(type).Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    // сохраняем объект
                    if (
                        Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject,
                            Core.GetMappingBySet(sourceObject.GetType(), setName), tableName, false), connection),
                            sourceObject, Core.GetMappingBySet(sourceObject.GetType(), setName))) == 0)
                    {
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Create new row in table.
                /// </summary>
                public static Boolean InsertSet(object sourceObject, string setName, IDbTransaction transaction)
                {
                    // The transaction is checked first, before the table name is resolved from the
                    // type's mapping.
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();


                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException(
                            "Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    return InsertSet(sourceObject, setName, tableName, transaction);
                }

                /// <summary>
                /// Create new row in table.
                /// </summary>
                public static Boolean InsertSet(object sourceObject, string setName, String tableName, IDbTransaction transaction)
                {
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();


                    // Same steps again, with the command bound to the caller's transaction through
                    // GetNewDbCommand. Committing or rolling back is left to the caller.
                    if (Core.GetKeyFields(type).Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("Wrong value of argument: 'tableName'. ");
                    }

                    // сохраняем объект
                    if (
                        Core.ExecuteNonQuery(Core.FillParametersByObject(DataProvider.GetNewDbCommand(Core.GetInsertQuery(sourceObject,
                            Core.GetMappingBySet(sourceObject.GetType(), setName), tableName, false), transaction),
                            sourceObject, Core.GetMappingBySet(sourceObject.GetType(), setName))) == 0)
                    {
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// ATTENTION! Read documentation about sending custom command type with sending such kind of requests.
                /// In default behavior, we send 'CommandType.Text' command.
                /// Delete row in table with same ClassMap as sourceObject
                /// </summary>
                public static Boolean Delete(object sourceObject)
                {
                    Type type = sourceObject.GetType();


                    // Resolves the table from the type's mapping and delegates. A type without a
                    // usable mapping is rejected here, before its key fields are inspected.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException(
                            "Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    return Delete(sourceObject, tableName);
                }

                /// <summary>
                /// Delete row in DataTable by keyFields.
                /// IMPORTANT: you must add [KeyField] attibutes 
                /// to sourceObject's list of keyFileds, which you are going to use
                /// </summary>
                public static Boolean Delete(object sourceObject, String tableName)
                {
                    Type type = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("String table name cant be null or empty.");
                    }

                    // Core.GetKeyFields maps names to properties, and each key is written into the
                    // WHERE clause as a column name. An empty result means nothing identifies the
                    // row, so the delete is refused.
                    Dictionary<string, PropertyInfo> keyFields = Core.GetKeyFields(type);
                    if (keyFields.Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }

                    // whereClause and values grow in step. Each key adds one "column = @pN" term,
                    // where N is the number of values collected so far, so the Nth value lines up
                    // with the parameter AddParameters names @pN.
                    string whereClause = "";
                    List<object> values = new List<object>();

                    foreach (KeyValuePair<string, PropertyInfo> pair in keyFields)
                    {
                        // The separator goes before every term except the first. For keys Id and
                        // Code this gives "Id = @p0 AND Code = @p1", with the two property values
                        // in that order.
                        if (whereClause.Length > 0)
                        {
                            whereClause += " AND ";
                        }

                        whereClause += pair.Key + @" = @p" + values.Count;
                        values.Add(GetParameterValue(pair.Value, sourceObject));
                    }

                    // A row is deleted only if it matches every key column. The method returns
                    // false when no row matched and true for any other affected count.
                    if (Core.ExecuteNonQuery(AddParameters(DataProvider.GetNewDbCommand(Core.GetDeleteQuery(tableName, whereClause)), values)) == 0)
                    {
                        return false;
                    }

                    return true;
                }

                public static Boolean Delete(object sourceObject, IDbTransaction transaction)
                {
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();


                    // Transaction variant: the table name is resolved the same way, and the call
                    // delegates to the overload that binds the command to the transaction.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException(
                            "Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    return Delete(sourceObject, tableName, transaction);
                }

                public static Boolean Delete(object sourceObject, String tableName, IDbTransaction transaction)
                {
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("String table name cant be null or empty.");
                    }

                    // Same WHERE construction as the default overload. Only the GetNewDbCommand
                    // call differs, taking the caller's transaction.
                    Dictionary<string, PropertyInfo> keyFields = Core.GetKeyFields(type);
                    if (keyFields.Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }

                    string whereClause = "";
                    List<object> values = new List<object>();

                    foreach (KeyValuePair<string, PropertyInfo> pair in keyFields)
                    {
                        if (whereClause.Length > 0)
                        {
                            whereClause += " AND ";
                        }

                        whereClause += pair.Key + @" = @p" + values.Count;
                        values.Add(GetParameterValue(pair.Value, sourceObject));
                    }

                    if (Core.ExecuteNonQuery(AddParameters(DataProvider.GetNewDbCommand(Core.GetDeleteQuery(tableName, whereClause), transaction), values)) == 0)
                    {
                        return false;
                    }

                    return true;
                }

                public static Boolean Delete(object sourceObject, IDbConnection connection)
                {
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();


                    // Connection variant: the table name is resolved from the mapping before
                    // delegating.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException(
                            "Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    return Delete(sourceObject, tableName, connection);
                }

                public static Boolean Delete(object sourceObject, String tableName, IDbConnection connection)
                {
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("String table name cant be null or empty.");
                    }

                    // Same WHERE construction again, with the command created on the caller's
                    // connection.
                    Dictionary<string, PropertyInfo> keyFields = Core.GetKeyFields(type);
                    if (keyFields.Count == 0)
                    {
                        throw new KeyFieldAttributeNotFoundException(type.Name);
                    }

                    string whereClause = "";
                    List<object> values = new List<object>();

                    foreach (KeyValuePair<string, PropertyInfo> pair in keyFields)
                    {
                        if (whereClause.Length > 0)
                        {
                            whereClause += " AND ";
                        }

                        whereClause += pair.Key + @" = @p" + values.Count;
                        values.Add(GetParameterValue(pair.Value, sourceObject));
                    }

                    if (Core.ExecuteNonQuery(AddParameters(DataProvider.GetNewDbCommand(Core.GetDeleteQuery(tableName, whereClause), connection), values)) == 0)
                    {
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Delete row in DataTable by propertyName. Throws exception if has wrong values. 
                /// </summary> 
                public static object DeleteBy(object sourceObject, String propertyName)
                {
                    Type type = sourceObject.GetType();


                    // DeleteBy deletes by one property instead of the key fields, so unlike Delete
                    // it does not require any KeyField attribute.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException(
                            "Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    return DeleteBy(sourceObject, propertyName, tableName);
                }

                /// <summary>
                /// Delete rows in DataTable by propertyName. Throws exception if has wrong values. 
                /// </summary> 
                public static object DeleteBy(object sourceObject, String propertyName, String tableName)
                {
                    // The result is a Boolean boxed as object, with the same meaning as in Delete.
                    Type type = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("String table name cant be null or empty.");
                    }

                    // The property is found by case-sensitive public name. Its own Name, not any
                    // column mapping, becomes the column in the WHERE clause.
                    PropertyInfo pInfo = type.GetProperty(propertyName);
                    if (pInfo == null)
                    {
                        throw new ArgumentException(
                            "Wrong value of argument 'columnName'. There is no property with the same name.");
                    }

                    // Only one placeholder is needed, so the single value sits at index 0 and
                    // matches @p0. Every row with that value is deleted, not just one.
                    String whereClause = pInfo.Name + @" = @p0";
                    List<object> values = new List<object> { GetParameterValue(pInfo, sourceObject) };

                    if (Core.ExecuteNonQuery(AddParameters(DataProvider.GetNewDbCommand(Core.GetDeleteQuery(tableName, whereClause)), values)) == 0)
                    {
                        return false;
                    }

                    return true;
                }

                public static object DeleteBy(object sourceObject, String propertyName, IDbConnection connection)
                {
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();


                    // Connection variant: resolves the default table and delegates.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException(
                            "Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    return DeleteBy(sourceObject, propertyName, tableName, connection);
                }

                public static object DeleteBy(object sourceObject, String propertyName, String tableName, IDbConnection connection)
                {
                    if (connection == null)
                    {
                        throw new ArgumentNullException("connection");
                    }

                    Type type = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("String table name cant be null or empty.");
                    }

                    // Same single-column WHERE clause as above, with the command created on the
                    // caller's connection.
                    PropertyInfo pInfo = type.GetProperty(propertyName);
                    if (pInfo == null)
                    {
                        throw new ArgumentException(
                            "Wrong value of argument 'columnName'. There is no property with the same name.");
                    }

                    String whereClause = pInfo.Name + @" = @p0";
                    List<object> values = new List<object> { GetParameterValue(pInfo, sourceObject) };

                    if (Core.ExecuteNonQuery(AddParameters(DataProvider.GetNewDbCommand(Core.GetDeleteQuery(tableName, whereClause), connection), values)) == 0)
                    {
                        return false;
                    }

                    return true;
                }

                public static object DeleteBy(object sourceObject, String propertyName, IDbTransaction transaction)
                {
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();


                    // Transaction variant: resolves the default table and delegates.
                    string tableName = Core.GetDefaultTableName(sourceObject);
                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException(
                            "Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    }

                    return DeleteBy(sourceObject, propertyName, tableName, transaction);
                }

                public static object DeleteBy(object sourceObject, String propertyName, String tableName, IDbTransaction transaction)
                {
                    if (transaction == null)
                    {
                        throw new ArgumentNullException("transaction");
                    }

                    Type type = sourceObject.GetType();

                    if (tableName == null || tableName.Length == 0)
                    {
                        throw new ArgumentException("String table name cant be null or empty.");
                    }

                    // Same single-column WHERE clause, with the command bound to the caller's
                    // transaction.
                    PropertyInfo pInfo = type.GetProperty(propertyName);
                    if (pInfo == null)
                    {
                        throw new ArgumentException(
                            "Wrong value of argument 'columnName'. There is no property with the same name.");
                    }

                    String whereClause = pInfo.Name + @" = @p0";
                    List<object> values = new List<object> { GetParameterValue(pInfo, sourceObject) };

                    if (Core.ExecuteNonQuery(AddParameters(DataProvider.GetNewDbCommand(Core.GetDeleteQuery(tableName, whereClause), transaction), values)) == 0)
                    {
                        return false;
                    }

                    return true;
                }

                /// <summary>
                /// Reads the property value from sourceObject. String properties go through
                /// Convert.ToString(object), which turns null into an empty string, so a null
                /// string is sent as "" rather than as a database null. Any other null becomes
                /// DBNull.Value.
                /// </summary>
                private static object GetParameterValue(PropertyInfo pInfo, object sourceObject)
                {
                    object value = pInfo.GetValue(sourceObject, null);
                    if (pInfo.PropertyType == typeof(string))
                    {
                        return Convert.ToString(value);
                    }

                    return value ?? DBNull.Value;
                }

                private static IDbCommand AddParameters(IDbCommand command, List<object> values)
                {
                    for (int i = 0; i < values.Count; i++)
                    {
                        IDbDataParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + i;
                        parameter.Value = values[i];
                        command.Parameters.Add(parameter);
                    }

                    return command;
                }
            }
        }
    }
}
