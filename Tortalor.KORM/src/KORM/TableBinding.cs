/*
 * Gives mapped entity classes their own database operations: load by key fields or by one named
 * property, load whole tables, and update, insert or delete through DataQueries.Tabled. Most
 * operations come in three forms: with a fresh connection, with a caller's IDbConnection, or with
 * a caller's IDbTransaction. There are also 'Set' forms that use a named mapping set. Overloads
 * without a table name first reuse LastInteractionTableName, and the Select family then falls back
 * to the ClassMap default table. Each instance operation raises BeforeDbAction, does the work,
 * raises AfterDbAction, and then records EntityLastAction and any table name for later calls to
 * reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using Tortalor.KORM.Exceptions;
using static Tortalor.KORM.ORM;
using System.ComponentModel;
using DataQueries = Tortalor.KORM.ORM.DataQueries;

namespace Tortalor.KORM
{
    /// <summary>
    /// Base class for any entity or collection, containing entity
    /// </summary>
    [Serializable]
    public abstract class TableBinding
    {
        #region Member Definations
        /// <summary>
        /// Defines that how accessed last entity in table 
        /// </summary>
        protected EntityLastAction _entityLastAction;
        /// <summary>
        /// Defines the location of last interaction with data
        /// </summary>
        protected string _lastInteractionTableName;
        /// <summary>
        /// Raised with this entity and a DBActions value at the start of every instance operation.
        /// It comes before argument checks and before the entity is read for the query, so a
        /// handler can still change property values that the query will then use.
        /// </summary>
        public event DBAction BeforeDbAction;
        /// <summary>
        /// Raised only when the operation returned without throwing. It comes before
        /// EntityLastAction and LastInteractionTableName are written, so a handler still sees the
        /// values left by the previous operation.
        /// </summary>
        public event DBAction AfterDbAction;
        #endregion

        #region Public Properties

        /// <summary>
        /// Written by every instance operation after AfterDbAction fires, so it changes only when
        /// an operation has completed; during AfterDbAction it still holds the previous value.
        /// </summary>
        [PropertyMap(Ignore = true)]
        [Browsable(false)]
        public EntityLastAction EntityLastAction
        {
            get { return _entityLastAction; }
            set { _entityLastAction = value; }
        }

        /// <summary>
        /// Null or empty means no table has been chosen. The overloads without a table name then
        /// fall back to the ClassMap default (Select family) or hand the entity to
        /// DataQueries.Tabled without a table (Update, Insert and Delete families). Every
        /// table-named overload stores its table here on success, so later calls stay on that table
        /// until SetTableName changes it.
        /// </summary>
        [PropertyMap(Ignore = true)]
        [Browsable(false)]
        public string LastInteractionTableName
        {
            get { return _lastInteractionTableName; }
            set { _lastInteractionTableName = value; }
        }

        #endregion

        /// <summary>
        /// Loads this entity by its key fields. A remembered table wins. Otherwise
        /// ORM.Core.GetDefaultTableName supplies the ClassMap default, and a null or empty answer
        /// is treated as an unmapped class. The returned dictionary is whatever
        /// Core.FillObjectByDataReader produced for this object.
        /// </summary>
        public virtual Dictionary<string, object> Select()
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Select(this.LastInteractionTableName);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Both null and empty are rejected here, so the caller gets the 'ClassMap' message
            // rather than the table-name message of the inner overload.
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // The inner overload stores this default in LastInteractionTableName on success, so
            // the next parameterless call takes the first branch instead of looking up the default
            // again.
            return this.Select(defaultTableName);
        }

        /// <summary>
        /// Builds a WHERE condition from every key field, runs a select on a new connection from
        /// DataProvider, and passes the reader to Core.FillObjectByDataReader. The column list
        /// comes from Core.GetMappingByAttributes for the runtime type, adjusted for this instance
        /// by Core.ModifyDynamicalBindings. Core.GetSelectQuery then turns it into SQL text with an
        /// empty fourth argument.
        /// </summary>
        protected Dictionary<string, object> Select(string tableName)
        {
            #region Before Event Call
            // The event fires before the key-field and table-name checks below. A handler
            // therefore runs even when the call then throws KeyFieldAttributeNotFoundException or
            // ArgumentException, and AfterDbAction is not raised in that case.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Declared up front and assigned below; each holds only this call's data, so nothing
            // is shared between calls.
            Type classType;
            Dictionary<string, PropertyInfo> keyFields;
            Dictionary<string, object> resultDictionary;

            // * type of current class
            classType = this.GetType();

            // * list of key fields - needed to create condition
            keyFields = ORM.Core.GetKeyFields(classType);
            // A class without key fields cannot form a condition, so it fails here before any
            // connection is opened or any state changes.
            if (keyFields.Count == 0)
                throw new KeyFieldAttributeNotFoundException(classType.Name);

            // * tableName can not be null
            if(tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            string selectCondition = "";
            // Each key field becomes 'column = value', and the parts are joined with AND. The
            // dictionary key is used as the column name, and its PropertyInfo supplies the value
            // from this object. For example, keys Id (int 5) and Code (string A'B) give Id = 5 AND
            // Code = 'A''B'.
            foreach (KeyValuePair<string, PropertyInfo> pair in keyFields)
            {
                // String values are wrapped in single quotes with each embedded quote doubled.
                // Convert.ToString turns a null string into an empty one, so a null Code gives
                // Code = ''. Other types are appended unquoted through their string form, and a
                // null value leaves nothing after the equals sign, as in Id = .
                if (pair.Value.PropertyType == typeof(String))
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = '" + Convert.ToString(pair.Value.GetValue(this, null)).Replace("'", "''") + "'";
                else
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = " + pair.Value.GetValue(this, null);
            }

            // Assigned inside the using block; if anything there throws, the exception propagates
            // and this value is never returned.
            resultDictionary = null;

            // The connection is created for this call alone. The using block disposes it even if
            // execution or filling throws; the explicit Close calls below run only on the success
            // path.
            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                // Opened here because this overload owns the connection, unlike the overloads that
                // receive one from the caller.
                connection.Open();
                // Read from the inside out: the attribute mapping of the runtime type is adjusted
                // for this instance, turned into select text for tableName with the key condition,
                // and executed on the open connection.
                IDataReader _sourceDataAccessor = Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingByAttributes(classType), this), tableName, selectCondition, ""), connection);
                // The reader is consumed against this object; the dictionary it returns becomes
                // the method's result.
                resultDictionary = Core.FillObjectByDataReader(_sourceDataAccessor, this);
                // The reader is closed before the connection. The IsClosed test allows for a
                // reader that is already closed when control returns here.
                if (!_sourceDataAccessor.IsClosed)
                    _sourceDataAccessor.Close();
                // Closes only an open connection; disposal by the using block follows either way.
                if (connection.State == ConnectionState.Open)
                    connection.Close();
            }

            #region After Event Call
            // Reached only when the query and the fill completed without an exception.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // State is recorded last, so it changes only after the whole select succeeded. Storing
            // tableName is what makes later parameterless calls reuse this table, even when it
            // came from the ClassMap default.
            this.EntityLastAction = EntityLastAction.Selected;
            this.LastInteractionTableName = tableName;

            // Passed back unchanged from FillObjectByDataReader; this method adds no entries of
            // its own.
            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        /// <param name="propertyName">Property name in the Entity class.</param>
        public virtual Dictionary<string, object> SelectBy(string propertyName)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.SelectBy(propertyName, this.LastInteractionTableName);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Only null is rejected here. An empty default name passes on and is then rejected by
            // the tableName check of the two-argument overload, with that overload's message.
            if (defaultTableName == null)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // The two-argument overload validates propertyName, so a bad property name is reported
            // only after the table has been chosen.
            return this.SelectBy(propertyName, defaultTableName);
        }

        /// <summary>
        /// Loads the entity by matching one property's column instead of the key fields. The column
        /// name comes from the property's PropertyMap attribute and may contain one {Property}
        /// placeholder filled from this instance. The value is embedded in the same way as in the
        /// key condition of Select.
        /// </summary>
        protected Dictionary<string, object> SelectBy(string propertyName, string tableName)
        {
            #region Before Event Call
            // As in Select, the event fires before propertyName and tableName are validated, so a
            // handler runs even when the call then throws.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // All locals hold per-call data; the connection is created below and owned by this
            // method.
            Type classType;
            IDbConnection connection;
            IDataReader _sourceDataAccessor;
            PropertyInfo property;
            string selectCondition;
            string sqlFieldName;
            Dictionary<string, object> resultDictionary;
            PropertyMap[] attributes;

            // * type of current class
            classType = this.GetType();

            // * check 'columnName'
            if (propertyName == null || propertyName.Length == 0)
                throw new ArgumentException("Invalid argument value: 'columnName'");

            // * check for column in class
            property = classType.GetProperty(propertyName);
            // classType.GetProperty looks for a public instance or static property with an exact,
            // case-sensitive name. A name that matches more than one property throws
            // AmbiguousMatchException instead of reaching this check.
            if (property == null)
                throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            selectCondition = "";
            // Starts empty and is always assigned below, either from Rename or from the property
            // name.
            sqlFieldName = "";

            // Reads only PropertyMap attributes declared on this property itself (inherit is
            // false). The cast holds because GetCustomAttributes with a type argument returns an
            // array of that type.
            attributes = (PropertyMap[])property.GetCustomAttributes(typeof(PropertyMap), false);

            // With no PropertyMap at all, the column is assumed to carry the property's own name.
            if (attributes.Length == 0)
            {
                sqlFieldName = property.Name;
            }
            else
            {
                // When several PropertyMap attributes are present, the last one enumerated
                // decides. One with an empty Rename resets the name to the property name.
                foreach (PropertyMap pm in attributes)
                {
                    // A non-empty Rename replaces the column name; it may still contain a
                    // placeholder that is resolved below.
                    if (pm.Rename.Length > 0)
                    {
                        sqlFieldName = pm.Rename;
                    }
                    else
                    {
                        // An attribute without Rename (for example one used only for other
                        // settings) leaves the column name equal to the property name.
                        sqlFieldName = property.Name;
                    }
                }
            }

            // A renamed column can name another property in braces. For example, Rename
            // Price_{Region} with Region returning EU gives Price_EU. Only the text between the
            // first { and the first } is used, and both braces must be present for any
            // substitution.
            if (sqlFieldName.Contains("{") && sqlFieldName.Contains("}"))
            {
                // The length is IndexOf('}') minus IndexOf('{') minus 1. For Price_{Region}, { is
                // at 6 and } at 13, so Substring(7, 6) yields Region.
                string proppName = sqlFieldName.Substring(sqlFieldName.IndexOf('{') + 1, sqlFieldName.IndexOf('}') - sqlFieldName.IndexOf('{') - 1);
                // Core.GetValue receives the placeholder name and this instance. ToString is
                // called on its result, so a null value throws NullReferenceException here. Every
                // occurrence of that same token is replaced.
                sqlFieldName = sqlFieldName.Replace("{" + proppName + "}", Core.GetValue(proppName, this).ToString());
            }

            if (property.PropertyType == typeof(String))
                selectCondition = sqlFieldName + " = '" + Convert.ToString(property.GetValue(this, null)).Replace("'", "''") + "'";
            else
                selectCondition = sqlFieldName + " = " + property.GetValue(this, null);

            // Stays null only if the block below throws, and in that case nothing is returned.
            resultDictionary = null;

            // The connection belongs to this method: it is opened and closed inside the block, and
            // the using statement disposes it on failure too.
            using (connection = DataProvider.GetNewDbConnection())
            {
                // Must be open before Core.ExecuteDataReader runs on it.
                connection.Open();
                // The column list is the full attribute mapping, whichever property forms the
                // condition.
                _sourceDataAccessor = Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingByAttributes(classType), this), tableName, selectCondition, ""), connection);
                // The reader is filled against this object, exactly as in Select.
                resultDictionary = Core.FillObjectByDataReader(_sourceDataAccessor, this);
                // Closed explicitly on success; the using block covers the failure path.
                connection.Close();
            }

            #region After Event Call
            // Reached only when the select completed.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // The table is remembered even when it came from the ClassMap default, so later calls
            // of every family reuse it.
            this.EntityLastAction = EntityLastAction.Selected;
            // From here on, Update(), Insert() and Delete() on this object also take the
            // table-named path.
            this.LastInteractionTableName = tableName;

            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected Dictionary<string, object> Select(
            IDbConnection connection)
        {
            // * check for null connection
            if (connection == null)
                throw new ArgumentNullException("connection");

            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Select(
                    this.LastInteractionTableName,
                    connection);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Same default-table fallback as Select(). The null-connection check above runs before
            // the fallback, and the caller's connection is passed down unchanged.
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // The inner overload repeats the null-connection check, because it can also be called
            // directly.
            return this.Select(
                defaultTableName,
                connection);
        }

        /// <summary>
        /// Same key-field select as Select(tableName), but on the caller's connection. Nothing here
        /// opens or closes that connection or the reader, so their lifetime belongs to the caller
        /// and the Core methods.
        /// </summary>
        protected Dictionary<string, object> Select(
            string tableName,
            IDbConnection connection)
        {
            #region Before Event Call
            // Raised before the null-connection check, so a handler runs even when the call then
            // throws ArgumentNullException.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Per-call values only; the connection is borrowed, not owned.
            Type classType;
            Dictionary<string, PropertyInfo> keyFields;
            Dictionary<string, object> resultDictionary;

            // * check for null connection
            if (connection == null)
                throw new ArgumentNullException("connection");

            // * type of current class
            classType = this.GetType();

            // * list of key fields - needed to create condition
            keyFields = ORM.Core.GetKeyFields(classType);
            // Checked before the table name, so a class without key fields reports that first even
            // when tableName is also empty.
            if (keyFields.Count == 0)
                throw new KeyFieldAttributeNotFoundException(classType.Name);

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            string selectCondition = "";
            // Identical condition building to Select(tableName). The same quoting and AND-joining
            // rules apply, and any change to them has to be made in every copy in this class for
            // the overloads to stay consistent.
            foreach (KeyValuePair<string, PropertyInfo> pair in keyFields)
            {
                // Strings are quoted with embedded quotes doubled; other types go in unquoted
                // through their string form.
                if (pair.Value.PropertyType == typeof(String))
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = '" + Convert.ToString(pair.Value.GetValue(this, null)).Replace("'", "''") + "'";
                else
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = " + pair.Value.GetValue(this, null);
            }

            // One nested call does the mapping, query text, execution and fill. An exception from
            // any stage skips AfterDbAction and leaves EntityLastAction and
            // LastInteractionTableName unchanged.
            resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingByAttributes(classType), this), tableName, selectCondition, ""), connection), this);

            #region After Event Call
            // Fires only after the fill returned.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // Written after AfterDbAction, as in every Select overload.
            this.EntityLastAction = EntityLastAction.Selected;
            // Remembering the table here also affects later fresh-connection calls on this object,
            // not only calls that pass a connection.
            this.LastInteractionTableName = tableName;

            return resultDictionary;
        }

        /// <summary>
        /// Connection form of SelectBy(propertyName). It rejects a null connection before any table
        /// lookup, then reuses the remembered or default table and passes the connection on.
        /// </summary>
        protected Dictionary<string, object> SelectBy(
            string propertyName, 
            IDbConnection connection)
        {
            // * check for null connection
            if (connection == null)
                throw new ArgumentNullException("connection");

            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.SelectBy(
                    propertyName, 
                    this.LastInteractionTableName, 
                    connection);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // As in SelectBy(propertyName), only a null default is caught here; an empty one fails
            // in the inner tableName check.
            if (defaultTableName == null)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // Argument order here is (propertyName, tableName, connection), matching the
            // declaration below.
            return this.SelectBy(
                propertyName, 
                defaultTableName, 
                connection);
        }

        /// <summary>
        /// Resolves the column the same way as SelectBy(propertyName, tableName) and runs the
        /// select on the caller's connection, without opening or closing it.
        /// </summary>
        protected Dictionary<string, object> SelectBy(
            string propertyName, 
            string tableName, 
            IDbConnection connection)
        {
            #region Before Event Call
            // Fires before any validation, including the null-connection check.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // The column name is held in a local declared further down rather than here.
            Type classType;
            PropertyInfo property;
            string selectCondition;
            Dictionary<string, object> resultDictionary;

            // * check for null connection
            if (connection == null)
                throw new ArgumentNullException("connection");

            // * type of current class
            classType = this.GetType();

            // * check 'columnName'
            if (propertyName == null || propertyName.Length == 0)
                throw new ArgumentException("Invalid argument value: 'columnName'");

            // * check for column in class
            property = classType.GetProperty(propertyName);
            // Checked before the table name, so a wrong property name is reported even when the
            // table name is also empty.
            if (property == null)
                throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            selectCondition = "";
            // Starts from the property name, so a property without PropertyMap keeps it; the loop
            // only overrides it.
            string sqlFieldName = property.Name;
            // Only attributes declared on the property itself are read (inherit is false).
            PropertyMap[] attribs = 
                (PropertyMap[])property.GetCustomAttributes(typeof(PropertyMap), false);
            // The last PropertyMap wins, and one with an empty Rename resets the name to the
            // property name.
            foreach (PropertyMap p in attribs)
            {
                // A non-empty Rename can still carry a {Property} placeholder, which is resolved
                // next.
                if (p.Rename.Length > 0)
                    sqlFieldName = p.Rename;
                else
                    sqlFieldName = property.Name;
            }

            // Placeholder handling matches the two-argument overload: only the first {...} token
            // is used, and it is filled from that property on this instance.
            if (sqlFieldName.Contains("{") && sqlFieldName.Contains("}"))
            {
                // The start is one past {, and the length is the gap between the braces. For
                // {Id}_tbl that is Substring(1, 2), giving Id.
                string propName = sqlFieldName.Substring(sqlFieldName.IndexOf('{') + 1, sqlFieldName.IndexOf('}') -
                        sqlFieldName.IndexOf('{') - 1);

                // All occurrences of that one token are replaced. A second, different token stays
                // as literal text, and a null value from Core.GetValue throws on ToString.
                sqlFieldName = sqlFieldName.Replace("{" + propName + "}",
                    (Core.GetValue(propName, this)).ToString());
            }

            // typeof(string) and typeof(String) are the same type, so this branch behaves like the
            // String checks in the other overloads.
            if (property.PropertyType == typeof(string))
                selectCondition = sqlFieldName + " = '" + Convert.ToString(property.GetValue(this, null)).Replace("'", "''") + "'";
            else
                selectCondition = sqlFieldName + " = " + property.GetValue(this, null);

            // The columns come from the full attribute mapping, adjusted for this instance. The
            // reader is neither closed here nor is the borrowed connection.
            resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingByAttributes(classType), this), tableName, selectCondition, ""), connection), this);

            #region After Event Call
            // Skipped when the select throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // State is recorded only after the event.
            this.EntityLastAction = EntityLastAction.Selected;
            // Later calls on this object, including fresh-connection ones, will target this table.
            this.LastInteractionTableName = tableName;

            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        /// <param name="transaction">Transaction that will include select operation.</param>
        public virtual Dictionary<string, object> Select(
            IDbTransaction transaction)
        {
            // * check for null transaction
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Select(
                    this.LastInteractionTableName,
                    transaction);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Transaction form of Select(). The null check runs before the fallback, and the
            // transaction, not a connection, is what reaches Core.ExecuteDataReader.
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // The inner overload checks the transaction again for direct callers.
            return this.Select(
                defaultTableName,
                transaction);
        }

        /// <summary>
        /// Key-field select executed through the transaction form of Core.ExecuteDataReader, so the
        /// read is part of the caller's transaction. This method does not commit, roll back, close
        /// or dispose anything.
        /// </summary>
        protected Dictionary<string, object> Select(
            string tableName, 
            IDbTransaction transaction)
        {
            #region Before Event Call
            // Raised before the null-transaction check.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Per-call values; the transaction stays owned by the caller.
            Type classType;
            Dictionary<string, PropertyInfo> keyFields;
            Dictionary<string, object> resultDictionary;

            // * check for null transaction
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // * type of current class
            classType = this.GetType();

            // * list of key fields - needed to create condition
            keyFields = ORM.Core.GetKeyFields(classType);
            // No key fields means no condition, so this fails before any database work.
            if (keyFields.Count == 0)
                throw new KeyFieldAttributeNotFoundException(classType.Name);

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            string selectCondition = "";
            // With a single key the loop yields just 'Key = value' with no AND. For example, an Id
            // of type long holding 42 gives Id = 42.
            foreach (KeyValuePair<string, PropertyInfo> pair in keyFields)
            {
                // Quoted strings have their embedded quotes doubled; null strings become ''.
                if (pair.Value.PropertyType == typeof(String))
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = '" + Convert.ToString(pair.Value.GetValue(this, null)).Replace("'", "''") + "'";
                else
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = " + pair.Value.GetValue(this, null);
            }

            // Same pipeline as the connection form except for the transaction argument. A failure
            // leaves the transaction for the caller to roll back.
            resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingByAttributes(classType), this), tableName, selectCondition, ""), transaction), this);

            #region After Event Call
            // Reached only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // Recorded after AfterDbAction.
            this.EntityLastAction = EntityLastAction.Selected;
            // Remembered for later calls, whether or not they use a transaction.
            this.LastInteractionTableName = tableName;

            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        /// <param name="transaction">Transaction that will include select operation.</param>
        /// <param name="propertyName">Property name in the Entity class.</param>
        public Dictionary<string, object> SelectBy(
            string propertyName,
            IDbTransaction transaction)
        {
            // * check for null transaction
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.SelectBy(
                    propertyName,
                    this.LastInteractionTableName, 
                    transaction);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Null default rejected here; an empty one reaches the inner tableName check.
            if (defaultTableName == null)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // Passes the transaction through unchanged.
            return this.SelectBy(
                propertyName,
                defaultTableName,
                transaction);
        }

        /// <summary>
        /// Property-matched select inside the caller's transaction. The column name is resolved as
        /// in the connection form: Rename, then one {Property} placeholder.
        /// </summary>
        protected Dictionary<string, object> SelectBy(
            string propertyName,
            string tableName, 
            IDbTransaction transaction)
        {
            #region Before Event Call
            // Fires before the transaction, property and table checks.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Per-call values; the column name local is declared further down.
            Type classType;
            PropertyInfo property;
            string selectCondition;
            Dictionary<string, object> resultDictionary;

            // * check for null transaction
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // * type of current class
            classType = this.GetType();

            // * check 'columnName'
            if (propertyName == null || propertyName.Length == 0)
                throw new ArgumentException("Invalid argument value: 'columnName'");

            // * check for column in class
            property = classType.GetProperty(propertyName);
            // A missing property is reported before the table name is checked.
            if (property == null)
                throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            selectCondition = "";

            // The default column is the property name; PropertyMap can override it.
            string sqlFieldName = property.Name;
            // Attributes declared on the property itself only.
            PropertyMap[] attribs = 
                (PropertyMap[])property.GetCustomAttributes(typeof(PropertyMap), false);
            // The last attribute enumerated decides the column name.
            foreach (PropertyMap p in attribs)
            {
                // An empty Rename resets to the property name, even after an earlier attribute
                // renamed it.
                if (p.Rename.Length > 0)
                    sqlFieldName = p.Rename;
                else
                    sqlFieldName = property.Name;
            }

            // Both braces must be present; a name with only one of them is used literally.
            if (sqlFieldName.Contains("{") && sqlFieldName.Contains("}"))
            {
                // For Amt_{Cur} the braces sit at 4 and 8, so Substring(5, 3) gives Cur.
                string propName = sqlFieldName.Substring(sqlFieldName.IndexOf('{') + 1, sqlFieldName.IndexOf('}') -
                        sqlFieldName.IndexOf('{') - 1);

                // Every copy of that token is replaced by the value's string form; a null value
                // throws here.
                sqlFieldName = sqlFieldName.Replace("{" + propName + "}",
                    (Core.GetValue(propName, this)).ToString());
            }

            // A null string becomes '' and a null non-string leaves the right-hand side empty.
            if (property.PropertyType == typeof(String))
                selectCondition = sqlFieldName + " = '" + Convert.ToString(property.GetValue(this, null)).Replace("'", "''") + "'";
            else
                selectCondition = sqlFieldName + " = " + property.GetValue(this, null);


            // The full attribute mapping is selected, and the transaction carries the command.
            resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingByAttributes(classType), this),
                tableName, selectCondition, ""), transaction), this);

            #region After Event Call
            // Skipped if the select throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Selected;
            // The table is now remembered for later calls on this object.
            this.LastInteractionTableName = tableName;

            // Returned unchanged from Core.FillObjectByDataReader.
            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        protected Dictionary<string, object> SelectSet(string setName)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.SelectSet(
                    this.LastInteractionTableName,
                    setName);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Set form of Select(). The column mapping comes from a named set rather than from all
            // mapped properties, and the table fallback is the same.
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // setName is validated only in the two-argument overload, so a null set name still
            // goes through the default-table lookup first.
            return this.SelectSet(
                defaultTableName,
                setName);
        }

        /// <summary>
        /// Selects by key fields like Select(tableName), but the column list comes from
        /// Core.GetMappingBySet for setName. Note the parameter order, table first and set second,
        /// which is the reverse of UpdateSet and InsertSet.
        /// </summary>
        protected Dictionary<string, object> SelectSet(
            string tableName,
            string setName)
        {
            #region Before Event Call
            // Fires before the setName null check.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Per-call values; the connection is created and owned below.
            Type classType;
            Dictionary<string, PropertyInfo> keyFields;
            Dictionary<string, object> resultDictionary;

            // * check for null set name
            if (setName == null)
                throw new ArgumentNullException("setName");

            // * type of current class
            classType = this.GetType();

            // * list of key fields - needed to create condition
            keyFields = ORM.Core.GetKeyFields(classType);
            // Key fields are still required even though only the set's columns are read.
            if (keyFields.Count == 0)
                throw new KeyFieldAttributeNotFoundException(classType.Name);

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            string selectCondition = "";
            // The same key condition as Select(tableName), so the set only changes which columns
            // come back, not which row.
            foreach (KeyValuePair<string, PropertyInfo> pair in keyFields)
            {
                // Quoting is the same as elsewhere: strings quoted with quotes doubled, other
                // types unquoted.
                if (pair.Value.PropertyType == typeof(String))
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = '" + Convert.ToString(pair.Value.GetValue(this, null)).Replace("'", "''") + "'";
                else
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = " + pair.Value.GetValue(this, null);
            }

            // Assigned in the using block below.
            resultDictionary = null;

            // A fresh connection for this call, disposed by the using block even on failure.
            using (IDbConnection connection = DataProvider.GetNewDbConnection()) 
            {
                // Opened here because this method owns the connection.
                connection.Open();
                // ModifyDynamicalBindings adjusts the set mapping for this instance before the
                // select text is built and run.
                resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingBySet(classType, setName), this), tableName, selectCondition, ""), connection), this);
                // Explicit close on success; disposal covers the failure path.
                connection.Close();
            }

            #region After Event Call
            // Reached only if the select completed.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
           
            // Recorded after the event, as in the other Select overloads.
            this.EntityLastAction = EntityLastAction.Selected;
            // The table used is remembered for later calls.
            this.LastInteractionTableName = tableName;

            // Returned as produced by FillObjectByDataReader.
            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        /// <param name="propertyName">Property name in the Entity class.</param>
        protected Dictionary<string, object> SelectSetBy(
            string propertyName,
            string setName)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.SelectSetBy(
                    propertyName,
                    this.LastInteractionTableName,
                    setName);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Only null is rejected here; an empty default name fails later in the tableName
            // check.
            if (defaultTableName == null)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // Arguments are reordered to (propertyName, tableName, setName) for the three-argument
            // overload.
            return this.SelectSetBy(
                propertyName,
                defaultTableName,
                setName);
        }

        /// <summary>
        /// Matches on one property and reads the set's columns. Unlike SelectBy, the condition
        /// names property.Name directly: neither PropertyMap.Rename nor {placeholder} substitution
        /// is applied here.
        /// </summary>
        protected Dictionary<string, object> SelectSetBy(
            string propertyName,
            string tableName,
            string setName)
        {
            #region Before Event Call
            // Fires before the setName, property and table checks.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Per-call values; no column-name local is needed, because the property name is used
            // as the column.
            Type classType;
            PropertyInfo property;
            string selectCondition;
            Dictionary<string, object> resultDictionary;

            // * check for null set name
            if (setName == null)
                throw new ArgumentNullException("setName");

            // * type of current class
            classType = this.GetType();

            // * check 'columnName'
            if (propertyName == null || propertyName.Length == 0)
                throw new ArgumentException("Invalid argument value: 'columnName'");

            // * check for column in class
            property = classType.GetProperty(propertyName);
            // A missing property is reported before the table name is checked.
            if (property == null)
                throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            selectCondition = "";
            // For a string property Code holding x'y this gives Code = 'x''y'; for an int Qty
            // holding 0 it gives Qty = 0.
            if (property.PropertyType == typeof(string))
                selectCondition = property.Name + " = '" + Convert.ToString(property.GetValue(this, null)).Replace("'", "''") + "'";
            else
                selectCondition = property.Name + " = " + property.GetValue(this, null);


            // Assigned inside the using block.
            resultDictionary = null;

            // A new connection per call, disposed even if the select throws.
            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                // Opened here because the method owns the connection.
                connection.Open();
                // The set mapping, adjusted for this instance, decides the selected columns; the
                // property condition decides the row.
                resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(
                    Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingBySet(classType, setName), this), tableName, selectCondition, ""), connection), this);
                // Closed on success; the using block disposes it in any case.
                connection.Close();    
            }
            
            #region After Event Call
            // Reached only when the select completed.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 

            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Selected;
            // Later calls on this object will use this table.
            this.LastInteractionTableName = tableName;

            // Returned unchanged.
            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        protected Dictionary<string, object> SelectSet(
            string setName,
            IDbConnection connection)
        {
            // * check for null connection
            if (connection == null)
                throw new ArgumentNullException("connection");

            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.SelectSet(
                    this.LastInteractionTableName,
                    setName,
                    connection);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Null and empty defaults are both rejected, as in Select().
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // Argument order (tableName, setName, connection) matches the declaration below.
            return this.SelectSet(
                defaultTableName,
                setName,
                connection);
        }

        /// <summary>
        /// Set-mapped key select on the caller's connection. The checks run in order: connection,
        /// setName, key fields, then tableName.
        /// </summary>
        protected Dictionary<string, object> SelectSet(
            string tableName,
            string setName,
            IDbConnection connection)
        {
            #region Before Event Call
            // Raised before any of those checks.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Per-call values; the connection is borrowed.
            Type classType;
            Dictionary<string, PropertyInfo> keyFields;
            Dictionary<string, object> resultDictionary;

            // * check for null connection
            if (connection == null)
                throw new ArgumentNullException("connection");

            // Only null is rejected. An empty set name is passed on, and what it selects is
            // decided by Core.GetMappingBySet.
            if (setName == null)
                throw new ArgumentNullException("setName");

            // * type of current class
            classType = this.GetType();

            // * list of key fields - needed to create condition
            keyFields = ORM.Core.GetKeyFields(classType);
            // The set does not replace the need for key fields.
            if (keyFields.Count == 0)
                throw new KeyFieldAttributeNotFoundException(classType.Name);

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            string selectCondition = "";
            // Same key condition as the other key-field overloads.
            foreach (KeyValuePair<string, PropertyInfo> pair in keyFields)
            {
                // Strings are quoted with doubled quotes; other values are unquoted.
                if (pair.Value.PropertyType == typeof(String))
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = '" + Convert.ToString(pair.Value.GetValue(this, null)).Replace("'", "''") + "'";
                else
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = " + pair.Value.GetValue(this, null);
            }

            // Runs on the borrowed connection, which is not opened or closed here.
            resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingBySet(classType, setName), this), tableName, selectCondition, ""), connection), this);
            #region After Event Call
            // Skipped if the select throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Selected;
            // Remembered for later calls.
            this.LastInteractionTableName = tableName;

            // Returned as FillObjectByDataReader produced it.
            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        /// <param name="propertyName">Property name in the Entity class.</param>
        protected Dictionary<string, object> SelectSetBy(
            string propertyName,
            string setName,
            IDbConnection connection)
        {
            // * check for null connection
            if (connection == null)
                throw new ArgumentNullException("connection");

            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.SelectSetBy(
                    propertyName,
                    this.LastInteractionTableName,
                    setName, 
                    connection);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Only null is rejected here; an empty default reaches the inner tableName check.
            if (defaultTableName == null)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // Passes (propertyName, tableName, setName, connection) in the order the inner
            // overload expects.
            return this.SelectSetBy(
                propertyName,
                defaultTableName,
                setName, 
                connection);
        }

        /// <summary>
        /// Property-matched, set-mapped select on the caller's connection. As in the other
        /// SelectSetBy overloads, the condition uses the property name itself, without Rename or
        /// placeholders.
        /// </summary>
        protected Dictionary<string, object> SelectSetBy(
            string propertyName,
            string tableName,
            string setName,
            IDbConnection connection)
        {
            #region Before Event Call
            // Fires before validation.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Per-call values; the connection is borrowed.
            Type classType;
            PropertyInfo property;
            string selectCondition;
            Dictionary<string, object> resultDictionary;

            // * check for null connection
            if (connection == null)
                throw new ArgumentNullException("connection");

            // An empty set name is allowed through; only null throws.
            if (setName == null)
                throw new ArgumentNullException("setName");

            // * type of current class
            classType = this.GetType();

            // * check 'columnName'
            if (propertyName == null || propertyName.Length == 0)
                throw new ArgumentException("Invalid argument value: 'columnName'");

            // * check for column in class
            property = classType.GetProperty(propertyName);
            // A missing property is reported before the table name is checked.
            if (property == null)
                throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            selectCondition = "";
            // For example, Status of type string holding A gives Status = 'A'.
            if (property.PropertyType == typeof(string))
                selectCondition = property.Name + " = '" + Convert.ToString(property.GetValue(this, null)).Replace("'", "''") + "'";
            else
                selectCondition = property.Name + " = " + property.GetValue(this, null);


            // The command runs on the caller's connection; this method leaves its state unchanged.
            resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingBySet(classType, setName), this), tableName, selectCondition, ""), connection), this);

            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // Recorded after AfterDbAction.
            this.EntityLastAction = EntityLastAction.Selected;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;

            // Returned unchanged.
            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        /// <param name="transaction">Transaction that will include select operation.</param>
        protected Dictionary<string, object> SelectSet(
            string setName,
            IDbTransaction transaction)
        {
            // * check for null transaction
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.SelectSet(
                    this.LastInteractionTableName,
                    setName,
                    transaction);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Null and empty defaults are both rejected.
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // Order (tableName, setName, transaction) matches the overload below.
            return this.SelectSet(
                defaultTableName,
                setName,
                transaction);
        }

        /// <summary>
        /// Set-mapped key select inside the caller's transaction; commit and rollback remain the
        /// caller's job.
        /// </summary>
        protected Dictionary<string, object> SelectSet(
            string tableName,
            string setName,
            IDbTransaction transaction)
        {
            #region Before Event Call
            // Fires before the transaction and setName checks.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Per-call values; the transaction is borrowed.
            Type classType;
            Dictionary<string, PropertyInfo> keyFields;
            Dictionary<string, object> resultDictionary;

            // * check for null transaction
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // Only null is rejected; an empty set name is passed to Core.GetMappingBySet as it is.
            if (setName == null)
                throw new ArgumentNullException("setName");

            // * type of current class
            classType = this.GetType();

            // * list of key fields - needed to create condition
            keyFields = ORM.Core.GetKeyFields(classType);
            // Key fields are required to form the condition.
            if (keyFields.Count == 0)
                throw new KeyFieldAttributeNotFoundException(classType.Name);

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            string selectCondition = "";
            // Same AND-joined key condition as the other key-field overloads.
            foreach (KeyValuePair<string, PropertyInfo> pair in keyFields)
            {
                // Strings are quoted with doubled quotes; other types are unquoted, and null
                // becomes an empty right-hand side.
                if (pair.Value.PropertyType == typeof(String))
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = '" + Convert.ToString(pair.Value.GetValue(this, null)).Replace("'", "''") + "'";
                else
                    selectCondition += (selectCondition.Length > 0 ? " AND " : "") + pair.Key + " = " + pair.Value.GetValue(this, null);
            }

            // Executed through the transaction form of Core.ExecuteDataReader.
            resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingBySet(classType, setName), this), tableName, selectCondition, ""), transaction), this);

            #region After Event Call
            // Skipped when the select throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Selected;
            // Remembered for later calls.
            this.LastInteractionTableName = tableName;

            // Returned unchanged.
            return resultDictionary;
        }

        /// <summary>
        /// Retreives entity primary keys from database by value in the given field
        /// </summary>
        /// <param name="transaction">Transaction that will include select operation.</param>
        /// <param name="propertyName">Property name in the Entity class.</param>
        protected Dictionary<string, object> SelectSetBy(
            string propertyName,
            string setName,
            IDbTransaction transaction)
        {
            // * check for null transaction
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.SelectSetBy(
                    propertyName, 
                    this.LastInteractionTableName,
                    setName, 
                    transaction);

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(this); // set of table names
            // Only a null default is rejected here.
            if (defaultTableName == null)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // Arguments are passed in the order the inner overload declares.
            return this.SelectSetBy(
                propertyName,
                defaultTableName,
                setName, 
                transaction);
        }

        /// <summary>
        /// Property-matched, set-mapped select inside the caller's transaction. The condition uses
        /// property.Name directly.
        /// </summary>
        protected Dictionary<string, object> SelectSetBy(
            string propertyName,
            string tableName,
            string setName,
            IDbTransaction transaction)
        {
            #region Before Event Call
            // Fires before any validation.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Select);
            #endregion

            // Per-call values; the transaction is borrowed.
            Type classType;
            PropertyInfo property;
            string selectCondition;
            Dictionary<string, object> resultDictionary;

            // * check for null transaction
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // Null set names throw; empty ones are passed on.
            if (setName == null)
                throw new ArgumentNullException("setName");

            // * type of current class
            classType = this.GetType();

            // * check 'columnName'
            if (propertyName == null || propertyName.Length == 0)
                throw new ArgumentException("Invalid argument value: 'columnName'");

            // * check for column in class
            property = classType.GetProperty(propertyName);
            // A missing property is reported before the table is checked.
            if (property == null)
                throw new ArgumentException("Wrong value of argument 'columnName'. There is no property with the same name.");

            // * tableName can not be null
            if (tableName == null || tableName.Length == 0)
                throw new ArgumentException("Wrong value of argument: 'tableName'. ");

            // * create condition string for selection
            selectCondition = "";
            // Single-column condition with no AND, quoted only for strings.
            if (property.PropertyType == typeof(string))
                selectCondition = property.Name + " = '" + Convert.ToString(property.GetValue(this, null)).Replace("'", "''") + "'";
            else
                selectCondition = property.Name + " = " + property.GetValue(this, null);


            // The set mapping, adjusted for this instance, decides the columns, and the
            // transaction carries the command.
            resultDictionary = Core.FillObjectByDataReader(Core.ExecuteDataReader(Core.GetSelectQuery(Core.ModifyDynamicalBindings(Core.GetMappingBySet(classType, setName), this), tableName, selectCondition, ""), transaction), this);

            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Select);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Selected;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;

            // Returned unchanged.
            return resultDictionary;
        }

        /// <summary>
        /// Adds all records fetched from specified table
        /// </summary>
        public static List<object> SelectAll(Type classType)
        {
            // * check classType is not null
            if (classType == null)
                throw new ArgumentNullException("classType");

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(classType); // set of table names
            // Static, so there is no LastInteractionTableName to consult; only the ClassMap
            // default of classType can be used, and null or empty means the class is not mapped.
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // The table-named overload builds a select with empty condition and fourth arguments,
            // so every row of the table is requested.
            return SelectAll(classType, defaultTableName);
        }

        /// <summary>
        /// Adds all records fetched from specified table
        /// </summary>
        protected static List<object> SelectAll(Type classType, string tableName)
        {
            // * Check the tableName parameter
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentException(tableName);

            // * for each record do
            return ObjectFactory.GetObjects(
                Core.GetSelectQuery(
                    Core.GetMappingByAttributes(classType), 
                    tableName, "", ""), classType);
        }

        /// <summary>
        /// Adds all records fetched from specified table
        /// </summary>
        public static List<ClassType> SelectAll<ClassType>()
        {
            // typeof always yields a type, so no null check is needed; an unmapped ClassType fails
            // the default-table check.
            string defaultTableName = ORM.Core.GetDefaultTableName(typeof(ClassType)); // set of table names
            // Same rule as the non-generic SelectAll: null or empty means no ClassMap default.
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // Delegates to the table-named generic overload.
            return SelectAll<ClassType>(defaultTableName);
        }

        /// <summary>
        /// Adds all records fetched from specified table
        /// </summary>
        protected static List<ClassType> SelectAll<ClassType>(string tableName)
        {
            // * Check the tableName parameter
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentException(tableName);

            // * for each record do
            return Core.GetNewList<ClassType>( ObjectFactory.GetObjects(
                Core.GetSelectQuery(
                    Core.GetMappingByAttributes(typeof(ClassType)),
                    tableName, "", ""), typeof(ClassType)));
        }

        /// <summary>
        /// Adds all records fetched from specified table
        /// </summary>
        protected static List<object> SelectSetAll(Type classType, string setName)
        {
            // * check classType is not null
            if (classType == null)
                throw new ArgumentNullException("classType");

            // * checking for DefaultTableName setted in ClassMap attribute
            string defaultTableName = ORM.Core.GetDefaultTableName(classType); // set of table names
            // Static set form: the default table comes from classType, and setName is only passed
            // on.
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // setName is not checked here; Core.GetMappingBySet receives it as given.
            return SelectSetAll(classType, defaultTableName, setName);
        }

        /// <summary>
        /// Adds all records fetched from specified table
        /// </summary>
        protected static List<object> SelectSetAll(Type classType, string tableName, string setName)
        {
            // * Check the tableName parameter
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentException(tableName);

            // Static loads raise no events and touch no instance state. ObjectFactory.GetObjects
            // receives the unfiltered select text for the set's columns and the type to build.
            return ObjectFactory.GetObjects(Core.GetSelectQuery(Core.GetMappingBySet(classType, setName), tableName, "", ""),classType);
        }

        /// <summary>
        /// Adds all records fetched from specified table
        /// </summary>
        protected static List<ClassType> SelectSetAll<ClassType>(string setName)
        {
            // The default table comes from the generic argument's ClassMap.
            string defaultTableName = ORM.Core.GetDefaultTableName(typeof(ClassType)); // set of table names
            // Null or empty fails as with the other static loads.
            if (defaultTableName == null || defaultTableName.Length == 0)
                throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");

            // Order (tableName, setName) matches the overload below.
            return SelectSetAll<ClassType>(defaultTableName, setName);
        }

        /// <summary>
        /// Adds all records fetched from specified table
        /// </summary>
        protected static List<ClassType> SelectSetAll<ClassType>(string tableName, string setName)
        {
            // * Check the tableName parameter
            if (String.IsNullOrEmpty(tableName))
                throw new ArgumentException(tableName);

            // The List<object> from ObjectFactory.GetObjects is turned into List<ClassType> by
            // Core.GetNewList.
            return Core.GetNewList<ClassType>(ObjectFactory.GetObjects(Core.GetSelectQuery(Core.GetMappingBySet(typeof(ClassType), setName), tableName, "", ""), typeof(ClassType)));
        }

        /// <summary>
        /// Updates the entity with the current primary keys in the specified table.
        /// </summary>
        public virtual bool Update()
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Update(this.LastInteractionTableName);
            
            #region Before Event Call
            // With no remembered table, the entity goes to DataQueries.Tabled.Update without a
            // table name. There is no ClassMap lookup here, unlike the Select family.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The entity is read after BeforeDbAction, so changes a handler makes to properties
            // are written.
            bool result = DataQueries.Tabled.Update(this);
            
            #region After Event Call
            // Skipped if the update throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Only EntityLastAction changes; no table name is recorded on this path, so later
            // parameterless calls take it again.
            this.EntityLastAction = EntityLastAction.Updated;

            // The bool comes straight from DataQueries.Tabled.Update.
            return result;
        }

        /// <summary>
        /// Updates the entity with the current primary keys in the specified table.
        /// </summary>
        protected virtual bool Update(string tableName)
        {
            #region Before Event Call
            // Table-named update; this is also the target of Update() once a table is remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The entity and table go to DataQueries.Tabled, which decides how the row is matched.
            bool result = DataQueries.Tabled.Update(this, tableName);
            
            #region After Event Call
            // Reached only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after AfterDbAction.
            this.EntityLastAction = EntityLastAction.Updated;
            // Remembering the table sends later parameterless calls of every family here.
            this.LastInteractionTableName = tableName;
            
            // Result from DataQueries.Tabled, unchanged.
            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        public object UpdateBy(string propertyName)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.UpdateBy(propertyName, this.LastInteractionTableName);
            
            #region Before Event Call
            // The update matches on the named property. The result is an object whose meaning is
            // defined by DataQueries.Tabled.UpdateBy and is passed through untouched.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // propertyName is not checked here; DataQueries.Tabled.UpdateBy receives it as given.
            object result = DataQueries.Tabled.UpdateBy(this, propertyName);
            
            #region After Event Call
            // Only after a successful update.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion

            // No table name is stored on this path.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateBy(string propertyName, string tableName)
        {
            #region Before Event Call
            // Target of UpdateBy(propertyName) when a table is remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The order here is (entity, propertyName, tableName).
            object result = DataQueries.Tabled.UpdateBy(this, propertyName, tableName);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion

            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // Later calls reuse tableName.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Updates the entity with the current primary keys in the specified table.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected virtual bool Update(IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Update(
                    this.LastInteractionTableName,
                    connection);
            
            #region Before Event Call
            // Fires only on the path without a remembered table; the other path raises it inside
            // the table-named overload, so it is never raised twice.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The caller's connection is passed through; this class neither opens nor closes it.
            bool result = DataQueries.Tabled.Update(this, connection);
            
            #region After Event Call
            // Reached only if DataQueries.Tabled.Update returned.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // No table name is recorded here.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates the entity with the current primary keys in the specified table.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected virtual bool Update(string tableName, IDbConnection connection)
        {
            #region Before Event Call
            // Table-named update on the caller's connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // Connection lifetime stays with the caller.
            bool result = DataQueries.Tabled.Update(this, tableName, connection);
            
            #region After Event Call
            // Skipped if the update throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // Remembered for later calls, including ones without a connection.
            this.LastInteractionTableName = tableName;
            
            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateBy(string propertyName, IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.UpdateBy(
                    propertyName,
                    this.LastInteractionTableName,
                    connection);

            #region Before Event Call
            // Runs only when no table was remembered; otherwise the three-argument overload raises
            // the events.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // propertyName and connection go to DataQueries.Tabled.UpdateBy unchanged.
            object result = DataQueries.Tabled.UpdateBy(this, propertyName, connection);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Table name untouched on this path.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateBy(string propertyName, string tableName, IDbConnection connection)
        {
            #region Before Event Call
            // Property-matched update on a given table and connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The order here is (entity, propertyName, tableName, connection).
            object result = DataQueries.Tabled.UpdateBy(this, propertyName, tableName, connection);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after AfterDbAction.
            this.EntityLastAction = EntityLastAction.Updated;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Updates the entity with the current primary keys in the specified table.
        /// </summary>
        /// <param name="transaction">Transaction that will include update operation.</param>
        public virtual bool Update(IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Update(
                    this.LastInteractionTableName,
                    transaction);

            #region Before Event Call
            // Path without a remembered table: the events wrap a DataQueries call that receives no
            // table name.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // Runs inside the caller's transaction; this method does not commit or roll back.
            bool result = DataQueries.Tabled.Update(this, transaction);
            
            #region After Event Call
            // Only after a successful update.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Table name unchanged here.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates the entity with the current primary keys in the specified table.
        /// </summary>
        /// <param name="transaction">Transaction that will include update operation.</param>
        protected virtual bool Update(string tableName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Table-named update inside the caller's transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The transaction is passed through unchanged.
            bool result = DataQueries.Tabled.Update(this, tableName, transaction);
            
            #region After Event Call
            // Skipped when the update throws, leaving the transaction to the caller.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // Later calls reuse tableName.
            this.LastInteractionTableName = tableName;
            
            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="transaction">Transaction that will include update operation.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateBy(string propertyName, IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.UpdateBy(
                    propertyName,
                    this.LastInteractionTableName,
                    transaction);

            #region Before Event Call
            // Events fire here only on the path without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // DataQueries.Tabled.UpdateBy receives propertyName and the transaction.
            object result = DataQueries.Tabled.UpdateBy(this, propertyName, transaction);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // No table recorded on this path.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="transaction">Transaction that will include update operation.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateBy(string propertyName, string tableName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Property-matched update on a given table inside the caller's transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The order here is (entity, propertyName, tableName, transaction).
            object result = DataQueries.Tabled.UpdateBy(this, propertyName, tableName, transaction);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Updates entity that can be included into scope which is
        /// determinated by SetAttribute (i.e. no changes will be applied
        /// for primary keys values by default)
        /// </summary>
        protected bool UpdateSet(string setName)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.UpdateSet(setName, this.LastInteractionTableName);
            
            #region Before Event Call
            // Reached only without a remembered table. The remembered-table branch passes
            // (setName, tableName), the order the two-argument overload declares.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // Only the set name is passed; the columns written are the ones the set defines in
            // DataQueries.Tabled.
            bool result = DataQueries.Tabled.UpdateSet(this, setName);
            
            #region After Event Call
            // Only after a successful update.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // No table name is stored on this path.
            this.EntityLastAction = EntityLastAction.Updated;
            return result;
        }

        /// <summary>
        /// Updates entity that can be included into scope which is
        /// determinated by SetAttribute (i.e. no changes will be applied
        /// for primary keys values by default)
        /// </summary>
        protected bool UpdateSet(string setName, string tableName)
        {
            #region Before Event Call
            // Set update on a named table; UpdateSet(setName) also lands here once a table is
            // remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The order here is (entity, setName, tableName).
            bool result = DataQueries.Tabled.UpdateSet(this, setName, tableName);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;
            
            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateSetBy(string setName, string propertyName)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.UpdateSetBy(
                    setName, 
                    propertyName, 
                    this.LastInteractionTableName);

            #region Before Event Call
            // Events are raised here only when no table was remembered; the branch above delegates
            // them to the three-argument overload.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // DataQueries.Tabled.UpdateSetBy receives (entity, setName, propertyName).
            object result = DataQueries.Tabled.UpdateSetBy(this, setName, propertyName);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // No table recorded here.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateSetBy(string setName, string propertyName, string tableName)
        {
            #region Before Event Call
            // Property-matched set update on a named table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The table name is the last argument, after setName and propertyName.
            object result = DataQueries.Tabled.UpdateSetBy(this, setName, propertyName, tableName);
            
            #region After Event Call
            // Skipped when the update throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Updates the entity by specified connection that can be included into scope which is
        /// determinated by SetAttribute (i.e. no changes will be applied
        /// for primary keys values by default)
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected bool UpdateSet(string setName, IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.UpdateSet(
                    setName, 
                    this.LastInteractionTableName, 
                    connection);

            #region Before Event Call
            // Only on the path without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The caller's connection is used as it is.
            bool result = DataQueries.Tabled.UpdateSet(this, setName, connection);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Table name untouched on this path.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates entity that can be included into scope which is
        /// determinated by SetAttribute (i.e. no changes will be applied
        /// for primary keys values by default)
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected bool UpdateSet(string setName, string tableName, IDbConnection connection)
        {
            #region Before Event Call
            // Set update on a named table and the caller's connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The order here is (entity, setName, tableName, connection).
            bool result = DataQueries.Tabled.UpdateSet(this, setName, tableName, connection);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // Remembered for later calls.
            this.LastInteractionTableName = tableName;
            
            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateSetBy(string setName, string propertyName, IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.UpdateSetBy(
                    setName, 
                    propertyName, 
                    this.LastInteractionTableName, 
                    connection);

            #region Before Event Call
            // Raised here only without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // (entity, setName, propertyName, connection) go to DataQueries.Tabled unchanged.
            object result = DataQueries.Tabled.UpdateSetBy(this, setName, propertyName, connection);
            
            #region After Event Call
            // Only after success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // No table stored here.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateSetBy(string setName, string propertyName, string tableName, IDbConnection connection)
        {
            #region Before Event Call
            // Property-matched set update on a named table and connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The connection is neither opened nor closed here.
            object result = DataQueries.Tabled.UpdateSetBy(this, setName, propertyName, tableName, connection);
            
            #region After Event Call
            // Skipped when the update throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Updates entity that can be included into scope which is
        /// determinated by SetAttribute (i.e. no changes will be applied
        /// for primary keys values by default)
        /// </summary>
        /// <param name="transaction">Transaction that will include update operation.</param>
        protected bool UpdateSet(string setName, IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.UpdateSet(
                    setName,
                    this.LastInteractionTableName,
                    transaction);

            #region Before Event Call
            // Only the path without a remembered table raises events in this method.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // Runs inside the caller's transaction.
            bool result = DataQueries.Tabled.UpdateSet(this, setName, transaction);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // No table name stored.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates entity that can be included into scope which is
        /// determinated by SetAttribute (i.e. no changes will be applied
        /// for primary keys values by default)
        /// </summary>
        /// <param name="transaction">Transaction that will include update operation.</param>
        protected bool UpdateSet(string setName, string tableName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Set update on a named table inside a transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The order here is (entity, setName, tableName, transaction).
            bool result = DataQueries.Tabled.UpdateSet(this, setName, tableName, transaction);
            
            #region After Event Call
            // Skipped on failure; rollback is left to the caller.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;
            
            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="transaction">Transaction that will include update operation.</param>
        protected object UpdateSetBy(string setName, string propertyName, IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.UpdateSetBy(
                    setName, 
                    propertyName, 
                    this.LastInteractionTableName, 
                    transaction);

            #region Before Event Call
            // Raised only when no table was remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // (entity, setName, propertyName, transaction) are passed through.
            object result = DataQueries.Tabled.UpdateSetBy(this, setName, propertyName, transaction);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // No table stored here.
            this.EntityLastAction = EntityLastAction.Updated;

            return result;
        }

        /// <summary>
        /// Updates the entity by checking the specified property and updates all the
        /// mapped properties with the same name with the current property values.
        /// </summary>
        /// <param name="transaction">Transaction that will include update operation.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object UpdateSetBy(string setName, string propertyName, string tableName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Property-matched set update on a named table inside a transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Update);
            #endregion

            // The table name comes before the transaction argument.
            object result = DataQueries.Tabled.UpdateSetBy(this, setName, propertyName, tableName, transaction);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Update);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Updated;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Inserts the entity into the table.
        /// </summary>
        protected virtual bool Insert()
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Insert(this.LastInteractionTableName);
            
            #region Before Event Call
            // Protected, so outside code reaches it only through derived classes or the InsertAll
            // helpers below. Events are raised here only when no table was remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Without a remembered table, the entity goes to DataQueries.Tabled.Insert with no
            // table name.
            bool result = DataQueries.Tabled.Insert(this);
            
            #region After Event Call
            // Only after a successful insert.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // No table name stored on this path, so a new object keeps taking it.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts the entity into the specified table.
        /// </summary>
        protected virtual bool Insert(string tableName)
        {
            #region Before Event Call
            // Table-named insert; Insert() lands here once a table is remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The entity and table are passed to DataQueries.Tabled.
            bool result = DataQueries.Tabled.Insert(this, tableName);
            
            #region After Event Call
            // Skipped when the insert throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // Remembered, so a later Update() targets the table the row went into.
            this.LastInteractionTableName = tableName;

            return result;
        }

        /// <summary>
        /// Inserts the entity into the table.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected virtual bool Insert(IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Insert(
                    this.LastInteractionTableName,
                    connection);
            
            #region Before Event Call
            // Events fire here only on the path without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The caller's connection is used as it is.
            bool result = DataQueries.Tabled.Insert(this, connection);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // No table stored here.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts the entity into the specified table.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected virtual bool Insert(string tableName, IDbConnection connection)
        {
            #region Before Event Call
            // Insert on a named table and the caller's connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The connection is not opened or closed by this method.
            bool result = DataQueries.Tabled.Insert(this, tableName, connection);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // The table is remembered for later calls.
            this.LastInteractionTableName = tableName;
            
            return result;
        }

        /// <summary>
        /// Inserts the entity into the table.
        /// </summary>
        /// <param name="transaction">Transaction that will include insert operation.</param>
        protected virtual bool Insert(IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Insert(
                    this.LastInteractionTableName,
                    transaction);

            #region Before Event Call
            // Raised only without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Part of the caller's transaction; no commit or rollback happens here.
            bool result = DataQueries.Tabled.Insert(this, transaction);
            
            #region After Event Call
            // Only after success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Table name unchanged on this path.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts the entity into the specified table.
        /// </summary>
        /// <param name="transaction">Transaction that will include insert operation.</param>
        protected virtual bool Insert(string tableName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Insert on a named table inside the caller's transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The transaction is passed through unchanged.
            bool result = DataQueries.Tabled.Insert(this, tableName, transaction);
            
            #region After Event Call
            // Skipped on failure, leaving rollback to the caller.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;
            
            return result;
        }

        /// <summary>
        /// Inserts the entity into the table and returns the identity value.
        /// </summary>
        public virtual object InsertIdentity()
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.InsertIdentity(this.LastInteractionTableName);
            
            #region Before Event Call
            // Public entry point for inserting and getting an identity back; events fire here only
            // when no table was remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The returned identity comes from DataQueries.Tabled.InsertIdentity and is not
            // written back to any property by this method.
            object result = DataQueries.Tabled.InsertIdentity(this);

            #region After Event Call
            // Only after a successful insert.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // No table stored on this path.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts the entity into the specified table and returns the identity value.
        /// </summary>
        protected virtual object InsertIdentity(string tableName)
        {
            #region Before Event Call
            // Table-named identity insert; InsertIdentity() lands here once a table is remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The result is passed back as DataQueries.Tabled returned it.
            object result = DataQueries.Tabled.InsertIdentity(this, tableName);
            
            #region After Event Call
            // Skipped when the insert throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // The table is remembered.
            this.LastInteractionTableName = tableName;

            return result;
        }

        /// <summary>
        /// Inserts the entity into the table and returns the identity value.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected virtual object InsertIdentity(IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.InsertIdentity(
                    this.LastInteractionTableName,
                    connection);
            
            #region Before Event Call
            // Events here only on the path without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Runs on the caller's connection, which stays open or closed as the caller left it.
            object result = DataQueries.Tabled.InsertIdentity(this, connection);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // No table name stored.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts the entity into the specified table and returns the identity value.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected virtual object InsertIdentity(string tableName, IDbConnection connection)
        {
            #region Before Event Call
            // Identity insert on a named table and connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The identity object is returned untouched.
            object result = DataQueries.Tabled.InsertIdentity(this, tableName, connection);

            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;
           
            return result;
        }

        /// <summary>
        /// Inserts the entity into the table and returns the identity value.
        /// </summary>
        /// <param name="transaction">Transaction that will include insert operation.</param>
        public virtual object InsertIdentity(IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.InsertIdentity(
                    this.LastInteractionTableName,
                    transaction);

            #region Before Event Call
            // Public transaction form; events fire here only without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Executed within the caller's transaction.
            object result = DataQueries.Tabled.InsertIdentity(this, transaction);
            
            #region After Event Call
            // Only after success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // No table name stored.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts the entity into the specified table and returns the identity value.
        /// </summary>
        /// <param name="transaction">Transaction that will include insert operation.</param>
        protected virtual object InsertIdentity(string tableName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Identity insert on a named table inside a transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The transaction goes through to DataQueries.Tabled unchanged.
            object result = DataQueries.Tabled.InsertIdentity(this, tableName, transaction);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Public form with no fallback: tableName is used as given. needInsertID goes unchanged to
        /// DataQueries.Tabled.InsertIdentity, which defines what it does.
        /// </summary>
        public virtual object InsertIdentity(
            string tableName,
            IDbTransaction transaction,
            bool needInsertID)
        {
            #region Before Event Call
            // Fires before the insert whatever needInsertID is.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The four arguments reach DataQueries.Tabled in the order (entity, tableName,
            // transaction, needInsertID).
            object result = DataQueries.Tabled.InsertIdentity(this, tableName, transaction, needInsertID);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // Even this direct form remembers the table for later calls.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Inserts the entity using the specified property and returns the identity value.
        /// </summary>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object InsertIdentityBy(string propertyName)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.InsertIdentityBy(
                    this.LastInteractionTableName, 
                    propertyName);

            #region Before Event Call
            // Here the two-argument overload takes (tableName, propertyName), the reverse of
            // UpdateBy and DeleteBy, so the remembered table is passed first in the branch above.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Without a remembered table, only the entity and property name go to
            // DataQueries.Tabled.
            object result = DataQueries.Tabled.InsertIdentityBy(this, propertyName);
            
            #region After Event Call
            // Only after success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // No table stored on this path.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts the entity using the specified property and returns the identity value.
        /// </summary>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object InsertIdentityBy(string tableName, string propertyName)
        {
            #region Before Event Call
            // Property-based identity insert on a named table; note the table-first parameter
            // order.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // DataQueries.Tabled.InsertIdentityBy also receives the table before the property
            // name.
            object result = DataQueries.Tabled.InsertIdentityBy(this, tableName, propertyName);

            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Inserts the entity using the specified property and returns the identity value.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object InsertIdentityBy(string propertyName, IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.InsertIdentityBy(
                    this.LastInteractionTableName,
                    propertyName, 
                    connection);

            #region Before Event Call
            // Raised only when no table was remembered; the delegated call passes (tableName,
            // propertyName, connection).
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The order here is (entity, propertyName, connection).
            object result = DataQueries.Tabled.InsertIdentityBy(this, propertyName, connection);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // No table name stored.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts the entity using the specified property and returns the identity value.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object InsertIdentityBy(string tableName, string propertyName, IDbConnection connection)
        {
            #region Before Event Call
            // Property-based identity insert on a named table and connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The table comes before the property name, matching the declaration.
            object result = DataQueries.Tabled.InsertIdentityBy(this, tableName, propertyName, connection);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Inserts the entity using the specified property and returns the identity value.
        /// </summary>
        /// <param name="transaction">Transaction that will include insert operation.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object InsertIdentityBy(string propertyName, IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.InsertIdentityBy(
                    this.LastInteractionTableName, 
                    propertyName, 
                    transaction);

            #region Before Event Call
            // Events here only on the path without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Executed within the caller's transaction.
            object result = DataQueries.Tabled.InsertIdentityBy(this, propertyName, transaction);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // No table stored here.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts the entity using the specified property and returns the identity value.
        /// </summary>
        /// <param name="transaction">Transaction that will include insert operation.</param>
        /// <param name="propertyName">Name of the parameter in Entity class.</param>
        protected object InsertIdentityBy(string tableName, string propertyName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Property-based identity insert on a named table inside a transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Arguments are in the order (entity, tableName, propertyName, transaction).
            object result = DataQueries.Tabled.InsertIdentityBy(this, tableName, propertyName, transaction);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Inserts entity that can be included into scope which is
        /// determinated by SetAttribute
        /// </summary>
        protected bool InsertSet(string setName)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.InsertSet(setName, this.LastInteractionTableName);

            #region Before Event Call
            // Set insert without a table name; the remembered-table branch passes (setName,
            // tableName).
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The columns inserted are decided by the set inside DataQueries.Tabled.
            bool result = DataQueries.Tabled.InsertSet(this, setName);

            #region After Event Call
            // Only after success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // No table name stored on this path.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts entity that can be included into scope which is
        /// determinated by SetAttribute
        /// </summary>
        protected bool InsertSet(string setName, string tableName)
        {
            #region Before Event Call
            // Set insert on a named table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The order here is (entity, setName, tableName).
            bool result = DataQueries.Tabled.InsertSet(this, setName, tableName);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Inserts entity that can be included into scope which is
        /// determinated by SetAttribute
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected bool InsertSet(string setName, IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.InsertSet(setName, this.LastInteractionTableName, connection);

            #region Before Event Call
            // Events fire here only without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The caller's connection is passed through.
            bool result = DataQueries.Tabled.InsertSet(this, setName, connection);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // No table stored here.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts entity that can be included into scope which is
        /// determinated by SetAttribute
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected bool InsertSet(string setName, string tableName, IDbConnection connection)
        {
            #region Before Event Call
            // Set insert on a named table and connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The connection is neither opened nor closed here.
            bool result = DataQueries.Tabled.InsertSet(this, setName, tableName, connection);

            #region After Event Call
            // Skipped when the insert throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Inserts entity that can be included into scope which is
        /// determinated by SetAttribute
        /// </summary>
        /// <param name="transaction">Transaction that will include insert operation.</param>
        protected bool InsertSet(string setName, IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.InsertSet(setName, this.LastInteractionTableName, transaction);

            #region Before Event Call
            // Raised only on the path without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // Part of the caller's transaction.
            bool result = DataQueries.Tabled.InsertSet(this, setName, transaction);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Table name unchanged here.
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Inserts entity that can be included into scope which is
        /// determinated by SetAttribute
        /// </summary>
        /// <param name="transaction">Transaction that will include insert operation.</param>
        protected bool InsertSet(string setName, string tableName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Set insert on a named table inside a transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Insert);
            #endregion

            // The transaction goes through unchanged.
            bool result = DataQueries.Tabled.InsertSet(this, setName, tableName, transaction);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Insert);
            #endregion 
            
            // Recorded after the event.
            this.EntityLastAction = EntityLastAction.Inserted;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Deletes this entity from database table. This function will do delete operation
        /// in the default table.
        /// </summary>
        public virtual bool Delete()
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Delete(this.LastInteractionTableName);
            
            #region Before Event Call
            // Public delete. Events are raised with DBActions.Delete, here only when no table was
            // remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // Without a remembered table, the entity goes to DataQueries.Tabled.Delete with no
            // table name.
            bool result = DataQueries.Tabled.Delete(this);
            
            #region After Event Call
            // Only after a successful delete.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// </summary>
        protected virtual bool Delete(string tableName)
        {
            #region Before Event Call
            // Table-named delete; Delete() lands here once a table is remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // The entity and table go to DataQueries.Tabled, which decides how the row is matched.
            bool result = DataQueries.Tabled.Delete(this, tableName);
            
            #region After Event Call
            // Skipped when the delete throws.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;
            // Even after a delete the table is remembered, so a later Insert() on this object
            // targets the same table.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected virtual bool Delete(IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Delete(this.LastInteractionTableName, connection);
            
            #region Before Event Call
            // Raised only without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // Runs on the caller's connection as it is.
            bool result = DataQueries.Tabled.Delete(this, connection);

            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        protected virtual bool Delete(string tableName, IDbConnection connection)
        {
            #region Before Event Call
            // Delete on a named table and the caller's connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // The connection is not opened or closed here.
            bool result = DataQueries.Tabled.Delete(this, tableName, connection);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;
            // The table is remembered for later calls.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// </summary>
        /// <param name="transaction">Transaction that will include delete operation.</param>
        public virtual bool Delete(IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.Delete(this.LastInteractionTableName, transaction);

            #region Before Event Call
            // Public transaction form; events here only when no table was remembered.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // Executed within the caller's transaction.
            bool result = DataQueries.Tabled.Delete(this, transaction);
            
            #region After Event Call
            // Only after success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// </summary>
        /// <param name="transaction">Transaction that will include delete operation.</param>
        protected virtual bool Delete(string tableName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Delete on a named table inside a transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // The transaction is passed through unchanged.
            bool result = DataQueries.Tabled.Delete(this, tableName, transaction);
            
            #region After Event Call
            // Skipped on failure; rollback stays with the caller.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;
            
            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// This function gets entity primary keys (or property with given name - if
        /// 'propertyName' parameter is not empty) and creates delete
        /// request in database to delete row with these primary key values.
        /// </summary>
        /// <param name="propertyName">This parameter defines the
        /// property name in Entity class. This entity`s identifier will be
        /// determinated by the property with the name given in this parameter.</param>
        protected object DeleteBy(string propertyName)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.DeleteBy(
                    propertyName,
                    this.LastInteractionTableName);

            #region Before Event Call
            // Matched by the named property rather than by the key fields; events fire here only
            // without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // The result object is defined by DataQueries.Tabled.DeleteBy and returned untouched.
            object result = DataQueries.Tabled.DeleteBy(this, propertyName);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// This function gets entity primary keys (or property with given name - if
        /// 'propertyName' parameter is not empty) and creates delete
        /// request in database to delete row with these primary key values.
        /// </summary>
        /// <param name="propertyName">This parameter defines the
        /// property name in Entity class. This entity`s identifier will be
        /// determinated by the property with the name given in this parameter.</param>
        protected object DeleteBy(string propertyName, string tableName)
        {
            #region Before Event Call
            // Property-matched delete on a named table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // The order here is (entity, propertyName, tableName).
            object result = DataQueries.Tabled.DeleteBy(this, propertyName, tableName);

            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// This function gets entity primary keys (or property with given name - if
        /// 'propertyName' parameter is not empty) and creates delete
        /// request in database to delete row with these primary key values.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        /// <param name="propertyName">This parameter defines the
        /// property name in Entity class. This entity`s identifier will be
        /// determinated by the property with the name given in this parameter.</param>
        protected object DeleteBy(string propertyName, IDbConnection connection)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.DeleteBy(
                    propertyName,
                    this.LastInteractionTableName,
                    connection);

            #region Before Event Call
            // Raised only without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // The caller's connection is passed through.
            object result = DataQueries.Tabled.DeleteBy(this, propertyName, connection);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion
            
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// This function gets entity primary keys (or property with given name - if
        /// 'propertyName' parameter is not empty) and creates delete
        /// request in database to delete row with these primary key values.
        /// </summary>
        /// <param name="connection">Connection with database.</param>
        /// <param name="propertyName">This parameter defines the
        /// property name in Entity class. This entity`s identifier will be
        /// determinated by the property with the name given in this parameter.</param>
        protected object DeleteBy(string propertyName, string tableName, IDbConnection connection)
        {
            #region Before Event Call
            // Property-matched delete on a named table and connection.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // The connection is left as the caller provided it.
            object result = DataQueries.Tabled.DeleteBy(this, propertyName, tableName, connection);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;
            // Later calls reuse this table.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// This function gets entity primary keys (or property with given name - if
        /// 'propertyName' parameter is not empty) and creates delete
        /// request in database to delete row with these primary key values.
        /// </summary>
        /// <param name="transaction">Transaction that will include delete operation.</param>
        /// <param name="propertyName">This parameter defines the
        /// property name in Entity class. This entity`s identifier will be
        /// determinated by the property with the name given in this parameter.</param>
        protected object DeleteBy(string propertyName, IDbTransaction transaction)
        {
            // * check if there table name setted last - use it
            if (!String.IsNullOrEmpty(this.LastInteractionTableName))
                return this.DeleteBy(
                    propertyName,
                    this.LastInteractionTableName,
                    transaction);

            #region Before Event Call
            // Events fire here only without a remembered table.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // Part of the caller's transaction.
            object result = DataQueries.Tabled.DeleteBy(this, propertyName, transaction);
            
            #region After Event Call
            // Only on success.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;

            return result;
        }

        /// <summary>
        /// Deletes this entity from database table
        /// This function gets entity primary keys (or property with given name - if
        /// 'propertyName' parameter is not empty) and creates delete
        /// request in database to delete row with these primary key values.
        /// </summary>
        /// <param name="transaction">Transaction that will include delete operation.</param>
        /// <param name="propertyName">This parameter defines the
        /// property name in Entity class. This entity`s identifier will be
        /// determinated by the property with the name given in this parameter.</param>
        /// <param name="tableName">Specifies the table name where need to do deleting.</param>
        protected object DeleteBy(string propertyName, string tableName, IDbTransaction transaction)
        {
            #region Before Event Call
            // Property-matched delete on a named table inside a transaction.
            if (BeforeDbAction != null)
                BeforeDbAction.Invoke(this, DBActions.Delete);
            #endregion

            // Arguments are in the order (entity, propertyName, tableName, transaction).
            object result = DataQueries.Tabled.DeleteBy(this, propertyName, tableName, transaction);
            
            #region After Event Call
            // Skipped on failure.
            if (AfterDbAction != null)
                AfterDbAction.Invoke(this, DBActions.Delete);
            #endregion 
            
            this.EntityLastAction = EntityLastAction.Inserted;
            // The table is remembered.
            this.LastInteractionTableName = tableName;
            return result;
        }

        /// <summary>
        /// Calls the parameterless Update on each TableBinding, so each item uses its own
        /// remembered table or the no-table path; items of other types are skipped without error.
        /// No connection or transaction is shared, and an exception stops the loop after earlier
        /// items have already been sent.
        /// </summary>
        protected static void UpdateAll(IList listToUpdate)
        {
            // A null list throws at the start of the foreach; null elements fail the type test and
            // are skipped.
            foreach (object obj in listToUpdate)
                if (obj is TableBinding)
                    ((TableBinding)obj).Update();
        }

        /// <summary>
        /// Only the values are visited, and the keys are ignored.
        /// </summary>
        protected static void UpdateAll(IDictionary dictionaryToUpdate)
        {          
            // Values that are not TableBinding are skipped without error.
            foreach (object obj in dictionaryToUpdate.Values)
                if (obj is TableBinding)
                    ((TableBinding)obj).Update();
        }

        /// <summary>
        /// The overload is picked from the argument's compile-time type. A dictionary passed as
        /// IEnumerable yields key/value pairs, which fail the type test, so nothing is updated.
        /// </summary>
        protected static void UpdateAll(IEnumerable tableBindingsCollection)
        {
            // Any sequence works; each matching item gets its own Update call.
            foreach (object obj in tableBindingsCollection)
                if (obj is TableBinding)
                    ((TableBinding)obj).Update();
        }

        /// <summary>
        /// Typed items need no type test, but a null element throws NullReferenceException when
        /// Update is called on it.
        /// </summary>
        protected static void UpdateAll<TableBindingsAccessor>(List<TableBindingsAccessor> list) 
            where TableBindingsAccessor : TableBinding
        {
            // Items are updated in list order; changing the list during the loop throws
            // InvalidOperationException.
            foreach (TableBindingsAccessor update in list)
                update.Update();
        }

        /// <summary>
        /// Only dictionary values are updated; keys play no part.
        /// </summary>
        protected static void UpdateAll<KeyType, TableBindingsAccessor>(Dictionary<KeyType, TableBindingsAccessor> dict)
            where TableBindingsAccessor : TableBinding
        {
            // A null value throws NullReferenceException and stops the loop.
            foreach (TableBindingsAccessor update in dict.Values)
                update.Update();
        }


        /// <summary>
        /// Insert() is protected; these static members of TableBinding can still call it on any
        /// TableBinding. Each item inserts into its own remembered table or through the no-table
        /// path.
        /// </summary>
        protected static void InsertAll(IList list)
        {
            // Non-TableBinding and null elements are skipped.
            foreach (object obj in list)
                if (obj is TableBinding)
                    ((TableBinding)obj).Insert();
        }

        /// <summary>
        /// Values only; keys are ignored.
        /// </summary>
        protected static void InsertAll(IDictionary dictionary)
        {
            // Each value that is a TableBinding is inserted on its own, without a shared
            // transaction.
            foreach (object obj in dictionary.Values)
                if (obj is TableBinding)
                    ((TableBinding)obj).Insert();
        }

        /// <summary>
        /// A dictionary passed as IEnumerable yields key/value pairs, which fail the type test, so
        /// nothing is inserted.
        /// </summary>
        protected static void InsertAll(IEnumerable tableBindingsCollection)
        {
            // Items are processed in enumeration order until one throws.
            foreach (object obj in tableBindingsCollection)
                if (obj is TableBinding)
                    ((TableBinding)obj).Insert();
        }

        /// <summary>
        /// No type test is needed; a null element throws when Insert is called.
        /// </summary>
        protected static void InsertAll<TableBindingsAccessor>(List<TableBindingsAccessor> list)
            where TableBindingsAccessor : TableBinding
        {
            // Inserted in list order; items already inserted stay sent if a later one fails.
            foreach (TableBindingsAccessor update in list)
                update.Insert();
        }

        /// <summary>
        /// Values only; a null value throws.
        /// </summary>
        protected static void InsertAll<KeyType, TableBindingsAccessor>(Dictionary<KeyType, TableBindingsAccessor> dict)
            where TableBindingsAccessor : TableBinding
        {
            // Each value inserts independently of the others.
            foreach (TableBindingsAccessor update in dict.Values)
                update.Insert();
        }


        /// <summary>
        /// Calls the parameterless Delete on each TableBinding, which uses each item's remembered
        /// table or the no-table path; other items are skipped.
        /// </summary>
        protected static void DeleteAll(IList list)
        {
            // Null elements fail the type test and are skipped.
            foreach (object obj in list)
                if (obj is TableBinding)
                    ((TableBinding)obj).Delete();
        }

        /// <summary>
        /// Only values are deleted; keys are ignored.
        /// </summary>
        protected static void DeleteAll(IDictionary dictionary)
        {
            // Each value is deleted on its own, with no shared transaction.
            foreach (object obj in dictionary.Values)
                if (obj is TableBinding)
                    ((TableBinding)obj).Delete();
        }

        /// <summary>
        /// A dictionary passed as IEnumerable yields key/value pairs, so no entity is deleted.
        /// </summary>
        protected static void DeleteAll(IEnumerable tableBindingsCollection)
        {
            // Stops at the first exception; earlier deletes have already been sent.
            foreach (object obj in tableBindingsCollection)
                if (obj is TableBinding)
                    ((TableBinding)obj).Delete();
        }

        /// <summary>
        /// A null element throws NullReferenceException when Delete is called on it.
        /// </summary>
        protected static void DeleteAll<TableBindingsAccessor>(List<TableBindingsAccessor> list)
            where TableBindingsAccessor : TableBinding
        {
            // Deleted in list order.
            foreach (TableBindingsAccessor update in list)
                update.Delete();
        }

        /// <summary>
        /// Values only; a null value throws.
        /// </summary>
        protected static void DeleteAll<KeyType, TableBindingsAccessor>(Dictionary<KeyType, TableBindingsAccessor> dict)
            where TableBindingsAccessor : TableBinding
        {
            // Each value is deleted independently.
            foreach (TableBindingsAccessor update in dict.Values)
                update.Delete();
        }

        /// <summary>
        /// Sets the name of the table manually that specified
        /// into this function as tableName parameter.
        /// The next DB operation that will do will be done to the
        /// table stored in the LastInteractionTableName property.
        /// </summary>
        public void SetTableName(string tableName)
        {
            // Not validated: the next operation uses the name as given. Null or empty clears the
            // choice, because every overload tests it with String.IsNullOrEmpty, which brings back
            // the default-table or no-table path.
            LastInteractionTableName = tableName;
        }
    }
}
