/*
 * Maps database rows to objects and objects to SQL text through per-class bindings, which are
 * dictionaries from column name to PropertyInfo. Reading goes from a binding through
 * FilterBindingByReader to a generated setter delegate that receives one row's values as an object
 * array in binding order; writing goes the other way through a generated getter delegate. The
 * query builders and MetaQueryToSql emit column lists and @column parameter placeholders rather
 * than literal values, and GetColumnValuesFromObject returns values keyed by those same column
 * names. The Execute helpers either use the caller's connection, command or transaction, or open
 * and close a connection of their own from DataProvider. The static ConnectionString property is
 * the one piece of shared state here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Reflection;

namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static partial class Core
        {
        #region CreateObjectsByDataReader

        /// <summary>
        /// Создает объекты указанного класса и заполняет их данными из IDataReader. 
        /// Возвращает коллекцию объектов.
        /// </summary>
        /// <param name="dataReader">IDataReader объект.</param>
        /// <param name="classType">Тип класса, объект которого мы хотим получить. Описание mapping-а этого класса должно
        /// содержатся в нем же.</param>
        /// <param name="binding">Binding объекта.</param>
        /// <param name="dictionaryKeyColumName">Название колонки которая содержит значение для ключа в Dictionary<object, object>. 
        /// Пример: колонка с первичным ключем.</param>
        /// <returns></returns>
            public static Dictionary<object, object> CreateObjectsByDataReader(IDataReader dataReader, string dictionaryKeyColumnName, Type classType,
                                            Dictionary<string, PropertyInfo> binding)
        {
            // The result's keys are the raw reader values of dictionaryKeyColumnName, boxed as
            // object. An int key column yields boxed int keys, and a NULL key yields DBNull.Value.
            // ConvertDictionary or GetNewDictionary can turn the result into a typed dictionary
            // afterwards.
            Dictionary<object, object> returnCollection = new Dictionary<object, object>();

            CheckArguments(classType, dataReader);
            if (dictionaryKeyColumnName == null) throw new ArgumentNullException("Expected not null value for argument 'dictionaryKeyColumnName'.");
            // A parameterless constructor is required because each row is materialized with
            // Activator.CreateInstance(classType).
            CheckDefaultConstructor(classType);

            // With no rows the loop is skipped, and an empty dictionary is returned after the
            // reader is closed.
            if (ORM.DataProvider.IsHasRows(dataReader))
            {
                // The binding is replaced by FilterBindingByReader's result before the arrays
                // below are sized, so their length follows the filtered binding, not the one
                // passed in. Reassigning the parameter does not change which dictionary the
                // caller's variable refers to.
                binding = ORM.Core.FilterBindingByReader(dataReader, binding);

                int attributedFieldsCount = binding.Count;
                PropertyInfo[] attributedFields = new PropertyInfo[attributedFieldsCount];
                string[] attributedFieldsNames = new string[attributedFieldsCount];

                // One pass over the binding fills two parallel arrays, property i and column name
                // i, from the same enumeration. Position i in fieldsHolder therefore always pairs
                // with position i in attributedFields, which is the order the generated setter
                // receives its properties in.
                Dictionary<string, PropertyInfo>.Enumerator it = binding.GetEnumerator();
                int i = 0;
                while (it.MoveNext() == true)
                {
                    attributedFields[i] = it.Current.Value;
                    attributedFieldsNames[i] = it.Current.Key;
                    i++;
                }

                // The holder is allocated once and refilled for each row. Every slot is
                // overwritten before each SetAccess call because the inner loop covers all
                // attributedFieldsCount positions.
                object[] fieldsHolder = new object[binding.Keys.Count];
                // The accessor is generated once per call from the property array and reused for
                // every row.
                ORM.Core.SetProperties SetAccess = GenerateSetAccessor(classType, attributedFields);
                object currentObject = null;
                while (dataReader.Read() == true)
                {
                    currentObject = Activator.CreateInstance(classType);
                    // The object is keyed before its properties are set. Dictionary.Add throws
                    // ArgumentException when two rows carry the same key value, for example two
                    // rows whose key column is 7, so the key column must be unique within the
                    // result set.
                    returnCollection.Add(dataReader[dictionaryKeyColumnName], currentObject);

                    for (i = 0; i < attributedFieldsCount; i++)
                    {
                        // Values are read by column name, not by ordinal, and are handed to the
                        // setter exactly as the reader returns them, including DBNull.Value for
                        // NULL columns.
                        fieldsHolder[i] = dataReader[attributedFieldsNames[i]];
                    }
                    SetAccess(currentObject, fieldsHolder);
                }
            }
            // The reader is closed on both the rows and no-rows paths, so the caller must not use
            // it after this method returns.
            dataReader.Close();
            return returnCollection;
        }
        #endregion

        #region FillObjectByDataReader

        /// <summary>
        /// Заполняет объект данными из IDataReader. Старые данные объекта будут перезаписаны.
        /// </summary>
        /// <param name="dataReader">DataReader.</param>
        /// <param name="objectToFill">Объект, который будет заполнятся данными.</param>
        /// <returns>Возвращает коллекцию свойств объекта, для которых небыло найдено соотвествие в переданном 
        /// объекте IDataReader-a.  Такие свойства остаются неинициализированными.</returns>
        public static Dictionary<string, object> FillObjectByDataReader(IDataReader dataReader, object objectToFill)
        {
            // Unlike CreateObjectsByDataReader, the class type comes from the instance's runtime
            // type, so a derived object is filled using the derived class's mapping.
            if (objectToFill == null) throw new ArgumentNullException("objectToFill");

            Type classType = objectToFill.GetType();
            CheckArguments(classType, dataReader);
            CheckDefaultConstructor(classType);

            Dictionary<string, object> unassignableValues = new Dictionary<string, object>();
            
            if (ORM.DataProvider.IsHasRows(dataReader))
            {
                // The binding is built in three steps, in this order: the class's attribute
                // mapping, then ModifyDynamicalBindings with the target object, then
                // FilterBindingByReader with the reader. The setter below sees only the entries
                // that survive all three steps.
                Dictionary<string, PropertyInfo> bindingList = ORM.Core.GetMappingByAttributes(classType);
                bindingList = ORM.Core.ModifyDynamicalBindings(bindingList, objectToFill); 
                bindingList = ORM.Core.FilterBindingByReader(dataReader, bindingList);

                int attributedFieldsCount = bindingList.Count;
                PropertyInfo[] attributedFields = new PropertyInfo[attributedFieldsCount];
                string[] attributedFieldsNames = new string[attributedFieldsCount];

                Dictionary<string, PropertyInfo>.Enumerator it = bindingList.GetEnumerator();
                int i = 0;
                while (it.MoveNext() == true)
                {
                    attributedFields[i] = it.Current.Value;
                    attributedFieldsNames[i] = it.Current.Key;
                    i++;
                }

                object[] fieldsHolder = new object[bindingList.Keys.Count];
                ORM.Core.SetProperties SetAccess = GenerateSetAccessor(classType, attributedFields);
                // Only the first row is consumed. Read's result is not checked because IsHasRows
                // already gated this branch, and any further rows are discarded when the reader is
                // closed.
                dataReader.Read();
                for (i = 0; i < attributedFieldsCount; i++)
                {
                    fieldsHolder[i] = dataReader[attributedFieldsNames[i]];
                }
                SetAccess(objectToFill, fieldsHolder);
                // GetUnassigmentData receives the reader while it is still open, so this call must
                // stay before Close. Its result replaces the empty dictionary created above.
                unassignableValues = ORM.Core.GetUnassigmentData(bindingList, dataReader);
            }
            else
            {
                // With no rows the method returns null rather than an empty dictionary, and
                // objectToFill is left untouched. Callers can use this null to tell "no row" apart
                // from "row filled".
                unassignableValues = null;
            }
            dataReader.Close();
            return unassignableValues;
        }
        #endregion

        #region persistent

            /// <summary>
            /// Builds a comma-separated column list from the binding keys, prefixing each with
            /// namePrefix and a dot when the prefix is non-empty. Keys Id and Name with prefix "t"
            /// give "t.Id, t.Name"; with "" they give "Id, Name".
            /// </summary>
            private static string GetNamesString(Dictionary<string, PropertyInfo> bindings, Type classType, string namePrefix)
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, PropertyInfo> property in bindings)
                {
                    sb.Append((namePrefix.Length > 0 ? namePrefix + "." : "") + property.Key + ", ");
                }
                // Drops the trailing ", " left by the loop. With an empty binding the builder is
                // empty and Remove(-2, 2) throws ArgumentOutOfRangeException, so callers must pass
                // at least one entry.
                sb.Remove(sb.Length - 2, 2);

                return sb.ToString();
            }

            private static string GetValuesString(Dictionary<string, PropertyInfo> bindings, Type classType)
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, PropertyInfo> property in bindings)
                {
                    sb.Append("@" + property.Key + ", ");
                }
                sb.Remove(sb.Length - 2, 2);

                return sb.ToString();
            }

            private static string GetNameValuesString(Dictionary<string, PropertyInfo> bindings, Type classType, string namePrefix)
            {
                namePrefix = namePrefix.Length > 0 ? namePrefix + "." : "";

                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, PropertyInfo> property in bindings)
                {
                    sb.Append(namePrefix + property.Key + " = @" + property.Key + ", ");
                }
                sb.Remove(sb.Length - 2, 2);

                return sb.ToString();
            }

            /// <summary>
            /// Expands three placeholder kinds in a SQL template: {Names:set}, {Values:set} and
            /// {NameValuePairs:set}. Here set is "*" for the whole class mapping, or a set name
            /// passed to GetMappingBySet. Names and NameValuePairs also accept an alias before the
            /// set, as in {Names:t.*}. Each kind has its own loop, run in that order, until no
            /// token of that kind remains.
            /// </summary>
            public static string MetaQueryToSql(string metaQuery, Type classType, NameValuePair[] dynamicalValues)
            {
                if (metaQuery == null || metaQuery.Length == 0) throw new ArgumentException("Wrong value of argument: 'metaQuery'.");

                if (classType == default(Type)) throw new ArgumentException("Wrong value of argument: 'classType'."); 

                Dictionary<string, PropertyInfo> bindings = null;
                // Converts the caller's name/value pairs into a string dictionary for
                // ModifyDynamicalBindings. Add throws ArgumentException if two pairs share a Name,
                // and a null Value throws when ToString is called on it.
                Dictionary<string, string> normDynamicalPairs = new Dictionary<string, string>();
                foreach (var pair in dynamicalValues)
                {
                    normDynamicalPairs.Add(pair.Name, pair.Value.ToString());
                }
                // bindings is computed once here and reused for every "*" token below, while named
                // sets are looked up afresh for each token.
                bindings = ModifyDynamicalBindings(classType, GetMappingByAttributes(classType), normDynamicalPairs); 

                while (metaQuery.Contains("{Names:"))
                {
                    // The token starts at the opening marker and ends just past the first "}"
                    // after it. For "{Names:t.*}", the text after the colon minus the brace is
                    // "t.*", which the alias split gives as castObjectName "t" and fieldsSetName
                    // "*". With no closing brace, IndexOf returns -1, endIndex becomes 0 and
                    // Substring throws ArgumentOutOfRangeException.
                    int startIndex = metaQuery.IndexOf("{Names:");
                    int endIndex = metaQuery.IndexOf("}", startIndex) + 1;
                    string trancate = metaQuery.Substring(startIndex, endIndex - startIndex);
                    string fieldsSetName = trancate.Substring(trancate.IndexOf(":") + 1);
                    fieldsSetName = fieldsSetName.Remove(fieldsSetName.Length - 1);

                    string castObjectName = "";
                    // Only the first dot separates the alias from the set name, so "a.b.c" yields
                    // alias "a" and set "b.c".
                    if (fieldsSetName.Contains("."))
                    {
                        castObjectName = fieldsSetName.Substring(0, fieldsSetName.IndexOf('.'));
                        fieldsSetName = fieldsSetName.Substring(fieldsSetName.IndexOf('.') + 1);
                    }

                    if (fieldsSetName == "*")
                    {
                        string result = "";
                        // When bindings is null, the plain attribute mapping of the class is used
                        // instead.
                        if (bindings == null)
                        {
                            result = GetNamesString(GetMappingByAttributes(classType), classType, castObjectName);
                        }
                        else
                        {
                            result = GetNamesString(bindings, classType, castObjectName);
                        }
                        // String.Replace substitutes every identical copy of the token in one
                        // pass. Repeated copies are therefore expanded together, and the next
                        // iteration finds the next distinct token.
                        metaQuery = metaQuery.Replace(trancate, result);
                    }
                    else
                    {
                        string result = GetNamesString(GetMappingBySet(classType, fieldsSetName), classType, castObjectName);
                        metaQuery = metaQuery.Replace(trancate, result);
                    }

                }

                // Values tokens are not split on a dot, so their placeholders never carry an
                // alias: {Values:*} over a mapping of Id and Name becomes "@Id, @Name".
                while (metaQuery.Contains("{Values:"))
                {
                    int startIndex = metaQuery.IndexOf("{Values:");
                    int endIndex = metaQuery.IndexOf("}", startIndex) + 1;
                    string trancate = metaQuery.Substring(startIndex, endIndex - startIndex);
                    string fieldsSetName = trancate.Substring(trancate.IndexOf(":") + 1);
                    fieldsSetName = fieldsSetName.Remove(fieldsSetName.Length - 1);
                    if (fieldsSetName == "*")
                    {
                        string result = "";
                        if (bindings == null)
                        {
                            result = GetValuesString(GetMappingByAttributes(classType), classType);
                        }
                        else
                        {
                            result = GetValuesString(bindings, classType);
                        }
                        metaQuery = metaQuery.Replace(trancate, result);
                    }
                    else
                    {
                        // For a named set, the set's mapping passes through
                        // ModifyDynamicalBindings with the same pairs before the placeholders are
                        // generated.
                        string result = GetValuesString(ModifyDynamicalBindings(classType, GetMappingBySet(classType, fieldsSetName), normDynamicalPairs), classType);
                        metaQuery = metaQuery.Replace(trancate, result);
                    }

                }
            
                // Each NameValuePairs token expands independently. "SET {NameValuePairs:*} WHERE
                // {NameValuePairs:Key}", with mapping Id and Name and set Key holding Id, gives
                // "SET Id = @Id, Name = @Name WHERE Id = @Id" when the dynamical step leaves those
                // entries as they are.
                while (metaQuery.Contains("{NameValuePairs:"))
                {
                    int startIndex = metaQuery.IndexOf("{NameValuePairs:");
                    int endIndex = metaQuery.IndexOf("}", startIndex) + 1;
                    string trancate = metaQuery.Substring(startIndex, endIndex - startIndex);
                    string fieldsSetName = trancate.Substring(trancate.IndexOf(":") + 1);
                    fieldsSetName = fieldsSetName.Remove(fieldsSetName.Length - 1);
                    string castObjectName = "";
                    if (fieldsSetName.Contains("."))
                    {
                        castObjectName = fieldsSetName.Substring(0, fieldsSetName.IndexOf('.'));
                        fieldsSetName = fieldsSetName.Substring(fieldsSetName.IndexOf('.') + 1);
                    }
                    if (fieldsSetName == "*")
                    {
                        string result = "";
                        if (bindings == null)
                        {
                            result = GetNameValuesString(GetMappingByAttributes(classType), classType, castObjectName);
                        }
                        else
                        {
                            result = GetNameValuesString(bindings, classType, castObjectName);
                        }
                        metaQuery = metaQuery.Replace(trancate, result);
                    }
                    else
                    {
                        string result = GetNameValuesString(ModifyDynamicalBindings(classType, GetMappingBySet(classType, fieldsSetName), normDynamicalPairs), classType, castObjectName);
                        metaQuery = metaQuery.Replace(trancate, result);
                    }

                }
            
                return metaQuery;
            }

            /// <summary>
            /// Uses the same template grammar as the overload above, but takes the dynamic
            /// adjustments from sourceObject instead of explicit pairs. When sourceObject is null,
            /// bindings stays null, so "*" tokens use the plain attribute mapping and named sets
            /// are used exactly as GetMappingBySet returns them.
            /// </summary>
            public static string MetaQueryToSql(string metaQuery, object sourceObject, Type classType) 
            {
                if (metaQuery == null || metaQuery.Length == 0) throw new ArgumentException("Wrong value of argument: 'metaQuery'.");
                
                if (classType == default(Type)) throw new ArgumentException("Wrong value of argument: 'classType'."); 

                Dictionary<string, PropertyInfo> bindings = null;

                if (sourceObject != null)
                {
                    // Computed once and reused by every "*" token of all three kinds.
                    bindings = ModifyDynamicalBindings(GetMappingByAttributes(classType), sourceObject); 
                }

                while (metaQuery.Contains("{Names:"))
                {
                    int startIndex = metaQuery.IndexOf("{Names:");
                    int endIndex = metaQuery.IndexOf("}", startIndex) + 1;
                    string trancate = metaQuery.Substring(startIndex, endIndex - startIndex);
                    string fieldsSetName = trancate.Substring(trancate.IndexOf(":") + 1);
                    fieldsSetName = fieldsSetName.Remove(fieldsSetName.Length - 1);
                    string castObjectName = "";
                    if (fieldsSetName.Contains("."))
                    {
                        castObjectName = fieldsSetName.Substring(0, fieldsSetName.IndexOf('.'));
                        fieldsSetName = fieldsSetName.Substring(fieldsSetName.IndexOf('.') + 1);
                    }
                    if (fieldsSetName == "*")
                    {
                        string result = "";
                        if (bindings == null)
                        {
                            result = GetNamesString(GetMappingByAttributes(classType), classType, castObjectName);
                        }
                        else
                        {
                            result = GetNamesString(bindings, classType, castObjectName);
                        }
                        metaQuery = metaQuery.Replace(trancate, result);
                    }
                    else
                    {
                        string result = "";
                        if (sourceObject == null)
                        {
                            result = GetNamesString(GetMappingBySet(classType, fieldsSetName), classType, castObjectName);
                        }
                        else
                        {
                            // With a source object, each named set is adjusted through
                            // ModifyDynamicalBindings before its column list is built, in the same
                            // way as the "*" binding above.
                            result = GetNamesString(ModifyDynamicalBindings(GetMappingBySet(classType, fieldsSetName), sourceObject), classType, castObjectName);
                        }
                        metaQuery = metaQuery.Replace(trancate, result);
                    }

                }

                // As in the other overload, Values tokens have no alias part and produce only bare
                // @column placeholders.
                while (metaQuery.Contains("{Values:"))
                {
                    int startIndex = metaQuery.IndexOf("{Values:");
                    int endIndex = metaQuery.IndexOf("}", startIndex) + 1;
                    string trancate = metaQuery.Substring(startIndex, endIndex - startIndex);
                    string fieldsSetName = trancate.Substring(trancate.IndexOf(":") + 1);
                    fieldsSetName = fieldsSetName.Remove(fieldsSetName.Length - 1);
                    if (fieldsSetName == "*")
                    {
                        string result = "";
                        if (bindings == null)
                        {
                            result = GetValuesString(GetMappingByAttributes(classType), classType);
                        }
                        else
                        {
                            result = GetValuesString(bindings, classType);
                        }
                        metaQuery = metaQuery.Replace(trancate, result);
                    }
                    else
                    {
                        string result = "";
                        if (sourceObject == null)
                        {
                            result = GetValuesString(GetMappingBySet(classType, fieldsSetName), classType);
                        }
                        else
                        {
                            result = GetValuesString(ModifyDynamicalBindings(GetMappingBySet(classType, fieldsSetName), sourceObject), classType);
                        }
                        metaQuery = metaQuery.Replace(trancate, result);
                    }

                }

                while (metaQuery.Contains("{NameValuePairs:"))
                {
                    int startIndex = metaQuery.IndexOf("{NameValuePairs:");
                    int endIndex = metaQuery.IndexOf("}", startIndex) + 1;
                    string trancate = metaQuery.Substring(startIndex, endIndex - startIndex);
                    string fieldsSetName = trancate.Substring(trancate.IndexOf(":") + 1);
                    fieldsSetName = fieldsSetName.Remove(fieldsSetName.Length - 1);
                    string castObjectName = "";
                    if (fieldsSetName.Contains("."))
                    {
                        castObjectName = fieldsSetName.Substring(0, fieldsSetName.IndexOf('.'));
                        fieldsSetName = fieldsSetName.Substring(fieldsSetName.IndexOf('.') + 1);
                    }
                    if (fieldsSetName == "*")
                    {
                        string result = "";
                        if (bindings == null)
                        {
                            result = GetNameValuesString(GetMappingByAttributes(classType), classType, castObjectName);
                        }
                        else
                        {
                            result = GetNameValuesString(bindings, classType, castObjectName);
                        }
                        metaQuery = metaQuery.Replace(trancate, result);
                    }
                    else
                    {
                        string result = "";
                        if (sourceObject == null)
                        {
                            result = GetNameValuesString(GetMappingBySet(classType, fieldsSetName), classType, castObjectName);
                        }
                        else
                        {
                            result = GetNameValuesString(ModifyDynamicalBindings(GetMappingBySet(classType, fieldsSetName), sourceObject), classType, castObjectName);
                        }
                        metaQuery = metaQuery.Replace(trancate, result);
                    }

                }

                // Text outside the tokens, and templates with no tokens at all, pass through
                // unchanged.
                return metaQuery;   
            }

            public static string GetInsertQuery(object sourceObject, Dictionary<string, PropertyInfo> binding, string tableName, bool selectIdentity)
            {
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");
                if (binding == null) throw new ArgumentNullException("binding");

                if (binding.Count == 0)
                {
                    throw new Exception("There is nothing to update in database, becouse class " + sourceObject.GetType().Name + " has no correct mapping applied.");
                }

                StringBuilder sb = new StringBuilder("INSERT INTO ");
                sb.Append(tableName);

                // Key fields are looked up from the object's runtime type and removed from the
                // binding by column name, so key columns never appear in the statement. If every
                // bound column is a key, rest ends up empty and GetNamesString throws.
                Dictionary<string, PropertyInfo> primaryFields = GetKeyFields(sourceObject.GetType());
                Dictionary<string, PropertyInfo> rest = new Dictionary<string, PropertyInfo>();
                foreach (var pair in binding)
                {
                    if (primaryFields.ContainsKey(pair.Key) == false)
                    {
                        rest.Add(pair.Key, pair.Value);
                    }
                }

                // The dynamic adjustment runs after key removal, so it sees only non-key columns.
                // Both the name list and the value list are built from this one dictionary, which
                // keeps them in the same order.
                rest = ModifyDynamicalBindings(rest, sourceObject); 

                sb.Append(" (");
                sb.Append(GetNamesString(rest, sourceObject.GetType(), ""));
                sb.Append(") VALUES (");
                sb.Append(GetValuesString(rest, sourceObject.GetType()));
                sb.Append(")");

                if (selectIdentity == true)
                {
                    sb.Append("; SELECT SCOPE_IDENTITY();");
                }

                return sb.ToString();
            }

            public static string GetDeleteQuery(string tableName, string whereExpression)
            {
                if (tableName == null) throw new ArgumentNullException("tableName");
                if (tableName.Length == 0) throw new Exception("SQL command DELETE FROM need not empty Table Name parametr");
                if (whereExpression == null) throw new ArgumentNullException("whereExpression");
                if (whereExpression.Length == 0) throw new Exception("SQL command DELETE FROM can`t contain empty WHERE clous.");


                var stringBuilder = new StringBuilder();
                stringBuilder.Append("DELETE FROM ");
                stringBuilder.Append(tableName);
                stringBuilder.Append(" WHERE ");
                stringBuilder.Append(whereExpression);

                return stringBuilder.ToString();
            }

            public static string GetUpdateQuery(object sourceObject, Dictionary<string, PropertyInfo> binding, string tableName, string whereExpression)
            {
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");
                if (binding == null) throw new ArgumentNullException("binding");
                if (binding.Count == 0)
                {
                    throw new Exception("There is nothing to update in database, becouse class " + sourceObject.GetType().Name + " has no correct mapping applied.");
                }

                StringBuilder sb = new StringBuilder("UPDATE ");
                sb.Append(tableName);
                sb.Append(" SET ");

                // Uses the same key exclusion as GetInsertQuery: columns from the runtime type's
                // GetKeyFields are left out of SET. A binding made only of keys leaves rest empty,
                // and GetNameValuesString then throws.
                Dictionary<string, PropertyInfo> primaryFields = GetKeyFields(sourceObject.GetType());
                Dictionary<string, PropertyInfo> rest = new Dictionary<string, PropertyInfo>();
                foreach (var pair in binding)
                {
                    if (primaryFields.ContainsKey(pair.Key) == false)
                    {
                        rest.Add(pair.Key, pair.Value);
                    }
                }

                sb.Append(GetNameValuesString(ModifyDynamicalBindings(rest, sourceObject), sourceObject.GetType(), ""));

                // A null or empty whereExpression produces no WHERE clause at all, so executing
                // the statement would touch every row of the table.
                if (whereExpression != null && whereExpression.Length > 0)
                {
                    sb.Append(" WHERE ");
                    sb.Append(whereExpression);
                }

                return sb.ToString();
            }

            #region GetSelectQuery
            public static string GetSelectQuery(Dictionary<string, PropertyInfo> binding, string tableName, string whereExpression, string orderbyExpression)
            {
                if (binding == null) throw new ArgumentNullException("binding");
                if (binding.Count == 0)
                {
                    throw new Exception("There is nothing to select from database, becouse class binded to table" +  tableName + " has no correct mapping applied.");
                }
                StringBuilder sb = new StringBuilder("SELECT ");
                foreach (string propertyName in binding.Keys)
                {
                    sb.Append(propertyName + ", ");
                }
                sb.Remove(sb.Length - 2, 2);
                sb.Append(" FROM " + tableName);
                if (whereExpression != null && whereExpression.Length > 0)
                {
                    sb.Append(" WHERE " + whereExpression);
                }
                // ORDER BY is appended only when the caller's text is non-empty, and that text is
                // then used as given.
                if (orderbyExpression != null && orderbyExpression.Length > 0)
                {
                    sb.Append(" ORDER BY " + (orderbyExpression.Length == 0 ? GetOrderByExpression(binding) : orderbyExpression));
                }
                return sb.ToString();
            }
            #endregion
            #region GetOrderByExpression
            /// <summary>
            /// Scans the binding in enumeration order, and each property's PropertyMap attributes
            /// in array order. The first attribute whose OrderBy is not None gives " ORDER BY
            /// column Member", where Member is the enum member name. Only attributes declared
            /// directly on the property count, because inherit is false, and "" is returned when no
            /// property sets an order. The result already begins with " ORDER BY ", while
            /// GetSelectQuery adds that keyword itself to its orderbyExpression.
            /// </summary>
            public static string GetOrderByExpression(Dictionary<string, PropertyInfo> binding)
            {
                PropertyMap[] attributes;
                foreach(KeyValuePair<string,PropertyInfo> pair in binding)
                {
                    attributes = (PropertyMap[])pair.Value.GetCustomAttributes(typeof(PropertyMap), false);
                     if (attributes.Length > 0)
                    {
                        PropertyMap tag = null;

                        for (int i = 0; i < attributes.Length; i++)
                        {
                            tag = attributes[i];
                            if (tag.OrderBy != OrderByType.None)
                            {
                                return " ORDER BY " + pair.Key + " " + tag.OrderBy.ToString();
                            }
                        }
                    }
                }
                return "";
            }
            #endregion
            
            /// <summary>
            /// Renders a value as a SQL literal by matching the runtime type's Name. Null becomes
            /// NULL, and strings are single-quoted with each embedded quote doubled, so it's
            /// becomes 'it''s'. DateTime becomes quoted year-month-day hour:minute:second text with
            /// no zero padding and no fractional seconds. Boolean becomes 0 or 1, and anything else
            /// uses ToString(), whose format can depend on the current culture.
            /// </summary>
            private static string TypeToString(object source)
            {
                if (source == null)
                {
                    return "NULL";
                }

                switch (source.GetType().Name)
                {
                    case "String":
                    case "string":
                        {
                            return "'" + source.ToString().Replace("'", "''") + "'";
                        }
                    case "DateTime":
                        {
                            DateTime dt = (DateTime)source;
                            return "'" + dt.Year + "-" + dt.Month + "-" + dt.Day + " " + dt.Hour + ":" + dt.Minute + ":" + dt.Second + "'";
                        }
                    case "Boolean":
                    case "bool":
                        {
                           return ((bool)source == false) ? "0" : "1";
                        }
                    default:
                        {
                            return source.ToString();
                        }
                }
            }

            /// <summary>
            /// The Obsolete attribute has error set to true, so any call site fails to compile. The
            /// body reads all mapped values through a generated getter and joins their literal
            /// forms with ", ".
            /// </summary>
            [Obsolete("Будет удален в ближайших версиях", true)]
            public static string GetColumnValuesStringFromObject(object sourceObject, Dictionary<string, PropertyInfo> mapping)
            {
                if (sourceObject == null) throw new ArgumentNullException("Expected not null value for argument 'sourceObject'.");
                if (mapping == null) throw new ArgumentNullException("Expected not null value for argument 'mapping'.");

                PropertyInfo[] columnInfo = new PropertyInfo[mapping.Values.Count];
                mapping.Values.CopyTo(columnInfo, 0);

                // The getter fills columnsVal in mapping.Values order, one value per property,
                // into the array sized to match.
                ORM.Core.GetProperties propGatter = GenerateGetAccessor(sourceObject.GetType(), columnInfo);
                object[] columnsVal = new object[columnInfo.Length];
                propGatter(sourceObject, columnsVal);

                StringBuilder sb = new StringBuilder();
                foreach (object val in columnsVal)
                {
                    sb.Append(TypeToString(val) + ", ");
                }
                // An empty mapping leaves the builder empty, and this Remove throws, as it does in
                // GetNamesString.
                sb.Remove(sb.Length - 2, 2);

                return sb.ToString();
            }

            /// <summary>
            /// Pairs names with values by position. A Dictionary enumerates Keys and Values in the
            /// same order, so index i of columnsVal belongs to the i-th key, giving text such as
            /// "Id = 5, Name = 'x'".
            /// </summary>
            [Obsolete("Будет удален в ближайших версиях", true)]
            public static string GetColumnNamesWithValuesStringFromObject(object sourceObject, Dictionary<string, PropertyInfo> mapping)
            {
                if (sourceObject == null) throw new ArgumentNullException("Expected not null value for argument 'sourceObject'.");
                if (mapping == null) throw new ArgumentNullException("Expected not null value for argument 'mapping'.");

                PropertyInfo[] columnInfo = new PropertyInfo[mapping.Values.Count];
                mapping.Values.CopyTo(columnInfo, 0);

                ORM.Core.GetProperties propGatter = GenerateGetAccessor(sourceObject.GetType(), columnInfo);
                object[] columnsVal = new object[columnInfo.Length];
                propGatter(sourceObject, columnsVal);

                StringBuilder sb = new StringBuilder();
                int index = 0;
                foreach (string column in mapping.Keys)
                {
                    sb.Append(column + " = " + TypeToString(columnsVal[index]) + ", ");
                    index++;
                }
                sb.Remove(sb.Length - 2, 2);

                return sb.ToString();
            }

            public static Dictionary<string, object> GetColumnValuesFromObject(object sourceObject, Dictionary<string, PropertyInfo> mapping)
            {
                if (sourceObject == null) throw new ArgumentNullException("Expected not null value for argument 'sourceObject'.");
                if (mapping == null) throw new ArgumentNullException("Expected not null value for argument 'mapping'.");

                PropertyInfo[] columnInfo = new PropertyInfo[mapping.Values.Count];
                mapping.Values.CopyTo(columnInfo, 0);

                ORM.Core.GetProperties propGatter = GenerateGetAccessor(sourceObject.GetType(), columnInfo);
                object[] columnsVal = new object[columnInfo.Length];
                propGatter(sourceObject, columnsVal);

                Dictionary<string, object> result = new Dictionary<string, object>();
                int index = 0;
                foreach (var pair in mapping)
                {
                    result.Add(pair.Key, columnsVal[index]);
                    index++;
                }

                return result;
            }

            //property is property name
            public static Dictionary<string, object> GetValuesFromObject(object sourceObject, Dictionary<string, PropertyInfo> mapping)
            {
                // Keys the result by PropertyInfo.Name instead of by column name. When two columns
                // in the mapping point to properties with the same name, Add throws
                // ArgumentException.
                if (sourceObject == null) throw new ArgumentNullException("Expected not null value for argument 'sourceObject'.");
                if (mapping == null) throw new ArgumentNullException("Expected not null value for argument 'mapping'.");

                PropertyInfo[] columnInfo = new PropertyInfo[mapping.Values.Count];

                mapping.Values.CopyTo(columnInfo, 0);

                ORM.Core.GetProperties propGatter = GenerateGetAccessor(sourceObject.GetType(), columnInfo);

                object[] columnsVal = new object[columnInfo.Length];
                propGatter(sourceObject, columnsVal);

                Dictionary<string, object> result = new Dictionary<string, object>();
                int index = 0;
                // Iterates the same columnInfo array the getter filled, so index i always holds
                // the value of columnInfo[i].
                foreach (PropertyInfo columnInf in columnInfo)
                {
                    result.Add(columnInf.Name, columnsVal[index]);
                    index++;
                }
                return result;
            }

            #endregion
            #region converter

            //converting all in collections types.
            public static Dictionary<destKey, destValue> ConvertDictionary<sourceKey, sourceValue, destKey, destValue>(Dictionary<sourceKey, sourceValue> source, Dictionary<destKey, destValue> dest)
            {
                // Appends converted entries to dest and returns that same instance. Each key and
                // value goes through Convert.ChangeType, so both must be convertible. Keys that
                // collide after conversion throw: double keys 1.2 and 1.4 both become int 1, so
                // the second Add fails, as does any key already present in dest.
                if (source == null || dest == null) throw new ArgumentNullException();

                foreach (var pair in source)
                {
                    dest.Add((destKey)Convert.ChangeType(pair.Key, typeof(destKey)), (destValue)Convert.ChangeType(pair.Value, typeof(destValue)));
                }

                return dest;
            }

            /// <summary>
            /// Casts only, with no conversion, which suits the object-keyed dictionary
            /// CreateObjectsByDataReader returns. Unboxing needs the exact type, so a boxed int key
            /// read as destKey long throws InvalidCastException even though the value would fit.
            /// </summary>
            public static Dictionary<destKey, destValue> ConvertDictionary<destKey, destValue>(Dictionary<Object, object> source, Dictionary<destKey, destValue> dest)
            {
                if (source == null || dest == null) throw new ArgumentNullException();
                foreach (var pair in source)
                {
                    dest.Add((destKey)pair.Key, (destValue)pair.Value);
                }

                return dest;
            }

            /// <summary>
            /// Performs the same Convert.ChangeType conversion as ConvertDictionary, but into a new
            /// dictionary, so no pre-existing keys can collide.
            /// </summary>
            public static Dictionary<destKey, destValue> GetNewDictionary<sourceKey, sourceValue, destKey, destValue>(Dictionary<sourceKey, sourceValue> source)
            {
                if (source == null) throw new ArgumentNullException();

                Dictionary<destKey, destValue> dest = new Dictionary<destKey, destValue>();

                foreach (var pair in source)
                {
                    dest.Add((destKey)Convert.ChangeType(pair.Key, typeof(destKey)), (destValue)Convert.ChangeType(pair.Value, typeof(destValue)));
                }

                return dest;
            }

            /// <summary>
            /// Cast-only variant writing into a new dictionary; boxed keys and values must already
            /// be exactly destKey and destValue.
            /// </summary>
            public static Dictionary<destKey, destValue> GetNewDictionary<destKey, destValue>(Dictionary<Object, object> source)
            {
                if (source == null) throw new ArgumentNullException();

                Dictionary<destKey, destValue> dest = new Dictionary<destKey, destValue>();
                foreach (var pair in source)
                {
                    dest.Add((destKey)pair.Key, (destValue)pair.Value);
                }

                return dest;
            }

            /// <summary>
            /// Converts each element with Convert.ChangeType, appends it to dest and keeps the
            /// source order. A List&lt;string&gt; of "1" and "2" becomes ints 1 and 2, while "x"
            /// throws FormatException.
            /// </summary>
            public static List<DestType> ConvertList<SourceType, DestType>(List<SourceType> source, List<DestType> dest)
            {
                if (source == null || dest == null) throw new ArgumentNullException();

                foreach (SourceType entry in source)
                {
                    dest.Add((DestType)Convert.ChangeType(entry, typeof(DestType)));
                }

                return dest;
            }

            /// <summary>
            /// Casts only, so elements must already be DestType, or null where DestType is a
            /// reference type.
            /// </summary>
            public static List<DestType> ConvertList<DestType>(List<Object> source, List<DestType> dest)
            {
                if (source == null || dest == null) throw new ArgumentNullException();
                foreach (object entry in source)
                {
                    dest.Add((DestType)entry);
                }

                return dest;
            }

            /// <summary>
            /// Same per-element Convert.ChangeType as ConvertList, but into a freshly created list.
            /// </summary>
            public static List<DestType> GetNewList<SourceType, DestType>(List<SourceType> source)
            {
                if (source == null) throw new ArgumentNullException();
               
                List<DestType> dest = new List<DestType>();
                foreach (SourceType entry in source)
                {
                    dest.Add((DestType)Convert.ChangeType(entry, typeof(DestType)));
                }

                return dest;
            }

            /// <summary>
            /// Cast-only variant that returns a new list, with the same exact-type rule as
            /// ConvertList&lt;DestType&gt;.
            /// </summary>
            public static List<DestType> GetNewList<DestType>(List<Object> source)
            {
                if (source == null) throw new ArgumentNullException();
               
                List<DestType> dest = new List<DestType>();
                foreach (object entry in source)
                {
                    dest.Add((DestType)entry);
                }

                return dest;
            }

            #endregion
            #region dataEngine

            /// <summary>
            /// Runs the command as given, leaving the connection's state and the returned reader to
            /// the caller. CreateObjectsByDataReader and FillObjectByDataReader close the reader
            /// they receive.
            /// </summary>
            public static IDataReader ExecuteDataReader(IDbCommand command)
            {
                IDataReader returnReader;

                returnReader = command.ExecuteReader();

                return returnReader;
            }

            /// <summary>
            /// Wraps the query in a command bound to the caller's connection through
            /// DataProvider.GetNewDbCommand. The connection is neither opened nor closed here, and
            /// exceptions propagate.
            /// </summary>
            public static IDataReader ExecuteDataReader(string query, IDbConnection connection)
            {
                return ORM.DataProvider.GetNewDbCommand(query, connection).ExecuteReader();
            }

            /// <summary>
            /// Binds the command to the caller's transaction; committing or rolling back remains
            /// the caller's job, and exceptions propagate.
            /// </summary>
            public static IDataReader ExecuteDataReader(string query, IDbTransaction transaction)
            {
                return ORM.DataProvider.GetNewDbCommand(query, transaction).ExecuteReader();
            }

            /// <summary>
            /// Runs on a fresh connection from DataProvider.GetNewDbConnection, which is opened
            /// here and closed in finally before the using block disposes it. Any exception,
            /// including a failure to open, is caught and turned into -1. ADO.NET providers also
            /// return -1 from ExecuteNonQuery for statements that report no affected-row count, so
            /// -1 alone does not tell the caller which of the two happened.
            /// </summary>
            public static int ExecuteNonQuery(string query)
            {
                int nonQueryResult = 0;
                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    try
                    {
                        connection.Open();
                        nonQueryResult = ORM.DataProvider.GetNewDbCommand(query, connection).ExecuteNonQuery();

                    }
                    catch (Exception e)
                    { 
                        e.ToString();
                        nonQueryResult = -1;
                    }
                    finally
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
                return nonQueryResult;
            }

            /// <summary>
            /// Exceptions propagate here, and the transaction stays owned by the caller.
            /// </summary>
            public static int ExecuteNonQuery(string query, IDbTransaction transaction)
            {
                return ORM.DataProvider.GetNewDbCommand(query, transaction).ExecuteNonQuery();
            }

            /// <summary>
            /// A command without a connection gets a new one, assigned to command.Connection, which
            /// is opened, used and closed here, with any exception turned into -1. A command that
            /// already has a connection runs as is, and its exceptions propagate. The created
            /// connection remains assigned to the command after return.
            /// </summary>
            public static int ExecuteNonQuery(IDbCommand command)
            {
                int returnResult = -1;
                if (command.Connection == null)
                {
                    IDbConnection newConnection;
                    using (newConnection = command.Connection = ORM.DataProvider.GetNewDbConnection())
                    {
                        try
                        {
                            command.Connection.Open();
                            returnResult = command.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            e.ToString();
                            returnResult = -1;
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
                    returnResult = command.ExecuteNonQuery();
                }

                return returnResult;
            }
            /// <summary>
            /// Runs on the caller's connection without opening or closing it, and exceptions
            /// propagate.
            /// </summary>
            public static int ExecuteNonQuery(string query, IDbConnection connection)
            {
                return ORM.DataProvider.GetNewDbCommand(query, connection).ExecuteNonQuery();
            }

            /// <summary>
            /// Runs the query inside its own transaction on a fresh connection: open, begin,
            /// execute, commit. An exception from any of these steps, commit included, rolls back
            /// when a transaction was begun and yields -1. A failure inside Rollback itself is not
            /// caught and propagates, after the finally block closes the connection.
            /// </summary>
            public static int ExecuteNonQueryAutoTransactionRollBack(string query)
            {
                int nonQueryResult = -1;

                IDbTransaction transaction = null;
                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    try
                    {
                        connection.Open();
                        transaction = connection.BeginTransaction();
                        nonQueryResult = ORM.DataProvider.GetNewDbCommand(query, transaction).ExecuteNonQuery();
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        if (transaction != null)
                        {
                            transaction.Rollback();
                        }

                        nonQueryResult = -1;
                    }
                    finally
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
                return nonQueryResult;
            }

            /// <summary>
            /// Follows the same connection ownership as ExecuteNonQuery(string), with a fresh
            /// connection closed in finally. Failures return null, which is also what ADO.NET
            /// ExecuteScalar returns for an empty result set, while a NULL in the first cell comes
            /// back as DBNull.Value.
            /// </summary>
            public static object ExecuteScalar(string query)
            {
                object returnResult = null;
                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    try
                    {
                        connection.Open();
                        returnResult = ORM.DataProvider.GetNewDbCommand(query, connection).ExecuteScalar();
                    }
                    catch (Exception e)
                    {
                        e.ToString();
                        returnResult = null;
                    }
                    finally
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
                return returnResult;
            }

            /// <summary>
            /// A connectionless command gets a new connection and its failures become null;
            /// otherwise ExecuteScalar runs directly and exceptions propagate. For text from
            /// GetInsertQuery with selectIdentity true, the scalar is the SCOPE_IDENTITY result.
            /// </summary>
            public static object ExecuteScalar(IDbCommand command)
            {
                object returnResult = null;
                if (command.Connection == null)
                {
                    IDbConnection newConnection;
                    using (newConnection = command.Connection = ORM.DataProvider.GetNewDbConnection())
                    {
                        try
                        {
                            command.Connection.Open();
                            returnResult = command.ExecuteScalar();
                        }
                        catch (Exception e)
                        {
                            e.ToString();
                            returnResult = null;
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
                    returnResult = command.ExecuteScalar();
                }

                return returnResult;
            }

            /// <summary>
            /// Uses the caller's transaction; exceptions propagate and commit or rollback is left
            /// to the caller.
            /// </summary>
            public static object ExecuteScalar(string query, IDbTransaction transaction)
            {
                return ORM.DataProvider.GetNewDbCommand(query, transaction).ExecuteScalar();
            }

            /// <summary>
            /// Runs on the caller's connection without opening or closing it; exceptions propagate.
            /// </summary>
            public static object ExecuteScalar(string query, IDbConnection connection)
            {
                return ORM.DataProvider.GetNewDbCommand(query, connection).ExecuteScalar();
            }

            #endregion
            #region common

            /// <summary>
            /// Clone on a string returns the same instance, so the getter yields the stored text.
            /// The setter calls value.Clone(), so assigning null throws NullReferenceException.
            /// </summary>
            public static string ConnectionString
            {
                get
                {
                    return _connectionString.Clone().ToString();
                }
                set
                {
                    lock (_connectionString)
                    {
                        _connectionString = value.Clone().ToString();
                    }
                }
            }

            /// <summary>
            /// Guards code that needs the default connection by throwing when the connection string
            /// is null or has zero length.
            /// </summary>
            internal static void ConnectionAccessibleCheck()
            {
                if (ConnectionString == null || ConnectionString.Length == 0) { throw new Exception("Faild to find default connection string. Please use method: 'ORM.SetDefaultConnection', or overloaded method Select."); }
            }

            #endregion
        }
    }
}
