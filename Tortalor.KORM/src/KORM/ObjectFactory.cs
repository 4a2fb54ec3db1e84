/*
 * Turns the rows returned by a SQL query or command into objects of a given type, either as a
 * whole list or as just its first element. Each public method checks its query or command and gets
 * an IDataReader from Core.ExecuteDataReader. It then builds a mapping, from the type's attributes
 * or from a named property set, and may pass that mapping through Core.ModifyDynamicalBindings.
 * Finally it hands the reader, the mapping and any delegates to Core.CreateObjectsByDataReader.
 * Overloads differ in where the SQL runs: a prepared command, the caller's connection, a
 * transaction, or a connection the method opens and closes itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Resources;

namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static partial class ObjectFactory
        {
            #region Object

            /// <summary>
            /// Runs a command the caller has already prepared and builds objects of classType with
            /// the attribute mapping, passing customObjectCreator on to Core. The command's
            /// connection and transaction are left exactly as the caller set them, because this
            /// method neither opens nor closes anything.
            /// </summary>
            public static object GetObject(IDbCommand command, Type classType, CustomObjectCreator customObjectCreator)
            {
                // The null test comes first so that a null command short-circuits the || and
                // raises this ArgumentException instead of a NullReferenceException on
                // CommandText. An empty command text is refused by the same exception.
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(command);
                // The mapping comes from the attributes of classType. The reader, the creator
                // delegate and the mapping go to Core together, and a whole list comes back even
                // though only one element is kept.
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectCreator, Core.GetMappingByAttributes(classType));

                // A null list and an empty list are both treated as "nothing found", so the caller
                // gets null instead of an exception or an index error on result[0].
                if (result == null || result.Count == 0) return null;

                // Only index 0 is returned. If the list holds three objects, the first is returned
                // and the other two are dropped, so the query itself must order its rows if a
                // particular one is wanted.
                return result[0];
            }

            /// <summary>
            /// Same flow as the creator overload above, but Core receives a CustomObjectInitializer
            /// in the delegate slot. The mapping still comes from the attributes of classType.
            /// </summary>
            public static object GetObject(IDbCommand command, Type classType, CustomObjectInitializer customObjectInitializer)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(command);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectInitializer, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }


            /// <summary>
            /// Takes both delegates and hands them to the five-argument
            /// Core.CreateObjectsByDataReader in the order creator, then afterAssigment, followed
            /// by the attribute mapping.
            /// </summary>
            public static object GetObject(IDbCommand command, Type classType, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(command);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectCreator, afterAssigment, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Runs a query string on a connection the caller supplies. Before any database work it
            /// checks query, classType and connection in that order. A null classType or connection
            /// fails with an ArgumentNullException that names the parameter.
            /// </summary>
            public static object GetObject(string query, Type classType, IDbConnection connection)
            {
                // An empty string is refused just like null, so the query must have at least one
                // character before it reaches Core.ExecuteDataReader.
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (classType == null) throw new ArgumentNullException("classType");
                if (connection == null) throw new ArgumentNullException("connection");

                // The caller's connection is used as it is: this method neither opens nor closes
                // it, and ownership stays with the caller.
                IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Attribute mapping plus fixed values. Core.ModifyDynamicalBindings receives
            /// classType, the attribute mapping and dynamicalValues, and its result replaces the
            /// plain mapping as the last argument of Core.CreateObjectsByDataReader.
            /// </summary>
            public static object GetObject(string query, Type classType, NameValuePair[] dynamicalValues,
                IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (classType == null) throw new ArgumentNullException("classType");
                if (connection == null) throw new ArgumentNullException("connection");

                // The query runs in its own statement before the mapping is built, so a failing
                // query throws before ModifyDynamicalBindings is ever called.
                IDataReader dataReader = Core.ExecuteDataReader(query, connection);

                // Arguments nest from the inside out. GetMappingByAttributes runs first, then
                // ModifyDynamicalBindings adjusts its result, and only then does
                // CreateObjectsByDataReader start building objects from the reader.
                List<object> result = Core.CreateObjectsByDataReader(
                    dataReader, classType,
                    Core.ModifyDynamicalBindings(classType, Core.GetMappingByAttributes(classType), dynamicalValues));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Reads through a named property set instead of the attribute mapping. Here the query
            /// and the set name are the arguments checked before the query runs.
            /// </summary>
            public static object GetObject(string query, Type classType, string propertiesSetName,
                IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                // A null or empty set name is refused before Core.ExecuteDataReader is called, so
                // an invalid name never causes any database work.
                if (propertiesSetName == null || propertiesSetName.Length == 0) throw new ArgumentException("Argument 'propertiesSetName' has wrong value!");
                
                IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                // Core.GetMappingBySet picks the mapping by both classType and propertiesSetName.
                // The same type can therefore be read with different mappings by passing different
                // set names.
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, Core.GetMappingBySet(classType, propertiesSetName));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Named property set plus fixed values. The set mapping is built first, then it passes
            /// through the three-argument ModifyDynamicalBindings together with dynamicalValues.
            /// </summary>
            public static object GetObject(string query, Type classType, string propertiesSetName, 
                NameValuePair[] dynamicalValues, IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (propertiesSetName == null || propertiesSetName.Length == 0) throw new ArgumentException("Argument 'propertiesSetName' has wrong value!");
                
                IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, 
                    Core.ModifyDynamicalBindings(classType, Core.GetMappingBySet(classType, propertiesSetName), dynamicalValues));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Attribute mapping with an afterAssigment delegate, which Core receives just before
            /// the mapping. The query text is the argument checked here.
            /// </summary>
            public static object GetObject(string query, Type classType, AfterAssigment afterAssigment,
                IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, afterAssigment, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Attribute mapping with a custom creator, run on the caller's connection. Like every
            /// GetObject overload, it reduces the list to its first element or null.
            /// </summary>
            public static object GetObject(string query, Type classType, CustomObjectCreator customObjectCreator,
                IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectCreator, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Initializer variant on the caller's connection. Apart from the delegate type handed
            /// to Core, its flow matches the creator variant above.
            /// </summary>
            public static object GetObject(string query, Type classType, CustomObjectInitializer customObjectInitializer,
                IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectInitializer, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Creator and afterAssigment together on the caller's connection. The arguments reach
            /// Core in the same order as in the command overload that takes the same two delegates.
            /// </summary>
            public static object GetObject(string query, Type classType, CustomObjectCreator customObjectCreator,
                AfterAssigment afterAssigment, IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                List<object> result = Core.CreateObjectsByDataReader(
                    dataReader, classType, customObjectCreator, afterAssigment, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Transaction counterpart of the plain connection overload. Core.ExecuteDataReader
            /// receives the transaction instead of a connection, and classType and transaction are
            /// both null-checked before it is called.
            /// </summary>
            public static object GetObject(string query, Type classType, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (classType == null) throw new ArgumentNullException("classType");
                if (transaction == null) throw new ArgumentNullException("transaction");

                // The transaction is passed on as it is. This method never commits or rolls it
                // back, so that decision stays with the caller.
                IDataReader dataReader = Core.ExecuteDataReader(query, transaction);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Transaction variant with fixed values. The checks run in the order query, classType,
            /// transaction, so when several arguments are bad, the first one that fails decides
            /// which exception is thrown.
            /// </summary>
            public static object GetObject(string query, Type classType, NameValuePair[] dynamicalValues, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (classType == null) throw new ArgumentNullException("classType");
                if (transaction == null) throw new ArgumentNullException("transaction");

                // The reader is obtained before the mapping chain on the next statement is
                // evaluated, just as in the connection form.
                IDataReader dataReader = Core.ExecuteDataReader(query, transaction);

                List<object> result = Core.CreateObjectsByDataReader(
                    dataReader, classType,
                    Core.ModifyDynamicalBindings(classType, Core.GetMappingByAttributes(classType), dynamicalValues));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Transaction variant that reads through a named property set. The query and the set
            /// name are the values checked before the query runs.
            /// </summary>
            public static object GetObject(string query, Type classType, string propertiesSetName,
                IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (propertiesSetName == null || propertiesSetName.Length == 0) throw new ArgumentException("Argument 'propertiesSetName' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, transaction);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, Core.GetMappingBySet(classType, propertiesSetName));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Named set plus fixed values inside a transaction. The calls nest as GetMappingBySet,
            /// then ModifyDynamicalBindings, then CreateObjectsByDataReader.
            /// </summary>
            public static object GetObject(string query, Type classType, string propertiesSetName,
                NameValuePair[] dynamicalValues, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (propertiesSetName == null || propertiesSetName.Length == 0) throw new ArgumentException("Argument 'propertiesSetName' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, transaction);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, Core.ModifyDynamicalBindings(
                    classType, Core.GetMappingBySet(classType, propertiesSetName), dynamicalValues));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Transaction variant with an afterAssigment delegate and the attribute mapping,
            /// keeping the argument order of the connection form.
            /// </summary>
            public static object GetObject(string query, Type classType, AfterAssigment afterAssigment, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, transaction);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, afterAssigment, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Transaction variant with a custom creator. The attribute mapping is built from
            /// classType as in the other transaction overloads.
            /// </summary>
            public static object GetObject(string query, Type classType, CustomObjectCreator customObjectCreator, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, transaction);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectCreator, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Transaction variant with a custom initializer. It differs from the creator variant
            /// only in the delegate type passed to Core.
            /// </summary>
            public static object GetObject(string query, Type classType, CustomObjectInitializer customObjectInitializer, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, transaction);
                List<object> result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectInitializer, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }

            /// <summary>
            /// Transaction variant with both creator and afterAssigment. Like the other GetObject
            /// methods, it returns null when the list comes back null or empty.
            /// </summary>
            public static object GetObject(string query, Type classType, CustomObjectCreator customObjectCreator,
                AfterAssigment afterAssigment, IDbTransaction transaction)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                IDataReader dataReader = Core.ExecuteDataReader(query, transaction);
                List<object> result = Core.CreateObjectsByDataReader(
                    dataReader, classType, customObjectCreator, afterAssigment, Core.GetMappingByAttributes(classType));

                if (result == null || result.Count == 0) return null;

                return result[0];
            }
            #endregion

            #region Objects

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType)
            {
                // The query is checked before a connection is created, so an empty query never
                // causes a new database connection to be opened.
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                // Declared outside the using block so that the list built inside can be returned
                // after the connection has been disposed.
                List<object> result = null;

                // Unlike the overloads that take a connection, this method owns its connection:
                // DataProvider supplies a new one, and the using block disposes it even if
                // executing or reading throws.
                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    // The connection is new from DataProvider and must be opened here. The
                    // overloads that receive a connection leave this step to their caller.
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // The objects are built while the connection is still open. An ADO.NET data
                    // reader cannot be read once its connection is closed, so this call has to
                    // stay before Close.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, Core.GetMappingByAttributes(classType));
                    // The connection is closed explicitly before the using block disposes it.
                    // Disposing an ADO.NET connection also closes it, so this step only makes the
                    // order visible.
                    connection.Close();
                }

                // The list is returned as Core produced it. Unlike the GetObject methods, nothing
                // here converts an empty list to null, so callers handle an empty result
                // themselves.
                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="dynamicalValues">Mapa wartości które są wstrzykiwane do obiektu po stworzeniu.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, NameValuePair[] dynamicalValues)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                // Same new-connection sequence as the overload above: open, execute, build, close,
                // all inside one using block.
                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // Fixed values are applied to the attribute mapping before any object is
                    // created. The adjusted mapping is built once per call and passed to Core
                    // together with the whole reader.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, Core.ModifyDynamicalBindings(classType, 
                        Core.GetMappingByAttributes(classType), dynamicalValues));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="propertiesSetName">Nazwa set-a właściwości klasy wypełnianej.</param>
            /// <param name="dynamicalValues">Mapa wartości które są wstrzykiwane do obiektu po stworzeniu.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, string propertiesSetName, NameValuePair[] dynamicalValues)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                // Opens its own connection like the other overloads without a connection
                // parameter. The set name goes straight on to GetMappingBySet.
                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // The mapping comes from the named set, and ModifyDynamicalBindings then
                    // applies dynamicalValues to it while the owned connection is still open.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, Core.ModifyDynamicalBindings(classType,
                        Core.GetMappingBySet(classType, propertiesSetName), dynamicalValues));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="sourceObject">Obiekt, którego instancje będą przechowywane w liście.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, object sourceObject)
            {
                // sourceObject is checked before anything else because the next line calls GetType
                // on it, which would throw a NullReferenceException for null.
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                // The element type is the runtime type of sourceObject, so passing an instance of
                // a derived class gives the derived type, not the type the variable was declared
                // with.
                Type classType = sourceObject.GetType();

                // The query check comes after the sourceObject check. A call with both a null
                // source and an empty query therefore reports the null source.
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // sourceObject is used twice: its runtime type picks the attribute mapping,
                    // and it is then passed with that mapping to the two-argument
                    // ModifyDynamicalBindings, which takes no type or value pairs.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, Core.ModifyDynamicalBindings(
                        Core.GetMappingByAttributes(classType), sourceObject));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="propertiesSetName">Nazwa set-a właściwości klasy wypełnianej.</param>
            /// <param name="sourceObject">Obiekt, z którego pobierane są wartości wstrzykiwane do obiektów.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, string propertiesSetName, object sourceObject)
            {
                // Here classType is given separately. Nothing in this method relates sourceObject
                // to classType; the source object is only passed to ModifyDynamicalBindings, yet a
                // null one is still refused first.
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // GetMappingBySet builds the named-set mapping for classType, and the
                    // source-object form of ModifyDynamicalBindings adjusts it before the reader
                    // is handed to Core.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, Core.ModifyDynamicalBindings(
                        Core.GetMappingBySet(classType, propertiesSetName), sourceObject));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="afterAssigment">Zdarzenie synchronicznie wykonywane po przypisaniu wszystkich wartości.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, AfterAssigment afterAssigment)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    // Opens the DataProvider connection. Everything up to Close, including any
                    // work Core does with afterAssigment, runs inside the using block.
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // afterAssigment is passed ahead of the attribute mapping, using the same
                    // four-argument shape of CreateObjectsByDataReader that the creator and
                    // initializer overloads use with their own delegate types.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, afterAssigment, Core.GetMappingByAttributes(classType));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="customObjectInitializer">Delgat służący do wypełnienia obiektu: może przypisywać wartości za pomocą
            /// pętli foreach, atrybutów lub kombinacji pierwszego i drugiego. Nie przekazanie delegatu sprawia, iż obiekt jest wypełniany na podstawie
            /// atrybutów ORM.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, CustomObjectInitializer customObjectInitializer)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    // Same owned-connection sequence. The initializer delegate is the only thing
                    // that separates this overload from the plain attribute-mapping one.
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // customObjectInitializer is forwarded to Core unchanged, together with the
                    // attribute mapping of classType.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectInitializer, Core.GetMappingByAttributes(classType));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="customObjectCreator">Delegat służący do stworzenia obiektu. W przypadku nie przekazania obiekt zostanie stworzony jedynie 
            /// na podstawie Activator-a.</param>
            /// <param name="afterAssigment">Delegat wykonywany po zakończeniu wszystkich przypisań wartości. Nie zostanie ona wykonany, gdy
            /// obiekt zostanie stworzony bez przypisań - metoda zwróci wtedy null.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    // Owned-connection form of the creator-plus-afterAssigment overload. Both
                    // delegates reach Core in the order creator, then afterAssigment.
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // The five-argument CreateObjectsByDataReader is used here, with the attribute
                    // mapping last.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectCreator, afterAssigment, Core.GetMappingByAttributes(classType));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="propertiesSetName">Nazwa set-a właściwości klasy wypełnianej.</param>
            /// <param name="afterAssigment">Zdarzenie synchronicznie wykonywane po przypisaniu wszystkich wartości.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, string propertiesSetName, AfterAssigment afterAssigment)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    // Opens its own connection and reads through a named property set instead of
                    // the attribute mapping.
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // afterAssigment is combined with the named-set mapping; GetMappingBySet runs
                    // before CreateObjectsByDataReader begins.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, afterAssigment, Core.GetMappingBySet(classType, propertiesSetName));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="propertiesSetName">Nazwa set-a właściwości klasy wypełnianej.</param>
            /// <param name="customObjectCreator">Delegat służący do stworzenia obiektu. W przypadku nie przekazania obiekt zostanie stworzony jedynie 
            /// na podstawie Activator-a.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, string propertiesSetName, CustomObjectCreator customObjectCreator)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    // Named-set read with a custom creator over a connection opened here and
                    // closed before the using block ends.
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // customObjectCreator takes the delegate slot, and the named-set mapping
                    // replaces the attribute mapping used by the creator overloads above.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectCreator, Core.GetMappingBySet(classType, propertiesSetName));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="propertiesSetName">Nazwa set-a właściwości klasy wypełnianej.</param>
            /// <param name="customObjectInitializer">Delgat służący do wypełnienia obiektu: może przypisywać wartości za pomocą
            /// pętli foreach, atrybutów lub kombinacji pierwszego i drugiego. Nie przekazanie delegatu sprawia, iż obiekt jest wypełniany na podstawie
            /// atrybutów ORM.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, string propertiesSetName, CustomObjectInitializer customObjectInitializer)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    // Named-set read with a custom initializer over an owned connection.
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // The initializer and the named-set mapping are passed to Core together, in
                    // the same argument order as the creator variant above.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectInitializer, Core.GetMappingBySet(classType, propertiesSetName));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="propertiesSetName">Nazwa set-a właściwości klasy wypełnianej.</param>
            /// <param name="customObjectCreator">Delegat służący do stworzenia obiektu. W przypadku nie przekazania obiekt zostanie stworzony jedynie 
            /// na podstawie Activator-a.</param>
            /// <param name="afterAssigment">Delegat wykonywany po zakończeniu wszystkich przypisań wartości. Nie zostanie ona wykonany, gdy
            /// obiekt zostanie stworzony bez przypisań - metoda zwróci wtedy null.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, string propertiesSetName, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                List<object> result = null;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    // Named-set read with both a custom creator and afterAssigment, over an owned
                    // connection.
                    connection.Open();

                    IDataReader dataReader = Core.ExecuteDataReader(query, connection);
                    // Both delegates and the named-set mapping go to the five-argument
                    // CreateObjectsByDataReader, which runs before the connection is closed.
                    result = Core.CreateObjectsByDataReader(dataReader, classType, customObjectCreator, afterAssigment, Core.GetMappingBySet(classType, propertiesSetName));
                    connection.Close();
                }

                return result;
            }

            /// <summary>
            /// Command-based list overloads return Core's list directly. They neither open nor
            /// close a connection, so the command's connection and transaction are whatever the
            /// caller set up.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType,
                NameValuePair[] dynamicalValues)
            {
                // A null command short-circuits the || before CommandText is read. Command and
                // text problems both end in the same ArgumentException.
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                // C# evaluates arguments from left to right, so ExecuteDataReader(command) runs
                // before GetMappingByAttributes and ModifyDynamicalBindings are called.
                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, Core.ModifyDynamicalBindings(
                    classType, Core.GetMappingByAttributes(classType), dynamicalValues));
            }

            /// <summary>
            /// Source-object variant over a command. classType is given explicitly, and
            /// sourceObject only feeds the two-argument ModifyDynamicalBindings.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, object sourceObject)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, Core.ModifyDynamicalBindings(
                    Core.GetMappingByAttributes(classType), sourceObject));
            }

            /// <summary>
            /// Named set plus fixed values over a command. The set mapping is built, then adjusted
            /// with dynamicalValues, then used for the reader.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, string propertiesSetName,
                NameValuePair[] dynamicalValues)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, Core.ModifyDynamicalBindings(
                    classType, Core.GetMappingBySet(classType, propertiesSetName), dynamicalValues));
            }

            /// <summary>
            /// Named set plus source object over a command. The set mapping is passed with
            /// sourceObject to the two-argument ModifyDynamicalBindings.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, string propertiesSetName,
                object sourceObject)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, Core.ModifyDynamicalBindings(
                    Core.GetMappingBySet(classType, propertiesSetName), sourceObject));
            }

            /// <summary>
            /// Plainest command form: the attribute mapping of classType, no delegates and no extra
            /// values.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, Core.GetMappingByAttributes(classType));
            }

            /// <summary>
            /// Command form with afterAssigment placed ahead of the attribute mapping.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, AfterAssigment afterAssigment)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, afterAssigment, Core.GetMappingByAttributes(classType));
            }

            /// <summary>
            /// Command form with a custom initializer and the attribute mapping.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, CustomObjectInitializer customObjectInitializer)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, customObjectInitializer, Core.GetMappingByAttributes(classType));
            }

            /// <summary>
            /// Command form with both creator and afterAssigment. It mirrors the owned-connection
            /// overload, except that no connection is opened here.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, CustomObjectCreator customObjectCreator,
                AfterAssigment afterAssigment)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, customObjectCreator, afterAssigment,
                    Core.GetMappingByAttributes(classType));
            }

            /// <summary>
            /// Command form with afterAssigment and a named-set mapping.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, string propertiesSetName, AfterAssigment afterAssigment)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, afterAssigment, Core.GetMappingBySet(classType, 
                    propertiesSetName));
            }

            /// <summary>
            /// Command form with a custom creator and a named-set mapping.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, string propertiesSetName,
                CustomObjectCreator customObjectCreator)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, customObjectCreator, Core.GetMappingBySet(
                    classType, propertiesSetName));
            }

            /// <summary>
            /// Command form with a custom initializer and a named-set mapping.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, string propertiesSetName,
                CustomObjectInitializer customObjectInitializer)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, customObjectInitializer, Core.GetMappingBySet(
                    classType, propertiesSetName));
            }

            /// <summary>
            /// Command form with both delegates and a named-set mapping, passed to the
            /// five-argument CreateObjectsByDataReader.
            /// </summary>
            public static List<object> GetObjects(IDbCommand command, Type classType, string propertiesSetName,
                CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment)
            {
                if (command == null || command.CommandText.Length == 0) throw new ArgumentException("Argument 'command' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, customObjectCreator, afterAssigment,
                    Core.GetMappingBySet(classType, propertiesSetName));
            }

            /// <summary>
            /// Connection-based list overloads run on the caller's connection and return Core's
            /// list directly. The connection is neither opened nor closed here.
            /// </summary>
            public static List<object> GetObjects(string query, Type classType, NameValuePair[] dynamicalValues,
                IDbConnection connection)
            {
                // The query is the value checked here before Core.ExecuteDataReader runs on the
                // supplied connection.
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, Core.ModifyDynamicalBindings(
                    classType, Core.GetMappingByAttributes(classType), dynamicalValues));
            }

            /// <summary>
            /// Named set plus fixed values on the caller's connection, nested as GetMappingBySet,
            /// then ModifyDynamicalBindings, then CreateObjectsByDataReader.
            /// </summary>
            public static List<object> GetObjects(string query, Type classType, string propertiesSetName, NameValuePair[] dynamicalValues,
                IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, Core.ModifyDynamicalBindings(
                    classType, Core.GetMappingBySet(classType, propertiesSetName), dynamicalValues));
            }

            /// <summary>
            /// Connection form of the source-object overload. The element type again comes from
            /// sourceObject.GetType(), which is why sourceObject is checked before the query.
            /// </summary>
            public static List<object> GetObjects(string query, object sourceObject, IDbConnection connection)
            {
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");

                Type classType = sourceObject.GetType();

                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, Core.ModifyDynamicalBindings(
                    Core.GetMappingByAttributes(classType), sourceObject));
            }

            /// <summary>
            /// Explicit classType with a named set and a source object on the caller's connection.
            /// sourceObject is checked before the query, as in the owned-connection form.
            /// </summary>
            public static List<object> GetObjects(string query, Type classType, string propertiesSetName, object sourceObject,
                IDbConnection connection)
            {
                if (sourceObject == null) throw new ArgumentNullException("sourceObject");
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, Core.ModifyDynamicalBindings(
                    Core.GetMappingBySet(classType, propertiesSetName), sourceObject));
            }

            /// <summary>
            /// Plain connection variant. The query and the connection are both checked before
            /// ExecuteDataReader is called.
            /// </summary>
            public static List<object> GetObjects(string query, Type classType, IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (connection == null) throw new ArgumentNullException("connection");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, Core.GetMappingByAttributes(
                    classType));
            }

            /// <summary>
            /// Connection variant with afterAssigment. The query and the connection are checked
            /// first, as in the plain connection variant.
            /// </summary>
            public static List<object> GetObjects(string query, Type classType, AfterAssigment afterAssigment, IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (connection == null) throw new ArgumentNullException("connection");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, afterAssigment, Core.GetMappingByAttributes(classType));
            }

            /// <summary>
            /// Connection variant with a custom initializer and the attribute mapping. It checks
            /// the same two arguments as the overloads next to it.
            /// </summary>
            public static List<object> GetObjects(string query, Type classType, CustomObjectInitializer customObjectInitializer, IDbConnection connection)
            {
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (connection == null) throw new ArgumentNullException("connection");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, customObjectInitializer, Core.GetMappingByAttributes(classType));
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="customObjectCreator">Delegat służący do stworzenia obiektu. W przypadku nie przekazania obiekt zostanie stworzony jedynie 
            /// na podstawie Activator-a.</param>
            /// <param name="afterAssigment">Delegat wykonywany po zakończeniu wszystkich przypisań wartości. Nie zostanie ona wykonany, gdy
            /// obiekt zostanie stworzony bez przypisań - metoda zwróci wtedy null.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment,
                IDbConnection connection)
            {
                // Checks the query, then the connection, before running on the caller's
                // connection. Core receives creator, afterAssigment and the attribute mapping in
                // that order.
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (connection == null) throw new ArgumentNullException("connection");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, customObjectCreator, afterAssigment, Core.GetMappingByAttributes(classType));
            }

            /// <summary>
            /// Tworzy pusty listę i wypełnia ją wartościami zwróconymi przez zapytanie.
            /// </summary>
            /// <param name="classType">Typ klasy elementów listy.</param>
            /// <param name="query">zapytanie do bazy danych.</param>
            /// <param name="propertiesSetName">Nazwa set-a właściwości klasy wypełnianej.</param>
            /// <param name="afterAssigment">Zdarzenie synchronicznie wykonywane po przypisaniu wszystkich wartości.</param>
            /// <returns>Wypełnioną liste</returns>
            public static List<object> GetObjects(string query, Type classType, string propertiesSetName, AfterAssigment afterAssigment,
                IDbConnection connection)
            {
                // Named-set read with afterAssigment on the caller's connection, after the query
                // and connection checks.
                if (query == null || query.Length == 0) throw new ArgumentException("Argument 'query' has wrong value!");
                if (connection == null) throw new ArgumentNullException("connection");

                return Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, afterAssigment, Core.GetMappingBySet(classType, propertiesSetName));
            }

            #endregion
        }
    }
}
