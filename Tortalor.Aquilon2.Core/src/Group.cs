/*
 * Represents a catalog group stored through KORM, together with its global property values,
 * subgroups, items and local properties groups. Select reads the group's row by ID or by Alias
 * into _rowValues, and LoadProperties builds Property objects from the catalog's global properties
 * and attaches the matching column values. The dictionaries for global properties, properties by
 * alias and properties groups are built lazily from Properties and reset whenever the properties
 * are reloaded. Saving writes the row through the base class and then every changed property. The
 * static loaders build LoadingArguments and hand them to Holders.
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
    /// Группа каталога
    /// </summary>
    /// <remarks>
    /// DataTable: Groups_{CatalogId}; the group's property values are the columns
    /// Property_{lang}_{id} of that table (group properties are global).
    /// </remarks>
    [Serializable]
    [ClassMap("Groups_{CatalogId}")]
    public class Group : DbItem, IHolder
    {
        #region Fields
        protected long _catalogId;
        protected bool _isPublic = true;
        protected HolderStatus _status = HolderStatus.Active;
        /// <summary>
        /// These dictionaries are lazy caches: null means not built yet, and the property getters
        /// fill them on first read.
        /// </summary>
        protected Dictionary<long, Property> _properties;
        protected Dictionary<long, Property> _globalProperties;
        protected Dictionary<string, Property> _aliasProperties;
        protected Dictionary<long, PropertiesGroup> _propertiesGroups;
        protected CurrentLink _currentLink;
        protected Dictionary<string, List<Property>> _additionalFields;
        protected Dictionary<long, Group> _subGroups;
        protected Dictionary<long, Item> _items;
        protected Dictionary<long, PropertiesGroup> _localPropertiesGroups;
        /// <summary>
        /// Columns of the last loaded row that are not mapped to a member (the global property
        /// values).
        /// </summary>
        [NonSerialized]
        internal Dictionary<string, object> _rowValues;
        #endregion

        #region Constructors
        public Group() { }

        public Group(ContentLanguage currentLanguage) { CurrentLanguage = currentLanguage; }

        public Group(ContentLanguage currentLanguage, long catalogId)
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
        }

        public Group(ContentLanguage currentLanguage, long catalogId, long id)
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
            ID = id;
        }

        public Group(ContentLanguage currentLanguage, long catalogId, string alias)
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
            Alias = alias;
        }
        #endregion

        #region Mapped properties
        public long CatalogId
        {
            get { return _catalogId; }
            set { _catalogId = value; }
        }

        public long ParentId
        {
            // ParentId is stored in the base class field _groupId. A value of 0 or less means a
            // top-level group, which is how ParentGroup treats it.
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

        #endregion

        #region Properties of the holder
        /// <summary>
        /// The group's properties, by property ID.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Dictionary<long, Property> Properties
        {
            get
            {
                // The first read with nothing loaded loads all properties without a transaction.
                // For a group that was never selected, _rowValues is null and the properties get
                // no values.
                if (_properties == null)
                    LoadProperties(LoadingType.AllProperties, null);
                return _properties;
            }
            // Replacing the dictionary drops the alias index, so it is rebuilt from the new
            // properties on the next read.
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
                    foreach (Property p in Properties.Values)
                        if (p.IsGlobal) _globalProperties.Add(p.ID, p);
                }
                return _globalProperties;
            }
            set { _globalProperties = value; }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<string, Property> AliasProperties
        {
            get
            {
                if (_aliasProperties == null)
                {
                    _aliasProperties = new Dictionary<string, Property>();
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
                    foreach (Property p in Properties.Values)
                        if (!_propertiesGroups.ContainsKey(p.PropertiesGroupId))
                            _propertiesGroups.Add(p.PropertiesGroupId, new PropertiesGroup(CurrentLanguage, CatalogId, p.PropertiesGroupId));
                }
                return _propertiesGroups;
            }
            set { _propertiesGroups = value; }
        }

        /// <summary>
        /// The group above this one; null for a top group.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Group ParentGroup
        {
            get
            {
                // Each read creates and selects a new Group, so every access costs a database
                // read. null is returned when the parent row is not found.
                if (ParentId <= 0) return null;
                var group = new Group(CurrentLanguage, CatalogId, ParentId);
                return group.Select(LoadingType.GlobalProperties) == null ? null : group;
            }
        }

        /// <summary>
        /// Active items of the group, with their global properties.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Dictionary<long, Item> Items
        {
            get
            {
                // Loaded once with HolderStatus.Active. Later changes are not seen until the
                // setter replaces the dictionary.
                if (_items == null)
                    _items = Item.GetItems(CurrentLanguage, CatalogId, ID, HolderStatus.Active, LoadingType.GlobalProperties);
                return _items;
            }
            set { _items = value; }
        }

        /// <summary>
        /// Groups directly below this one.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Dictionary<long, Group> SubGroups
        {
            get
            {
                // Uses the overload with HolderStatus.All, so inactive subgroups are included.
                if (_subGroups == null)
                    _subGroups = GetGroups(CurrentLanguage, CatalogId, ID);
                return _subGroups;
            }
            set { _subGroups = value; }
        }

        /// <summary>
        /// Properties groups (not global) tied to this group; their properties are local properties
        /// of the group's items.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Dictionary<long, PropertiesGroup> LocalPropertiesGroups
        {
            get
            {
                if (_localPropertiesGroups == null)
                    _localPropertiesGroups = GetLocalPropertiesGroups(null);
                return _localPropertiesGroups;
            }
            set { _localPropertiesGroups = value; }
        }

        public Dictionary<long, PropertiesGroup> GetLocalPropertiesGroups(IDbTransaction tran)
        {
            return PropertiesGroup.GetLocalPropertiesGroups(ID, CatalogId, CurrentLanguage, tran);
        }

        /// <summary>
        /// Ties a properties group to this group.
        /// </summary>
        public void AddPropertiesGroup(PropertiesGroup propertiesGroup, IDbTransaction tran)
        {
            propertiesGroup.AddGroup(this, tran);
            // Reading LocalPropertiesGroups may first load them without the transaction. The
            // indexer means adding the same properties group again replaces the entry.
            LocalPropertiesGroups[propertiesGroup.ID] = propertiesGroup;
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
            get { return _additionalFields ?? (_additionalFields = new Dictionary<string, List<Property>>()); }
            set { _additionalFields = value; }
        }

        #endregion

        #region Loading
        public IHolder Select(LoadingType loadingType)
        {
            // Holders.Run supplies the transaction for the overload below.
            return Holders.Run(tran => Select(loadingType, tran));
        }

        public IHolder Select(LoadingType loadingType, IDbTransaction tran)
        {
            Dictionary<string, object> row;
            // ID takes precedence over Alias. With neither set, null is returned without touching
            // the database.
            if (ID > 0)
                row = base.Select(tran);
            else if (!string.IsNullOrEmpty(Alias))
                row = base.SelectBy("Alias", tran);
            else
                return null;
            if (row == null)
                return null;
            // The raw row is kept so that LoadProperties and GetLinkedGroups can read column
            // values from it later.
            _rowValues = row;
            LoadProperties(loadingType, tran);
            return this;
        }

        /// <summary>
        /// Fills Properties with the catalog's group properties and their values from the group's
        /// row.
        /// </summary>
        internal void LoadProperties(LoadingType loadingType, IDbTransaction tran)
        {
            var props = new Dictionary<long, Property>();
            _globalProperties = null;
            _aliasProperties = null;
            _propertiesGroups = null;
            // The derived caches are cleared first so they are rebuilt from the new properties.
            // With LoadingType.None, no language or no catalog, an empty dictionary is stored
            // rather than null, so the Properties getter does not load again.
            if (loadingType == LoadingType.None || CurrentLanguage == null || CatalogId <= 0)
            {
                _properties = props;
                return;
            }

            foreach (Property p in Property.GetGlobalProperties(CatalogId, CurrentLanguage, true, tran).Values)
            {
                // LoadingType.MainProperties keeps only the properties marked IsMain.
                if (loadingType == LoadingType.MainProperties && !p.IsMain) continue;
                AttachValue(p, _rowValues);
                props[p.ID] = p;
            }
            _properties = props;
        }

        private void AttachValue(Property p, Dictionary<string, object> row)
        {
            p.HolderId = ID;
            p.Holder = this;
            object value;
            // When the row has no column for the property, its value is left as it was; the holder
            // is still attached.
            if (row != null && row.TryGetValue(Holders.ColumnOf(p, CurrentLanguage), out value))
                Holders.SetLoadedValue(p, value);
        }
        #endregion

        #region Saving
        public override object InsertIdentity(string tableName, IDbTransaction transaction, bool isUseID)
        {
            // The properties are saved after the row insert, so the new ID is known and can be
            // passed as HolderId.
            base.InsertIdentity(tableName, transaction, isUseID);
            SaveProperties(transaction);
            return this;
        }

        public override bool Update()
        {
            return Holders.Run(tran => Update(tran));
        }

        public override bool Update(IDbTransaction transaction)
        {
            // The modification time is stamped in local time before the row is written.
            _lastModification = DateTime.Now;
            bool res = base.Update(transaction);
            SaveProperties(transaction);
            return res;
        }

        /// <summary>
        /// Writes each changed property value of the group through the property itself.
        /// </summary>
        private void SaveProperties(IDbTransaction transaction)
        {
            // Nothing is saved when the properties were never loaded. Only changed properties are
            // written, and each flag is cleared so a second Update does not write them again.
            if (_properties == null) return;
            foreach (Property p in _properties.Values)
            {
                if (!p.IsChanged) continue;
                p.HolderId = ID;
                p.Holder = this;
                p.Update(transaction);
                p.IsChanged = false;
            }
        }

        public bool Erase()
        {
            return Holders.Run(tran => Erase(tran));
        }

        /// <summary>
        /// Removes what stays of the group after its row is deleted: the links from and to it.
        /// </summary>
        public bool Erase(IDbTransaction tran)
        {
            // The catalog id is formatted into the table name and condition, while the group id
            // goes in as a parameter. Links from this group are removed, and so are links to it
            // from within the same catalog.
            var cmd = ORM.DataProvider.GetNewDbCommand(string.Format(
                "delete from ItemsLinks_{0} where SourceGroupId = @id or (DestGroupId = @id and DestCatalogId = {0})",
                CatalogId), tran);
            Holders.AddParameter(cmd, "@id", ID);
            cmd.ExecuteNonQuery();
            return true;
        }
        #endregion

        #region Static loaders
        public static Dictionary<long, Group> GetGroups(LoadingArguments args)
        {
            long tp;
            // The page count is computed but discarded by this overload.
            return GetGroups(args, out tp);
        }

        public static Dictionary<long, Group> GetGroups(ContentLanguage currentLanguage, long catalogId, long parentId)
        {
            return GetGroups(currentLanguage, catalogId, parentId, HolderStatus.All, null, null, null);
        }

        public static Dictionary<long, Group> GetGroups(ContentLanguage currentLanguage, long catalogId, long parentId, IDbTransaction transaction)
        {
            return GetGroups(currentLanguage, catalogId, parentId, HolderStatus.All, null, null, transaction);
        }

        public static Dictionary<long, Group> GetGroups(ContentLanguage currentLanguage, long catalogId, long parentId,
            HolderStatus holderStatus, IDbTransaction transaction)
        {
            return GetGroups(currentLanguage, catalogId, parentId, holderStatus, null, null, transaction);
        }

        public static Dictionary<long, Group> GetGroups(ContentLanguage currentLanguage, long catalogId, long parentId,
            HolderStatus holderStatus, SortManager sortManager, FilterManager filterManager, IDbTransaction transaction)
        {
            // Null arguments are replaced by defaults: the default language, an empty sort manager
            // and an empty filter manager.
            var args = new LoadingArguments(catalogId)
            {
                currentLanguage = currentLanguage ?? BaseInfo.ConfigSettings.DefaultLanguage,
                groupId = parentId,
                holderStatus = holderStatus,
                sortManager = sortManager ?? new SortManager(),
                filterManager = filterManager ?? new FilterManager(),
                transaction = transaction
            };
            long tp;
            return GetGroups(args, out tp);
        }

        public static Dictionary<long, Group> GetGroups(ContentLanguage currentLanguage, long catalogId, long parentId,
            HolderStatus holderStatus, long pageSize, long pageNumber, SortManager sortManager, IDbTransaction transaction,
            out long totalPages, FilterManager filterManager)
        {
            var args = new LoadingArguments(catalogId)
            {
                currentLanguage = currentLanguage ?? BaseInfo.ConfigSettings.DefaultLanguage,
                groupId = parentId,
                holderStatus = holderStatus,
                pageSize = pageSize,
                pageNumber = pageNumber,
                sortManager = sortManager ?? new SortManager(),
                filterManager = filterManager ?? new FilterManager(),
                transaction = transaction
            };
            return GetGroups(args, out totalPages);
        }

        /// <summary>
        /// Loads the groups the arguments select (groupId is the parent), in the order of the sort
        /// manager.
        /// </summary>
        public static Dictionary<long, Group> GetGroups(LoadingArguments args, out long totalPages)
        {
            var result = new Dictionary<long, Group>();
            long total = -1;
            string countSql;
            string sql = Holders.SelectSql(DbItems.Group, args, out countSql);
            // Runs in args.transaction when one is given; otherwise Holders.Run supplies a
            // transaction. Results are keyed by ID, so a repeated id keeps the last group loaded.
            Holders.Run(args.transaction, tran =>
            {
                foreach (Group gr in Holders.Load<Group>(sql, countSql, args, tran, out total))
                    result[gr.ID] = gr;
                return true;
            });
            totalPages = total;
            return result;
        }

        public static Dictionary<long, Group> GetLinkedGroups(ContentLanguage currentLanguage, LinkCollectionProperty linkProperty,
            HolderStatus holderStatus, IDbTransaction transaction)
        {
            return GetLinkedGroups(currentLanguage, linkProperty, holderStatus, linkProperty.LinkedLoadingType, transaction);
        }

        /// <summary>
        /// Groups the link collection property of its holder points at (rows of
        /// ItemsLinks_{property catalog} with LinkType 2), each with its link values.
        /// </summary>
        public static Dictionary<long, Group> GetLinkedGroups(ContentLanguage currentLanguage, LinkCollectionProperty linkProperty,
            HolderStatus holderStatus, LoadingType loadingType, IDbTransaction transaction)
        {
            var groups = GetGroups(Holders.LinkedArguments(DbItems.Group, currentLanguage, linkProperty, holderStatus, loadingType, transaction));
            foreach (Group gr in groups.Values)
                gr.CurrentLink = Holders.LinkOf(gr._rowValues);
            return groups;
        }
        #endregion

        #region Mass operations
        public static long Delete(long catalogId, FilterManager filterManager)
        {
            return Delete(catalogId, filterManager, null);
        }

        /// <summary>
        /// Deletes the groups of the catalog the filter selects; returns how many.
        /// </summary>
        public static long Delete(long catalogId, FilterManager filterManager, IDbTransaction transaction)
        {
            return Holders.Delete(DbItems.Group, catalogId, filterManager, transaction);
        }

        /// <summary>
        /// Sets the given fields of the groups the filter selects; returns the rows changed.
        /// </summary>
        public static long Update(ContentLanguage currentLanguage, long catalogId, FilterManager filterManager,
            List<Pair<SearchField, object>> fields, IDbTransaction transaction)
        {
            return Holders.Update(DbItems.Group, currentLanguage, catalogId, filterManager, fields, transaction);
        }
        #endregion

        public override object Clone()
        {
            // MemberwiseClone shares every reference, so the properties dictionary is cloned and
            // the lazy collections are cleared for the copy to rebuild. _rowValues, CurrentLink
            // and AdditionalFields stay shared with the original.
            var copy = (Group)MemberwiseClone();
            if (_properties != null)
                copy._properties = Utils.CloneDictionary(_properties);
            copy._globalProperties = null;
            copy._aliasProperties = null;
            copy._propertiesGroups = null;
            copy._subGroups = null;
            copy._items = null;
            copy._localPropertiesGroups = null;
            return copy;
        }
    }
}
