/*
 * Represents tags stored as items in a catalog found by the alias CMS_Tags, and provides lookup,
 * caching, grouping and setup for them. A tag keeps its original-case display text in Description
 * and a lower-cased form in the item title. The text shown before its first rename is kept in the
 * item buffer, so Update can refuse a rename that collides with an existing tag. Tags are loaded
 * either through paged LoadingArguments queries with an optional substring filter, or by an IN
 * query over a comma-separated list of names, which also caches each match. InitTags creates the
 * catalog with its system and emotional flag properties, and CreateTagsProperty links another
 * catalog's tag property with a reverse property inside the tag catalog.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using XmlSerializerPlus.Core;
using Tortalor.KORM;
using System.Data;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Тег
    /// </summary>
    public class Tag : DataElement
    {
        /// <summary>
        /// Cached ID of the tag catalog; -1 means it has not been resolved yet (see CatalogId).
        /// </summary>
        private static long _catalogId = -1;

        /// <summary>
        /// Creates an unsaved tag item in the tag catalog using the default language, with GroupId
        /// set to 0.
        /// </summary>
        public Tag()
        {
            Item = new Tortalor.Aquilon2.Core.Item(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
            GroupId = 0;
        }

        /// <summary>
        /// Same as the parameterless constructor but bound to an existing ID, so Select can load
        /// it.
        /// </summary>
        public Tag(long id)
        {
            Item = new Tortalor.Aquilon2.Core.Item(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId, id);
            GroupId = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id"></param>
        public Tag(string id)
        {
            // The string argument becomes the title, not an ID; -1 is the ID that CacheGet treats
            // as unassigned, so this tag is cached and found by title.
            Item = new Tortalor.Aquilon2.Core.Item(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId, -1);
            Item.Title = id;
        }

        /// <summary>
        /// Wraps an already loaded item as it is, without changing its group.
        /// </summary>
        public Tag(Item item)
        {
            Item = item;
        }

        /// <summary>
        /// Display text the tag had before its first Title assignment on this instance, kept in
        /// Item.Buffer; Update compares it with the current Title to detect a rename.
        /// </summary>
        internal string oldTitle
        {
            get { return Item.Buffer; }
            set { Item.Buffer = value; }
        }

        public override string Title
        {
            // Prefers the original-case text in Description and falls back to the stored
            // lower-cased item title when Description is empty.
            get
            {
                if(String.IsNullOrEmpty(Description)) return base.Title;
                else
                    return Description;
            }
            set
            {
                // Only the first assignment records the previous text and flags every TagProperty
                // as changed, so later assignments still compare against the text the tag was
                // loaded with.
                if (String.IsNullOrEmpty(oldTitle))
                {
                    // set IsChanged to all inner properties
                    if (Item.Properties != null)
                        foreach (Property o in Item.Properties.Values)
                            if (o is TagProperty)
                                o.IsChanged = true;

                    if (String.IsNullOrEmpty(Description))
                    {
                        oldTitle = base.Title;
                    }
                    else
                    {
                        oldTitle = Description;
                    }
                    
                }

                // Example: assigning "News" stores "news" as the item title, which queries and
                // cache keys use, and "News" as Description, which the getter returns.
                base.Title = value.ToLower();
                Description = value;
            }
        }

        /// <summary>
        /// Признак системного тега
        /// </summary>
        public bool IsSystem
        {
            // If the property under this alias is not a BooleanProperty, the as-cast gives null
            // and both the getter and the setter throw.
            get { return (Item.AliasProperties[IsSystemPropertyAlias] as BooleanProperty).TypedValue; }
            set { (Item.AliasProperties[IsSystemPropertyAlias] as BooleanProperty).TypedValue = value; }
        }

        /// <summary>
        /// Количество объектов, которым проставлен тег
        /// </summary>
        public long Count
        {
            get
            {
                // -1 means the item carries no LinksCount additional field; otherwise the first
                // value of that field is returned as the link count.
                if(Item.AdditionalFields.ContainsKey("LinksCount"))
                    return (Item.AdditionalFields["LinksCount"][0] as IntegerProperty).TypedValue;
                return -1;
            }
        }

        /// <summary>
        /// Признак эмоционального терга
        /// </summary>
        public bool IsEmotional
        {
            get { return (Item.AliasProperties[IsEmotionPropertyAlias] as BooleanProperty).TypedValue; }
            set { (Item.AliasProperties[IsEmotionPropertyAlias] as BooleanProperty).TypedValue = value; }
        }

        /// <summary>
        /// The shorter overloads all funnel into the four-argument version; system tags are
        /// excluded unless getSystem is true, and the page count is discarded where no out
        /// parameter is taken.
        /// </summary>
        public static List<Tag> GetTags(LoadingArguments la, string filter)
        {
            return GetTags(la, filter, false);
        }

        public static List<Tag> GetTags(LoadingArguments la, string filter, bool getSystem)
        {
            long pageCount;
            return GetTags(la, filter, out pageCount, getSystem);
        }

        public static List<Tag> GetTags(LoadingArguments la, string filter, out long pageCount)
        {
            return GetTags(la, filter, out pageCount, false);
        }

        public static List<Tag> GetTags(LoadingArguments la, string filter, out long pageCount, bool getSystem)
        {
            // The caller's LoadingArguments is changed in place, so reusing the same instance
            // appends these conditions again on each call.
            if (la.filterManager == null)
                la.filterManager = new FilterManager();

            SearchTable tt = new SearchTable();
            tt.Alias = la.mainTableName;
            tt.CatalogId = CatalogId;

            // The condition is added only when the arguments target the tag catalog itself, and it
            // keeps every tag whose system flag is not equal to 1.
            if (!getSystem)
                if(la.catalogId == CatalogId) // по умолчанию подгружаем не системные
                    la.filterManager.Conditions.Add(new SearchCondition(new SearchField(IsSystemPropertyAlias, CatalogId, tt), 
                                                                                SearchSign.NotEqual,
                                                                                LogicOperators.AND, 
                                                                                1));
            // A default GroupByField is added only when the caller supplied no grouping.
            if (la.filterManager.GroupBy.Count == 0)
                la.filterManager.GroupBy.Add(new GroupByField());
            la.holderStatus = HolderStatus.All;
            la.filterManager.CurrentLanguage = BaseInfo.ConfigSettings.DefaultLanguage;

            // Example: filter "art" becomes the pattern %art%, which matches titles containing art
            // anywhere.
            if (!string.IsNullOrEmpty(filter))
                la.filterManager.Conditions.Add(new SearchCondition(DbItemField.Title, SearchSign.LIKE, LogicOperators.AND, "%" + filter + "%"));

            la.filterManager.tt += 100000;

            // Each loaded item is wrapped as a Tag; pageCount is filled in by the item query.
            return DataElement.ItemsToElements<Tag>(Tortalor.Aquilon2.Core.Item.GetItems(la, out pageCount).Values);
        }

        public static ICollection<Tag> GetTags(string tags, long taggroup, bool getsystem)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Dictionary<string, Tag> ret = new Dictionary<string, Tag>();

            // Names are split on commas with empty pieces dropped, then each is lower-cased and
            // trimmed to match the lower-cased stored titles.
            foreach (string tag in tags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Tag t = new Tag();
                t.Title = tag.ToLower().Trim();
                t = null;
                if (t != null)
                {
                    if (!getsystem && t.IsSystem && !ret.ContainsKey(tag))
                        ret.Add(tag, t);
                }
                else
                    sb.AppendFormat("'{0}', ", tag.ToLower().Trim().Replace("'", "''"));
            }

            // Each name was appended as a quoted literal followed by ", " with single quotes
            // doubled, so dropping the last two characters gives a valid IN list; example: "Foo,
            // it's" becomes 'foo', 'it''s'.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 2, 2);
                Query q = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);

                // taggroup is handed to QueryItems as it is; Update passes -1.
                foreach (Item i in q.Condition(DbItemField.Title, SearchSign.In, sb.ToString()).QueryItems(taggroup).Values)
                {
                    Tag t = new Tag(i);
                    // System tags are returned only when getsystem is true. Every match is still
                    // cached.
                    if ((getsystem || !t.IsSystem) && !ret.ContainsKey(i.Title))
                        ret.Add(i.Title, t);
                    t.CacheAdd();
                }
            }

            // Results are keyed by stored title, so a name repeated in the input appears only
            // once.
            return ret.Values;
        }

        // обновление тега
        public override bool Update()
        {
            // A rename is refused, returning false and saving nothing, when any tag with the new
            // title already exists, system tags included; because GetTags splits on commas, a
            // title containing commas is checked as several names.
            if (oldTitle != Title && GetTags(Title, -1, true).Count > 0)
                return false;
            return base.Update();
        }

        #region tags grouping

        /// <summary>
        /// Resolves the tag by title first; returns null when no tag with that title exists.
        /// </summary>
        public static Dictionary<long, Dictionary<long, Item>> GetLinkedItems(string tag)
        {
            Tag t = new Tag();
            t.Title = tag;
            if (t.SelectByTitle() == null)
                return null;

            return GetLinkedItems(t);
        }

        /// <summary>
        /// Resolves the tag by ID first; returns null when Select finds nothing.
        /// </summary>
        public static Dictionary<long, Dictionary<long, Item>> GetLinkedItems(long tagId)
        {
            Tag t = new Tag(tagId);
            if (t.Select() == null)
                return null;

            return GetLinkedItems(t);
        }

        /// <summary>
        /// Maps each TagProperty's DefaultCatalogId to the items linked through it; two tag
        /// properties with the same DefaultCatalogId make Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<long, Dictionary<long, Item>> GetLinkedItems(Tag tag)
        {
            Dictionary<long, Dictionary<long, Item>> d = new Dictionary<long, Dictionary<long, Item>>();
            foreach (Property prop in tag.GetItem().Properties.Values)
                if (prop is TagProperty)
                {
                    TagProperty tprop = prop as TagProperty;
                    d.Add(tprop.DefaultCatalogId, tprop.LinkedItems);
                }
            return d;
        }

        /// <summary>
        /// Создает группу
        /// </summary>
        /// <returns></returns>
        public static long AddTagGroup(string groupName)
        {
            return AddTagGroup(groupName, null);
        }

        /// <summary>
        /// Создает группу в транзакции
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static long AddTagGroup(string groupName, IDbTransaction tran)
        {
            // Groups are created in the tag catalog with ParentId 0.
            Group gr = new Group(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
            gr.Title = groupName;
            gr.ParentId = 0;

            // With a transaction the insert joins the caller's unit of work; without one
            // InsertIdentity runs on its own.
            if (tran != null)
                gr.InsertIdentity(tran);
            else
                gr.InsertIdentity();

            // The ID is valid only after InsertIdentity has filled it in.
            return gr.ID;
        }

        public static Group GetTagGroup(string groupName)
        {
            Query q = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
            q.Condition(DbItemField.Title, groupName);
            return q.QueryGroup();
        }

        public static Dictionary<long, Group> GetTagGroups()
        {
            return Group.GetGroups(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId, 0);
        }

        #endregion

        /// <summary>
        /// ID тегов в сайт каталоге
        /// </summary>
        public static long CatalogId
        {
            get
            {
                // Resolved by the catalog alias on first use and kept for the life of the process;
                // if the lookup yields -1, it is repeated on every access.
                if (_catalogId == -1)
                    _catalogId = Catalog.GetCatalogId("CMS_Tags");
                return _catalogId;
            }
        }

        /// <summary>
        /// Ключ для кэша по title
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public string KeyTitle(string title)
        {
            // Example: a Tag in catalog 7 with title news gets the key Tag:CatId:7:alias:news;
            // GetType().Name gives a subclass its own prefix.
            return string.Format("{0}:CatId:{1}:alias:{2}"
                , GetType().Name, Item.CatalogId, title);
        }

        /// <summary>
        /// Добавить тег в кэш
        /// </summary>
        public override void CacheAdd()
        {
            // Nothing is cached when no cacher is configured or caching is turned off for this
            // element.
            if (DefaultCacher == null || DontCache)
                return;

            // The tag is stored under both its title key and KeyID, each entry expiring 15 minutes
            // from now, so it can be found by either key.
            DefaultCacher.CacheObject<DataElement>(KeyTitle(Item.Title), this, DateTime.Now.AddMinutes(15));
            DefaultCacher.CacheObject<DataElement>(KeyID, this, DateTime.Now.AddMinutes(15));
        }
        /// <summary>
        /// Удалить тег из кэша
        /// </summary>
        public override void CacheDel()
        {
            // Both keys are removed, built from the current ID and title.
            if (DefaultCacher == null || DontCache)
                return;
            DefaultCacher.RemoveObject<DataElement>(KeyID);
            DefaultCacher.RemoveObject<DataElement>(KeyTitle(Item.Title));
        }
        /// <summary>
        /// Получить объект из кэша
        /// </summary>
        /// <returns></returns>
        public override DataElement CacheGet()
        {
            if (DefaultCacher == null || DontCache)
                return null;

            // An assigned ID takes precedence; only a tag without an ID (-1) is looked up by
            // title.
            if (ID != -1)
                return DefaultCacher.GetObject<DataElement>(KeyID);
            return DefaultCacher.GetObject<DataElement>(KeyTitle(Item.Title));
        }

        /// <summary>
        /// Alias used to read the emotional flag from Item.AliasProperties.
        /// </summary>
        public static string IsEmotionPropertyAlias { get { return "Emocionalnyj"; } }

        /// <summary>
        /// Alias used to read the system flag from Item.AliasProperties.
        /// </summary>
        public static string IsSystemPropertyAlias { get { return "Sistemnyj"; } }

        /// <summary>
        /// Создает каталог и свойства для тегов
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public static bool InitTags(User owner)
        {
            bool result = false;
            // Catalog caching is switched off while the catalog and its properties are created,
            // and switched back on after the connection is closed.
            CatalogsCache.IsUseCache = false;
            ContentLanguage language = BaseInfo.ConfigSettings.DefaultLanguage;
            using (IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();

                    // Every insert shares one transaction, so a failure at any step rolls back the
                    // catalog, the group and both properties.
                    tran = conn.BeginTransaction();

                    // каталог для тегов
                    Catalog cat = new Catalog(language, "", "Теги", owner);
                    cat.Alias = "CMS_Tags";
                    cat.IsSystem = true;
                    cat.InsertIdentity(tran);

                    // сохранение в глобальных
                    DbInfo.AddValue("SystemSettings", "TagsCatalogId", cat.ID.ToString());

                    // свойства тегов
                    long tagscatalogid = cat.ID;

                    // One global property group holds both flags; it is inserted first so its ID
                    // exists before the properties reference it.
                    PropertiesGroup g = new PropertiesGroup(language, tagscatalogid);
                    g.Title = "Основные свойства";
                    g.IsGroup = false;
                    g.IsGlobal = true;
                    g.InsertIdentity(tran);

                    // свойства
                    BooleanProperty sp = new BooleanProperty(language, tagscatalogid);
                    // Both flags are global and not language-specific, so each tag carries a
                    // single value for them.
                    sp.Title = "Системный";
                    sp.PropertiesGroupId = g.ID;
                    sp.IsGlobal = true;
                    sp.IsGroup = false;
                    sp.IsLingual = false;
                    sp.InsertIdentity(tran);

                    BooleanProperty ep = new BooleanProperty(language, tagscatalogid);
                    ep.Title = "Эмоциональный";
                    ep.PropertiesGroupId = g.ID;
                    ep.IsGlobal = true;
                    ep.IsGroup = false;
                    ep.IsLingual = false;
                    ep.InsertIdentity(tran);

                    tran.Commit();

                    result = true;
                }
                catch
                {
                    // Any exception is swallowed: the transaction is rolled back and false is
                    // returned.
                    if (tran != null)
                        tran.Rollback();
                    result = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            CatalogsCache.IsUseCache = true;
            return result;
        }

        public static TagProperty CreateTagsProperty(TagProperty tagProp)
        {
            TagProperty result = null;

            using (IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();

                    tran = conn.BeginTransaction();

                    // Runs the two-step link inside a transaction owned here; on any exception it
                    // rolls back and returns null.
                    result = CreateTagsProperty(tagProp, tran);

                    tran.Commit();
                }
                catch
                {
                    if (tran != null)
                        tran.Rollback();
                    result = null;
                }
                finally
                {
                    conn.Close();
                }
            }

            return result;
        }

        public static TagProperty CreateTagsProperty(TagProperty tagProp, IDbTransaction tran)
        {
            // The source catalog is loaded only for its Alias, which goes into the reverse
            // property's title.
            Catalog cat = new Catalog(BaseInfo.ConfigSettings.DefaultLanguage, tagProp.CatalogId);
            cat.Select(tran);

            // tagProp is pointed at items of the tag catalog; its DefaultPropertyId stays -1 until
            // the reverse property exists.
            tagProp.DestEntityType = DbItems.Item;
            tagProp.DefaultCatalogId = CatalogId;
            tagProp.DefaultPropertyId = -1;
            
            // The insert must succeed first so tagProp.ID is available to the reverse property.
            if (tagProp.InsertIdentity(tran) == null)
                return null;

            // The reverse property lives in the tag catalog and points back at tagProp's catalog,
            // as group or item according to tagProp.IsGroup; example: catalog alias news and
            // property Topics give the title tags newsTopics.
            TagProperty s = new TagProperty(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId, tagProp.CatalogId, tagProp.IsGroup ? DbItems.Group : DbItems.Item);
            s.IsGlobal = true;
            s.IsGroup = false;
            s.Title = "tags " + cat.Alias + tagProp.Title;
            s.Description = "";
            s.DefaultCatalogId = tagProp.CatalogId;
            s.DefaultPropertyId = tagProp.ID;
            s.IsLingual = false;
            s.PropertiesGroupId = 1;

            s.InsertIdentity(tran);
            // Completes the two-way link: tagProp now names the reverse property, saved in the
            // same transaction.
            tagProp.DefaultPropertyId = s.ID;
            tagProp.Update(tran);

            CatalogsCache.IsUseCache = true;

            return s;
        }
    }
}
