namespace Tortalor.KORM
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    public static partial class ORM
    {
        /// <summary>
        /// Это партиал-класс, в котором указаны функции для получения табличных данных из базы данных.
        /// </summary>
        public static partial class DataQueries
        {
            /// <summary>
            /// Это партиал-класс, в котором указаны функции для получения табличных обектных данных из базы данных.
            /// </summary>
            public static partial class Tabled
            {
                #region Select-ExcautableObject
                #region Select-ExcautableObject-OnlyParameterMapedByClassAttributes
                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                public static List<Object> Select(Object sourceObject)
                {
                    // The table name is taken from the object through GetDefaultTableName. The
                    // null check on sourceObject runs later, in the four-argument overload, after
                    // GetDefaultTableName has already received the object. The WHERE and ORDER BY
                    // arguments are passed on as empty strings.
                    return ORM.
                        DataQueries.Tabled.Select(ORM.
                            Core.GetDefaultTableName(sourceObject), sourceObject, "", "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                public static List<Object> Select(string tableName, Object sourceObject)
                {
                    // Overload resolution goes by static type. An argument declared as Type
                    // selects Select(string, Type) instead of this method; an argument declared as
                    // Object comes here.
                    return ORM.
                        DataQueries.Tabled.Select(tableName, sourceObject, "", "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                public static List<Object> Select(string tableName, Object sourceObject, String whereExpression)
                {
                    // ORDER BY is passed on as an empty string; all checks happen in the
                    // four-argument overload.
                    return ORM.
                        DataQueries.Tabled.Select(tableName, sourceObject, whereExpression, "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static List<Object> Select(string tableName, Object sourceObject, String whereExpression, string orderbyExpression)
                {
                    // This overload builds the query from the values of a live object.
                    // sourceObject is checked first because its type is read right after.
                    // tableName must be neither null nor empty.
                    if (sourceObject ==
                        null)
                        throw new ArgumentNullException("sourceObject");
                    // GetType on null would throw NullReferenceException, so this line must stay
                    // after the null check.
                    Type sourceObjectType = sourceObject.
                        GetType();
                    // The null test must come before the Length test. Otherwise a null name would
                    // raise NullReferenceException instead of ArgumentException.
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    List<Object> objectsList = null;
                    // A new default connection is opened for this call only. The using block
                    // disposes it even when building the query or materializing the rows throws.
                    // Exceptions are not caught here and reach the caller.
                    using (IDbConnection dbConnection = ORM.
                        DataProvider.GetNewDbConnection())
                    {
                        dbConnection.
                            Open();
                        // The order of steps matters. The attribute mapping is first adjusted with
                        // the object's current values by ModifyDynamicalBindings, and the adjusted
                        // mapping is used to build the SELECT. The rows are then turned into
                        // objects using a second, unadjusted mapping of the same type. The reader
                        // is read completely inside this block, before the connection is closed
                        // below.
                        objectsList = ORM.
                            Core.CreateObjectsByDataReader(ORM.
                                Core.ExecuteDataReader(ORM.
                                    Core.GetSelectQuery(ORM.
                                        Core.ModifyDynamicalBindings(ORM.
                                            Core.GetMappingByAttributes(sourceObjectType), sourceObject), tableName, whereExpression, orderbyExpression), dbConnection), sourceObjectType, ORM.
                            Core.GetMappingByAttributes(sourceObjectType));
                        // This close runs on success. On failure, disposal by the using block
                        // releases the connection.
                        dbConnection.
                            Close();
                    }
                    return objectsList;
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="transaction">Транзакция, которая будет использована для этой команды.</param>
                public static List<Object> Select(string tableName, Object sourceObject, String whereExpression, string orderbyExpression, IDbTransaction transaction)
                {
                    // This is the transaction variant. No connection is opened or closed here, and
                    // the transaction argument itself is not null-checked in this method.
                    if (sourceObject ==
                        null)
                        throw new ArgumentNullException("sourceObject");
                    Type sourceObjectType = sourceObject.
                        GetType();
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    // The same steps as the default-connection overload, except that the reader
                    // runs inside the caller's transaction. The connection's state belongs to
                    // whoever owns the transaction.
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.ModifyDynamicalBindings(ORM.
                                        Core.GetMappingByAttributes(sourceObjectType), sourceObject), tableName, whereExpression, orderbyExpression), transaction), sourceObjectType, ORM.
                        Core.GetMappingByAttributes(sourceObjectType));
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="connection">Соедениение к базе данных.</param>
                public static List<Object> Select(string tableName, Object sourceObject, String whereExpression, string orderbyExpression, IDbConnection connection)
                {
                    // The caller's connection is used as given. It is not null-checked, opened or
                    // closed in this method.
                    if (sourceObject ==
                        null)
                        throw new ArgumentNullException("sourceObject");
                    Type sourceObjectType = sourceObject.
                        GetType();
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    // Same order of steps as above. Mapping adjusted by the object, SELECT built,
                    // reader run on the caller's connection, then objects created from an
                    // unadjusted mapping.
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.ModifyDynamicalBindings(ORM.
                                        Core.GetMappingByAttributes(sourceObjectType), sourceObject), tableName, whereExpression, orderbyExpression), connection), sourceObjectType, ORM.
                        Core.GetMappingByAttributes(sourceObjectType));
                }
                #endregion

                #region Select-ExcautableObject-WithParameters
                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                public static List<Object> Select(Type classType, NameValuePair[] dynamicalValues)
                {
                    // The table name comes from the class type. The empty WHERE and ORDER BY
                    // strings and the null checks are handled by the five-argument overload.
                    return ORM.
                        DataQueries.Tabled.Select(ORM.
                            Core.GetDefaultTableName(classType), classType, dynamicalValues, "", "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                public static List<Object> Select(string tableName, Type classType, NameValuePair[] dynamicalValues)
                {
                    // Forwards with empty WHERE and ORDER BY; dynamicalValues and tableName are
                    // checked further down the chain.
                    return ORM.
                        DataQueries.Tabled.Select(tableName, classType, dynamicalValues, "", "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                public static List<Object> Select(string tableName, Type classType, NameValuePair[] dynamicalValues, string whereExpression)
                {
                    // Forwards with an empty ORDER BY.
                    return ORM.
                        DataQueries.Tabled.Select(tableName, classType, dynamicalValues, whereExpression, "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static List<Object> Select(string tableName, Type classType, NameValuePair[] dynamicalValues, string whereExpression, string orderbyExpression)
                {
                    // dynamicalValues is checked first, then tableName. classType is passed on
                    // without a check of its own.
                    if (dynamicalValues ==
                        null)
                        throw new ArgumentNullException("dynamicalValues");
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    List<Object> objectsList = null;
                    // A new default connection lives only for this call. The using block disposes
                    // it when an exception escapes, and exceptions are not caught here.
                    using (IDbConnection dbConnection = ORM.
                        DataProvider.GetNewDbConnection())
                    {
                        dbConnection.
                            Open();
                        // In this form ModifyDynamicalBindings takes the type, the mapping and the
                        // name-value pairs. The SELECT is therefore shaped by the supplied values
                        // instead of by a live object. Objects are created with the unadjusted
                        // mapping, and the reader is read completely before the connection is
                        // closed.
                        objectsList = ORM.
                            Core.CreateObjectsByDataReader(ORM.
                                Core.ExecuteDataReader(ORM.
                                    Core.GetSelectQuery(ORM.
                                        Core.ModifyDynamicalBindings(classType, ORM.
                                            Core.GetMappingByAttributes(classType), dynamicalValues), tableName, whereExpression, orderbyExpression), dbConnection), classType, ORM.
                            Core.GetMappingByAttributes(classType));
                        dbConnection.
                            Close();
                    }
                    return objectsList;
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="trasaction">Транзакция, которая будет использована для этой команды.</param>
                public static List<Object> Select(string tableName, Type classType, NameValuePair[] dynamicalValues, string whereExpression, string orderbyExpression, IDbTransaction trasaction)
                {
                    // The parameter is spelled trasaction and is passed through as is. No
                    // connection is opened or closed here, and the transaction is not
                    // null-checked.
                    if (dynamicalValues ==
                        null)
                        throw new ArgumentNullException("dynamicalValues");
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.ModifyDynamicalBindings(classType, ORM.
                                        Core.GetMappingByAttributes(classType), dynamicalValues), tableName, whereExpression, orderbyExpression), trasaction), classType, ORM.
                        Core.GetMappingByAttributes(classType));
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="connection">Соедениение к базе данных.</param>
                public static List<Object> Select(string tableName, Type classType, NameValuePair[] dynamicalValues, string whereExpression, string orderbyExpression, IDbConnection connection)
                {
                    // The caller's connection is used without a null check and is not opened or
                    // closed here.
                    if (dynamicalValues ==
                        null)
                        throw new ArgumentNullException("dynamicalValues");
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.ModifyDynamicalBindings(classType, ORM.
                                        Core.GetMappingByAttributes(classType), dynamicalValues), tableName, whereExpression, orderbyExpression), connection), classType, ORM.
                        Core.GetMappingByAttributes(classType));
                }
                #endregion
                #endregion

                #region Select-ClassType
                #region Select-ClassType-WithoutParameters
                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                public static List<Object> Select(Type classType)
                {
                    // WHERE and ORDER BY are both passed as empty strings. The table name is
                    // resolved from the class in the three-argument overload.
                    return ORM.
                        DataQueries.Tabled.Select(classType, "", "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                public static List<Object> Select(string tableName, Type classType)
                {
                    // Forwards with an explicit table name and empty WHERE and ORDER BY. Those
                    // checks happen in the four-argument overload.
                    return ORM.
                        DataQueries.Tabled.Select(tableName, classType, "", "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                public static List<Object> Select(Type classType, String whereExpression)
                {
                    // Forwards with an empty ORDER BY; the table name comes from the class.
                    return ORM.
                        DataQueries.Tabled.Select(classType, whereExpression, "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                public static List<Object> Select(string tableName, Type classType, String whereExpression)
                {
                    // Forwards with an explicit table name and an empty ORDER BY.
                    return ORM.
                        DataQueries.Tabled.Select(tableName, classType, whereExpression, "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static List<Object> Select(Type classType, String whereExpression, string orderbyExpression)
                {
                    // A null default name means the class carries no ClassMap attribute, and it is
                    // reported as an ArgumentException. Only null is rejected here; an empty name
                    // is not.
                    String tableName = ORM.
                        Core.GetDefaultTableName(classType);
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    List<Object> objectsList = null;
                    using (IDbConnection dbConnection = ORM.
                        DataProvider.GetNewDbConnection())
                    {
                        dbConnection.
                            Open();
                        // No dynamical values are involved in this path. The SELECT is built
                        // straight from the plain attribute mapping, and objects are created with
                        // the same kind of mapping.
                        objectsList = ORM.
                            Core.CreateObjectsByDataReader(ORM.
                                Core.ExecuteDataReader(ORM.
                                    Core.GetSelectQuery(ORM.
                                        Core.GetMappingByAttributes(classType), tableName, whereExpression, orderbyExpression), dbConnection), classType, ORM.
                            Core.GetMappingByAttributes(classType));
                        dbConnection.
                            Close();
                    }
                    return objectsList;
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static List<Object> Select(string tableName, Type classType, String whereExpression, string orderbyExpression)
                {
                    // An explicit table name must be neither null nor empty. The null test must
                    // stay ahead of the Length test.
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    List<Object> objectsList = null;
                    using (IDbConnection dbConnection = ORM.
                        DataProvider.GetNewDbConnection())
                    {
                        dbConnection.
                            Open();
                        objectsList = ORM.
                            Core.CreateObjectsByDataReader(ORM.
                                Core.ExecuteDataReader(ORM.
                                    Core.GetSelectQuery(ORM.
                                        Core.GetMappingByAttributes(classType), tableName, whereExpression, orderbyExpression), dbConnection), classType, ORM.
                            Core.GetMappingByAttributes(classType));
                        dbConnection.
                            Close();
                    }
                    return objectsList;
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="connection">Соедениение к базе данных.</param>
                public static List<Object> Select(Type classType, String whereExpression, string orderbyExpression, IDbConnection connection)
                {
                    // The connection is checked before the table name is looked up, so a null
                    // connection is reported even for a class without ClassMap.
                    if (connection ==
                        null)
                        throw new ArgumentNullException("connection");
                    String tableName = ORM.
                        Core.GetDefaultTableName(classType);
                    // Only a null default name is rejected here, with the same message as the
                    // default-connection overload.
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.GetMappingByAttributes(classType), tableName, whereExpression, orderbyExpression), connection), classType, ORM.
                        Core.GetMappingByAttributes(classType));
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="connection">Соедениение к базе данных.</param>
                public static List<Object> Select(string tableName, Type classType, String whereExpression, string orderbyExpression, IDbConnection connection)
                {
                    // The checks run in the order tableName then connection. The connection is
                    // used as given and is not opened or closed here.
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    if (connection ==
                        null)
                        throw new ArgumentNullException("connection");
                    return ORM.

                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.GetMappingByAttributes(classType), tableName, whereExpression, orderbyExpression), connection), classType, ORM.
                        Core.GetMappingByAttributes(classType));
                }
                #endregion
                #endregion

                #region Select-Indexed
                #region Select-Indexed-ExcautableObject
                #region Select-Indexed-ExcautableObject-OnlyParameterMapedByClassAttributes
                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(Object sourceObject, String dictionaryColumnName)
                {
                    // The indexed variants run the same query as Select. They return a dictionary
                    // keyed by the value of column dictionaryColumnName instead of a list.
                    // dictionaryColumnName is passed through without a check in any of these
                    // overloads.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(ORM.
                            Core.GetDefaultTableName(sourceObject), sourceObject, "", "", dictionaryColumnName);
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Object sourceObject, String dictionaryColumnName)
                {
                    // Forwards with empty WHERE and ORDER BY; argument checks happen in the
                    // five-argument overload.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(tableName, sourceObject, "", "", dictionaryColumnName);
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Object sourceObject, String whereExpression, String dictionaryColumnName)
                {
                    // Forwards with an empty ORDER BY.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(tableName, sourceObject, whereExpression, "", dictionaryColumnName);
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Object sourceObject, String whereExpression, string orderbyExpression, String dictionaryColumnName)
                {
                    // sourceObject is checked before its type is read, and tableName is checked
                    // for null before its length.
                    if (sourceObject ==
                        null)
                        throw new ArgumentNullException("sourceObject");
                    Type sourceObjectType = sourceObject.
                        GetType();
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    Dictionary<Object, Object> objects = null;
                    // The default connection is scoped to this call and disposed by the using
                    // block on any exit. Exceptions propagate to the caller.
                    using (IDbConnection dbConnection = ORM.
                        DataProvider.GetNewDbConnection())
                    {
                        dbConnection.
                            Open();
                        // The steps are the same as in Select: mapping adjusted by the object,
                        // SELECT built, reader run. The only difference is that
                        // CreateObjectsByDataReader also receives dictionaryColumnName, ahead of
                        // the type.
                        objects = ORM.
                            Core.CreateObjectsByDataReader(ORM.
                                Core.ExecuteDataReader(ORM.
                                    Core.GetSelectQuery(ORM.
                                        Core.ModifyDynamicalBindings(ORM.
                                            Core.GetMappingByAttributes(sourceObjectType), sourceObject), tableName, whereExpression, orderbyExpression), dbConnection), dictionaryColumnName, sourceObjectType, ORM.
                            Core.GetMappingByAttributes(sourceObjectType));
                        dbConnection.
                            Close();
                    }
                    return objects;
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="transaction">Транзакция, которая будет использована для этой команды.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Object sourceObject, String whereExpression, string orderbyExpression, String dictionaryColumnName, IDbTransaction transaction)
                {
                    // This is the transaction variant. No connection is handled here, and the
                    // transaction is not null-checked.
                    if (sourceObject ==
                        null)
                        throw new ArgumentNullException("sourceObject");
                    Type sourceObjectType = sourceObject.
                        GetType();
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.ModifyDynamicalBindings(ORM.
                                        Core.GetMappingByAttributes(sourceObjectType), sourceObject), tableName, whereExpression, orderbyExpression), transaction), dictionaryColumnName, sourceObjectType, ORM.
                        Core.GetMappingByAttributes(sourceObjectType));
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="connection">Соедениение к базе данных.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Object sourceObject, String whereExpression, string orderbyExpression, String dictionaryColumnName, IDbConnection connection)
                {
                    // This is the connection variant. The connection is used as given and is not
                    // null-checked, opened or closed.
                    if (sourceObject ==
                        null)
                        throw new ArgumentNullException("sourceObject");
                    Type sourceObjectType = sourceObject.
                        GetType();
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.ModifyDynamicalBindings(ORM.
                                        Core.GetMappingByAttributes(sourceObjectType), sourceObject), tableName, whereExpression, orderbyExpression), connection), dictionaryColumnName, sourceObjectType, ORM.
                        Core.GetMappingByAttributes(sourceObjectType));
                }
                #endregion

                #region Select-Indexed-ExcautableObject-WithParameters
                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dictionaryColumnName">Это ключ будет использован для записи в таблице.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                public static Dictionary<Object, Object> SelectIndexed(Type classType, String dictionaryColumnName, NameValuePair[] dynamicalValues)
                {
                    // The argument order differs between overloads. Here dictionaryColumnName
                    // comes before dynamicalValues, while the forwarded overload takes
                    // dynamicalValues first and dictionaryColumnName second.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(ORM.
                            Core.GetDefaultTableName(classType), classType, dynamicalValues, dictionaryColumnName, "", "");
                }

                /// <summary>
                ///  Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dictionaryColumnName">Это ключ будет использован для записи в таблице.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Type classType, String dictionaryColumnName, NameValuePair[] dynamicalValues)
                {
                    // Forwards with empty WHERE and ORDER BY, after putting dynamicalValues back
                    // ahead of dictionaryColumnName.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(tableName, classType, dynamicalValues, dictionaryColumnName, "", "");
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dictionaryColumnName">Это ключ будет использован для записи в таблице.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Type classType, NameValuePair[] dynamicalValues, String dictionaryColumnName, String whereExpression)
                {
                    // In this family dictionaryColumnName comes before whereExpression. In the
                    // transaction and connection overloads it comes after orderbyExpression. All
                    // of these are strings, so a swapped argument compiles without error.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(tableName, classType, dynamicalValues, dictionaryColumnName, whereExpression, "");
                }

                /// <summary>
                ///  Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dictionaryColumnName">Это ключ будет использован для записи в таблице.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Type classType, NameValuePair[] dynamicalValues, String dictionaryColumnName, String whereExpression, string orderbyExpression)
                {
                    // dynamicalValues is checked first, then tableName. classType and
                    // dictionaryColumnName are passed on unchecked.
                    if (dynamicalValues ==
                        null)
                        throw new ArgumentNullException("dynamicalValues");
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    Dictionary<Object, Object> objects = null;
                    using (IDbConnection dbConnection = ORM.
                        DataProvider.GetNewDbConnection())
                    {
                        dbConnection.
                            Open();
                        // The SELECT is shaped by the name-value pairs, and rows are keyed by
                        // dictionaryColumnName. The reader is read completely before the
                        // connection is closed below.
                        objects = ORM.
                            Core.CreateObjectsByDataReader(ORM.
                                Core.ExecuteDataReader(ORM.
                                    Core.GetSelectQuery(ORM.
                                        Core.ModifyDynamicalBindings(classType, ORM.
                                            Core.GetMappingByAttributes(classType), dynamicalValues), tableName, whereExpression, orderbyExpression), dbConnection), dictionaryColumnName, classType, ORM.
                            Core.GetMappingByAttributes(classType));
                        dbConnection.
                            Close();
                    }
                    return objects;
                }

                /// <summary>
                ///  Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dictionaryColumnName">Это ключ будет использован для записи в таблице.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="trasaction">Транзакция, которая будет использована для этой команды.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Type classType, NameValuePair[] dynamicalValues, String whereExpression, string orderbyExpression, String dictionaryColumnName, IDbTransaction trasaction)
                {
                    // Positional order here is where, order, then dictionaryColumnName, not the
                    // order used by the default-connection overload. The transaction is not
                    // null-checked, and no connection is opened or closed.
                    if (dynamicalValues ==
                        null)
                        throw new ArgumentNullException("dynamicalValues");
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.ModifyDynamicalBindings(classType, ORM.
                                        Core.GetMappingByAttributes(classType), dynamicalValues), tableName, whereExpression, orderbyExpression), trasaction), dictionaryColumnName, classType, ORM.
                        Core.GetMappingByAttributes(classType));
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dictionaryColumnName">Это ключ будет использован для записи в таблице.</param>
                /// <param name="dynamicalOptions">Этот параметр позволяет изменить значения для полей объекта, конкретная запись поля задается '<typeparamref name="T"></typeparamref>' типом 'NameValuePair', где 'Name' - имя поля в объекте, 'Value' - значение поле.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="connection">Соедениение к базе данных.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Type classType, NameValuePair[] dynamicalValues, String whereExpression, string orderbyExpression, String dictionaryColumnName, IDbConnection connection)
                {
                    // Positional order matches the transaction overload: where, order,
                    // dictionaryColumnName, then connection. The connection is used as given.
                    if (dynamicalValues ==
                        null)
                        throw new ArgumentNullException("dynamicalValues");
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.ModifyDynamicalBindings(classType, ORM.
                                        Core.GetMappingByAttributes(classType), dynamicalValues), tableName, whereExpression, orderbyExpression), connection), dictionaryColumnName, classType, ORM.
                        Core.GetMappingByAttributes(classType));
                }
                #endregion
                #endregion

                #region Select-Indexed-ClassType
                #region Select-Indexed-ClassType-WithoutParameters
                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dictionaryColumnName">Это ключ будет использован для записи в таблице.</param>
                public static Dictionary<Object, Object> SelectIndexed(Type classType, String dictionaryColumnName)
                {
                    // WHERE and ORDER BY are both empty, and the table name comes from the class.
                    // The call resolves to the (Type, where, order, key) overload.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(classType, "", "", dictionaryColumnName);
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="dictionaryColumnName">Это ключ будет использован для записи в таблице.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Type classType, String dictionaryColumnName)
                {
                    // Forwards to the (string, Type, where, order, key) overload with empty
                    // clauses.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(tableName, classType, "", "", dictionaryColumnName);
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(Type classType, String whereExpression, String dictionaryColumnName)
                {
                    // Forwards with an empty ORDER BY; the table name comes from the class.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(classType, whereExpression, "", dictionaryColumnName);
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Type classType, String whereExpression, String dictionaryColumnName)
                {
                    // Forwards with an explicit table name and an empty ORDER BY.
                    return ORM.
                        DataQueries.Tabled.SelectIndexed(tableName, classType, whereExpression, "", dictionaryColumnName);
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(Type classType, String whereExpression, string orderbyExpression, String dictionaryColumnName)
                {
                    // A null default name means the class has no ClassMap attribute. An empty name
                    // is not rejected here.
                    String tableName = ORM.
                        Core.GetDefaultTableName(classType);
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    Dictionary<Object, Object> objects = null;
                    using (IDbConnection dbConnection = ORM.
                        DataProvider.GetNewDbConnection())
                    {
                        dbConnection.
                            Open();
                        // No dynamical values are involved: the SELECT comes from the plain
                        // attribute mapping. The rows are keyed by dictionaryColumnName.
                        objects = ORM.
                            Core.CreateObjectsByDataReader(ORM.
                                Core.ExecuteDataReader(ORM.
                                    Core.GetSelectQuery(ORM.
                                        Core.GetMappingByAttributes(classType), tableName, whereExpression, orderbyExpression), dbConnection), dictionaryColumnName, classType, ORM.
                            Core.GetMappingByAttributes(classType));
                        dbConnection.
                            Close();
                    }
                    return objects;
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="tableName">Название таблицы из которой будут получены данные для полей объекта.</param>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                public static Dictionary<Object, Object> SelectIndexed(string tableName, Type classType, String whereExpression, string orderbyExpression, String dictionaryColumnName)
                {
                    // An explicit table name must be neither null nor empty, and the null test
                    // must precede the Length test.
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'tableName'. Expected not null value.");
                    if (tableName.
                            Length ==
                        0)
                        throw new ArgumentException("Wrong value of argument: 'tableName'.");
                    Dictionary<Object, Object> objects = null;
                    using (IDbConnection dbConnection = ORM.
                        DataProvider.GetNewDbConnection())
                    {
                        dbConnection.
                            Open();
                        objects = ORM.
                            Core.CreateObjectsByDataReader(ORM.
                                Core.ExecuteDataReader(ORM.
                                    Core.GetSelectQuery(ORM.
                                        Core.GetMappingByAttributes(classType), tableName, whereExpression, orderbyExpression), dbConnection), dictionaryColumnName, classType, ORM.
                            Core.GetMappingByAttributes(classType));
                        dbConnection.
                            Close();
                    }
                    return objects;
                }

                /// <summary>
                /// Извлекает данные из базы данных и создает для каждой записи объект типа 'objectType'.
                /// </summary>
                /// <param name="objectType">Тип объекта в который будут записаны значения по отображению.</param>
                /// <param name="whereExpression">Выражение WHERE для SQL-запроса.</param>
                /// <param name="orderbyExpression">Выражение ORDER BY для SQL-запроса.</param>
                /// <param name="connection">Соедениение к базе данных.</param>
                public static Dictionary<Object, Object> SelectIndexed(Type classType, String whereExpression, string orderbyExpression, String dictionaryColumnName, IDbConnection connection)
                {
                    // The connection is checked before the table name lookup. The connection is
                    // not opened or closed here.
                    if (connection ==
                        null)
                        throw new ArgumentNullException("connection");
                    String tableName = ORM.
                        Core.GetDefaultTableName(classType);
                    if (tableName ==
                        null)
                        throw new ArgumentException("Wrong argument: 'classType'. This class doesn`t marked by 'ClassMap' attribute.");
                    return ORM.
                        Core.CreateObjectsByDataReader(ORM.
                            Core.ExecuteDataReader(ORM.
                                Core.GetSelectQuery(ORM.
                                    Core.GetMappingByAttributes(classType), tableName, whereExpression, orderbyExpression), connection), dictionaryColumnName, classType, ORM.
                        Core.GetMappingByAttributes(classType));
                }
                #endregion
                #endregion
                #endregion
            }
        }
    }
}
