/*
 * Wraps one catalog Item and exposes it as a base object that can be updated, deleted and exported
 * as a TransferItem. Instance members read and write property values through protected typed
 * getters and setters keyed by numeric property id or alias, and return fixed fallback values when
 * no item is loaded. Static helpers work on items and catalogs directly: they check existence,
 * load, insert, copy, update and delete items, widen the SQL column behind a property, resolve
 * property ids and column names through the catalog cache, and compare stored values with new
 * ones. Database calls run on a transaction supplied by the caller, or on one obtained through
 * TransactionHelper.InTransaction or opened locally. ParseField decodes the "prefix:value"
 * references built from the constants declared first.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.TransferData;

namespace DRADELIN.Base.Common.CoreLink
{
    public class CoreValues : IBaseObject, IBaseObject<long>, IUpdateable
    {
        /// <summary>
        /// Left-hand prefixes recognised by ParseField; for example "#NUMBER#:15" refers to
        /// property id 15 and "#ALIAS#:Price" to the property with alias Price.
        /// </summary>
        public const string NumberLeft = "#NUMBER#";
        public const string AliasLeft = "#ALIAS#";
        public const string DbItemLeft = "#DBITEM#";

        /// <summary>
        /// Separates the prefix from the value in a field reference; ParseField splits on it and
        /// requires exactly two non-empty parts.
        /// </summary>
        public const string NumberSliderDelimiter = ":";

        /// <summary>
        /// Leaves _item null, so the instance getters return their fallbacks (ItemID -1, empty
        /// strings, minimum values) until a derived class assigns an item.
        /// </summary>
        public CoreValues() { }

        /// <summary>
        /// Wraps the given item as it is; no database load happens here.
        /// </summary>
        public CoreValues(Tortalor.Aquilon2.Core.Item item)
        {
            _item = item;
        }

        /// <summary>
        /// Builds an item in the configured default language for the given catalog and id, then
        /// loads all of its properties right away, so construction costs one database read.
        /// </summary>
        public CoreValues(long itemId, long catalogId)
        {
            _item = new Item(
                BaseInfo.ConfigSettings.DefaultLanguage,
                catalogId,
                itemId);
            _item.Select(LoadingType.AllProperties);
        }

        /// <summary>
        /// DBItem, ItemID, SortIndex and _item carry JsonIgnore, so Newtonsoft serialization leaves
        /// them out; BaseObjectDate and GroupId are not marked and are serialized.
        /// </summary>
        [JsonIgnore]
        public Item DBItem
        {
            get
            {
                return _item;
            }
        }

        [JsonIgnore]
        public long ItemID
        {
            get
            {
                // With no item loaded this is -1, and BaseObjectId passes the same -1 on.
                return (_item != null) ? _item.ID : -1;
            }
        }

        [JsonIgnore]
        public long SortIndex
        {
            get
            {
                return _item?.SortIndex ?? -1;
            }
            set
            {
                // Without an item the assignment is dropped silently; with one, only the in-memory
                // item changes until it is written back, for example through Update.
                if (_item != null)
                {
                    _item.SortIndex = value;
                }
            }
        }

        public DateTime BaseObjectDate
        {
            get
            {
                // Uses the same DateTime2.MinSystemDate sentinel that the date getters below
                // return when no item is loaded.
                if (_item == null)
                    return DateTime2.MinSystemDate;
                return _item.CreationDate;
            }
        }

        public long GroupId
        {
            get
            {
                return _item.GroupId;
            }
        }

        /// <summary>
        /// The one piece of state that all instance members share; it is protected so derived
        /// classes can set or replace the wrapped item.
        /// </summary>
        [JsonIgnore]
        protected Item _item { get; set; }

        public static bool ItemExists(long itemId, long catalogId, IDbTransaction tran = null)
        {
            // Counts the rows in items_{catalogId} that have the given id and reports true for a
            // count of one or more. For example, catalog 7 and id 42 give "select count(0) from
            // items_7 where id = 42". The command runs on the connection and transaction that
            // InTransaction hands to the lambda.
            return TransactionHelper.InTransaction(t =>
            {
                return System.Convert.ToInt32((new SqlCommand(string.Format("select count(0) from items_{0} where id = {1}", catalogId, itemId)
                    )
                    {
                        Connection = t.Connection as SqlConnection,
                        Transaction = t as SqlTransaction
                    }).ExecuteScalar()
                ) >= 1;
            }, tran);
        }

        public static bool UpdateCoreItem(Item item, IDbTransaction tran = null)
        {
            var ret = false;

            // A null item returns false without any database call. Otherwise the transactional
            // Update overload is used when a transaction is given, and the parameterless one when
            // it is not.
            if (item != null)
            {
                if (tran != null)
                    ret = item.Update(tran);
                else
                    ret = item.Update();
            }

            return ret;
        }

        /// <summary>
        /// Изменяет ограничение написанной для колонки в которую будет записана строка, котоаря не влезает в
        /// предыдущий размер колонки
        /// </summary>
        /// <param name="propAlias">алиас колонки</param>
        /// <param name="fieldSize">размер до которого расширить колонку</param>
        public static void ExecFixSizeCommand(long tableId, string propAlias, int fieldSize, IDbTransaction t)
        {
            // The alias is resolved through the catalog cache. An alias that is not found gives id
            // 0, and that 0 is passed on unchanged.
            var propId = GetPropertyId(tableId, propAlias);
            ExecFixSizeCommand(tableId, propId, fieldSize, t);
        }

        /// <summary>
        /// Изменяет ограничение написанной для колонки в которую будет записана строка, котоаря не влезает в
        /// предыдущий размер колонки
        /// </summary>
        /// <param name="propId">ид свойства(колонки)</param>
        /// <param name="fieldSize">размер до которого расширить колонку</param>
        public static void ExecFixSizeCommand(long tableId, long propId, int fieldSize, IDbTransaction t)
        {
            // A fieldSize of zero or less means unlimited. For example, 500 gives varchar(500) and
            // 0 gives varchar(max).
            string fixSizeText = "max";
            if (fieldSize > 0)
                fixSizeText = fieldSize.ToString();

            // Runs four statements in order. The default constraint is dropped first because SQL
            // Server will not alter a column that still has a default bound to it. The column type
            // is then changed, the '' default is restored under the same name, and the new type is
            // recorded in Properties_{tableId} so the metadata matches the table. t must be a
            // SqlTransaction with an open SqlConnection, because both are cast directly.
            using (var fixSizeCmd = new SqlCommand(
                    $"ALTER TABLE Items_{tableId} DROP CONSTRAINT[DF_Property_1_{propId}_{tableId}];" +
                    $"ALTER TABLE Items_{tableId} alter column Property_1_{propId} varchar({fixSizeText});" +
                    $"ALTER TABLE Items_{tableId} ADD CONSTRAINT[DF_Property_1_{propId}_{tableId}]  DEFAULT('') FOR[Property_1_{propId}];" +
                    $"UPDATE Properties_{tableId} set _systemColumnType = 'varchar({fixSizeText})' where Id = {propId};",
                    (SqlConnection)t.Connection, (SqlTransaction)t)
            )
            {
                fixSizeCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Изменяет ограничение написанной для колонки в которую будет записана строка, котоаря не влезает в
        /// предыдущий размер колонки
        /// </summary>
        /// <param name="propId">ид свойства(колонки)</param>
        public static void ExecFixSizeCommandToNvarchar(long tableId, long propId, IDbTransaction t)
        {
            // Follows the same four-step sequence as ExecFixSizeCommand, but the column becomes
            // nvarchar(max) and the metadata row records that type.
            using (var fixSizeCmd = new SqlCommand(
                    $"ALTER TABLE Items_{tableId} DROP CONSTRAINT[DF_Property_1_{propId}_{tableId}];" +
                    $"ALTER TABLE Items_{tableId} alter column Property_1_{propId} nvarchar(max);" +
                    $"ALTER TABLE Items_{tableId} ADD CONSTRAINT[DF_Property_1_{propId}_{tableId}]  DEFAULT('') FOR[Property_1_{propId}];" +
                    $"UPDATE Properties_{tableId} set _systemColumnType = 'nvarchar(max)' where Id = {propId};",
                    (SqlConnection)t.Connection, (SqlTransaction)t)
            )
            {
                fixSizeCmd.ExecuteNonQuery();
            }
        }

        public static Item GetCoreItem(long catalogId,
            long itemId, IDbTransaction tran = null)
        {
            // Builds a default-language query on the catalog that is filtered by item id, and
            // attaches the optional transaction before the item is fetched.
            var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, catalogId).Condition(DbItemField.ID, itemId); //ид объекта
            query.Transaction = tran;
            return query.QueryItem();
        }

        public static Item CopyCoreItem(Item item, IDbTransaction transaction)
        {
            // Copies the item into its own group within the caller's transaction. An id of zero or
            // less counts as a failed copy and throws. The copy is then reloaded with all
            // properties inside the same transaction.
            var copyItem = item.Copy(item.GroupId, transaction);
            if (copyItem.ID <= 0) throw new Exception("ошибка копирования оригинального договора");

            return (Item)copyItem.Select(LoadingType.AllProperties, transaction);
        }

        public static Item AddCoreItem(long catalogId, long groupId,
            IDbTransaction tran = null)
        {
            return TransactionHelper.InTransaction(t =>
            {
                // The group is set before the insert so the new row is created in that group.
                // After InsertIdentity the item is reloaded with all properties, so the caller
                // gets the values the database filled in. A null result from the insert throws
                // instead of returning null.
                Item ret = new Item(BaseInfo.ConfigSettings.DefaultLanguage, catalogId);

                ret.GroupId = groupId;

                ret = ret.InsertIdentity(t) as Item;

                if (ret != null)
                {
                    ret.Select(LoadingType.AllProperties, t);
                }
                else
                {
                    throw new Exception("insert item fail");
                }

                return ret;
            }, tran);
        }

        /// <summary>
        /// Изменяект размер колонки (в смысле length = MAX)
        /// </summary>
        /// <param name="talbeId">таблица с шаблоном</param>
        /// <param name="propId">ид свойства(колонки)</param>
        /// <param name="t">На случай если, понадобится сделать на транзакции</param>
        public static void ExecFix_VARCHAR_MAX_Column(long talbeId, long propId, IDbTransaction t)
        {
            // Does the same as ExecFixSizeCommand called with a fieldSize of zero or less: the
            // column becomes varchar(max).
            using (var fixSizeCmd = new SqlCommand(
                    $"ALTER TABLE Items_{talbeId} DROP CONSTRAINT[DF_Property_1_{propId}_{talbeId}];" +
                    $"ALTER TABLE Items_{talbeId} alter column Property_1_{propId} varchar(max);" +
                    $"ALTER TABLE Items_{talbeId} ADD CONSTRAINT[DF_Property_1_{propId}_{talbeId}]  DEFAULT('') FOR[Property_1_{propId}];" +
                    $"UPDATE Properties_{talbeId} set _systemColumnType = 'varchar(max)' where Id = {propId};",
                    (SqlConnection)t.Connection, (SqlTransaction)t)
            )
            {
                fixSizeCmd.ExecuteNonQuery();
            }
        }

        public static long GetPropertyId(long catalogId, string propertyAlias)
        {
            var retVal = 0L;
            // Looks in the cached catalog for the default language. Only the alias is checked; the
            // language id and catalog id are indexed directly. The method returns 0 when the alias
            // is absent.
            if (CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID][catalogId]
                    .AliasProperties.ContainsKey(propertyAlias))
                retVal = CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID][catalogId]
                    .AliasProperties[propertyAlias].ID;

            return retVal;
        }

        public static Property GetProperty(long catalogId, string propertyAlias)
        {
            Property retVal = null;
            // Uses the same cache lookup as GetPropertyId but returns the Property itself, or null
            // when the alias is absent.
            if (CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID][catalogId]
                    .AliasProperties.ContainsKey(propertyAlias))
                retVal = CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID][catalogId]
                    .AliasProperties[propertyAlias];
            return retVal;
        }

        /// <summary>
        /// Функция для получения имени колонки с свойством по ее id
        /// </summary>
        /// <param name="id">id свойства</param>
        /// <returns>имя колонки со значением свойства</returns>
        public static string GetPropertyColumnName(long id)
        {
            // Gives the column name pattern that the ALTER statements above rely on; for example,
            // id 12 becomes "Property_1_12".
            return $"Property_1_{id}";
        }

        public static string GetPropertyColumnName(DbItemField dbItem)
        {
            // Maps fixed item fields to their column names; the text fields carry a "_1" suffix,
            // as in "Title_1". The rating fields throw NotSupportedException, and any other value,
            // including DbItemField.None, throws InvalidOperationException.
            switch (dbItem)
            {
                case DbItemField.Status: return "Status";
                case DbItemField.RevisionId: return "RevisionId";
                case DbItemField.RatingValue:
                case DbItemField.RatingVotes:
                    throw new NotSupportedException();
                case DbItemField.MetaKeywords: return "MetaKeywords_1";
                case DbItemField.MetaDescription: return "MetaDescription_1";
                case DbItemField.MetaTitle: return "MetaTitle_1";
                case DbItemField.GroupId: return "GroupId";
                case DbItemField.ID: return "Id";
                case DbItemField.IsSystem: return "IsSystem";
                case DbItemField.OwnerId: return "OwnerId";
                case DbItemField.LastModification: return "LastModification";
                case DbItemField.CreationDate: return "CreationDate";
                case DbItemField.Description: return "Description_1";
                case DbItemField.Alias: return "Alias";
                case DbItemField.Title: return "Title_1";
                case DbItemField.SortIndex: return "SortIndex";
                default:
                    throw new InvalidOperationException();
            }
        }

        public static string GetPropertyColumnName(long catalogId, string alias)
        {
            // Combines the alias lookup with the column name pattern, so an alias that is not
            // found becomes "Property_1_0".
            return GetPropertyColumnName(GetPropertyId(catalogId, alias));
        }

        public static Property GetProperty(Item item, string propertyAlias)
        {
            Property retVal = null;
            // Reads from the item's own alias dictionary instead of the catalog cache, and returns
            // null when the alias is absent.
            if (item.AliasProperties.ContainsKey(propertyAlias))
                retVal = item.AliasProperties[propertyAlias];
            return retVal;
        }

        public static Property GetProperty(long catalogId, long propertyId)
        {
            Property retVal = null;
            // Looks up the property by id in the cached catalog for the default language, and
            // returns null when the id is absent.
            if (CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID][catalogId]
                    .Properties.ContainsKey(propertyId))
                retVal = CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID][catalogId]
                    .Properties[propertyId];
            return retVal;
        }

        public static Property GetProperty(Item item, long propertyId)
        {
            Property retVal = null;
            // Reads from the item's own id dictionary and returns null when the id is absent.
            if (item.Properties.ContainsKey(propertyId))
                retVal = item.Properties[propertyId];
            return retVal;
        }

        public static bool DeleteCoreItem(Item item, IDbTransaction tran = null)
        {
            var ret = false;
            // A null item returns false. Without a transaction, a connection is opened from the
            // configured connection string and a local transaction is started.
            if (item != null)
            {
                SqlConnection conn = null;
                try
                {
                    if (tran == null)
                    {
                        conn = new SqlConnection(BaseInfo.ConfigSettings.ConnectionString);
                        conn.Open();
                        tran = conn.BeginTransaction();
                    }

                    // The non-short-circuit & makes Erase run even when Delete returns false; the
                    // result is true only if both succeed. Any exception turns it into false.
                    ret = item.Delete(tran) & item.Erase(tran);
                }
                catch
                {
                    ret = false;
                }
                finally
                {
                    try
                    {
                        // Commit or rollback happens only when the connection was opened here, so
                        // a transaction supplied by the caller is left for the caller to finish. A
                        // failure while committing or closing also makes the result false.
                        if (conn != null)
                        {
                            if (tran != null)
                            {
                                if (ret)
                                    tran.Commit();
                                else
                                    tran.Rollback();
                            }

                            if (conn.State != ConnectionState.Closed)
                                conn.Close();
                        }
                    }
                    catch
                    {
                        ret = false;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The typed getters share one pattern. Without an item they return a fallback:
        /// MinSystemDate, "", long.MinValue, double.MinValue, decimal.MinValue, Guid.Empty or
        /// false. With an item, the property is indexed directly with no ContainsKey check, so it
        /// must exist and be of the type named by the method.
        /// </summary>
        protected DateTime GetDatePropertyValue(long propertyId)
        {
            DateTime retVal = DateTime2.MinSystemDate;

            if (_item != null)
                retVal = (_item.Properties[propertyId] as DateProperty).TypedValue;

            return retVal;
        }

        protected DateTime GetDatePropertyValue(string alias)
        {
            DateTime retVal = DateTime2.MinSystemDate;
            if (_item != null)
                retVal = (_item.AliasProperties[alias] as DateProperty).TypedValue;

            return retVal;
        }

        protected DateTime GetDateTimePropertyValue(long propertyId)
        {
            DateTime retVal = DateTime2.MinSystemDate;

            if (_item != null)
                retVal = (_item.Properties[propertyId] as DateTimeProperty).TypedValue;

            return retVal;
        }

        protected DateTime GetDateTimePropertyValue(string alias)
        {
            DateTime retVal = DateTime2.MinSystemDate;
            if (_item != null)
                retVal = (_item.AliasProperties[alias] as DateTimeProperty).TypedValue;

            return retVal;
        }

        /// <summary>
        /// Returns StringValue, which works for any property type; the fallback is an empty string.
        /// </summary>
        protected string GetStringPropertyValue(long propertyId)
        {
            string retVal = "";
            if (_item != null)
                retVal = _item.Properties[propertyId].StringValue;

            return retVal;
        }

        /// <summary>
        /// Does nothing when no item is loaded or the alias is unknown. The value is assigned as an
        /// object and only reaches the database when the item is updated.
        /// </summary>
        protected void SetProperty(string alias, object val)
        {
            if (_item != null)
                if (_item.AliasProperties.ContainsKey(alias))
                    _item.AliasProperties[alias].ObjectValue = val;
        }

        /// <summary>
        /// Behaves like the alias overload, keyed by property id.
        /// </summary>
        protected void SetProperty(long id, object val)
        {
            if (_item != null)
                if (_item.Properties.ContainsKey(id))
                    _item.Properties[id].ObjectValue = val;
        }

        /// <summary>
        /// Unlike the typed getters, this checks the key and returns null for an unknown id or when
        /// no item is loaded.
        /// </summary>
        protected Property GetProperty(long id)
        {
            Property retVal = null;
            if (_item != null)
                if (_item.Properties.ContainsKey(id))
                    retVal = _item.Properties[id];

            return retVal;
        }

        protected Property GetProperty(string alias)
        {
            Property retVal = null;
            if (_item != null)
                if (_item.AliasProperties.ContainsKey(alias))
                    retVal = _item.AliasProperties[alias];

            return retVal;
        }

        protected string GetStringPropertyValue(string alias)
        {
            string retVal = "";
            if (_item != null)
                retVal = _item.AliasProperties[alias].StringValue;

            return retVal;
        }

        /// <summary>
        /// The long.MinValue fallback lets callers tell an unloaded object apart from a stored 0.
        /// </summary>
        protected long GetLongPropertyValue(string alias)
        {
            var retVal = long.MinValue;
            if (_item != null)
                retVal = (_item.AliasProperties[alias] as IntegerProperty).TypedValue;

            return retVal;
        }

        protected long GetLongPropertyValue(long propertyId)
        {
            var retVal = long.MinValue;
            if (_item != null)
                retVal = (_item.Properties[propertyId] as IntegerProperty).TypedValue;

            return retVal;
        }

        /// <summary>
        /// double.MinValue is the fallback for an object without an item.
        /// </summary>
        protected double GetDoublePropertyValue(long propertyId)
        {
            var retVal = double.MinValue;
            if (_item != null)
                retVal = (_item.Properties[propertyId] as DoubleProperty).TypedValue;

            return retVal;
        }

        protected double GetDoublePropertyValue(string alias)
        {
            var retVal = double.MinValue;
            if (_item != null)
                retVal = (_item.AliasProperties[alias] as DoubleProperty).TypedValue;

            return retVal;
        }

        /// <summary>
        /// decimal.MinValue is the fallback for an object without an item.
        /// </summary>
        protected decimal GetDecimalPropertyValue(long propertyId)
        {
            decimal retVal = decimal.MinValue;
            if (_item != null)
                retVal = (_item.Properties[propertyId] as DecimalProperty).TypedValue;

            return retVal;
        }

        protected decimal GetDecimalPropertyValue(string alias)
        {
            decimal retVal = decimal.MinValue;
            if (_item != null)
                retVal = (_item.AliasProperties[alias] as DecimalProperty).TypedValue;

            return retVal;
        }

        protected Guid GetGuidPropertyValue(string alias)
        {
            var retVal = Guid.Empty;
            // With a loaded item whose guid value is empty, the result is also Guid.Empty.
            if (_item != null)
                retVal = (_item.AliasProperties[alias] as UIDProperty).TypedValue ?? Guid.Empty;

            return retVal;
        }

        protected Guid GetGuidPropertyValue(long propertyId)
        {
            var retVal = Guid.Empty;
            if (_item != null)
                retVal = (_item.Properties[propertyId] as UIDProperty).TypedValue ?? Guid.Empty;

            return retVal;
        }

        /// <summary>
        /// Returns false both when no item is loaded and when the stored value is false.
        /// </summary>
        protected bool GetBoolPropertyValue(long propertyId)
        {
            var retVal = false;
            if (_item != null)
                retVal = (_item.Properties[propertyId] as BooleanProperty).TypedValue;

            return retVal;
        }

        protected bool GetBoolPropertyValue(string alias)
        {
            var retVal = false;
            if (_item != null)
                retVal = (_item.AliasProperties[alias] as BooleanProperty).TypedValue;
            return retVal;
        }

        public override string ToString()
        {
            // Returns the item's title, or an empty string without an item.
            if (_item != null)
                return _item.Title;
            return "";
        }

        public static bool ValueChanged(Item item, string propertyAlias, object newValue)
        {
            // The alias must exist on the item, because it is indexed directly to get the id.
            return ValueChanged(item, item.AliasProperties[propertyAlias].ID, newValue);
        }

        /// <summary>
        /// Функция для проверки на изменение значения свойства.
        /// Если новое значение свойства, отличается от оригинального - возраващет TRUE, иначе FALSE
        /// </summary>
        /// <param name="item">объект, в котором проверяем на изменения свойства</param>
        /// <param name="propertyId">ид свойства</param>
        /// <param name="newValue">новое значение свойства</param>
        public static bool ValueChanged(Item item, long propertyId, object newValue)
        {
            // Reports a change only when the stored value is set and differs from the new one.
            // Text must be non-empty and is compared after trimming and lowercasing, so " Abc"
            // against "abc " is unchanged. Integers and doubles must be positive, and dates must
            // be later than MinSystemDate. A stored 0 compared with a new 5 therefore gives false.
            // Any other property type always gives false.
            var retVal = false;

            switch (item.Properties[propertyId].Ptype)
            {
                case PropertyType.TextProperty:
                    string val = item.Properties[propertyId].StringValue;
                    if (!string.IsNullOrEmpty(val) && val.ToLower().Trim() != newValue.ToString().ToLower().Trim())
                        retVal = true;
                    break;
                case PropertyType.IntegerProperty:
                    long intVal = (item.Properties[propertyId] as IntegerProperty).TypedValue;
                    // Convert.ToInt32 throws OverflowException for new values outside the Int32
                    // range.
                    if (intVal > 0 && (intVal != Convert.ToInt32(newValue)))
                        retVal = true;
                    break;
                case PropertyType.DoubleProperty:
                    var dblVal = (item.Properties[propertyId] as DoubleProperty).TypedValue;
                    if (dblVal > 0 && (dblVal != Convert.ToDouble(newValue)))
                        retVal = true;
                    break;
                case PropertyType.DateProperty:
                    DateTime date = (item.Properties[propertyId] as DateProperty).TypedValue;
                    // newValue must be a boxed DateTime, because it is cast directly.
                    if (date > DateTime2.MinSystemDate && (date != (DateTime)newValue))
                        retVal = true;
                    break;
                default:
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Equals ItemID, so it is -1 when no item is loaded.
        /// </summary>
        public long BaseObjectId => this.ItemID;

        /// <summary>
        /// Defaults for derived classes to override; the base class reports type None and an empty
        /// name.
        /// </summary>
        public virtual BaseObjectTypes BaseObjectType => BaseObjectTypes.None;

        public virtual string BaseObjectName => "";

        public virtual bool Update(IDbTransaction transaction = null, System.Text.StringBuilder operationLog = null)
        {
            // Times the core update and appends the elapsed seconds to operationLog when one is
            // given, for example "UpdateCoreItem: 0.125".
            var st = DateTime.Now;
            var ret = UpdateCoreItem(DBItem, transaction);
            operationLog?.AppendLine("UpdateCoreItem: " + (DateTime.Now - st).TotalSeconds);
            return ret;
        }

        public virtual bool Delete(IDbTransaction transaction = null)
        {
            // Uses DeleteCoreItem's transaction rules and returns false when no item is loaded.
            return DeleteCoreItem(_item, transaction);
        }

        /// <summary>
        /// Парсинг строкового значения на запись/свойство
        /// </summary>
        /// <param name="slider">строковое значение</param>
        /// <param name="id">результат - id свойства</param>
        /// <param name="fieldId">результат - поле записи</param>
        /// <param name="alias">результат - алиас свойства </param>
        /// <returns>true - id свойства, false - поле записи, null - алиас свойства</returns>
        public static bool? ParseField(string slider, out long id, out DbItemField fieldId, out string alias)
        {
            // Empty parts are dropped, so exactly two parts must remain. "#DBITEM#:3" casts 3 to
            // DbItemField and returns false, while "#ALIAS#:Price" sets alias to "Price" and
            // returns null. An unknown prefix, or a value that itself contains ":", throws
            // InvalidOperationException. A non-numeric id makes long.Parse throw.
            string[] parseRes = slider.Split(new string[] { NumberSliderDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            id = -1;
            fieldId = DbItemField.None;
            alias = null;

            if (parseRes.Length == 2)
            {
                switch (parseRes[0])
                {
                    case NumberLeft: id = long.Parse(parseRes[1]); return true;
                    case DbItemLeft: fieldId = (DbItemField)long.Parse(parseRes[1]); return false;
                    case AliasLeft: alias = parseRes[1]; return null;
                    default:
                        break;
                }
            }

            throw new InvalidOperationException();
        }

        public virtual TransferItem GetTransferObject(
            out List<TransferItem> dependentTransferObjects,
            HashSet<Tuple<string, long>> processedObjects)
        {
            // At this level no dependent objects are produced and the list is returned empty.
            dependentTransferObjects = new List<TransferItem>();

            // Requires a loaded item. Base columns use GetPropertyColumnName where a DbItemField
            // exists and literal names otherwise. PropertyColumns holds one entry per alias, with
            // the alias, the property id and the raw object value.
            return new TransferItem
            {
                ItemId = this.ItemID,
                BaseColumns = new List<TransferColumn>
                {
                    new TransferColumn { Property = "CatalogId", Value = this._item.CatalogId },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.GroupId), Value= this._item.GroupId },
                    new TransferColumn { Property = "IsPublic", Value = this._item.IsPublic },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.Status), Value= this._item.Status },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.CreationDate), Value= this._item.CreationDate },
                    new TransferColumn { Property = "LastChangeAuthorId", Value= this._item.LastChangeAuthorId },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.IsSystem), Value= this._item.IsSystem },
                    new TransferColumn { Property = "ReadOnly", Value= this._item.ReadOnly },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.LastModification), Value= this._item.LastModification },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.OwnerId), Value= this._item.OwnerId },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.SortIndex), Value= this._item.SortIndex },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.Alias), Value= this._item.Alias },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.RevisionId), Value= this._item.RevisionId},
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.Description), Value= this._item.Description },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.Title), Value= this._item.Title },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.MetaDescription), Value= this._item.MetaDescription },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.MetaKeywords), Value= this._item.MetaKeywords },
                    new TransferColumn { Property = GetPropertyColumnName(DbItemField.MetaTitle), Value= this._item.MetaTitle },
                },
                PropertyColumns = this._item.AliasProperties
                    .Select(kvp => new TransferColumn
                    {
                        Property = kvp.Key,
                        PropertyId = kvp.Value.ID,
                        Value = kvp.Value.ObjectValue
                    })
                    .ToList()
            };
        }
    }
}
