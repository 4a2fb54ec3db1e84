/*
 * Implements a catalog property whose value links its holder to items or groups in another
 * catalog. Every link setting (destination entity kind, destination catalog, link type and the
 * back-link attribute id) lives as space-separated key:value tokens in AdditionalInfo.
 * GetAddInfoValue parses those tokens, and each setter rewrites them through CombineAddInfo. A
 * primary link is stored on the targets: each linked item or group has its LinkedAttributeId
 * attribute set to this property's HolderId, so lists and counts come from filtered queries. A
 * secondary link stores a single target id in the inherited integer value. Linked lists, counts
 * and the id string are cached lazily and refreshed after each link or unlink.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    ///     Класс - связанное свойство.
    ///     Использует поля из родительского класса:
    ///     _catalogId - id каталога, на котором определено свойство.
    ///     _propertiesGroupId - id группы свойств каталога, которой принадлежит свойство.
    /// </summary>
    [Serializable]
    [ClassMap("Properties_{CatalogId}")]
    public class LinkProperty : IntegerProperty
    {
        #region Поля

        /// <summary>
        /// Cache for LinkedString. Null means it has not been built yet; a failed build or a failed
        /// write resets it to null.
        /// </summary>
        private string _ids;

        /// <summary>
        /// Backing field for InlineProperty; within this class it is only read and written through
        /// that property.
        /// </summary>
        private Property _inlineProperty;

        /// <summary>
        /// Loading depth used when linked items are fetched. Linked groups always load with
        /// GlobalProperties whatever this holds.
        /// </summary>
        private LoadingType _linkedLoadingType = LoadingType.GlobalProperties;

        /// <summary>
        /// Lazy cache behind LinkedItems. GetLinkedItems fills it, and it is replaced after each
        /// primary item link or unlink.
        /// </summary>
        private Dictionary<long, Item> _linkedItems;

        /// <summary>
        /// Lazy cache behind LinkedGroups. GetLinkedGroups fills it, and SetLinkToHolder updates it
        /// in place when groups are linked or unlinked.
        /// </summary>
        private Dictionary<long, Group> _linkedGroups;

        /// <summary>
        /// Read by LinkedItem before it builds a new Item; this class never assigns it.
        /// </summary>
        protected Item _linkedItem;

        /// <summary>
        /// Keys of the key:value tokens kept in AdditionalInfo: lnkattr holds LinkedAttributeId,
        /// destcat the destination catalog, destenttype the DbItems value and linktype the
        /// LinkPropertyType value.
        /// </summary>
        protected const string LinkAttributeIdString = "lnkattr";

        protected const string DestCatalogIdString = "destcat";

        protected const string DestEntityTypeString = "destenttype";

        protected const string LinkTypeString = "linktype";

        protected const string InlinePropertyString = "inlinepty";

        #endregion Поля

        #region Конструкторы

        public LinkProperty()
        {
            // AdditionalInfo is cleared first because each setter below merges its own token into
            // it through CombineAddInfo. Starting from "", DestEntityType produces "
            // destenttype:N" (N being the enum's integer value), and destcat:-1, linktype and
            // lnkattr:-1 are then appended, leaving four tokens.
            AdditionalInfo = "";
            DestEntityType = DbItems.Item;
            DestCatalogId = -1;
            LinkType = LinkPropertyType.None;
            LinkedAttributeId = -1;
            Init("0", PropertyType.LinkProperty);
        }

        public LinkProperty(DbItems destEntity, long destCatalogId, LinkPropertyType linkType)
        {
            AdditionalInfo = "";
            // Same sequence as the parameterless constructor, but the destination kind, catalog
            // and link type come from the caller.
            DestEntityType = destEntity;
            DestCatalogId = destCatalogId;
            LinkType = linkType;
            LinkedAttributeId = -1;
            Init("0", PropertyType.LinkProperty);
        }


        public LinkProperty(ContentLanguage currentLanguage, DbItems destEntity, long destCatalogId,
            LinkPropertyType linkType)
            : base(currentLanguage)
        {
            AdditionalInfo = "";
            DestEntityType = destEntity;
            DestCatalogId = destCatalogId;
            LinkType = linkType;
            LinkedAttributeId = -1;
            Init("0", PropertyType.LinkProperty);
        }

        /// <summary>
        /// The catalog that owns the property is passed to the base; the link tokens are then built
        /// exactly as in the other constructors.
        /// </summary>
        public LinkProperty(ContentLanguage currentLanguage, long catalogId, DbItems destEntity, long destCatalogId,
            LinkPropertyType linkType)
            : base(currentLanguage, catalogId)
        {
            AdditionalInfo = "";
            DestEntityType = destEntity;
            DestCatalogId = destCatalogId;
            LinkType = linkType;
            LinkedAttributeId = -1;
            Init("0", PropertyType.LinkProperty);
        }

        /// <summary>
        /// Sets no link tokens itself, so the link settings are whatever AdditionalInfo holds after
        /// the base constructor runs.
        /// </summary>
        public LinkProperty(ContentLanguage currentLanguage, long catalogId, long id)
            : base(currentLanguage, catalogId, id)
        {
            Init("0", PropertyType.LinkProperty);
        }

        /// <summary>
        /// Full-state constructor used by Clone. It only forwards to the base, so the link settings
        /// come from additionalInfo.
        /// </summary>
        public LinkProperty(long id,
            string title,
            string description,
            string metaTitle,
            string metaDescription,
            string metaKeywords,
            DateTime creationDate,
            ContentLanguage currentLanguage,
            User lastChangeAuthor,
            long lastChangeAuthorId,
            DateTime lastModification,
            User owner,
            long ownerId,
            long sortIndex,
            EntityMetaStatus metaStatus,
            long catalogId,
            long groupId,
            PropertyType ptype,
            object value,
            PropertiesGroup group,
            bool isGlobal,
            bool isLigual,
            bool isMain,
            bool isGroup,
            long holderId,
            string additionalInfo,
            string defaultValue,
            string alias,
            bool isRequired,
            bool isUnique,
            bool isSystem)
            : base(id,
                title,
                description,
                metaTitle,
                metaDescription,
                metaKeywords,
                creationDate,
                currentLanguage,
                lastChangeAuthor,
                lastChangeAuthorId,
                lastModification,
                owner,
                ownerId,
                sortIndex,
                metaStatus,
                catalogId,
                groupId,
                ptype,
                value,
                group,
                isGlobal,
                isLigual,
                isMain,
                isGroup,
                holderId,
                additionalInfo,
                defaultValue,
                alias,
                isRequired,
                isUnique,
                isSystem)
        {
        }

        #endregion Конструкторы

        #region Свойства

        [PropertyMap(Ignore = true)]
        public string TypedValue
        {
            // StringValue is overridden below to always read "" and discard writes. This getter
            // therefore returns "", and assigning any non-empty string sets IsChanged without
            // storing anything.
            get { return StringValue; }
            set
            {
                if (StringValue != value) IsChanged = true;
                StringValue = value;
            }
        }

        /// <summary>
        ///     Строка с id элементов, представляющая собой расширенное значение поля
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string LinkedString
        {
            get
            {
                // Built once and kept in _ids. For a primary link the IDs of all linked items are
                // joined with ", ", so items 5 and 8 give "5, 8".
                if (_ids == null)
                {
                    try
                    {
                        var lnk = this;
                        if (lnk.LinkType == LinkPropertyType.PrimaryLink)
                        {
                            var s = new StringBuilder();
                            if (lnk.LinkedItems != null && lnk.LinkedItems.Count > 0)
                            {
                                foreach (var it in lnk.LinkedItems.Values) s.AppendFormat("{0}, ", it.ID);
                                // Drops the trailing ", " that the loop leaves after the last ID.
                                if (s.Length > 0)
                                    s = s.Remove(s.Length - 2, 2);
                            }
                            _ids = s.ToString();
                        }
                        else
                        {
                            // For any non-primary link only the first entry of LinkedItems is
                            // used. A null or empty dictionary leaves _ids null, so the getter
                            // returns "" and tries again on the next read.
                            if (lnk.LinkedItems != null && lnk.LinkedItems.Values.Count > 0)
                                foreach (var it in lnk.LinkedItems.Values)
                                {
                                    _ids = it.ID.ToString();
                                    break;
                                }
                        }
                    }
                    catch
                    {
                        // Any failure while loading the linked items leaves the cache empty, so
                        // this read returns "" and the next read retries.
                        _ids = null;
                    }
                }
                if (_ids == null) return "";
                return _ids;
            }
            set
            {
                // The setter uses its own connection and transaction. Only a primary link acts on
                // the value; for any other link type the transaction commits with nothing changed.
                using (var connection = ORM.DataProvider.GetNewDbConnection())
                {
                    connection.Open();
                    var tran = connection.BeginTransaction();
                    try
                    {
                        if (LinkType == LinkPropertyType.PrimaryLink)
                        {
                            // The cache is replaced before the database work. Because the
                            // comparison is against the cache, a never-read cache (null) always
                            // counts as a change.
                            if (_ids != value) IsChanged = true;
                            _ids = value;
                            // Every existing link is removed first, so the new string replaces the
                            // old set instead of adding to it.
                            UnLinkAll(tran);
                            var items = new Dictionary<long, Item>();
                            // Each comma-separated part is parsed with Convert.ToInt64, which
                            // accepts the surrounding spaces. "5, 8, 5" yields items 5 and 8, with
                            // the duplicate skipped. A non-numeric part throws and rolls back
                            // through the catch below. An empty string leaves the property with no
                            // links.
                            if (value != "")
                                foreach (var id in value.Split(','))
                                {
                                    // The Item is only constructed, not selected, because
                                    // LinkItems on a primary link reads nothing but each item's
                                    // ID.
                                    var item = new Item(CurrentLanguage, DestCatalogId, Convert.ToInt64(id));
                                    if (!items.ContainsKey(item.ID)) items.Add(item.ID, item);
                                }
                            if (items.Values.Count > 0)
                                LinkItems(items.Values, tran);
                        }
                        tran.Commit();
                    }
                    catch
                    {
                        // On failure the cache is cleared so the next read reloads from the
                        // database, and the change flag is dropped. The exception is rethrown.
                        tran.Rollback();
                        _ids = null;
                        IsChanged = false;
                        throw;
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }
        }

        [PropertyMap(Ignore = true)]
        public override string StringValue
        {
            // Always reads "" and discards writes; TypedValue above relies on this.
            get { return ""; }
            set { }
        }

        /// <summary>
        ///     Вложенное свойство.
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Property InlineProperty
        {
            get { return _inlineProperty; }
            set { _inlineProperty = value; }
        }

        /// <summary>
        ///     Тип загружаемых связанных объектов используемый по умолчанию, если в значении не указан
        ///     тип загрузки
        /// </summary>
        [PropertyMap(Ignore = true)]
        public LoadingType LinkedLoadingType
        {
            get { return _linkedLoadingType; }
            set { _linkedLoadingType = value; }
        }

        public string GetAddInfoValue(string key)
        {
            // Splits AdditionalInfo on single spaces and returns the text after "key:" in the
            // first token that contains it, or "" when none does. For "destenttype:1 destcat:7"
            // and key destcat, the second token matches and "7" is returned. A token with an empty
            // value reads the same as a missing one.
            var s = AdditionalInfo.Split(' ');
            var value = "";
            foreach (var i in s)
                if (i.ToLower().IndexOf(key.ToLower() + ":") > -1)
                {
                    value = i.Substring(i.IndexOf(key + ":") + (key + ":").Length);
                    break;
                }
            return value;
        }

        /// <summary>
        /// Returns the new AdditionalInfo string without assigning it; the property setters below
        /// assign the result.
        /// </summary>
        public string CombineAddInfo(string key, string value)
        {
            var newinfo = "";
            // When the key has no value yet, the token is appended after a space. Otherwise every
            // token containing "key:" is dropped and the new token goes at the end. For example,
            // "destenttype:1 destcat:7" with destcat set to 9 becomes "destenttype:1 destcat:9".
            if (GetAddInfoValue(key) == "")
            {
                newinfo = AdditionalInfo + " " + key + ":" + value;
            }
            else
            {
                var s = AdditionalInfo.Split(' ');
                var lbuilder = new StringBuilder();
                foreach (var i in s)
                    if (i.ToLower().IndexOf(key.ToLower() + ":") == -1)
                        lbuilder.AppendFormat("{0} ", i);
                newinfo = (lbuilder + key + ":" + value).Trim();
            }
            return newinfo;
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<long, Item> LinkedItems
        {
            get
            {
                // Loaded on first read. When the destination kind is not Item, the getter returns
                // null and caches nothing, so callers must handle null.
                if (_linkedItems == null)
                {
                    if (DestEntityType != DbItems.Item) return null;
                    _linkedItems = GetLinkedItems();
                }
                return _linkedItems;
            }
            set { _linkedItems = value; }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<long, Group> LinkedGroups
        {
            get
            {
                // Same lazy pattern as LinkedItems: null, with nothing cached, unless the
                // destination kind is Group.
                if (_linkedGroups == null)
                {
                    if (DestEntityType != DbItems.Group) return null;
                    _linkedGroups = GetLinkedGroups();
                }
                return _linkedGroups;
            }
            set { _linkedGroups = value; }
        }

        /// <summary>
        ///     Возвращает словарь ассоциированных объектов
        /// </summary>
        /// <returns></returns>
        public Dictionary<long, Item> GetLinkedItems()
        {
            // Loads without a transaction.
            return GetLinkedItems(null);
        }

        public Item LinkedItem
        {
            get
            {
                Item result = null;
                // When _linkedItem is null, a secondary link builds and selects a fresh Item from
                // the stored id on every read, and any other link type yields null. Unlike
                // GetLinkedItems, no status or revision check is applied here.
                if (_linkedItem == null)
                {
                    if (LinkType == LinkPropertyType.SecondaryLink)
                    {
                        result = new Item(CurrentLanguage, DestCatalogId, base.TypedValue);
                        result.Select(LinkedLoadingType);
                    }
                }
                else
                {
                    result = _linkedItem;
                }
                return result;
            }
        }

        /// <summary>
        ///     Возвращает словарь ассоциированных объектов
        /// </summary>
        /// <returns></returns>
        public Dictionary<long, Item> GetLinkedItems(IDbTransaction tran)
        {
            Dictionary<long, Item> d = null;
            Catalog currentc = null;
            // The destination catalog comes from the shared cache when that cache is current, and
            // otherwise is loaded inside the given transaction. It is used only to learn whether
            // the catalog is revisioned.
            if (CatalogsCache.IsActual)
            {
                currentc = CatalogsCache.Catalogs[CurrentLanguage.ID][DestCatalogId];
            }
            else
            {
                currentc = new Catalog(CurrentLanguage, DestCatalogId);
                currentc.Select(tran);
            }

            // Targets must have this status: Active normally, but for a revisioned destination
            // catalog the status of this property's holder.
            var status = HolderStatus.Active;
            if (currentc.Type == CatalogType.Revisioned)
            {
                status = Holder.Status;
            }

            switch (LinkType)
            {
                case LinkPropertyType.PrimaryLink:
                    // A primary link needs the back-link attribute. The result is every
                    // destination item whose LinkedAttributeId value equals this property's
                    // HolderId, loaded at LinkedLoadingType with a default sort.
                    if (LinkedAttributeId == -1)
                        throw new Exception("Link is primary, LinkedAttributeId must be > 0");
                    var fcp = new List<SearchCondition>();
                    fcp.Add(new SearchCondition(LinkedAttributeId, SearchSign.Equal, LogicOperators.AND, HolderId));
                    var fm = new FilterManager(CurrentLanguage, DestCatalogId, fcp);
                    d = Item.GetItems(CurrentLanguage, DestCatalogId, -1, status, LinkedLoadingType, new SortManager(),
                        fm, tran);
                    break;
                case LinkPropertyType.SecondaryLink:
                    // A secondary link keeps the target id in the inherited integer value; a value
                    // of 0 or below yields an empty dictionary.
                    d = new Dictionary<long, Item>();
                    if (base.TypedValue <= 0) return d;
                    var it = new Item(CurrentLanguage, DestCatalogId, base.TypedValue);
                    if (tran != null)
                        it.Select(LinkedLoadingType, tran);
                    else it.Select(LinkedLoadingType);
                    // If the selected item's status differs from the required one, the item at its
                    // RevisionId is loaded instead, at the default loading depth, and returned in
                    // its place. That replacement is not status-checked.
                    if (it.Status == status)
                    {
                        d.Add(it.ID, it);
                    }
                    else
                    {
                        it = new Item(it.CurrentLanguage, it.CatalogId, it.RevisionId);
                        if (tran != null)
                            it.Select(tran);
                        else it.Select();
                        d.Add(it.ID, it);
                    }
                    break;
            }
            // Any other link type, such as None, leaves d unset, so null is returned.
            return d;
        }

        /// <summary>
        ///     Возвращает словарь ассоциированных объектов
        /// </summary>
        /// <returns></returns>
        private Dictionary<long, Group> GetLinkedGroups()
        {
            return GetLinkedGroups(null);
        }

        /// <summary>
        ///     Возвращает словарь ассоциированных объектов
        /// </summary>
        /// <returns></returns>
        public Dictionary<long, Group> GetLinkedGroups(IDbTransaction tran)
        {
            Dictionary<long, Group> d = null;
            switch (LinkType)
            {
                case LinkPropertyType.PrimaryLink:
                    if (LinkedAttributeId == -1)
                        throw new Exception("Link is primary, LinkedAttributeId must be > 0");
                    var fcp = new List<SearchCondition>();
                    fcp.Add(new SearchCondition(LinkedAttributeId, SearchSign.Equal, LogicOperators.AND, HolderId));
                    var fm = new FilterManager(CurrentLanguage, DestCatalogId, fcp);
                    // Groups are fetched with HolderStatus.All, so unlike items no status filter
                    // applies.
                    d = Group.GetGroups(CurrentLanguage, DestCatalogId, -1, HolderStatus.All, new SortManager(), fm,
                        tran);
                    break;
                case LinkPropertyType.SecondaryLink:
                    d = new Dictionary<long, Group>();
                    // As with item loading, any value of 0 or below means "no target".
                    if (base.TypedValue <= 0) return d;
                    var gr = new Group(CurrentLanguage, DestCatalogId, base.TypedValue);
                    // Secondary groups always load with GlobalProperties; LinkedLoadingType is not
                    // consulted, and no status check follows.
                    if (tran != null)
                        gr.Select(LoadingType.GlobalProperties, tran);
                    else gr.Select(LoadingType.GlobalProperties);
                    d.Add(gr.ID, gr);
                    break;
            }
            return d;
        }

        /// <summary>
        ///     Кол-во загруженных связанных объектов или 0
        /// </summary>
        [PropertyMap(Ignore = true)]
        public long LinkedItemsCount
        {
            get
            {
                // -1 marks the count as unknown. A loaded dictionary supplies the count directly;
                // otherwise a count query runs once, and its result is kept until a link change
                // resets it to -1 or the setter writes it.
                if (_linkedItemsCount == -1)
                {
                    if (_linkedItems != null)
                    {
                        _linkedItemsCount = _linkedItems.Count;
                    }
                    else
                    {
                        _linkedItemsCount = GetLinkedCount(DbItems.Item);
                    }
                }

                return _linkedItemsCount;
            }
            // SetLinkToHolder adjusts the count with ++ and --, which read through the getter
            // first and can therefore trigger the count query.
            set { _linkedItemsCount = value; }
        }

        private long _linkedItemsCount = -1;

        /// <summary>
        ///     Кол-во загруженных связанных объектов или 0
        /// </summary>
        [PropertyMap(Ignore = true)]
        public long LinkedGroupsCount
        {
            get
            {
                // Same -1 sentinel and fallback order as LinkedItemsCount, applied to groups.
                if (_linkedGroupsCount == -1)
                {
                    if (_linkedGroups != null)
                    {
                        _linkedGroupsCount = _linkedGroups.Count;
                    }
                    else
                    {
                        _linkedGroupsCount = GetLinkedCount(DbItems.Group);
                    }
                }

                return _linkedGroupsCount;
            }
            set { _linkedGroupsCount = value; }
        }

        private long _linkedGroupsCount = -1;

        /// <summary>
        /// This counts linked entries of the given kind. A holderid other than -1 limits the count
        /// to that one entry, which is how ContainsItem and ContainsGroup work. A secondary link
        /// counts 1 whenever its value is positive, with no database query.
        /// </summary>
        private long GetLinkedCount(DbItems dbItems, long holderid = -1)
        {
            if (LinkType == LinkPropertyType.SecondaryLink)
            {
                if (base.TypedValue > 0)
                    return 1;
                return 0;
            }

            // A primary count needs a concrete holder, because the query selects destination
            // entries whose LinkedAttributeId value equals HolderId.
            if (HolderId == -1)
                throw new Exception("HolderId = -1 - Property is abstract");
            if (LinkedAttributeId == -1)
                throw new Exception("Link is Primary, LinkedAttributeId must be > 0");
            List<SearchCondition> l = new List<SearchCondition>();
            l.Add(new SearchCondition(LinkedAttributeId, SearchSign.Equal, LogicOperators.AND, HolderId));
            if (holderid != -1)
            {
                l.Add(new SearchCondition(DbItemField.ID, SearchSign.Equal, LogicOperators.AND, holderid));
            }
            var fm = new FilterManager(CurrentLanguage, DestCatalogId, l);
            List<AggrField> fields = new List<AggrField>();
            // Aggregates over all statuses with an empty field list; the returned number is used
            // directly as the count.
            return AggregationManager.Aggregate(dbItems, DestCatalogId, -1, HolderStatus.All, fm, ref fields);
        }

        /// <summary>
        ///     Проверяет, содержится ли указанный объект (Item) в связанном списке.
        /// </summary>
        public bool ContainsItem(long itemid)
        {
            return GetLinkedCount(DbItems.Item, itemid) > 0;
        }

        /// <summary>
        ///     Проверяет, содержится ли указанный объект (Group) в связанном списке.
        /// </summary>
        public bool ContainsGroup(long groupid)
        {
            return GetLinkedCount(DbItems.Group, groupid) > 0;
        }

        /// <summary>
        ///     Тип связи
        /// </summary>
        [PropertyMap(Ignore = true)]
        public LinkPropertyType LinkType
        {
            get
            {
                // Parsed from the linktype token on every access; a missing or non-numeric token
                // gives None.
                var res = GetAddInfoValue(LinkTypeString);
                if (res == "") return LinkPropertyType.None;
                try
                {
                    return (LinkPropertyType) Convert.ToInt32(res);
                }
                catch
                {
                    return LinkPropertyType.None;
                }
            }
            // Stores the enum as its integer value. The next three properties follow the same
            // pattern, falling back to Item, -1 and -1.
            set { AdditionalInfo = CombineAddInfo(LinkTypeString, Convert.ToInt32(value).ToString()); }
        }

        /// <summary>
        ///     Таблица с данными назначения
        /// </summary>
        [PropertyMap(Ignore = true)]
        public DbItems DestEntityType
        {
            get
            {
                var res = GetAddInfoValue(DestEntityTypeString);
                if (res == "") return DbItems.Item;
                try
                {
                    return (DbItems) Convert.ToInt32(res);
                }
                catch
                {
                    return DbItems.Item;
                }
            }
            set { AdditionalInfo = CombineAddInfo(DestEntityTypeString, Convert.ToInt32(value).ToString()); }
        }

        [PropertyMap(Ignore = true)]
        public long LinkedAttributeId
        {
            get
            {
                var res = GetAddInfoValue(LinkAttributeIdString);
                if (res == "") return -1;
                try
                {
                    return Convert.ToInt64(res);
                }
                catch
                {
                    return -1;
                }
            }
            set { AdditionalInfo = CombineAddInfo(LinkAttributeIdString, value.ToString()); }
        }

        [PropertyMap(Ignore = true)]
        public long DestCatalogId
        {
            get
            {
                var res = GetAddInfoValue(DestCatalogIdString);
                if (res == "") return -1;
                try
                {
                    return Convert.ToInt32(res);
                }
                catch
                {
                    return -1;
                }
            }
            set { AdditionalInfo = CombineAddInfo(DestCatalogIdString, value.ToString()); }
        }


        #endregion Свойства

        #region Методы

        public override object InsertIdentity()
        {
            // A LinkProperty cannot be inserted with an empty AdditionalInfo. Under ThrowOut
            // logging this throws; otherwise the error is logged and null is returned instead of
            // an identity.
            if (AdditionalInfo == "")
            {
                if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw new Exception("Cannot add new LinkProperty, Error: не указанно имя таблицы");
                new Logs(1, "Cannot add new LinkProperty, Error: не указанно имя таблицы").InsertIdentity();
                return null;
            }

            return base.InsertIdentity();
        }

        public override object InsertIdentity(bool IsUseID)
        {
            // Same guard as the parameterless overload, with the same choice between throwing and
            // logging.
            if (AdditionalInfo == "")
            {
                if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw new Exception("Cannot add new LinkProperty, Error: не указанно имя таблицы");
                new Logs(1, "Cannot add new LinkProperty, Error: не указанно имя таблицы").InsertIdentity();
                return null;
            }

            return base.InsertIdentity(IsUseID);
        }

        public override object InsertIdentity(IDbTransaction PropTran, bool isUseID)
        {
            // This transactional overload throws whatever the logging mode is.
            if (AdditionalInfo == "")
                throw new Exception("Cannot add new LinkProperty, Error: не указанно имя таблицы");
            return base.InsertIdentity(PropTran, isUseID);
        }

        public override string _systemColumnType
        {
            get
            {
                // The column type depends only on IsGlobal: "bigint" for global properties and
                // "IntData" otherwise. Writes are ignored.
                if (IsGlobal)
                    return "bigint";
                else
                    return "IntData";
            }
            set { }
        }

        /// <summary>
        ///     Устанавливает связь с холдером
        /// </summary>
        /// <param name="hld">Целевой холдер</param>
        /// <param name="value">Значение для LinkedAttributeId целевого холдера</param>
        private void SetLinkToHolder(IHolder hld, long value, IDbTransaction tran = null)
        {
            // The target must carry the back-link property keyed by LinkedAttributeId. If it is
            // missing, it is fetched for the destination catalog, which requires a current catalog
            // cache; without one the link cannot be made.
            if (!hld.Properties.ContainsKey(LinkedAttributeId))
            {
                LinkProperty lnk = null;
                if (CatalogsCache.IsActual)
                    lnk = Property.GetPropertyObject<LinkProperty>(hld.CurrentLanguage, DestCatalogId, LinkedAttributeId);
                else
                    throw new Exception("Cannot link holder havent Property and Cache is not actual");
                hld.Properties.Add(lnk.ID, lnk);
            }
            // value is HolderId when linking and -1 when unlinking. The property is bound to the
            // holder and saved in the caller's transaction.
            hld.Properties[LinkedAttributeId].ObjectValue = value;
            hld.Properties[LinkedAttributeId].HolderId = hld.ID;
            hld.Properties[LinkedAttributeId].Holder = hld;
            hld.Properties[LinkedAttributeId].Update(tran);
            // The caches are updated in place instead of reloaded. Dictionary.Add throws if the
            // holder is already cached.
            if (value != -1)
            {
                if (hld is Item)
                {
                    LinkedItems.Add(hld.ID, hld as Item);
                    LinkedItemsCount++;
                }
                else
                {
                    LinkedGroups.Add(hld.ID, hld as Group);
                    LinkedGroupsCount++;
                }
            }
            else
            {
                // Unlinking tolerates a holder missing from the cache, but the count is
                // decremented either way.
                if (hld is Item)
                {
                    if (LinkedItems.ContainsKey(hld.ID)) LinkedItems.Remove(hld.ID);
                    LinkedItemsCount--;
                }
                else
                {
                    if (LinkedGroups.ContainsKey(hld.ID)) LinkedGroups.Remove(hld.ID);
                    LinkedGroupsCount--;
                }
            }
        }

        #region Линковка к Item

        /// <summary>
        ///     Линкует к свойству предоставленный объект.
        /// </summary>
        /// <param name="it">Объект к которому надо залинковаться</param>
        public bool LinkItem(Item it)
        {
            // Runs in its own transaction. It returns false when linking failed and the error was
            // logged instead of thrown.
            return LinkItems(new Item[] {it});
        }

        /// <summary>
        ///     Линкует к свойству предоставленный объект.
        /// </summary>
        /// <param name="it">Объект к которому надо залинковаться</param>
        public void LinkItem(Item it, IDbTransaction tran)
        {
            LinkItems(new Item[] {it}, tran);
        }


        /// <summary>
        ///     Линкует к свойству предоставленные объекты.
        /// </summary>
        /// <param name="items">Объекты к которым надо залинковаться</param>
        public bool LinkItems(ICollection<Item> items)
        {
            // Wraps the transactional overload in a fresh connection and transaction. On failure
            // the transaction is rolled back; in ThrowOut logging mode the exception is rethrown,
            // otherwise it is logged and false is returned.
            var b = false;
            using (var conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    LinkItems(items, tran);
                    tran.Commit();
                    b = true;
                }
                catch (Exception e)
                {
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw e;
                    new Logs(1, "Cannot fast link items, Error: " + e.Message, e.StackTrace).InsertIdentity();
                    b = false;
                }
                finally
                {
                    conn.Close();
                }
            }

            return b;
        }

        /// <summary>
        ///     Линкует к свойству предоставленные объекты.
        /// </summary>
        /// <param name="items">Объекты к которым надо залинковаться</param>
        public void LinkItems(ICollection<Item> items, IDbTransaction tran)
        {
            if (items == null) throw new ArgumentNullException("items");
            if (LinkedAttributeId == -1) throw new Exception("LinkedAttributeId = -1");
            if (LinkType == LinkPropertyType.PrimaryLink)
            {
                // The cache is prepared before the update; the list is reloaded from the
                // database afterwards and the count is recomputed on the next read.
                if (_linkedItems == null) LinkedItems = GetLinkedItems(tran);
                var s = new StringBuilder();
                // Builds the ID list for an IN condition: items 5 and 8 give "5, 8". An empty
                // collection leaves s empty, so nothing is updated.
                foreach (var it in items) s.AppendFormat("{0}, ", it.ID);
                if (s.Length > 0)
                {
                    s.Remove(s.Length - 2, 2);
                    var fm = new FilterManager(CurrentLanguage, DestCatalogId);
                    fm.Conditions.Add(new SearchCondition(DbItemField.ID, SearchSign.In, LogicOperators.AND,
                        s.ToString()));
                    // A single bulk update sets the back-link attribute of every listed
                    // destination item to HolderId.
                    Item.Update(CurrentLanguage, DestCatalogId, fm, LinkedAttributeId, HolderId, tran);
                    LinkedItems = GetLinkedItems(tran);
                    _linkedItemsCount = -1;
                }
            }
            else
            {
                // A secondary link holds one id, so only a single-item collection is stored,
                // through ObjectValue; any other count is ignored without error.
                if (items.Count == 1)
                {
                    foreach (var it in items)
                    {
                        ObjectValue = it.ID;
                    }
                }    
            }
        }

        /// <summary>
        ///     Разлинковывает предоставленные объекты с свойства
        /// </summary>
        /// <param name="items">Объекты к которым надо разлинковаться</param>
        public bool UnLinkItems(ICollection<Item> items)
        {
            // Transaction wrapper around UnLinkItems(items, tran), with the same rollback,
            // rethrow-or-log and false-on-failure handling as LinkItems.
            var b = false;
            using (var conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    UnLinkItems(items, tran);
                    tran.Commit();
                    b = true;
                }
                catch (Exception e)
                {
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw e;
                    new Logs(1, "Cannot fast link items, Error: " + e.Message, e.StackTrace).InsertIdentity();
                    b = false;
                }
                finally
                {
                    conn.Close();
                }
            }

            return b;
        }

        /// <summary>
        ///     Разлинковывает предоставленный объект с свойства
        /// </summary>
        /// <param name="it">Объект к которому надо разлинковаться</param>
        public void UnLinkItem(Item it)
        {
            UnLinkItems(new Item[] {it});
        }

        public void UnLinkItem(Item it, IDbTransaction tran)
        {
            UnLinkItems(new Item[] {it}, tran);
        }

        public void UnLinkItems(ICollection<Item> items, IDbTransaction tran)
        {
            if (items == null) throw new ArgumentNullException("items");
            if (LinkedAttributeId == -1) throw new Exception("LinkedAttributeId = -1");
            if (LinkType == LinkPropertyType.PrimaryLink)
            {
                var s = new StringBuilder();
                foreach (var it in items) s.AppendFormat("{0}, ", it.ID);
                if (s.Length > 0)
                {
                    s.Remove(s.Length - 2, 2);
                    var fm = new FilterManager(CurrentLanguage, DestCatalogId);
                    fm.Conditions.Add(new SearchCondition(DbItemField.ID, SearchSign.In, LogicOperators.AND,
                        s.ToString()));
                    // Unlinking writes 0 into the back-link attribute, while group unlinking
                    // writes -1. The cached LinkedItems are reloaded and the count recomputed later.
                    Item.Update(CurrentLanguage, DestCatalogId, fm, LinkedAttributeId, 0, tran);
                    LinkedItems = GetLinkedItems(tran);
                    _linkedItemsCount = -1;
                }
            }
            else
            {
                // A secondary link is reset to 0 whichever items were passed.
                ObjectValue = 0;
            }
        }

        #endregion Линковка к Item

        #region Линковка к Group

        /// <summary>
        ///     Линкует к свойству предоставленный объект.
        /// </summary>
        /// <param name="it">Объект к которому надо залинковаться</param>
        public bool LinkGroup(Group it)
        {
            return LinkGroups(new[] {it});
        }

        /// <summary>
        ///     Линкует к свойству предоставленный объект.
        /// </summary>
        /// <param name="it">Объект к которому надо залинковаться</param>
        public void LinkGroup(Group it, IDbTransaction tran)
        {
            LinkGroups(new[] {it}, tran);
        }


        /// <summary>
        ///     Линкует к свойству предоставленные объекты.
        /// </summary>
        /// <param name="groups">Объекты к которым надо залинковаться</param>
        public bool LinkGroups(ICollection<Group> groups)
        {
            var b = false;
            using (var conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    LinkGroups(groups, tran);
                    tran.Commit();
                    b = true;
                }
                catch (Exception e)
                {
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw e;
                    new Logs(1, "Cannot fast link items, Error: " + e.Message, e.StackTrace).InsertIdentity();
                    b = false;
                }
                finally
                {
                    conn.Close();
                }
            }

            return b;
        }

        /// <summary>
        ///     Линкует к свойству предоставленные объекты.
        /// </summary>
        /// <param name="groups">Объекты к которым надо залинковаться</param>
        public void LinkGroups(ICollection<Group> groups, IDbTransaction tran)
        {
            if (groups == null) throw new ArgumentNullException("items");
            if (LinkedAttributeId == -1) throw new Exception("LinkedAttributeId = -1");
            if (LinkType == LinkPropertyType.PrimaryLink)
            {
                // The cache is loaded inside the caller's transaction before any update, because
                // SetLinkToHolder adds to it and the getter would otherwise load it without a
                // transaction.
                if (_linkedGroups == null) LinkedGroups = GetLinkedGroups(tran);
                // Seeding the count from the dictionary lets the ++ in SetLinkToHolder adjust it
                // without running a count query.
                if (_linkedGroupsCount == -1) _linkedGroupsCount = _linkedGroups != null ? _linkedGroups.Count : 0;
                foreach (var it in groups)
                {
                    // Groups are linked one at a time, each with its own property update, unlike
                    // the single bulk update used for items.
                    SetLinkToHolder(it, HolderId, tran);
                }
            }
        }

        /// <summary>
        ///     Разлинковывает предоставленные объекты с свойства
        /// </summary>
        /// <param name="groups">Объекты к которым надо разлинковаться</param>
        public bool UnLinkGroups(ICollection<Group> groups)
        {
            var b = false;
            using (var conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    UnLinkGroups(groups, tran);
                    tran.Commit();
                    b = true;
                }
                catch (Exception e)
                {
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw e;
                    new Logs(1, "Cannot fast link items, Error: " + e.Message, e.StackTrace).InsertIdentity();
                    b = false;
                }
                finally
                {
                    conn.Close();
                }
            }

            return b;
        }

        /// <summary>
        ///     Разлинковывает предоставленные объекты с свойства
        /// </summary>
        /// <param name="groups">Объекты к которым надо разлинковаться</param>
        public void UnLinkGroups(ICollection<Group> groups, IDbTransaction tran)
        {
            if (groups == null) throw new ArgumentNullException("items");
            if (LinkedAttributeId == -1) throw new Exception("LinkedAttributeId = -1");
            // Each group's back-link is set to -1. A secondary link is left unchanged here, unlike
            // UnLinkItems, which resets the value to 0.
            if (LinkType == LinkPropertyType.PrimaryLink)
            {
                foreach (var it in groups)
                    SetLinkToHolder(it, -1, tran);
            }
        }

        #endregion Линковка к Group

        /// <summary>
        ///     Разлинкавывает от всех предоставленных объектов
        /// </summary>
        public bool UnLinkAll()
        {
            return UnLinkAll(true, true);
        }

        /// <summary>
        ///     Разлинкавывает от всех предоставленных объектов
        /// </summary>
        public bool UnLinkAll(bool items, bool groups)
        {
            using (var conn = ORM.DataProvider.GetNewDbConnection())
            {
                // Opens its own connection and transaction around UnLinkAll(tran). It returns
                // false after logging when the error is not rethrown.
                if (conn.State != ConnectionState.Open) conn.Open();
                var tran = conn.BeginTransaction();
                try
                {
                    UnLinkAll(tran);
                    tran.Commit();
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) throw e;
                    new Logs(1, "Cannot fast link items, Error: " + e.Message, e.StackTrace).InsertIdentity();
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return true;
        }

        /// <summary>
        ///     Разлинкавыет от всех объектов
        /// </summary>
        public void UnLinkAll(IDbTransaction tran)
        {
            if (DestEntityType == DbItems.Item)
            {
                // The list is reloaded inside the transaction first, so exactly the entries linked
                // at that moment are unlinked instead of a stale cache.
                _linkedItems = GetLinkedItems(tran);
                UnLinkItems(LinkedItems.Values, tran);
            }
            if (DestEntityType == DbItems.Group)
            {
                _linkedGroups = GetLinkedGroups(tran);
                UnLinkGroups(LinkedGroups.Values, tran);
            }
        }

        #endregion Методы

        /// <summary>
        /// Создает копию объекта.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Link settings travel inside _additionalInfo. Author, owner and group objects are
            // passed as null while their ids are kept. The cached linked lists, counts, id string
            // and inline property start empty in the copy, and LinkedLoadingType returns to its
            // default.
            return new LinkProperty(_ID,
                (string) _title.Clone(),
                (string) _description.Clone(),
                (string) _metaTitle.Clone(),
                (string) _metaDescription.Clone(),
                (string) _metaKeywords.Clone(),
                _creationDate,
                _currentLanguage,
                null,
                _lastChangeAuthorId,
                _lastModification,
                null,
                _ownerId,
                _sortIndex,
                _metaStatus,
                _catalogId,
                _propertiesGroupId,
                _ptype,
                _value,
                null,
                _isGlobal,
                _isLingual,
                _isMain,
                _isGroup,
                _holderId,
                _additionalInfo,
                _systemDefaultValue,
                _alias,
                _isRequired,
                _isUnique,
                _isSystem
                );
        }
    }
}
