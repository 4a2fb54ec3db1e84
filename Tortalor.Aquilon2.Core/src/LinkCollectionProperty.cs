/*
 * Keeps a catalog property whose value is a set of links from its holder, an item or a group, to
 * items or groups of another catalog, stored as rows in per-catalog ItemsLinks_{id} tables. The
 * link settings (target catalog, target entry kind and back-link property) live as key:value
 * tokens in AdditionalInfo and are read and written through GetAddInfoValue and CombineAddInfo.
 * When a back-link property is set, LinkItems and LinkGroups write a forward row in this catalog's
 * table, and a mirror row through the far entry's back-link property, all in one transaction that
 * their public wrappers open and commit. LinkedString turns the link set into a comma-separated ID
 * list, and when assigned it unlinks everything and links the parsed IDs again. LinkedItems,
 * LinkedGroups and the two counts are lazy caches that the link and unlink methods update in
 * memory as rows are written or deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Tortalor.KORM;
using static Tortalor.KORM.ORM;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Represents property that has multiple links to the set of Items or Groups
    /// </summary>
    [Serializable()]
    [ClassMap("Properties_{CatalogId}")]
    public class LinkCollectionProperty: Property
    {
        #region Private fields

        /// <summary>
        /// Selected catalog of the linked entries, and the field behind both CurrentCatalog and
        /// ObjectValue; 0 stands for not chosen, and the CurrentCatalog getter replaces it with the
        /// default catalog on first read.
        /// </summary>
        [PropertyValue]
        private long _currentCatalog = 0;
        /// <summary>
        /// Cached result of LinkedString. Null means not built: the getter fills it, the setter
        /// stores the requested text, and a failure in either resets it to null.
        /// </summary>
        private string _ids = null;
        /// <summary>
        /// Loading mode handed to Item.GetLinkedItems and Group.GetLinkedGroups when the link
        /// caches are filled; it starts as global properties and is changed through
        /// LinkedLoadingType.
        /// </summary>
        private LoadingType _linkedLoadingType = LoadingType.GlobalProperties;

        /// <summary>
        /// Keys of the key:value tokens kept in AdditionalInfo for the target catalog, the target
        /// entry kind and the back-link property on the target side.
        /// </summary>
        const string defaultCatalogStr = "defcatid";
        const string EntityTypeStr = "enttype";
        const string DefPropertyStr = "defprop";

        /// <summary>
        /// Link caches keyed by entry ID. Null means not loaded; LinkItems and LinkGroups load them
        /// inside their transaction before checking for duplicates, and UnLinkAll resets them to
        /// empty dictionaries.
        /// </summary>
        protected Dictionary<long, Item> _linkedItems = null;
        Dictionary<long, Group> _linkedGroups = null;

        /// <summary>
        /// Cached link counts where -1 means not counted; the count getters then take the cache
        /// size or query ItemsLinks, and the link methods add to them as rows are written.
        /// </summary>
        long _linkedItemsCount = -1;
        long _linkedGroupsCount = -1;
        #endregion

        #region Ctors
        /// <summary>
        /// Sets none of the defcatid, enttype or defprop tokens itself, so the link settings depend
        /// entirely on what AdditionalInfo already holds.
        /// </summary>
        public LinkCollectionProperty() : base()
        {
            Init("0", PropertyType.LinkCollectionProperty);
        }

        public LinkCollectionProperty(ContentLanguage currentLanguage, long defaultCatalog, DbItems entitytype)
            : base(currentLanguage)
        {
            // Each setter rewrites AdditionalInfo through CombineAddInfo. Starting from an empty
            // AdditionalInfo, catalog 12 and an entity kind whose integer is 1 give " defcatid:12
            // enttype:1".
            DefaultCatalogId = defaultCatalog;
            DestEntityType = entitytype;
            Init("0", PropertyType.LinkCollectionProperty);
        }

        /// <summary>
        /// Same as the previous constructor, but it also places the property in catalogId through
        /// the base constructor.
        /// </summary>
        public LinkCollectionProperty(ContentLanguage currentLanguage, long catalogId, long defaultCatalog, DbItems entitytype): base(currentLanguage, catalogId)
        {
            DefaultCatalogId = defaultCatalog;
            DestEntityType = entitytype;
            Init("0", PropertyType.LinkCollectionProperty);
        }

        /// <summary>
        /// Identifies an existing property by catalog and ID; LinkItems and LinkGroups build the
        /// back-link property this way and then call Select on it.
        /// </summary>
        public LinkCollectionProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("0", PropertyType.LinkCollectionProperty);
        }

        /// <summary>
        /// Takes the full state and only forwards it to the base, without calling Init; Clone uses
        /// it to copy a property.
        /// </summary>
        public LinkCollectionProperty(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus, long catalogId, long groupId, PropertyType ptype, object value, PropertiesGroup group, bool isGlobal, bool isLigual, bool isMain, bool isGroup, long holderId, string additionalInfo, string defaultValue, string alias, bool isRequired, bool isUnique, bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, catalogId, groupId, ptype, value, group, isGlobal, isLigual, isMain, isGroup, holderId, additionalInfo, defaultValue, alias, isRequired, isUnique, isSystem)
        {

        }
        #endregion

        #region Properties

        /// <summary>
        /// Catalog of the entries currently linked. LinkItems, LinkGroups and _linkGroup set it
        /// from the first new entry when needed and require every further new entry to come from
        /// it.
        /// </summary>
        [PropertyMap(Ignore=true)]
        public virtual long CurrentCatalog
        {
            get {
                // Zero means "not chosen yet" and falls back to the default catalog. If
                // AdditionalInfo has no defcatid, this stores and returns -1.
                if (_currentCatalog == 0)
                {
                    _currentCatalog = DefaultCatalogId;
                }
                return _currentCatalog;            
            }
            set 
            {
                // Only a different value marks the property changed; assigning the same value
                // leaves IsChanged as it was.
                if (_currentCatalog != value)
                {                
                    IsChanged = true;
                }
                _currentCatalog = value;
            }
        }

        /// <summary>
        /// Exposes _currentCatalog, boxed as a long, as the generic value of this property.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public override object ObjectValue
        {
            get
            {
                // This reads the field directly, so it can return 0 where CurrentCatalog would
                // return the default catalog.
                return _currentCatalog;
            }
            set
            {
                // The cast throws InvalidCastException unless the value is a boxed long; an int or
                // a string is rejected.
                if (_currentCatalog != (long)value)
                {
                    IsChanged = true;
                }
                _currentCatalog = (long)value;
            }
        }

        /// <summary>
        /// Comma-separated IDs of the linked entries of the kind named by DestEntityType, cached in
        /// _ids. Reading goes through LinkedItems or LinkedGroups, and writing replaces the whole
        /// set of links and back links.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string LinkedString
        {
            get
            {
                // Without both a target catalog and a back-link property, no links can be
                // resolved, so the string stays empty and is not cached.
                if (DefaultCatalogId <= 0 || DefaultPropertyId <= 0)
                    return "";
                //чтение
                if (_ids == null)
                {
                    try
                    {
                        LinkCollectionProperty p = this;
                        StringBuilder ids = new StringBuilder();
                        // Any kind other than item or group leaves the builder empty, so "" is
                        // cached.
                        if (this.DestEntityType == DbItems.Item)
                        {
                            if (p.LinkedItems != null && p.LinkedItems.Count > 0)
                            {
                                foreach (Item i in p.LinkedItems.Values)
                                {
                                    // IDs follow the enumeration order of the dictionary, and each
                                    // is followed by ", " until the trim below.
                                    ids.AppendFormat("{0}, ", i.ID);
                                }
                                // Strips the trailing ", " left by the loop. For example, IDs 5
                                // and 9 give "5, 9, " and then "5, 9".
                                if (ids.Length > 0)
                                    ids = ids.Remove(ids.Length - 2, 2);
                            }

                        }
                        else if (this.DestEntityType == DbItems.Group)
                        {
                            if (p.LinkedGroups != null && p.LinkedGroups.Count > 0)
                            {
                                // Groups are formatted the same way; for example, groups 3 and 4
                                // give "3, 4".
                                foreach (Group i in p.LinkedGroups.Values)
                                {
                                    ids.AppendFormat("{0}, ", i.ID);
                                }
                                if (ids.Length > 0)
                                    ids = ids.Remove(ids.Length - 2, 2);
                            }
                        }
                        // An empty set is cached as "" too, so later reads skip the database until
                        // the setter or a failure resets _ids.
                        _ids = ids.ToString();

                    }
                    catch
                    {
                        // A failure leaves the cache null so that the next read tries again, and
                        // this read then returns "".
                        _ids = null;
                    }
                }
                if (_ids == null)
                    return "";
                else
                    return _ids;
            }
            set
            {
                //запись
                try
                {
                    // Both start empty, so an empty value, or a kind other than item or group,
                    // writes no new links below.
                    Dictionary<long, Item> _items = new Dictionary<long, Item>();
                    Dictionary<long, Group> _groups = new Dictionary<long, Group>();
                    // The value is compared against the cached string, so an equal string still
                    // unlinks and relinks everything below but does not mark the property changed.
                    if (_ids != value)
                    {
                        this.IsChanged = true; //Чтобы при сохранении происходили все необходимые действия.
                    }
                    // The requested text is cached as given, so the getter returns it even when
                    // some IDs are not found in the default catalog and get no link.
                    this._ids = value;
                    // Every existing link and back link is removed before the new set is written.
                    // If loading or linking fails afterwards, the old links are not restored by
                    // this setter.
                    this.UnLinkAll();
                    // The back-link property decides whether the targets are loaded with global or
                    // local properties, so that the back-link property is present on each loaded
                    // entity.
                    Property p = Property.GetPropertyObject(BaseInfo.ConfigSettings.DefaultLanguage, this.DefaultCatalogId, this.DefaultPropertyId);
                    if (value != "")
                    {
                        // The search is limited to the default catalog and runs with
                        // HolderStatus.All, so entries of any holder status can be linked.
                        LoadingArguments largs = new LoadingArguments(this.DefaultCatalogId);
                        largs.holderStatus = HolderStatus.All;
                        if (p.IsGlobal)
                        {
                            largs.loadingType = LoadingType.GlobalProperties;
                            largs.properties = new List<long>();
                            largs.properties.Add(p.ID);
                        }
                        else
                        {
                            largs.loadingType = LoadingType.LocalProperties;
                        }
                        largs.currentLanguage = this.CurrentLanguage;
                        // IdList parses every token as a long, so a non-numeric ID throws here and
                        // ends in the catch below with _ids cleared.
                        largs.filterManager.Conditions.Add(new SearchCondition(DbItemField.ID, SearchSign.In, LogicOperators.AND, IdList(value)));
                        // Only the dictionary for DestEntityType is filled; the other keeps its
                        // empty instance from above.
                        if (this.DestEntityType == DbItems.Item)
                        {
                            _items = Item.GetItems(largs);
                        }
                        else if (this.DestEntityType == DbItems.Group)
                        {
                            _groups = Group.GetGroups(largs);
                        }
                    }

                    // LinkItems and LinkGroups open their own connection and transaction, separate
                    // from the one UnLinkAll used, and their boolean result is not checked here.
                    if (this.DestEntityType == DbItems.Item && _items.Values.Count > 0)
                    {
                        LinkItems(_items);
                    }
                    else if (this.DestEntityType == DbItems.Group && _groups.Values.Count > 0)
                    {
                        LinkGroups(_groups);
                    }
                }
                catch
                {
                    this._ids = null;
                    this.IsChanged = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// This property has no string form, so reads give "" and writes are ignored; the link set
        /// is read and written through LinkedString instead.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
           get { return ""; }
           set { }
        }

        public override string _systemColumnType
        {
            get
            {
                // Global properties keep their value in a bigint column, and non-global ones in an
                // IntData column type.
                if (this.IsGlobal == true)
                    return "bigint";
                else
                    return "IntData";
            }
            // The column type is derived from IsGlobal, so assignments have no effect.
            set
            {}
        }

        /// <summary>
        /// Target catalog of the links, parsed from the defcatid token; for example, AdditionalInfo
        /// "defcatid:12 enttype:1" gives 12.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public virtual long DefaultCatalogId
        {
            get
            {
                long t;
                bool issuccess = long.TryParse(GetAddInfoValue(defaultCatalogStr), out t);
                if (issuccess)
                {
                    return t;
                }
                else
                {
                    // -1 marks a missing or unparsable default catalog. Callers test for > 0 or !=
                    // -1.
                    return -1;
                }
            }
            set
            {
                // CombineAddInfo replaces an existing defcatid token or appends one, and the
                // result is stored back into AdditionalInfo.
                AdditionalInfo = CombineAddInfo(defaultCatalogStr, value.ToString());
            }
        }

        /// <summary>
        /// Kind of entry the links point to, stored in the enttype token as the enum's integer
        /// value; LinkedString and its setter branch on it.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public DbItems DestEntityType
        {
            get
            {
                int t = -1;
                bool issuccess = int.TryParse(GetAddInfoValue(EntityTypeStr), out t);
                if (issuccess)
                {
                    return (DbItems)t;
                }
                else
                {
                    // Reading this with no parsable enttype throws, and LinkedString's getter has
                    // no handler for it.
                    throw new Exception();
                }
            }
            set
            {
                AdditionalInfo = CombineAddInfo(EntityTypeStr, ((int)value).ToString());
            }
        }

        /// <summary>
        /// Back-link property, parsed from the defprop token: the property on each target entry
        /// that holds the mirror link pointing back at this holder.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public long DefaultPropertyId
        {
            get
            {
                long t = -1;
                bool issuccess = long.TryParse(GetAddInfoValue(DefPropertyStr), out t);
                if (issuccess)
                {
                    return t;
                }
                else
                {
                    // -1 means no back-link property. LinkItems refuses to run unless this is > 0.
                    return -1;
                }
            }
            set
            {
                // LinkItems and LinkGroups call this setter on the far-side property, so that
                // property's AdditionalInfo is rewritten in memory as well.
                AdditionalInfo = CombineAddInfo(DefPropertyStr, value.ToString());
            }
        }

        public string GetAddInfoValue(string key)
        {

            // AdditionalInfo is a space-separated list of "key:value" tokens, for example
            // "defcatid:12 enttype:1 defprop:40". The first token containing "key:" wins, so a key
            // that is a suffix of another key's name could match the wrong token.
            string[] newAdds = this.AdditionalInfo.Split(' ');
            string result = "";
            foreach (string i in newAdds)
            {
                // The match is case-insensitive, but the offset below is found with a
                // case-sensitive IndexOf, so a token whose key differs only in case gives -1 and
                // the substring starts at the wrong place.
                if (i.ToLower().IndexOf(key.ToLower() + ":") > -1)
                {
                    // The value is the rest of the token after "key:", so "defcatid:12" yields
                    // "12", and a bare "defcatid:" yields "", which reads as absent.
                    result = i.Substring(i.IndexOf(key+":")+(key+":").Length);
                    break;
                }
            }
            // Returns "" when the key is absent, and callers treat "" as "not set" because
            // TryParse on it fails.
            return result;

        }

        /// <summary>
        /// Returns the new AdditionalInfo text with key set to value but does not assign it; each
        /// setter stores the result itself.
        /// </summary>
        public string CombineAddInfo(string key, string value)
        {
            string adds = "";
            // An absent key is appended. Without a leading space the first key would still be
            // found, because the split yields an empty first token.
            if (this.GetAddInfoValue(key) == "")
            {
                // For example, AdditionalInfo "defcatid:12" with enttype 1 becomes "defcatid:12
                // enttype:1".
                adds = this.AdditionalInfo + " " + key + ":" + value.ToString();
            }
            else
            {
                // Otherwise every token for this key is dropped and the new pair is put at the
                // end, so keys get reordered. For example, "defcatid:12 enttype:1" updated with
                // defcatid=7 becomes "enttype:1 defcatid:7".
                string[] newAdds = this.AdditionalInfo.Split(' ');
                StringBuilder sb = new StringBuilder();
                foreach (string i in newAdds)
                {
                    if (i.ToLower().IndexOf(key.ToLower() + ":") == -1)
                    {
                        // Kept tokens stay in their order, each followed by a space, so the new
                        // pair lands after them.
                        sb.AppendFormat("{0} ", i);
                    }
                }
                // Trim removes spaces left by empty tokens; for example, " defcatid:12 enttype:1"
                // updated with enttype 2 becomes "defcatid:12 enttype:2".
                adds = (sb.ToString() + key + ":" + value).Trim();
            }
            return adds;
        }

        /// <summary>
        /// Changing it affects only later loads; entries already cached in LinkedItems or
        /// LinkedGroups are not reloaded.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public LoadingType LinkedLoadingType
        {
            get
            {
                return _linkedLoadingType;
            }
            set
            {
                _linkedLoadingType = value;
            }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<long, Item> LinkedItems
        {
            get
            {
                // Lazy load. It is skipped when there is no default catalog, so it can return
                // null, and callers must check for that.
                if (_linkedItems == null && DefaultCatalogId > 0)
                {
                    Catalog currentCatalog = null;
                    // When the catalog cache is current, the catalog is taken from it by language
                    // and ID; otherwise it is read from the database.
                    if (CatalogsCache.IsActual)
                    {
                        currentCatalog = CatalogsCache.Catalogs[CurrentLanguage.ID][DefaultCatalogId];
                    }
                    else
                    {
                        currentCatalog = new Catalog(CurrentLanguage, DefaultCatalogId);
                        currentCatalog.Select();
                    }
                    HolderStatus status = HolderStatus.Active;
                    // Only revisioned catalogs follow the holder's status; otherwise only active
                    // linked items are loaded.
                    if (currentCatalog.Type == CatalogType.Revisioned)
                    {
                        status = Holder.Status;
                    }
                    // No transaction is passed, so this load runs on its own, and its result stays
                    // cached until LinkedItems is assigned or UnLinkAll resets it.
                    _linkedItems = Item.GetLinkedItems(CurrentLanguage, this, status, this.LinkedLoadingType, null);
                }
                return _linkedItems;
            }
            set
            {
                // Assigning null makes the next read load again, provided a default catalog is
                // set.
                _linkedItems = value;
            }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<long, Group> LinkedGroups
        {
            get
            {
                if (_linkedGroups == null)
                {
                    // Unlike LinkedItems, this has no catalog check and always reads
                    // Holder.Status, so Holder must be set.
                    _linkedGroups = Group.GetLinkedGroups(CurrentLanguage, this, Holder.Status, this.LinkedLoadingType, null);
                }
                return _linkedGroups;
            }
            // Assigning null makes the next read load the groups again.
            set { _linkedGroups = value; }
        }

        [PropertyMap(Ignore=true)]
        public long LinkedItemsCount
        {
            get{
                // -1 means "not counted". Cached dictionaries are used when present, so the count
                // does not hit the database.
                if (_linkedItemsCount == -1)
                {
                    if (_linkedItems != null)
                        _linkedItemsCount = _linkedItems.Count;
                    else
                        _linkedItemsCount = GetLinkedCount(DbItems.Item, -1);
                }
                return _linkedItemsCount;
            }
            // UnLinkAll sets this to 0, and assigning -1 makes the next read count again.
            set { _linkedItemsCount = value; }
        }

        [PropertyMap(Ignore=true)]
        public long LinkedGroupsCount
        {
            get
            {
                if (_linkedGroupsCount == -1)
                {
                    if (_linkedGroups != null)
                        _linkedGroupsCount = _linkedGroups.Count;
                    else
                        _linkedGroupsCount = GetLinkedCount(DbItems.Group, -1);
                }
                return _linkedGroupsCount;
            }
            // Same contract as LinkedItemsCount, for group links.
            set { _linkedGroupsCount = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Used for the Value1, Value2 and Value3 fields of each link row, which are written
        /// between single quotes; a null value becomes an empty literal.
        /// </summary>
        private static string SqlText(object value)
        {
            // Doubles single quotes so that a value can sit inside a '...' SQL literal.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Turns "5, ,9" into "5, 9". Empty tokens are skipped, and any non-integer token throws
        /// FormatException or OverflowException.
        /// </summary>
        private static string IdList(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string part in value.Split(','))
            {
                string s = part.Trim();
                if (s.Length == 0)
                    continue;
                // NumberStyles.Integer allows surrounding spaces and a sign but no inner spaces or
                // separators, and InvariantCulture keeps parsing the same under any thread
                // culture; for example, "1 2" throws.
                long id = long.Parse(s, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
                if (sb.Length > 0)
                    sb.Append(", ");
                // Writing back the parsed number normalizes each ID; for example, "007" becomes
                // "7".
                sb.Append(id.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        internal override void BeforeDelete(IDbTransaction tran)
        {
            // Removes this holder's outgoing links in its own catalog, then the back links stored
            // in the default catalog's table.
            DataQueries.Command(String.Format("DELETE FROM ItemsLinks_{0} \r\n" +
                    "                    WHERE SourcePropId = {1} and SourceItemId = {2}", CatalogId, ID, HolderId), tran);

            // Back links are matched by DestPropId equal to this property's ID and DestItemId
            // equal to the holder, which is the pair the far side writes for an item holder.
            DataQueries.Command(String.Format("DELETE FROM ItemsLinks_{0} \r\n" +
                    "                    WHERE DestPropId = {1} and DestItemId = {2}", DefaultCatalogId, ID, HolderId), tran);

            base.BeforeDelete(tran);
        }

        private long GetLinkedCount(DbItems dbItems, long destid)
        {
            // A holder ID of -1 is a property definition not attached to an entry, so there is
            // nothing to count.
            if (HolderId == -1)
                throw new Exception("HolderId = -1 - Property is abstract");
            // For example, catalog 3, property 40 and item holder 7 counting items give a query on
            // ItemsLinks_3 filtered by SourceCatalogId = 3, SourcePropId = 40, SourceItemId = 7
            // and LinkType = 1.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(" select count(*) from ItemsLinks_{0} where SourceCatalogId = {0} ",
               CatalogId);
            sb.AppendFormat("and SourcePropId = {0}", ID);
            if (IsGroup)
            {
                sb.AppendFormat(" and SourceGroupId = {0} ", HolderId);
            }
            else
            {
                sb.AppendFormat(" and SourceItemId = {0} ", HolderId);
            }

            // LinkType codes are 1 for item, 2 for group and 3 for catalog. A destid of -1 counts
            // every link of that kind.
            if (dbItems == DbItems.Item)
            {
                sb.AppendFormat(" and LinkType = 1");
                
                if (destid != -1)
                {
                    sb.AppendFormat(" and DestItemId = {0}", destid);
                }
            }
            else if (dbItems == DbItems.Group)
            {
                sb.AppendFormat(" and LinkType = 2");
                if (destid != -1)
                {
                    sb.AppendFormat(" and DestGroupId = {0}", destid);
                }
            }
            else if (dbItems == DbItems.Catalog)
            {
                sb.AppendFormat(" and LinkType = 3");
            }
            // count(*) yields a number even when no rows match, so an unlinked holder gets 0.
            return Convert.ToInt64(DataQueries.GetScalar(sb.ToString()));
        }

        /// <summary>
        /// Queries the database directly rather than the cached LinkedItems, outside any
        /// transaction, and throws when HolderId is -1.
        /// </summary>
        public bool ContainsItem(long itemid)
        {
            return (GetLinkedCount(DbItems.Item,itemid) > 0);
        }

        /// <summary>
        /// Same as ContainsItem, for a linked group.
        /// </summary>
        public bool ContainsGroup(long groupid)
        {
            return (GetLinkedCount(DbItems.Group, groupid) > 0);
        }

        /// <summary>
        /// Removes links of all three kinds in a new transaction.
        /// </summary>
        public bool UnLinkAll()
        {
            return UnLinkAll(true, true, true);
        }

        /// <summary>
        /// Wraps the four-argument overload in its own connection and transaction; true means
        /// committed, and on failure it rethrows or logs and returns false depending on
        /// Logs.LoggingType.
        /// </summary>
        public bool UnLinkAll(bool items, bool groups, bool catalogs)
        {
            bool success = false;
            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    connection.Open();
                    tran = connection.BeginTransaction();
                    UnLinkAll(items, groups, catalogs, tran);
                    tran.Commit();
                    success = true;
                }
                catch (Exception ex)
                {
                    // Rollback restores the rows, but a cache reset already done by the inner call
                    // stays in memory.
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    {
                        // "throw ex" resets the stack trace. The logging mode decides between
                        // rethrowing and returning false.
                        throw ex;
                    }
                    else
                    {
                        (new Logs(1, "Cannot unlink all items for LinkCollectionProperty, Error: " + ex.Message, ex.StackTrace)).InsertIdentity();
                        success = false;
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return success;
        }

        /// <summary>
        /// Runs two deletes in the caller's transaction: this property's forward rows in its own
        /// catalog table, then the mirror rows in the default catalog's table.
        /// </summary>
        public void UnLinkAll(bool items, bool groups, bool catalogs, IDbTransaction transaction)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(" DELETE FROM ItemsLinks_{0} WHERE ", this.CatalogId);
            // With HolderId -1 the holder filter is left out, so the delete covers this property's
            // links for every holder.
            if (this.HolderId != -1)
            {
                if (!this.IsGroup)
                {
                    sb.AppendFormat(" SourceItemId = {0} and ", HolderId);
                }
                else
                {
                    sb.AppendFormat(" SourceGroupId = {0} and ", HolderId);
                }
            }
            // For example, item holder 7, property 40 and all flags on give DELETE FROM
            // ItemsLinks_{CatalogId} WHERE SourceItemId = 7 and ( SourcePropId = 40 and ( LinkType
            // = 1 or LinkType = 2 or LinkType = 3)).
            sb.AppendFormat(" ( SourcePropId = {0} and (", this.ID);

            // When all three flags are false, nothing is run and the cached collections are left
            // unchanged.
            if (items || groups || catalogs)
            {
                if (items)
                {
                    sb.Append(" LinkType = 1 or");
                }
                if (groups)
                {
                    sb.Append(" LinkType = 2 or");
                }
                if (catalogs)
                {
                    sb.Append(" LinkType = 3");
                }
                // Trims a trailing " or". For example, items alone gives "LinkType = 1 or", which
                // becomes "LinkType = 1".
                if (sb[sb.Length - 1] == 'r')
                {
                    sb.Remove(sb.Length - 2, 2);
                }

                sb.Append(")");

                sb.Append(")");

                DataQueries.Command(sb.ToString(), transaction);

                sb = new StringBuilder();

                // Back links live in the target catalog's table, where they are keyed by the
                // back-link property and point at this holder.
                sb.AppendFormat(" DELETE FROM ItemsLinks_{0} WHERE ", this.DefaultCatalogId);
                if (this.HolderId != -1)
                {
                    if (!this.IsGroup)
                    {
                        sb.AppendFormat(" DestItemId = {0} and ", HolderId);
                    }
                    else
                    {
                        sb.AppendFormat(" DestGroupId = {0} and ", HolderId);
                    }
                }
                // Mirror rows have the back-link property as their source property, so they are
                // found by DefaultPropertyId here.
                sb.AppendFormat(" SourcePropId = {0} and (", this.DefaultPropertyId);
                if (items)
                {
                    // An item source row has SourceGroupId 0 and a group source row has
                    // SourceItemId 0, which is how these filters pick the kind of back link.
                    sb.Append(" SourceGroupId = 0 or");
                }
                if (groups)
                {
                    // With items and groups both on, the filter reads "SourceGroupId = 0 or
                    // SourceItemId = 0".
                    sb.Append(" SourceItemId = 0 ");
                }
                if (sb[sb.Length - 1] == 'r')
                {
                    sb.Remove(sb.Length - 2, 2);
                }

                sb.Append(")");

                DataQueries.Command(sb.ToString(), transaction);

                // The caches are reset to empty rather than null, so they are not lazily reloaded
                // from the database.
                if (items)
                {
                    this.LinkedItems = new Dictionary<long, Item>();
                    this.LinkedItemsCount = 0;
                }
                if (groups)
                {
                    this.LinkedGroups = new Dictionary<long, Group>();
                    this.LinkedGroupsCount = 0;
                }
            }
            return;
        }

        /// <summary>
        /// Opens a connection and delegates to the connection overload, which runs the delete in a
        /// transaction.
        /// </summary>
        public override bool Delete()
        {
            bool success = false;
            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                connection.Open();
                success = Delete(connection);
                connection.Close();
            }
            return success;
        }

        /// <summary>
        /// Begins a transaction on the given connection, which must already be open, and returns
        /// false only when the logging mode logs the error instead of rethrowing it.
        /// </summary>
        protected override bool Delete(IDbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }
            IDbTransaction tran = null; 
            try
            {
                tran = connection.BeginTransaction();
                this.Delete(tran);
                tran.Commit();
            }
            catch (Exception ex)
            {
                if (tran != null) tran.Rollback();
                if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                {
                    throw ex;
                }
                else
                {
                    (new Logs(1, "Cannot delete LinkCollectionProperty from DB, Error: " + ex.Message, ex.StackTrace)).InsertIdentity();
                    return false;
                }
            }
            return true;
        }

        public override bool Delete(IDbTransaction transaction)
        {

            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            if (transaction.Connection == null)
            {
                throw new ArgumentNullException("transaction.Connection");
            }
            // All of this property's links are removed for every holder, and back links are not
            // touched here.
            string sql = "DELETE FROM ItemsLinks_" + CatalogId + " WHERE SourcePropId = " + ID;
            // The statement runs first, so the link rows are gone before the base delete runs in
            // the same transaction.
            DataQueries.Command(sql, transaction);    
            

            return base.Delete(transaction);
        }

        /// <summary>
        /// Writes one item link outside any transaction.
        /// </summary>
        private bool _linkItem(Item it, CurrentLink link)
        {
            return _linkItem(it, link, null);
        }

        /// <summary>
        /// Writes one link row without checking for duplicates or updating the cached dictionary.
        /// It is used to write back links on the far side.
        /// </summary>
        protected virtual bool _linkItem(Item it, CurrentLink link, IDbTransaction tran)
        {
            StringBuilder sql = new StringBuilder();
            // An item holder fills SourceItemId and leaves SourceGroupId 0, and a group holder
            // does the reverse. The Value columns carry the target's language ID as a suffix, so
            // language 2 writes Value1_2, Value2_2 and Value3_2.
            if (!this.IsGroup)
            {
                sql.AppendFormat(" insert into ItemsLinks_{0} " +
                "(SourceCatalogId, SourceGroupId, SourceItemId, SourcePropId, " +
                "DestCatalogId, DestGroupId, DestItemId, DestPropId, " +
                "LinkType, " +
                "Value1_{9}, Value2_{9}, Value3_{9})" +
                " values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, '{10}', '{11}', '{12}') ",
                    CatalogId, 0, HolderId, ID, it.CatalogId, it.GroupId, it.ID, DefaultPropertyId, (int)DbItems.Item, it.CurrentLanguage.ID, SqlText(link.Value1), SqlText(link.Value2), SqlText(link.Value3));
            }
            else
            {
                sql.AppendFormat(" insert into ItemsLinks_{0} " +
                "(SourceCatalogId, SourceGroupId, SourceItemId, SourcePropId, " +
                "DestCatalogId, DestGroupId, DestItemId, DestPropId, " +
                "LinkType, " +
                "Value1_{9}, Value2_{9}, Value3_{9})" +
                " values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, '{10}', '{11}', '{12}') ",
                    CatalogId, this.HolderId, 0, ID, it.CatalogId, it.GroupId, it.ID, DefaultPropertyId, (int)DbItems.Item, it.CurrentLanguage.ID, SqlText(link.Value1), SqlText(link.Value2), SqlText(link.Value3));
            }

            // This links item rows only (LinkType 1), and the group variant uses 0 for the item
            // ID.
            this.CurrentCatalog = it.CatalogId;

            // LinkItems and LinkGroups pass their transaction, so the mirror row commits or rolls
            // back with the forward rows.
            if (tran != null)
            {
                DataQueries.Command(sql.ToString(), tran);
            }
            else
            {
                DataQueries.Command(sql.ToString());
            }
            
            // If _linkedItemsCount is still -1 here, this yields 0 rather than a real count.
            _linkedItemsCount++;
            return true;
        }

        /// <summary>
        /// Wraps the item in a one-entry dictionary and links it in a new transaction through
        /// LinkItems.
        /// </summary>
        public bool LinkItem(Item it)
        {
            Dictionary<long, Item> _items = new Dictionary<long, Item>();
            _items.Add(it.ID, it);
            return LinkItems(_items);
        }

        /// <summary>
        /// Same, but in the caller's transaction, where exceptions reach the caller.
        /// </summary>
        public void LinkItem(Item it, IDbTransaction tran)
        {
            Dictionary<long, Item> _items = new Dictionary<long, Item>();
            _items.Add(it.ID, it);
            LinkItems(_items, tran);
        }
        #region Links

        /// <summary>
        /// A null dictionary returns false before any connection is opened.
        /// </summary>
        public bool LinkItems(Dictionary<long, Item> items)
        {
            if (items == null)
                return false;
            bool IsSuccess = false;
            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    connection.Open();
                    tran = connection.BeginTransaction();
                    // The forward and mirror rows are written in this one transaction, so a
                    // failure rolls back the rows of the whole call.
                    this.LinkItems(items, tran);
                    tran.Commit();
                    IsSuccess = true;
                }
                catch (Exception ex)
                {
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    {
                        throw ex;
                    }
                    else
                    {
                        (new Logs(1, "Cannot link item Message: " + ex.Message, ex.StackTrace)).InsertIdentity();
                        IsSuccess = false;
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return IsSuccess;
        }

        /// <summary>
        /// Links items in the caller's transaction: for each new item it writes the mirror row at
        /// once through the far property, then inserts all forward rows in one batch.
        /// </summary>
        public virtual bool LinkItems(Dictionary<long, Item> items, IDbTransaction tran)
        {
            // Linking always writes a back link as well, so a missing back-link property is
            // refused up front.
            if (this.DefaultPropertyId <= 0)
            {
                throw new NotSupportedException("DefaultPropertyId");
            }
            if (items == null)
            {
                return false;
            }
            if (_linkedItems == null)
            {
                // The existing links are loaded with HolderStatus.All inside the same transaction,
                // so duplicates are skipped whatever their status.
                _linkedItems = Item.GetLinkedItems(CurrentLanguage, this, HolderStatus.All, this.LinkedLoadingType, tran);
            }
            StringBuilder sql = new StringBuilder();
            // The first item fixes the catalog when none is set. Every item must then come from
            // that one catalog.
            if (CurrentCatalog == 0)
            {
                // The getter turns 0 into DefaultCatalogId, so this loop runs only when defcatid
                // itself is stored as 0.
                foreach (Item i in items.Values)
                {
                   CurrentCatalog = i.CatalogId;
                    break;
                }
            }
            long tmpCat = 0;
            // tmpCat carries the required catalog through the loop; for example, with 12 here, an
            // item from catalog 7 throws below.
            tmpCat = CurrentCatalog;
            LinkCollectionProperty _prop = null;
            // The guard above has already ensured DefaultPropertyId is positive, so this branch
            // runs whenever execution gets here.
            if (this.DefaultPropertyId != -1)
            {
                if (CatalogsCache.IsActual)
                {

                    // The back-link property is looked up in the target catalog. If it is missing,
                    // linking stops before anything is written.
                    if (CatalogsCache.Catalogs[CurrentLanguage.ID][CurrentCatalog].Properties.ContainsKey(DefaultPropertyId))
                    {
                        _prop = (LinkCollectionProperty)CatalogsCache.Catalogs[CurrentLanguage.ID][CurrentCatalog].Properties[DefaultPropertyId];
                    }
                    else
                    {
                        throw new Exception("Cannot back link item Message: Destination property ID:" + DefaultPropertyId
                            + " doesn't exist");
                    }
                }
                else
                {
                    //так медленно
                    _prop = new LinkCollectionProperty(CurrentLanguage, CurrentCatalog, DefaultPropertyId);
                    // Without a current cache, the back-link property is read from the database in
                    // the same transaction.
                    _prop.Select(tran);
                }
            }

            // Counting restarts from the loaded links before new ones are added.
            _linkedItemsCount = _linkedItems.Count;
            foreach (Item it in items.Values)
            {
                // Items that are already linked are skipped without error.
                if (!_linkedItems.ContainsKey(it.ID))
                {
                    if (tmpCat != 0 && tmpCat != it.CatalogId)
                    {
                        // Throwing here rolls back any back links already written in this
                        // transaction by the caller's wrapper.
                        throw new ArgumentException("different catalogs");
                    }
                    // The item's CurrentLink supplies Value1 to Value3, and the same values go
                    // into both the forward row and the mirror row.
                    CurrentLink link = it.CurrentLink;

                    if (!this.IsGroup)
                    {
                        sql.AppendFormat(" insert into ItemsLinks_{0} " +
                        "(SourceCatalogId, SourceGroupId, SourceItemId, SourcePropId, " +
                        "DestCatalogId, DestGroupId, DestItemId, DestPropId, " +
                        "LinkType, " +
                        "Value1_{9}, Value2_{9}, Value3_{9})" +
                        " values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, '{10}', '{11}', '{12}') ",
                            CatalogId, 0, HolderId, ID, it.CatalogId, it.GroupId, it.ID, DefaultPropertyId, (int)DbItems.Item, it.CurrentLanguage.ID, SqlText(link.Value1), SqlText(link.Value2), SqlText(link.Value3));
                        // LinkedItems returns the _linkedItems loaded above, so the cache gains
                        // the item before the batch runs.
                        LinkedItems.Add(it.ID, it);
                    }
                    else
                    {
                        sql.AppendFormat(" insert into ItemsLinks_{0} " +
                        "(SourceCatalogId, SourceGroupId, SourceItemId, SourcePropId, " +
                        "DestCatalogId, DestGroupId, DestItemId, DestPropId, " +
                        "LinkType, " +
                        "Value1_{9}, Value2_{9}, Value3_{9})" +
                        " values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, '{10}', '{11}', '{12}') ",
                            CatalogId, this.HolderId, 0, ID, it.CatalogId, it.GroupId, it.ID, DefaultPropertyId, (int)DbItems.Item, it.CurrentLanguage.ID, SqlText(link.Value1), SqlText(link.Value2), SqlText(link.Value3));
                        LinkedItems.Add(it.ID, it);
                    }
                    tmpCat = it.CatalogId;
                    if (this.DefaultPropertyId != -1 && _prop != null)
                    {
                        LinkCollectionProperty itprop = null;
                        // Reloads a copy of the item when the back-link property is not loaded, so
                        // that the caller's item is not changed.
                        if (!it.Properties.ContainsKey(DefaultPropertyId))
                        {
                            Item tmp = (Item)it.Clone();
                            if(_prop.IsGlobal)
                                tmp.Select(LoadingType.GlobalProperties, tran);
                            else
                                tmp.Select(LoadingType.LocalProperties, tran);

                            if (tmp.Properties.ContainsKey(DefaultPropertyId))
                            {
                                itprop = (LinkCollectionProperty)tmp.Properties[DefaultPropertyId];
                            }
                            else
                            {
                                throw new Exception("Cannot back link item Message: Destination property ID:" + DefaultPropertyId
                                    + " doesn't exist");
                            }                            
                        }
                        else
                        {
                            itprop = (LinkCollectionProperty)it.Properties[DefaultPropertyId];
                        }
                        if (itprop != null)
                        {
                            // Points the far property back at this property, so that its row's
                            // DestPropId refers here.
                            itprop.DefaultPropertyId = this.ID;

                            if (!this.IsGroup)
                            {
                                // A new Item built from this holder's catalog and ID serves as the
                                // mirror target; _linkItem reads its catalog, group, ID and
                                // language.
                                Item holder = new Item(CurrentLanguage, CatalogId, HolderId);
                                
                                // The mirror row is written at once, into the far property's own
                                // catalog table, inside the same transaction.
                                itprop._linkItem(holder, link, tran);
                            }
                            else
                            {
                                Group holder = new Group(CurrentLanguage, CatalogId, HolderId);
                                itprop._linkGroup(holder, link, tran);
                            }
                        }
                    }
                }
            }
            // Every new item matched tmpCat, so CurrentCatalog ends on the catalog of the linked
            // items.
            CurrentCatalog = tmpCat;
            // The forward inserts run as one batch after all the back links. The count adds
            // items.Count, which includes skipped duplicates, so it can overshoot.
            if (sql.Length != 0)
            {
                DataQueries.Command(sql.ToString(), tran);
                _linkedItemsCount += items.Count;
            }
            return true;
        }

        /// <summary>
        /// Unlinks one item outside any transaction.
        /// </summary>
        public void UnLinkItem(Item it)
        {
            Dictionary<long, Item> _items = new Dictionary<long, Item>();
            _items.Add(it.ID, it);
            UnLinkItems(_items, null);
        }

        /// <summary>
        /// Unlinks one item in the caller's transaction.
        /// </summary>
        public void UnLinkItem(Item it, IDbTransaction tran)
        {
            Dictionary<long, Item> _items = new Dictionary<long, Item>();
            _items.Add(it.ID, it);
            UnLinkItems(_items, tran);
        }

        public void UnLinkItems(Dictionary<long, Item> items)
        {
            UnLinkItems(items, null);
        }

        /// <summary>
        /// A null tran runs outside any transaction. The cache update through LinkedItems may
        /// trigger a lazy load and may throw if that returns null.
        /// </summary>
        public void UnLinkItems(Dictionary<long, Item> items, IDbTransaction tran)
        {
            StringBuilder sql = new StringBuilder();

            // Each item adds a forward delete to one batch, and also a mirror delete when a
            // back-link property is set; the item is removed from the cache as it goes.
            foreach (Item it in items.Values)
            {
                if (!this.IsGroup)
                {
                    sql.AppendFormat(" delete from ItemsLinks_{0} where SourceItemId = {1} and SourcePropId = {2} "+
                        " and DestCatalogId = {3} and DestItemId = {4} "+
                        " and LinkType = 1",
                        CatalogId, HolderId, this.ID, it.CatalogId, it.ID);
                    LinkedItems.Remove(it.ID);
                    if (this.DefaultPropertyId != -1)
                    {
                        // The mirror row sits in the item's catalog table, with the item as source
                        // and this holder and property as destination.
                        sql.AppendFormat(" delete from ItemsLinks_{0} where SourceCatalogId = {0} and SourceItemId = {1} and SourcePropId = {2} "+
                        " and DestCatalogId = {3} and DestItemId = {4} and DestPropId = {5} and LinkType = 1",
                        it.CatalogId, it.ID, DefaultPropertyId, CatalogId, HolderId, this.ID);
                    }
                }
                else
                {
                    sql.AppendFormat(" delete from ItemsLinks_{0} where SourceGroupId = {1} and SourcePropId = {2} " +
                        " and DestCatalogId = {3} and DestItemId = {4} " +
                        " and LinkType = 1",
                        CatalogId, HolderId, this.ID, it.CatalogId, it.ID);
                    LinkedItems.Remove(it.ID);
                    if (this.DefaultPropertyId != -1)
                    {
                        // For a group holder, the mirror row is matched by DestGroupId with
                        // LinkType 2.
                        sql.AppendFormat(" delete from ItemsLinks_{0} where SourceCatalogId = {0} and SourceItemId = {1} and SourcePropId = {2} " +
                        " and DestCatalogId = {3} and DestGroupId = {4} and DestPropId = {5} and LinkType = 2",
                        it.CatalogId, it.ID, DefaultPropertyId, CatalogId, HolderId, this.ID);
                    }
                }
            }
            // The whole batch runs as one command, in the given transaction when there is one.
            if(tran == null)
                DataQueries.Command(sql.ToString());
            else
                DataQueries.Command(sql.ToString(), tran);
        }

        /// <summary>
        /// Links one group in a new transaction through LinkGroups.
        /// </summary>
        public bool LinkGroup(Group it)
        {
            Dictionary<long, Group> _groups = new Dictionary<long, Group>();
            _groups.Add(it.ID, it);
            return LinkGroups(_groups);
        }

        /// <summary>
        /// Same, in the caller's transaction.
        /// </summary>
        public void LinkGroup(Group it, IDbTransaction tran)
        {
            Dictionary<long, Group> _groups = new Dictionary<long, Group>();
            _groups.Add(it.ID, it);
            LinkGroups(_groups, tran);
        }

        /// <summary>
        /// Wraps LinkGroups in its own connection and transaction, and rethrows or logs and returns
        /// false depending on Logs.LoggingType.
        /// </summary>
        public bool LinkGroups(Dictionary<long, Group> groups)
        {
            bool IsSuccess = false;
            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    connection.Open();
                    tran = connection.BeginTransaction();
                    this.LinkGroups(groups, tran);
                    tran.Commit();
                    IsSuccess = true;
                }
                catch (Exception ex)
                {
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    {
                        throw ex;
                    }
                    else
                    {
                        (new Logs(1, "Cannot link group Message: " + ex.Message, ex.StackTrace)).InsertIdentity();
                        IsSuccess = false;
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
            return IsSuccess;
        }

        /// <summary>
        /// Unlike LinkItems, there is no DefaultPropertyId guard, so a -1 back-link property skips
        /// back links entirely.
        /// </summary>
        public void LinkGroups(Dictionary<long, Group> groups, IDbTransaction tran)
        {
            // Existing group links are read with every holder status inside the caller's
            // transaction, so duplicates are found whatever their status.
            if (_linkedGroups == null)
            {
                _linkedGroups = Group.GetLinkedGroups(CurrentLanguage, this, HolderStatus.All, this.LinkedLoadingType, tran);
            }
            StringBuilder sql = new StringBuilder();
            // As in LinkItems, this runs only when the stored default catalog is 0, and the first
            // group then sets the catalog.
            if (CurrentCatalog == 0)
            {
                foreach (Group g in groups.Values)
                {
                    CurrentCatalog = g.CatalogId;
                    break;
                }
            }
            long tmpCat = 0;
            tmpCat = CurrentCatalog;
            LinkCollectionProperty _prop = null;
            if (this.DefaultPropertyId != -1)
            {
                if (CatalogsCache.IsActual)
                {
                    if (CatalogsCache.Catalogs[CurrentLanguage.ID][CurrentCatalog].Properties.ContainsKey(DefaultPropertyId))
                    {
                        _prop = (LinkCollectionProperty)CatalogsCache.Catalogs[CurrentLanguage.ID][CurrentCatalog].Properties[DefaultPropertyId];
                    }
                    else
                    {
                        throw new Exception("Cannot back link group Message: Destination property ID:" + DefaultPropertyId
                            + " doesn't exist");
                    }
                }
                else
                {
                    _prop = new LinkCollectionProperty(CurrentLanguage, CurrentCatalog, DefaultPropertyId);
                    _prop.Select(tran);
                }
            }

            // The count restarts from the loaded group links.
            _linkedGroupsCount = _linkedGroups.Count;
            foreach (Group it in groups.Values)
            {
                if (!_linkedGroups.ContainsKey(it.ID))
                {
                    // Every new group must match the catalog held in tmpCat.
                    if (tmpCat != 0 && tmpCat != it.CatalogId)
                    {
                        throw new ArgumentException("different catalogs");
                    }
                    CurrentLink link = it.CurrentLink;

                    if (!this.IsGroup)
                    {
                        // Group targets put the group ID in DestGroupId and 0 in DestItemId, with
                        // the group link type.
                        sql.AppendFormat(" insert into ItemsLinks_{0} " +
                        "(SourceCatalogId, SourceGroupId, SourceItemId, SourcePropId, " +
                        "DestCatalogId, DestGroupId, DestItemId, DestPropId, " +
                        "LinkType, " +
                        "Value1_{9}, Value2_{9}, Value3_{9})" +
                        " values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, '{10}', '{11}', '{12}') ",
                            CatalogId, 0, HolderId, ID, it.CatalogId, it.ID, 0, DefaultPropertyId, (int)DbItems.Group, it.CurrentLanguage.ID, SqlText(link.Value1), SqlText(link.Value2), SqlText(link.Value3));
                        LinkedGroups.Add(it.ID, it);
                    }
                    else
                    {
                        sql.AppendFormat(" insert into ItemsLinks_{0} " +
                        "(SourceCatalogId, SourceGroupId, SourceItemId, SourcePropId, " +
                        "DestCatalogId, DestGroupId, DestItemId, DestPropId, " +
                        "LinkType, " +
                        "Value1_{9}, Value2_{9}, Value3_{9})" +
                        " values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, '{10}', '{11}', '{12}') ",
                            CatalogId, this.HolderId, 0, this.ID, it.CatalogId, it.ID, 0, DefaultPropertyId, (int)DbItems.Group, it.CurrentLanguage.ID, SqlText(link.Value1), SqlText(link.Value2), SqlText(link.Value3));
                        LinkedGroups.Add(it.ID, it);
                    }
                    tmpCat = it.CatalogId;
                    if (this.DefaultPropertyId != -1 && _prop != null)
                    {
                        LinkCollectionProperty itprop = null;
                        // A loaded back-link property on the group is used directly; a null
                        // Properties collection or a missing key falls through to the reload
                        // below.
                        if (it.Properties != null && it.Properties.ContainsKey(DefaultPropertyId))
                        {
                            itprop = (LinkCollectionProperty)it.Properties[DefaultPropertyId];
                        }
                        if (itprop == null)
                        {
                            Group tmp = (Group)it.Clone();
                            // Groups are reloaded with global or local properties to match the
                            // back-link property's scope.
                            if (_prop.IsGlobal)
                                tmp.Select(LoadingType.GlobalProperties, tran);
                            else
                                tmp.Select(LoadingType.LocalProperties, tran);
                            if (tmp.Properties.ContainsKey(DefaultPropertyId))
                            {
                                itprop = (LinkCollectionProperty)tmp.Properties[DefaultPropertyId];
                            }
                            else
                            {
                                throw new Exception("Cannot back link group Message: Destination property ID:" + DefaultPropertyId
                                    + " doesn't exist");
                            }                            
                        }
                        if (itprop != null)
                        {
                            // Points the far property at this one, so that its mirror row's
                            // DestPropId refers here.
                            itprop.DefaultPropertyId = this.ID;
                            if (!this.IsGroup)
                            {
                                Item holder = new Item(CurrentLanguage, CatalogId, HolderId);
                                itprop._linkItem(holder, link, tran);
                            }
                            else
                            {
                                Group holder = new Group(CurrentLanguage, CatalogId, HolderId);
                                itprop._linkGroup(holder, link, tran);
                            }
                        }
                    }
                }
            }
            // CurrentCatalog ends on the catalog of the linked groups.
            CurrentCatalog = tmpCat;
            if (sql.Length != 0)
            {
                DataQueries.Command(sql.ToString(), tran);
                // groups.Count includes groups that were skipped because they were already linked.
                _linkedGroupsCount += groups.Count;
            }
        }

        /// <summary>
        /// Writes one group link outside any transaction.
        /// </summary>
        private bool _linkGroup(Group gr, CurrentLink link)
        {
            return _linkGroup(gr, link, null);
        }

        /// <summary>
        /// Writes one group link row, the kind used for a mirror row when the holder is a group;
        /// unlike _linkItem, it loads its cache first and checks the catalog.
        /// </summary>
        private bool _linkGroup(Group gr, CurrentLink link, IDbTransaction tran)
        {
            if (_linkedGroups == null)
            {
                // An already linked group returns true without writing, which keeps repeated back
                // links idempotent.
                _linkedGroups = Group.GetLinkedGroups(CurrentLanguage, this, HolderStatus.All, tran);
            }
            if (_linkedGroups.ContainsKey(gr.ID))
            {
                return true;
            }
            _linkedGroupsCount = _linkedGroups.Count;
            StringBuilder sql = new StringBuilder();
            // The getter turns 0 into DefaultCatalogId, so a group sets the catalog only when
            // defcatid is stored as 0; otherwise a group from another catalog throws below.
            if (CurrentCatalog == 0)
            {
                CurrentCatalog = gr.CatalogId;
            }
            long tmpCat = 0;
            tmpCat = CurrentCatalog;
            if (tmpCat != 0 && tmpCat != gr.CatalogId)
            {
                throw new Exception("Cannot link group, different catalogs");
            }
            if (!this.IsGroup)
            {
                sql.AppendFormat(" insert into ItemsLinks_{0} " +
                "(SourceCatalogId, SourceGroupId, SourceItemId, SourcePropId, " +
                "DestCatalogId, DestGroupId, DestItemId, DestPropId, " +
                "LinkType, " +
                "Value1_{9}, Value2_{9}, Value3_{9})" +
                " values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, '{10}', '{11}', '{12}') ",
                    CatalogId, 0, HolderId, ID, gr.CatalogId, gr.ID, 0, DefaultPropertyId, (int)DbItems.Group, gr.CurrentLanguage.ID, SqlText(link.Value1), SqlText(link.Value2), SqlText(link.Value3));
                // The group goes into the cache right away, so a second call for it returns true
                // without writing.
                LinkedGroups.Add(gr.ID, gr);
            }
            else
            {
                sql.AppendFormat(" insert into ItemsLinks_{0} " +
                "(SourceCatalogId, SourceGroupId, SourceItemId, SourcePropId, " +
                "DestCatalogId, DestGroupId, DestItemId, DestPropId, " +
                "LinkType, " +
                "Value1_{9}, Value2_{9}, Value3_{9})" +
                " values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, '{10}', '{11}', '{12}') ",
                    CatalogId, this.HolderId, 0, ID, gr.CatalogId, gr.ID, 0, DefaultPropertyId, (int)DbItems.Group, gr.CurrentLanguage.ID, SqlText(link.Value1), SqlText(link.Value2), SqlText(link.Value3));
                LinkedGroups.Add(gr.ID, gr);
            }
            this.CurrentCatalog = gr.CatalogId;
            if (tran != null)
            {
                DataQueries.Command(sql.ToString(), tran);
            }
            else
            {
                DataQueries.Command(sql.ToString());
            }
            // Adds one to the count taken from the cache above.
            _linkedGroupsCount++;
            return true;
        }

        /// <summary>
        /// Runs outside a transaction, so the forward and back deletes are not atomic with other
        /// work.
        /// </summary>
        public void UnLinkGroups(Dictionary<long, Group> groups)
        {
            // Each group adds a forward delete to one batch, and also a mirror delete when a
            // back-link property is set; the group leaves the cache through LinkedGroups.
            StringBuilder sql = new StringBuilder();
            foreach (Group it in groups.Values)
            {
                if (!this.IsGroup)
                {
                    sql.AppendFormat(" delete from ItemsLinks_{0} where SourceCatalogId = {0} and SourceItemId = {1} and SourcePropId = {2} " +
                        " and DestCatalogId = {3} and DestGroupId = {4} and LinkType = 2",
                        CatalogId, HolderId, this.ID, it.CatalogId, it.ID);
                    LinkedGroups.Remove(it.ID);
                    if (this.DefaultPropertyId != -1)
                    {
                        // For an item holder, the mirror row is in the group's catalog table, with
                        // the group as source and this holder as DestItemId.
                        sql.AppendFormat(" delete from ItemsLinks_{0} where SourceCatalogId = {0} and SourceGroupId = {1} and SourcePropId = {2} "+
                        " and DestCatalogId = {3} and DestItemId = {4} and DestPropId = {5} and LinkType = 1",
                        it.CatalogId, it.ID, DefaultPropertyId, CatalogId, HolderId, this.ID);
                    }
                }
                else
                {
                    sql.AppendFormat(" delete from ItemsLinks_{0} where SourceCatalogId = {0} and SourceGroupId = {1} and SourcePropId = {2} " +
                       " and DestCatalogId = {3} and DestGroupId = {4} and LinkType = 2",
                        CatalogId, HolderId, this.ID, it.CatalogId, it.ID);
                    LinkedGroups.Remove(it.ID);
                    if (this.DefaultPropertyId != -1)
                    {
                        // For a group holder, the mirror row points at DestGroupId instead, with
                        // LinkType 2.
                        sql.AppendFormat(" delete from ItemsLinks_{0} where SourceCatalogId = {0} and SourceGroupId = {1} and SourcePropId = {2} "+
                        " and DestCatalogId = {3} and DestGroupId = {4} and DestPropId = {5} and LinkType = 2",
                        it.CatalogId, it.ID, DefaultPropertyId, CatalogId, HolderId, this.ID);
                    }
                }
            }
            // The whole batch runs as one command, with no transaction.
            DataQueries.Command(sql.ToString());
        }

        #endregion Links
        #endregion Methods

        public override object Clone()
        {
            // Author, owner and group objects are passed as null; only their IDs are kept, and the
            // cached links and counts are not copied.
            return new LinkCollectionProperty(this._ID, this._title.Clone().ToString(), this._description.Clone().ToString(), this._metaTitle.Clone().ToString(), this._metaDescription.Clone().ToString(), this._metaKeywords.Clone().ToString(), this._creationDate, this._currentLanguage, null, this._lastChangeAuthorId, this._lastModification, null, this._ownerId, this._sortIndex, this._metaStatus, this._catalogId, this._propertiesGroupId, this._ptype, this._value, null, this._isGlobal, this._isLingual, this._isMain, this._isGroup, this._holderId, this._additionalInfo, this._systemDefaultValue, this._alias, this._isRequired, this._isUnique, this._isSystem);
        }
    }
}
