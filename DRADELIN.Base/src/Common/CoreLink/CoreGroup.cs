/*
 * Wraps a catalog Group from the Tortalor.Aquilon2.Core data layer so callers can read and write
 * its properties as typed values, and adds static helpers that load, insert, update and delete
 * groups and compare property values. Instance members all work through the protected _group
 * reference, set by a constructor, and the typed getters return a fixed default when it is null.
 * AddCoreGroup and DeleteCoreGroup open a connection and transaction of their own only when the
 * caller passes none, and then commit or roll back themselves; with a caller's transaction,
 * committing is left to the caller.
 */
using System;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
namespace DRADELIN.Base.Common.CoreLink
{
    public class CoreGroup
    {
        // ссылка на группу в слое БД
        [Newtonsoft.Json.JsonIgnore]
        protected Group _group;

        /// <summary>
        /// Leaves _group null, so the getters return their defaults, but SortIndex, Description,
        /// the Title setter and Update dereference _group directly and need a group to be present.
        /// </summary>
        public CoreGroup() { }

        public CoreGroup(Group group)
        {
            _group = group;
        }

        //создать группу на основе группы из БД
        public CoreGroup(long groupId, long catalogId)
        {
            // Select with AllProperties loads every property value, which the typed getters below
            // rely on when they index Properties or AliasProperties.
            _group = new Group(BaseInfo.ConfigSettings.DefaultLanguage, catalogId, groupId);
            _group.Select(LoadingType.AllProperties);
        }

        /// <summary>
        /// Returns false for a null group without touching the database; otherwise the result is
        /// whatever Group.Update reports, inside the caller's transaction when one is given.
        /// </summary>
        public static bool UpdateCoreGroup(Group group, IDbTransaction tran = null)
        {
            bool res = false;
            if (group != null)
            {
                if (tran != null)
                    res = group.Update(tran);
                else
                    res = group.Update();
            }
            return res;
        }

        public static Group GetCoreGroup(long catalogId, long itemId, IDbTransaction tran = null)
        {
            // Filters the catalog in the default language by item ID, so the result is the group
            // with that ID as returned by QueryGroup; a null transaction is passed through as is.
            var query = new Tortalor.Aquilon2.Core.Query(BaseInfo.ConfigSettings.DefaultLanguage, catalogId)
                    .Condition(DbItemField.ID, itemId);
            query.Transaction = tran;
            return query.QueryGroup();
        }

        /// <summary>
        /// On success error stays empty and the returned group is reloaded with all properties; on
        /// any failure the result is null and error holds a message.
        /// </summary>
        public static Group AddCoreGroup(long catalogId, long parentId, out string error, IDbTransaction tran = null)
        {
            error = "";
            Group group = null;
            SqlConnection db = null;
            try
            {
                // A non-null db marks that this method owns the connection and transaction, and
                // the finally block commits or rolls back only in that case.
                if (tran == null)
                {
                    db = new SqlConnection(BaseInfo.ConfigSettings.ConnectionString);
                    db.Open();
                    tran = db.BeginTransaction();
                }

                group = new Group(BaseInfo.ConfigSettings.DefaultLanguage, catalogId);
                group.ParentId = parentId;
                // InsertIdentity's result is cast with as, so a null result sets error; the
                // follow-up Select runs in the same transaction so the freshly inserted row is
                // readable before commit.
                group = group.InsertIdentity(tran) as Group;
                if (group != null)
                    group.Select(LoadingType.AllProperties, tran);
                else
                    error = "insert item fail";
            }
            catch (Exception ex)
            {
                error = ex.Message;
                group = null;
            }
            finally
            {
                try
                {
                    if (db != null)
                    {
                        if (tran != null)
                        {
                            // The commit decision rests on error being empty, not on group being
                            // non-null; for example a failed insert sets error, so the owned
                            // transaction is rolled back.
                            if (string.IsNullOrEmpty(error))
                                tran.Commit();
                            else
                                tran.Rollback();
                        }
                        if (db.State != ConnectionState.Closed)
                            db.Close();
                    }
                }
                catch { group = null; }
            }
            return group;
        }

