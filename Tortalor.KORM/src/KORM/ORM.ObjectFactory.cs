/*
 * Loads a single object of a given type from a query result. Each GetObject overload gets a data
 * reader, either for a query string on a connection it opens itself or for a command built by the
 * caller. It then passes the reader to Core.CreateObjectsByDataReader along with a mapping and any
 * callbacks. The mapping comes from the type's attributes or a named property set, and can be
 * adjusted by Core.ModifyDynamicalBindings using NameValuePair values. The reader becomes a list
 * of objects, and only the first element is returned; a null or empty list yields null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Tortalor.KORM
{
    public static partial class ORM
    {
        public static partial class ObjectFactory
        {
            /// <summary>
            /// The query-string overloads open a new connection inside a using block and build the
            /// object list before leaving it, because the reader can only be read while its
            /// connection is open. The connection is closed explicitly and then disposed.
            /// </summary>
            public static object GetObject(String query, Type classType)
            {
                // A null or empty query is rejected. classType is passed on without a check.
                if (query == null || query.Length == 0)
                {
                    throw new ArgumentException("Argument 'query' has wrong value!");
                }

                List<object> objectList;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    // CreateObjectsByDataReader consumes the reader from ExecuteDataReader here,
                    // using the mapping taken from classType's attributes.
                    objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, Core.GetMappingByAttributes(classType));

                    connection.Close();
                }

                // A null list and an empty list both give null. When several rows come back, only
                // the first object is returned and the rest are discarded.
                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(String query, Type classType, NameValuePair[] dynamicalValues)
            {
                if (query == null || query.Length == 0)
                {
                    throw new ArgumentException("Argument 'query' has wrong value!");
                }

                List<object> objectList;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    // ModifyDynamicalBindings receives the attribute mapping and dynamicalValues,
                    // and its result is the mapping actually used to fill the objects.
                    objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, Core.ModifyDynamicalBindings(classType, Core.GetMappingByAttributes(classType), dynamicalValues));

                    connection.Close();
                }

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(String query, Type classType, String propertiesSetName)
            {
                if (query == null || query.Length == 0)
                {
                    throw new ArgumentException("Argument 'query' has wrong value!");
                }

                // The set name is required here and rejected when null or empty, before any
                // connection is opened.
                if (propertiesSetName == null || propertiesSetName.Length == 0)
                {
                    throw new ArgumentException("Argument 'propertiesSetName' has wrong value!");
                }

                List<object> objectList;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    // The mapping comes from the named property set instead of the attributes.
                    objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, Core.GetMappingBySet(classType, propertiesSetName));

                    connection.Close();
                }

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(String query, Type classType, String propertiesSetName, NameValuePair[] dynamicalValues)
            {
                if (query == null || query.Length == 0)
                {
                    throw new ArgumentException("Argument 'query' has wrong value!");
                }

                if (propertiesSetName == null || propertiesSetName.Length == 0)
                {
                    throw new ArgumentException("Argument 'propertiesSetName' has wrong value!");
                }

                List<object> objectList;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    // The named-set mapping is passed through ModifyDynamicalBindings before the
                    // reader is mapped.
                    objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, Core.ModifyDynamicalBindings(classType, Core.GetMappingBySet(classType, propertiesSetName), dynamicalValues));

                    connection.Close();
                }

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(String query, Type classType, AfterAssigment afterAssigment)
            {
                if (query == null || query.Length == 0)
                {
                    throw new ArgumentException("Argument 'query' has wrong value!");
                }

                List<object> objectList;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    // The AfterAssigment callback goes to CreateObjectsByDataReader together with
                    // the attribute mapping. When it runs is decided there.
                    objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, afterAssigment, Core.GetMappingByAttributes(classType));

                    connection.Close();
                }

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(String query, Type classType, CustomObjectCreator customObjectCreator)
            {
                if (query == null || query.Length == 0)
                {
                    throw new ArgumentException("Argument 'query' has wrong value!");
                }

                List<object> objectList;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    // The CustomObjectCreator is handed to CreateObjectsByDataReader, which uses
                    // it in place of its default way of creating objects.
                    objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, customObjectCreator, Core.GetMappingByAttributes(classType));

                    connection.Close();
                }

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(String query, Type classType, CustomObjectInitializer customObjectInitializer)
            {
                if (query == null || query.Length == 0)
                {
                    throw new ArgumentException("Argument 'query' has wrong value!");
                }

                List<object> objectList;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    // The CustomObjectInitializer is passed through in the same way, with the
                    // attribute mapping.
                    objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, customObjectInitializer, Core.GetMappingByAttributes(classType));

                    connection.Close();
                }

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(String query, Type classType, CustomObjectCreator customObjectCreator, AfterAssigment afterAssigment)
            {
                if (query == null || query.Length == 0)
                {
                    throw new ArgumentException("Argument 'query' has wrong value!");
                }

                List<object> objectList;

                using (IDbConnection connection = DataProvider.GetNewDbConnection())
                {
                    connection.Open();

                    // Both a creator and an after-assignment callback are passed in one call.
                    objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(query, connection), classType, customObjectCreator, afterAssigment, Core.GetMappingByAttributes(classType));

                    connection.Close();
                }

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            /// <summary>
            /// The command overloads open no connection here. ExecuteDataReader(command) runs the
            /// command as given, and nothing here closes or disposes its connection, so its
            /// lifetime stays with the caller.
            /// </summary>
            public static object GetObject(IDbCommand command, Type classType)
            {
                // Because || short-circuits, command is checked for null before CommandText is
                // read. An empty CommandText is rejected.
                if (command == null || command.CommandText.Length == 0)
                {
                    throw new ArgumentException("Argument 'command' has wrong value!");
                }

                List<object> objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, Core.GetMappingByAttributes(classType));

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(IDbCommand command, Type classType, NameValuePair[] dynamicalValues)
            {
                if (command == null || command.CommandText.Length == 0)
                {
                    throw new ArgumentException("Argument 'command' has wrong value!");
                }

                // Same as the query-string overload with dynamic values, but the caller's command
                // supplies the reader.
                List<object> objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, Core.ModifyDynamicalBindings(classType, Core.GetMappingByAttributes(classType), dynamicalValues));

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(IDbCommand command, Type classType, String propertiesSetName)
            {
                if (command == null || command.CommandText.Length == 0)
                {
                    throw new ArgumentException("Argument 'command' has wrong value!");
                }

                // As with the query-string form, the set name must be non-empty before the command
                // is executed.
                if (propertiesSetName == null || propertiesSetName.Length == 0)
                {
                    throw new ArgumentException("Argument 'propertiesSetName' has wrong value!");
                }

                List<object> objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, Core.GetMappingBySet(classType, propertiesSetName));

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(IDbCommand command, Type classType, String propertiesSetName, NameValuePair[] dynamicalValues)
            {
                if (command == null || command.CommandText.Length == 0)
                {
                    throw new ArgumentException("Argument 'command' has wrong value!");
                }

                if (propertiesSetName == null || propertiesSetName.Length == 0)
                {
                    throw new ArgumentException("Argument 'propertiesSetName' has wrong value!");
                }

                // The named-set mapping is adjusted by dynamicalValues and then applied to the
                // command's reader.
                List<object> objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, Core.ModifyDynamicalBindings(classType, Core.GetMappingBySet(classType, propertiesSetName), dynamicalValues));

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }

            public static object GetObject(IDbCommand command, Type classType, AfterAssigment afterAssigment)
            {
                if (command == null || command.CommandText.Length == 0)
                {
                    throw new ArgumentException("Argument 'command' has wrong value!");
                }

                // The AfterAssigment callback is used with the attribute mapping on the caller's
                // command.
                List<object> objectList = Core.CreateObjectsByDataReader(Core.ExecuteDataReader(command), classType, afterAssigment, Core.GetMappingByAttributes(classType));

                if (objectList == null || objectList.Count == 0)
                {
                    return null;
                }

                return objectList[0];
            }
        }
    }
}
