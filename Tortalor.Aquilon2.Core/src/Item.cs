/*
 * Represents one catalog item stored as a row of Items_{CatalogId}, together with the property
 * values that are edited and saved through it. Select reads the row through DbItem, keeps the
 * unmapped columns in _rowValues and calls LoadProperties. LoadProperties builds Properties from
 * the catalog's global properties (values from those columns) and, for a saved item in a group,
 * from the group's local properties (values from ItemData rows). The global, local, alias and
 * group views are built lazily from Properties and are cleared on every load. Saving goes through
 * the DbItem base and then writes only the changed properties, while the static members hand
 * loading and mass operations to Holders.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Элемент каталога
    /// </summary>
    /// <remarks>
    /// DataTable: Items_{CatalogId}; global property values are the columns Property_{lang}_{id}
    /// of that table, local ones rows of ItemData_{CatalogId}.
    /// </remarks>
    [Serializable]
    [ClassMap("Items_{CatalogId}")]
    public class Item : DbItem, IHolder
    {
        #region Fields
        protected long _catalogId;
        protected bool _isPublic = true;
        /// <summary>
        /// New items start active.
        /// </summary>
        protected HolderStatus _status = HolderStatus.Active;
        protected long _revisionId = -1;
        /// <summary>
        /// Null until the first load or the first read of Properties, which then loads everything.
        /// </summary>
        protected Dictionary<long, Property> _properties;
        /// <summary>
        /// Views derived from _properties. They are built on first read and reset to null by
        /// LoadProperties and Clone.
        /// </summary>
        protected Dictionary<long, Property> _globalProperties;
        protected Dictionary<long, Property> _localProperties;
        protected Dictionary<string, Property> _aliasProperties;
        protected Dictionary<long, PropertiesGroup> _propertiesGroups;
        /// <summary>
        /// Set only by GetLinkedItems, from the link value columns of the loaded row.
        /// </summary>
        protected CurrentLink _currentLink;
        protected Dictionary<string, List<Property>> _additionalFields;
        /// <summary>
        /// Columns of the last loaded row that are not mapped to a member (the global property
        /// values).
        /// </summary>
        [NonSerialized]
        internal Dictionary<string, object> _rowValues;
        #endregion

        #region Constructors
        /// <summary>
        /// The parameterless constructor is required by Holders.Load, whose T has a new()
        /// constraint.
        /// </summary>
        public Item() { }

        public Item(ContentLanguage currentLanguage) { CurrentLanguage = currentLanguage; }

        public Item(ContentLanguage currentLanguage, long catalogId)
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
        }

        public Item(ContentLanguage currentLanguage, long catalogId, long id)
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
            // With an ID, Select reads by ID.
            ID = id;
        }

        public Item(ContentLanguage currentLanguage, long catalogId, string alias)
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
            // With only an alias, Select reads by Alias, because the ID is then not positive.
            Alias = alias;
        }
        #endregion

        #region Mapped properties
        public long CatalogId
        {
            get { return _catalogId; }
            set { _catalogId = value; }
        }

        /// <summary>
        /// A value of 0 or less means no group: Group is then null and LoadProperties skips local
        /// properties.
        /// </summary>
        public long GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public bool IsPublic
        {
            get { return _isPublic; }
            set { _isPublic = value; }
        }

        public HolderStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public long RevisionId
        {
            get { return _revisionId; }
            set { _revisionId = value; }
        }
        #endregion

        #region Properties of the holder
        /// <summary>
        /// The standard field of the item's ID, for conditions.
        /// </summary>
        public static readonly DbItemField ItemIDField = DbItemField.ID;

        /// <summary>
        /// The group the item is in; null for an item outside any group.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Group Group
        {
            get
            {
                // A value of 0 or less means there is no group and nothing is queried.
                if (GroupId <= 0) return null;
                // Each read builds a new Group and selects it with its global properties, so every
                // access costs a query. A group that cannot be selected gives null.
                var group = new Group(CurrentLanguage, CatalogId, GroupId);
                return group.Select(LoadingType.GlobalProperties) == null ? null : group;
            }
        }

        /// <summary>
        /// All properties loaded for the item (global and local), by property ID.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Dictionary<long, Property> Properties
        {
            get
            {
                // The first read loads all properties with no transaction. For an item that was
                // never selected, _rowValues is null, so the global properties come without
                // values.
                if (_properties == null)
                    LoadProperties(LoadingType.AllProperties, null);
                return _properties;
            }
            // Replacing the dictionary clears only the alias view; the global, local and group
            // views keep what they held.
            set { _properties = value; _aliasProperties = null; }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<long, Property> GlobalProperties
        {
            get
            {
                if (_globalProperties == null)
                {
                    _globalProperties = new Dictionary<long, Property>();
                    // The view holds the same Property objects as Properties, so a value set
                    // through either one is seen by both.
                    foreach (Property p in Properties.Values)
                        if (p.IsGlobal) _globalProperties.Add(p.ID, p);
                }
                return _globalProperties;
            }
            set { _globalProperties = value; }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<long, Property> LocalProperties
        {
            get
            {
                if (_localProperties == null)
                {
                    _localProperties = new Dictionary<long, Property>();
                    foreach (Property p in Properties.Values)
                        if (!p.IsGlobal) _localProperties.Add(p.ID, p);
                }
                return _localProperties;
            }
            set { _localProperties = value; }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<string, Property> AliasProperties
        {
            get
            {
                if (_aliasProperties == null)
                {
                    _aliasProperties = new Dictionary<string, Property>();
                    // A later property with the same alias replaces an earlier one, and properties
                    // without an alias are left out.
                    foreach (Property p in Properties.Values)
                        if (!string.IsNullOrEmpty(p.Alias)) _aliasProperties[p.Alias] = p;
                }
                return _aliasProperties;
            }
            set { _aliasProperties = value; }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<long, PropertiesGroup> PropertiesGroups
        {
            get
            {
                if (_propertiesGroups == null)
                {
                    _propertiesGroups = new Dictionary<long, PropertiesGroup>();
                    // One PropertiesGroup is created per distinct group ID among the loaded
                    // properties.
                    foreach (Property p in Properties.Values)
                        if (!_propertiesGroups.ContainsKey(p.PropertiesGroupId))
                            _propertiesGroups.Add(p.PropertiesGroupId, new PropertiesGroup(CurrentLanguage, CatalogId, p.PropertiesGroupId));
                }
                return _propertiesGroups;
            }
            set { _propertiesGroups = value; }
        }

        [PropertyMap(Ignore = true)]
        public CurrentLink CurrentLink
        {
            get { return _currentLink; }
            set { _currentLink = value; }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<string, List<Property>> AdditionalFields
        {
            // Created on first read so that callers, and Holders.AddFields, can add entries
            // without null checks.
            get { return _additionalFields ?? (_additionalFields = new Dictionary<string, List<Property>>()); }
            set { _additionalFields = value; }
        }

        #endregion

        #region Loading
        public IHolder Select(LoadingType loadingType)
        {
            // Runs in a new transaction. A database error returns null unless logs are set to
            // throw out.
            return Holders.Run(tran => Select(loadingType, tran));
        }

        public IHolder Select(LoadingType loadingType, IDbTransaction tran)
        {
            Dictionary<string, object> row;
            // The ID wins over the alias. With neither, nothing is read and null is returned,
            // leaving the item unchanged.
            if (ID > 0)
                row = base.Select(tran);
            else if (!string.IsNullOrEmpty(Alias))
                row = base.SelectBy("Alias", tran);
            else
                return null;
            if (row == null)
                return null;
            // The row is kept so that AttachValue can find the global property columns, which the
            // mapping does not assign.
            _rowValues = row;
            LoadProperties(loadingType, tran);
            return this;
        }

        /// <summary>
        /// Fills Properties with the catalog's properties of this item and their values: global
        /// ones from the item's row, local ones from ItemData_{CatalogId}.
        /// </summary>
        internal void LoadProperties(LoadingType loadingType, IDbTransaction tran)
        {
            // A new dictionary is built on each call, and the derived views are cleared so that
            // they are rebuilt from it.
            var props = new Dictionary<long, Property>();
            _globalProperties = null;
            _localProperties = null;
            _aliasProperties = null;
            _propertiesGroups = null;
            // With no loading, no language or no catalog, the item gets an empty set rather than
            // null, so a later read of Properties does not trigger another load.
            if (loadingType == LoadingType.None || CurrentLanguage == null || CatalogId <= 0)
            {
                _properties = props;
                return;
            }

            if (loadingType != LoadingType.LocalProperties)
            {
                foreach (Property p in Property.GetGlobalProperties(CatalogId, CurrentLanguage, false, tran).Values)
                {
                    // MainProperties loads only the global properties that are marked as main.
                    if (loadingType == LoadingType.MainProperties && !p.IsMain) continue;
                    AttachValue(p, _rowValues);
                    props[p.ID] = p;
                }
            }

            // Local properties are loaded only for a saved item in a group. LocalProperties skips
            // the global ones above.
            if ((loadingType == LoadingType.LocalProperties || loadingType == LoadingType.AllProperties) && ID > 0 && GroupId > 0)
            {
                var locals = Property.GetLocalProperties(GroupId, CatalogId, CurrentLanguage, tran);
                // ItemData is read only when the group has local properties, and one query covers
                // all of them.
                if (locals.Count > 0)
                {
                    var data = Holders.ReadItemData(CatalogId, "ItemId", ID, tran);
                    foreach (Property p in locals.Values)
                    {
                        p.HolderId = ID;
                        p.Holder = this;
                        Dictionary<string, object> values;
                        // Example: a non-lingual property 7 with default language 1 is looked up
                        // under "7_1". Its value is the column named by _systemColumnType.
                        long lang = Holders.LanguageOf(p, CurrentLanguage);
                        if (data.TryGetValue(p.ID + "_" + lang, out values) && values.ContainsKey(p._systemColumnType))
                            Holders.SetLoadedValue(p, values[p._systemColumnType]);
                        // A property without a data row is still added, keeping the value it
                        // already had.
                        props[p.ID] = p;
                    }
                }
            }
            _properties = props;
        }

        private void AttachValue(Property p, Dictionary<string, object> row)
        {
            p.HolderId = ID;
            p.Holder = this;
            object value;
            // The column comes from ColumnOf: a lingual property 42 with current language 2 reads
            // Property_2_42.
            if (row != null && row.TryGetValue(Holders.ColumnOf(p, CurrentLanguage), out value))
                Holders.SetLoadedValue(p, value);
        }
        #endregion

        #region Saving
        public override object InsertIdentity(string tableName, IDbTransaction transaction, bool isUseID)
        {
            // The base insert runs first, so ID holds the new row's ID for @id below and for
            // SaveProperties.
            base.InsertIdentity(tableName, transaction, isUseID);
            // Rows for the local property values of the item's group, as Property.InsertIdentity
            // writes them for existing items; the values are then updated in place.
            IDbCommand cmd = ORM.DataProvider.GetNewDbCommand(string.Format(
                "insert into ItemData_{0} (ItemId, GroupId, PropertyId, PropertiesGroupId, LanguageId) " +
                "select it.Id, it.GroupId, pt.Id, pt.PropertiesGroupId, lg.Id from Items_{0} it, Languages lg, Properties_{0} pt " +
                "JOIN PropertyGroupsToGroups_{0} pgg ON pgg.PropGroupId = pt.PropertiesGroupId " +
                "where it.Id = @id and pgg.GroupId = it.GroupId and pt.IsGlobal = 0", CatalogId), transaction);
            // The select produces one row per local property of the property groups linked to the
            // item's group, times every language. For example, 3 local properties and 2 languages
            // give 6 rows.
            Holders.AddParameter(cmd, "@id", ID);
            cmd.ExecuteNonQuery();
            SaveProperties(transaction);
            return this;
        }

        public override bool Update()
        {
            // Runs in a new transaction. A database error returns false unless logs are set to
            // throw out.
            return Holders.Run(tran => Update(tran));
        }

        public override bool Update(IDbTransaction transaction)
        {
            // The modification time is set before the base update runs.
            _lastModification = DateTime.Now;
            bool res = base.Update(transaction);
            SaveProperties(transaction);
            return res;
        }

        /// <summary>
        /// Writes each changed property value of the item through the property itself.
        /// </summary>
        private void SaveProperties(IDbTransaction transaction)
        {
            // Nothing loaded means nothing to save. Reading Properties here would trigger a load
            // instead.
            if (_properties == null) return;
            foreach (Property p in _properties.Values)
            {
                if (!p.IsChanged) continue;
                // The holder is set just before writing, because after an insert the ID has only
                // just become valid.
                p.HolderId = ID;
                p.Holder = this;
                p.Update(transaction);
                // The flag is cleared after the write, so the next save skips this property unless
                // it changes again.
                p.IsChanged = false;
            }
        }

        public bool Erase()
        {
            // Runs in a new transaction.
            return Holders.Run(tran => Erase(tran));
        }

        /// <summary>
        /// Removes what stays of the item after its row is deleted: its property data and the
        /// links from and to it.
        /// </summary>
        public bool Erase(IDbTransaction tran)
        {
            // Source links are matched only where SourceGroupId is -1, and destination links only
            // where DestCatalogId is this catalog. The method always returns true, and errors
            // propagate.
            var cmd = ORM.DataProvider.GetNewDbCommand(string.Format(
                "delete from ItemData_{0} where ItemId = @id; delete from ItemsLinks_{0} where (SourceItemId = @id and SourceGroupId = -1) or (DestItemId = @id and DestCatalogId = {0})",
                CatalogId), tran);
            Holders.AddParameter(cmd, "@id", ID);
            cmd.ExecuteNonQuery();
            return true;
        }
        #endregion

        #region Static loaders
        public static Dictionary<long, Item> GetItems(LoadingArguments args)
        {
            long tp;
            // The page count is discarded.
            return GetItems(args, out tp);
        }

        public static Dictionary<long, Item> GetItems(ContentLanguage currentLanguage, long catalogId, long groupId,
            HolderStatus holderStatus, LoadingType loadingType)
        {
            return GetItems(currentLanguage, catalogId, groupId, holderStatus, loadingType, null, null, null);
        }

        public static Dictionary<long, Item> GetItems(ContentLanguage currentLanguage, long catalogId, long groupId,
            HolderStatus holderStatus, LoadingType loadingType, IDbTransaction transaction)
        {
            return GetItems(currentLanguage, catalogId, groupId, holderStatus, loadingType, null, null, transaction);
        }

        public static Dictionary<long, Item> GetItems(ContentLanguage currentLanguage, long catalogId, long groupId,
            HolderStatus holderStatus, LoadingType loadingType, FilterManager filterManager)
        {
            return GetItems(currentLanguage, catalogId, groupId, holderStatus, loadingType, null, filterManager, null);
        }

        public static Dictionary<long, Item> GetItems(ContentLanguage currentLanguage, long catalogId, long groupId,
            HolderStatus holderStatus, LoadingType loadingType, SortManager sortManager, FilterManager filterManager)
        {
            return GetItems(currentLanguage, catalogId, groupId, holderStatus, loadingType, sortManager, filterManager, null);
        }

        public static Dictionary<long, Item> GetItems(ContentLanguage currentLanguage, long catalogId, long groupId,
            HolderStatus holderStatus, LoadingType loadingType, SortManager sortManager, FilterManager filterManager,
            IDbTransaction transaction)
        {
            // Null managers are replaced by empty ones. Without a page size the load is unpaged
            // and totalPages comes back as -1.
            var args = new LoadingArguments(catalogId)
            {
                currentLanguage = currentLanguage,
                groupId = groupId,
                holderStatus = holderStatus,
                loadingType = loadingType,
                sortManager = sortManager ?? new SortManager(),
                filterManager = filterManager ?? new FilterManager(),
                transaction = transaction
            };
            long tp;
            return GetItems(args, out tp);
        }

        public static Dictionary<long, Item> GetItems(ContentLanguage currentLanguage, long catalogId, long groupId,
            HolderStatus holderStatus, LoadingType loadingType, long pageSize, long pageNumber, SortManager sortManager,
            IDbTransaction transaction, out long totalPages, FilterManager filterManager)
        {
            var args = new LoadingArguments(catalogId)
            {
                currentLanguage = currentLanguage,
                groupId = groupId,
                holderStatus = holderStatus,
                loadingType = loadingType,
                pageSize = pageSize,
                pageNumber = pageNumber,
                sortManager = sortManager ?? new SortManager(),
                filterManager = filterManager ?? new FilterManager(),
                transaction = transaction
            };
            return GetItems(args, out totalPages);
        }

        /// <summary>
        /// Loads the items the arguments select, in the order of the sort manager, one page of them
        /// when a page size is given.
        /// </summary>
        public static Dictionary<long, Item> GetItems(LoadingArguments args, out long totalPages)
        {
            // Items are keyed by ID, so a repeated ID from a joined table keeps only the last one.
            var result = new Dictionary<long, Item>();
            long total = -1;
            string countSql;
            // The SQL is built before the transaction. Load then runs the count, the select and
            // every property load within that one transaction.
            string sql = Holders.SelectSql(DbItems.Item, args, out countSql);
            // If a database error is swallowed by Run, the result stays empty.
            Holders.Run(args.transaction, tran =>
            {
                foreach (Item it in Holders.Load<Item>(sql, countSql, args, tran, out total))
                    result[it.ID] = it;
                return true;
            });
            totalPages = total;
            return result;
        }

        public static Dictionary<long, Item> GetLinkedItems(ContentLanguage currentLanguage, LinkCollectionProperty linkProperty,
            HolderStatus holderStatus, IDbTransaction transaction)
        {
            // The loading type defaults to the one stored in the link property.
            return GetLinkedItems(currentLanguage, linkProperty, holderStatus, linkProperty.LinkedLoadingType, transaction);
        }

        /// <summary>
        /// Items the link collection property of its holder points at (rows of
        /// ItemsLinks_{property catalog} with LinkType 1), each with its link values.
        /// </summary>
        public static Dictionary<long, Item> GetLinkedItems(ContentLanguage currentLanguage, LinkCollectionProperty linkProperty,
            HolderStatus holderStatus, LoadingType loadingType, IDbTransaction transaction)
        {
            var items = GetItems(Holders.LinkedArguments(DbItems.Item, currentLanguage, linkProperty, holderStatus, loadingType, transaction));
            foreach (Item it in items.Values)
                it.CurrentLink = Holders.LinkOf(it._rowValues);
            return items;
        }
        #endregion

        #region Mass operations
        public static long Delete(long catalogId, FilterManager filterManager)
        {
            return Delete(catalogId, filterManager, null);
        }

        /// <summary>
        /// Deletes the items of the catalog the filter selects; returns how many.
        /// </summary>
        public static long Delete(long catalogId, FilterManager filterManager, IDbTransaction transaction)
        {
            return Holders.Delete(DbItems.Item, catalogId, filterManager, transaction);
        }

        /// <summary>
        /// Sets the given fields of the items the filter selects; returns the rows changed.
        /// </summary>
        public static long Update(ContentLanguage currentLanguage, long catalogId, FilterManager filterManager,
            List<Pair<SearchField, object>> fields, IDbTransaction transaction)
        {
            return Holders.Update(DbItems.Item, currentLanguage, catalogId, filterManager, fields, transaction);
        }

        public static long Update(ContentLanguage currentLanguage, long catalogId, FilterManager filterManager,
            long propertyId, object value, IDbTransaction transaction)
        {
            // A propertyId of zero or less names a standard field rather than a property, as
            // Holders.Update decides.
            return Update(currentLanguage, catalogId, filterManager,
                new List<Pair<SearchField, object>> { new Pair<SearchField, object>(new SearchField(propertyId), value) }, transaction);
        }
        #endregion

        /// <summary>
        /// Writes a copy of the item with all its loaded property values as a new item of the
        /// group, within the transaction; the copy gets its own id (and a unique alias).
        /// </summary>
        public Item Copy(long groupId, IDbTransaction transaction)
        {
            // The copy is taken through Clone, so the original and its caches stay untouched.
            var copy = (Item)Clone();
            copy.GroupId = groupId;
            if (copy._properties != null)
                foreach (Property p in copy._properties.Values)
                    p.IsChanged = true;
            copy.InsertIdentity(transaction);
            return copy;
        }

        public override object Clone()
        {
            // MemberwiseClone shares reference fields, so _properties is replaced and the views
            // are cleared. _rowValues, _additionalFields and _currentLink remain shared with the
            // original.
            var copy = (Item)MemberwiseClone();
            if (_properties != null)
                copy._properties = Utils.CloneDictionary(_properties);
            copy._globalProperties = null;
            copy._localProperties = null;
            copy._aliasProperties = null;
            copy._propertiesGroups = null;
            return copy;
        }
    }
}