        /// <summary>
        /// Looks up the cached catalog for the default language and returns the ID of the property
        /// with that alias, or 0 when the catalog has no such alias.
        /// </summary>
        public static long GetPropertyId(long catalogId, string propertyAlias)
        {
            long propertyId = 0;
            if (CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID][catalogId].AliasProperties.ContainsKey(propertyAlias))
                propertyId = CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID][catalogId].AliasProperties[propertyAlias].ID;
            return propertyId;
        }

        public static bool DeleteCoreGroup(Group group, IDbTransaction tran = null)
        {
            bool deleted = false;
            if (group != null)
            {
                SqlConnection db = null;
                try
                {
                    // Same ownership rule as AddCoreGroup: only a transaction opened here is
                    // committed or rolled back here.
                    if (tran == null)
                    {
                        db = new SqlConnection(BaseInfo.ConfigSettings.ConnectionString);
                        db.Open();
                        tran = db.BeginTransaction();
                    }
                    // The single & evaluates both calls, so Erase runs even when Delete returns
                    // false; both must succeed, e.g. Delete true and Erase false gives false and
                    // an owned transaction is rolled back.
                    deleted = group.Delete(tran) & group.Erase(tran);
                }
                catch { deleted = false; }
                finally
                {
                    try
                    {
                        if (db != null)
                        {
                            if (tran != null)
                            {
                                if (deleted)
                                    tran.Commit();
                                else
                                    tran.Rollback();
                            }
                            if (db.State != ConnectionState.Closed)
                                db.Close();
                        }
                    }
                    catch { deleted = false; }
                }
            }
            return deleted;
        }

        /// <summary>
        /// Typed getters return a sentinel when no group is wrapped; otherwise the property must
        /// exist and be of the cast type, or the access throws.
        /// </summary>
        protected DateTime GetDatePropertyValue(long propertyId)
        {
            DateTime val = DateTime2.MinSystemDate;
            if (_group != null)
                val = (_group.Properties[propertyId] as DateProperty).TypedValue;
            return val;
        }

        protected DateTime GetDatePropertyValue(string alias)
        {
            // The alias overloads index AliasProperties directly, so an unknown alias throws
            // rather than returning the sentinel.
            DateTime val = DateTime2.MinSystemDate;
            if (_group != null)
                val = (_group.AliasProperties[alias] as DateProperty).TypedValue;
            return val;
        }

        protected DateTime GetDateTimePropertyValue(long propertyId)
        {
            DateTime val = DateTime2.MinSystemDate;
            if (_group != null)
                val = (_group.Properties[propertyId] as DateTimeProperty).TypedValue;
            return val;
        }

        protected DateTime GetDateTimePropertyValue(string alias)
        {
            DateTime val = DateTime2.MinSystemDate;
            if (_group != null)
                val = (_group.AliasProperties[alias] as DateTimeProperty).TypedValue;
            return val;
        }

        protected string GetStringPropertyValue(long propertyId)
        {
            string val = "";
            if (_group != null)
                val = (_group.Properties[propertyId]).StringValue;
            return val;
        }

        /// <summary>
        /// Unlike the getters, setters check the key first and silently do nothing for a missing
        /// group, alias or ID.
        /// </summary>
        protected void SetProperty(string alias, object val)
        {
            if (_group != null && _group.AliasProperties.ContainsKey(alias))
            {
                _group.AliasProperties[alias].ObjectValue = val;
            }
        }

        protected void SetProperty(long id, object val)
        {
            if (_group != null && _group.Properties.ContainsKey(id))
            {
                _group.Properties[id].ObjectValue = val;
            }
        }

        protected string GetStringPropertyValue(string alias)
        {
            string val = "";
            if (_group != null)
                val = _group.AliasProperties[alias].StringValue;
            return val;
        }

        protected long GetLongPropertyValue(string alias)
        {
            // Int64.MinValue rather than 0 is the sentinel, so a stored 0 can be told apart from a
            // missing group.
            long val = Int64.MinValue;
            if (_group != null)
                val = (_group.AliasProperties[alias] as IntegerProperty).TypedValue;
            return val;
        }

        protected long GetLongPropertyValue(long propertyId)
        {
            long val = Int64.MinValue;
            if (_group != null)
                val = (_group.Properties[propertyId] as IntegerProperty).TypedValue;
            return val;
        }

        protected double GetDoublePropertyValue(long propertyId)
        {
            // Double.MinValue plays the same sentinel role for doubles.
            double val = Double.MinValue;
            if (_group != null)
                val = (_group.Properties[propertyId] as DoubleProperty).TypedValue;
            return val;
        }

        protected double GetDoublePropertyValue(string alias)
        {
            double val = Double.MinValue;
            if (_group != null)
                val = (_group.AliasProperties[alias] as DoubleProperty).TypedValue;
            return val;
        }

        protected bool GetBoolPropertyValue(long propertyId)
        {
            bool val = false;
            if (_group != null)
                val = (_group.Properties[propertyId] as BooleanProperty).TypedValue;
            return val;
        }

        protected bool GetBoolPropertyValue(string alias)
        {
            bool val = false;
            if (_group != null)
                val = (_group.AliasProperties[alias] as BooleanProperty).TypedValue;
            return val;
        }

        public virtual void Update(System.Data.IDbTransaction transaction)
        {

            // Turns a false result from Group.Update into an exception, so callers can use
            // try/catch around a shared transaction.
            if (!_group.Update(transaction))
            {
                throw new Exception("ошибка сохранения группы");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Group DBGroup
        {
            get { return _group; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Int64 GroupID
        {
            get
            {
                // -1 stands for no wrapped group.
                if (_group != null)
                    return _group.ID;
                else
                    return -1;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public String Title
        {
            get
            {
                if (_group != null)
                    return _group.Title;
                else
                    return "";
            }
            set { _group.Title = value; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Int64 SortIndex
        {
            // No null check here; a group must be wrapped.
            get { return _group.SortIndex; }
            set { _group.SortIndex = value; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public String Description
        {
            get { return _group.Description; }
            set { _group.Description = value; }
        }

        public override string ToString()
        {
            if (_group != null)
                return _group.Title;
            else return "";
        }

        public static bool ValueChanged(Item item, string propertyAlias, object newValue)
        {
            // Resolves the alias to its property ID and defers to the ID overload; an unknown
            // alias throws.
            return ValueChanged(item, item.AliasProperties[propertyAlias].ID, newValue);
        }

        /// <summary>
        /// Reports a change only when the stored value counts as set (non-empty string, positive
        /// number, date after MinSystemDate) and differs from newValue; unset old values and
        /// property types not listed give false.
        /// </summary>
        public static bool ValueChanged(Tortalor.Aquilon2.Core.Item item, long propertyId, object newValue)
        {
            bool res = false;
            PropertyType pType = item.Properties[propertyId].Ptype;
            switch (pType)
            {
                case PropertyType.StringProperty:
                    {
                        string oldValue = item.Properties[propertyId].StringValue;
                        if (!string.IsNullOrEmpty(oldValue))
                        {
                            // Comparison ignores case and surrounding spaces, so old "Abc "
                            // against new "abc" is not a change.
                            if (oldValue.ToLower().Trim() != newValue.ToString().ToLower().Trim())
                                res = true;
                        }
                    }
                    break;
                case PropertyType.IntegerProperty:
                    {
                        Int64 oldValue = (item.Properties[propertyId] as IntegerProperty).TypedValue;
                        if (oldValue > 0)
                        {
                            // newValue is converted with Convert.ToInt32, e.g. old 5 and new "7"
                            // gives true, while old 0 always gives false.
                            if (oldValue != Convert.ToInt32(newValue))
                                res = true;
                        }
                    }
                    break;
                case PropertyType.DoubleProperty:
                    {
                        double oldValue = (item.Properties[propertyId] as DoubleProperty).TypedValue;
                        if (oldValue > 0.0)
                        {
                            if (oldValue != Convert.ToDouble(newValue))
                                res = true;
                        }
                    }
                    break;
                case PropertyType.DateTimeProperty:
                    {
                        DateTime oldValue = (item.Properties[propertyId] as DateProperty).TypedValue;
                        if (oldValue > DateTime2.MinSystemDate)
                        {
                            // newValue must be a boxed DateTime here, or the cast throws.
                            if (oldValue != (DateTime)newValue)
                                res = true;
                        }
                    }
                    break;
            }
            return res;
        }
    }
}
