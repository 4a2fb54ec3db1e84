/*
 * Wraps a catalog Item as a user bookmark whose URL and comma-separated tags live in the alias
 * properties "URL" and "Tags". InitBookmarks rebuilds the Bookmarks catalog with those properties
 * in one transaction and stores its id, and CatalogId caches that id for the constructors and
 * queries. AddBookmark files each bookmark under a group tied to the owner id and creates that
 * group on first use. GetBookmarks loads a user's bookmarks by OwnerId. When a tag filter is
 * given, SetTags turns the tag titles into a join on the catalog's item links plus an IN condition
 * on tag ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Tortalor.Aquilon2.Core;
using XmlSerializerPlus;

namespace Tortalor.Aquilon2.Core
{
    public class Bookmark : DataElement
    {
        public Bookmark()
        {
            // Creates a new, unsaved item in the bookmarks catalog, so reading CatalogId here may
            // trigger the catalog lookup.
            Item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
            GroupId = 0;
        }

        /// <summary>
        /// -1 means not looked up yet. The first read of CatalogId asks Catalog.GetCatalogId and
        /// caches the result, and InitBookmarks overwrites it after a successful commit.
        /// </summary>
        private static long _catalogId = -1;
        public static long CatalogId
        {
            get
            {
                if (_catalogId == -1L)
                {
                    _catalogId = Catalog.GetCatalogId("Bookmarks");
                }
                return _catalogId;
            }
        }

        public Bookmark(long id)
        {
            // Loads the item with its global properties, so URL and Tags can be found through
            // AliasProperties.
            Item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId, id);
            Item.Select(LoadingType.GlobalProperties);
            GroupId = 0;
        }

        public Bookmark(Item item)
        {
            // Wraps the item as given. GroupId is not touched here, unlike in the other
            // constructors.
            Item = item;
        }

        public string Title
        {
            get
            {
                return Item.Title;
            }
            set
            {
                Item.Title = value;
            }
        }

        public string URL
        {
            get
            {
                // Expects the item to be loaded with its properties; AliasProperties must contain
                // a "URL" entry.
                return Item.AliasProperties["URL"].StringValue;
            }
            set
            {
                Item.AliasProperties["URL"].StringValue = value;
            }
        }

        public string Tags
        {
            get
            {
                return Item.AliasProperties["Tags"].StringValue;
            }
            set
            {
                // Normalises the list before storing it. " a, ,b " splits into " a", " ", "b ",
                // keeps the trimmed non-empty "a" and "b", builds "a, b, ", and cuts the last two
                // characters to store "a, b". The value must not be null.
                string[] urs = value.Split(new char[] { ',' });
                string tNewT = "";
                foreach (string s in urs)
                {
                    if (s.Trim().Length > 0)
                    {
                        tNewT = tNewT + s.Trim() + ", ";
                    }
                }
                if (tNewT.Length > 0)
                        tNewT = tNewT.Substring(0, tNewT.Length - 2);
                value = tNewT;
                Item.AliasProperties["Tags"].StringValue = value;
                // Unlike Title and URL, setting Tags saves the item at once.
                Item.Update();
            }
        }

        public static bool AddBookmark(string title, string url, string tags, long ownerId)
        {
            bool ret = false;
            try
            {
                // Looks for the owner's group by an Alias condition on the owner id. When none is
                // found, a top-level group titled with the owner id is inserted.
                Query sUser = new Query(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
                sUser.Condition(DbItemField.Alias, ownerId.ToString());
                Group group = sUser.QueryGroup();
                if (group == null)
                {
                    group = new Group(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
                    group.Title = ownerId.ToString();
                    group.ParentId = 0;
                    group.InsertIdentity();
                }
                Item item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
                item.Title = title;
                item.OwnerId = ownerId;
                item.GroupId = group.ID;
                // The item is inserted first to get its id and then reloaded with its global
                // properties, so the URL and Tags properties exist before their values are set and
                // saved by Update.
                item.InsertIdentity();
                item.Select(LoadingType.GlobalProperties);
                item.AliasProperties["URL"].StringValue = url;
                item.AliasProperties["Tags"].StringValue = tags;
                item.Update();
                ret = true;
            } catch
            {
                // Any exception only turns into a false result.
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Not cached: every read looks up the "Bookmarks" tag group and creates it when it is
        /// missing or has id -1.
        /// </summary>
        public static long TagGroupId
        {
            get
            {
                long tgId = -1;
                Group g = Tag.GetTagGroup("Bookmarks");
                if (g == null || g.ID == -1)
                {
                    tgId = Tag.AddTagGroup("Bookmarks");
                }
                else
                {
                    tgId = g.ID;
                }
                return tgId;
            }
        }

        public static bool InitBookmarks(User owner)
        {
            bool ret = false;
            // The catalogs cache is switched off while the catalog structure is rebuilt and
            // switched back on before the method returns normally.
            CatalogsCache.IsUseCache = false;
            // When there is no tag catalog, nothing is done and false is returned.
            if (Tag.CatalogId > -1)
            {
                long tgId = TagGroupId;

                ContentLanguage language = BaseInfo.ConfigSettings.DefaultLanguage;

                using (IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection())
                {
                    IDbTransaction tran = null;
                    try
                    {
                        conn.Open();
                        tran = conn.BeginTransaction();

                        //Clear all data from the Bookmark catalog
                        if (CatalogId > -1)
                        {
                            // The old bookmarks catalog is deleted inside the same transaction, so
                            // a rollback also keeps the old catalog.
                            new Catalog(language, CatalogId).Delete(tran);
                        }

                        Catalog catalog = new Catalog(language, "Bookmarks", "Bookmarks", owner);
                        catalog.IsSystem = true;
                        catalog.Type = CatalogType.None;
                        catalog.InsertIdentity(tran);

                        //set Id of the bookmark catalog
                        DbInfo.AddValue("SystemSettings", "BookmarksCatalogId", catalog.ID.ToString());

                        var propG1 = new PropertiesGroup(language, catalog.ID);
                        propG1.Title = "Bookmarks value properties";
                        propG1.IsGroup = false;
                        propG1.IsGlobal = true;
                        propG1.InsertIdentity(tran);

                        StringProperty sp = new StringProperty(language, catalog.ID);
                        sp.Title = "URL";
                        sp.PropertiesGroupId = propG1.ID;
                        sp.IsGlobal = true;
                        sp.IsGroup = false;
                        sp.IsLingual = false;
                        sp.IsSystem = true;
                        sp.InsertIdentity(tran);

                        // The Tags property is created through Tag.CreateTagsProperty and tied to
                        // the Bookmarks tag group. A null result rolls back the whole
                        // initialisation, including the delete.
                        TagProperty tp = (TagProperty)Property.GetPropertyObject(PropertyType.TagProperty.ToString());
                        tp.CurrentLanguage = language;
                        tp.CatalogId = catalog.ID;
                        tp.Title = "Tags";
                        tp.Alias = "Tags";
                        tp.PropertiesGroupId = propG1.ID;
                        tp.IsSystem = true;
                        tp.IsGlobal = true;
                        tp.IsGroup = false;
                        tp.IsLingual = false;
                        tp.TagGroupId = tgId;
                        tp.VisualizeAsLinkCollection = false;
                        if (Tag.CreateTagsProperty(tp, tran) != null)
                        {
                            tran.Commit();
                            // _catalogId is updated only after the commit, so CatalogId never
                            // holds the id of a rolled-back catalog.
                            _catalogId = catalog.ID;
                            ret = true;
                        }
                        else
                        {
                            tran.Rollback();
                            ret = false;
                        }
                    }
                    catch (Exception e)
                    {
                        tran.Rollback();

                        // Depending on Logs.LoggingType the exception is either rethrown or
                        // written to the log, and in the second case false is returned.
                        if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                            throw e;
                        else
                            new Logs(1, "Cannot init Bookmarks subsystem, Error: " + e.Message, e.StackTrace).InsertIdentity();

                        ret = false;
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            CatalogsCache.IsUseCache = true;
            return ret;
        }

        public static List<Bookmark> GetBookmarks(long userId)
        {
            // A null tag filter returns all bookmarks of the user.
            return GetBookmarks(userId, null);
        }

        public static List<Bookmark> GetBookmarks(long userId, string tagfilter)
        {
            List<Bookmark> descs = null;
            using (IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();

                    // The read runs in its own transaction, which is committed afterwards. On an
                    // exception the result is null unless the read had already returned.
                    descs = GetBookmarks(userId, tagfilter, tran);

                    tran.Commit();

                    return descs;
                }
                catch (Exception)
                {
                    tran.Rollback();
                    return descs;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public static List<Bookmark> GetBookmarks(long userId, string intags, IDbTransaction tran)
        {
            LoadingArguments args = new LoadingArguments(CatalogId);

            FilterManager fm = new FilterManager();
            // Only items whose OwnerId equals userId are selected.
            fm.Conditions.Add(new SearchCondition(DbItemField.OwnerId, SearchSign.Equal, LogicOperators.AND, userId));

            args.filterManager = fm;
            args.transaction = tran;
            if (!string.IsNullOrEmpty(intags))
            {
                // The filter is split on commas and empty entries are dropped, so "a,,b" gives "a"
                // and "b".
                IEnumerable<string> utags = intags.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<IEnumerable<string>> tags_list = new List<IEnumerable<string>>();
                tags_list.Add(utags);
                // All tags form a single group, so a bookmark linked to any of them matches. When
                // none of the tags exists, an empty list is returned instead of an unfiltered one.
                if (!SetTags(tags_list, fm, CatalogId, "maintable", tran))
                    return new List<Bookmark>();
            }
            
            
            // Bookmarks come back in ascending SortIndex order.
            SortManager sm = new SortManager(new List<SortCondition>() { new SortCondition(DbItemField.SortIndex, SortModes.ASC) }, BaseInfo.ConfigSettings.DefaultLanguage, CatalogId);
            args.sortManager = sm;

            return ItemsToElements<Bookmark>(Tortalor.Aquilon2.Core.Item.GetItems(args).Values);

        }

        /// <summary>
        /// A process-wide counter that makes each new join alias unique: tags_link_ggg1,
        /// tags_link_ggg2 and so on.
        /// </summary>
        static int number = 0;
        private static bool SetTags(ICollection<IEnumerable<string>> tagGroups, FilterManager filterManager, long catalogId, string tablename, IDbTransaction tran)
        {
            if (tagGroups.Count > 0)
            {
                StringBuilder absentTagsItem = new StringBuilder();

                List<List<long>> tagsIds = new List<List<long>>();
                bool isEqual = false;
                foreach (IEnumerable<string> tg in tagGroups)
                {
                    List<long> tags_ids = new List<long>();
                    foreach (string tag in tg)
                    {
                        isEqual = true;

                        Tag tmpTag = new Tag();
                        tmpTag.Title = tag;
                        tmpTag = null;
                        if (tmpTag != null)
                        {
                            tags_ids.Add(tmpTag.ID);
                        }
                        else
                        {
                            // Titles are quoted with single quotes doubled, so O'Neil becomes
                            // 'O''Neil'. Several titles become "'a', 'b', " before the trailing
                            // separator is cut.
                            absentTagsItem.AppendFormat("'{0}', ", tag.Replace("'", "''"));
                        }
                    }


                    if (absentTagsItem.Length > 0)
                    {
                        absentTagsItem.Remove(absentTagsItem.Length - 2, 2);

                        var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, Tag.CatalogId) { Transaction = tran };
                        foreach (Item absentItem in query.Condition(DbItemField.Title, SearchSign.In, absentTagsItem.ToString())
                            .QueryItems().Values)
                        {
                            // Each tag found by title is wrapped as a Tag, its id is collected and
                            // the tag is added to the tag cache.
                            Tag tmpTag = new Tag(absentItem);
                            tags_ids.Add(tmpTag.ID);

                            tmpTag.CacheAdd();
                        }
                    }

                    // A group of tags with no ids found adds no condition.
                    if (tags_ids.Count > 0)
                        tagsIds.Add(tags_ids);
                }

                // isEqual is true once any tag title was seen. If titles were given but no tag was
                // found, the result is false and the caller returns no bookmarks; with no titles
                // at all, the result is true and no filter is added.
                if (tagsIds.Count == 0)
                {
                    if (isEqual)
                        return false;
                    else
                        return true;
                }

                if (filterManager == null)
                    filterManager = new FilterManager();

                SearchTable nst = null;
                // An existing join on ItemsLinks_{catalogId} is reused, and its alias is taken by
                // removing the table name from its TableName.
                foreach (SearchTable st in filterManager.AdditionalTables)
                {
                    if (st.Table == "ItemsLinks_" + catalogId)
                        nst = st;
                }

                number++;
                string nword = "tags_link_ggg" + number;

                if (nst != null)
                {
                    nword = nst.TableName.Replace(nst.Table, "").Trim();
                }
                else
                {
                    // The join keeps link rows whose SourceItemId is the id of the row in
                    // tablename ("maintable" from GetBookmarks) and whose DestCatalogId is the tag
                    // catalog.
                    string condition1 = string.Format("{0}.SourceItemId = {2}.id and {0}.DestCatalogId = {1}", nword, Tag.CatalogId, tablename);
                    filterManager.AdditionalTables.Add(new SearchTable(TableTypes.ItemsLinks, catalogId, nword, TableJoinModifiers.Join,
                        new SearchCondition(condition1)));
                }

                List<string> mInList = new List<string>();
                foreach (List<long> tgs in tagsIds)
                {
                    StringBuilder sbs = new StringBuilder ();

                    foreach (long l in tgs)
                        sbs.AppendFormat("{0}, ", l);
                    if (sbs.Length > 0)
                        sbs.Remove(sbs.Length - 2, 2);

                    mInList.Add(sbs.ToString());
                }

                foreach (string s in mInList)
                {
                    // Adds one condition per tag group on the link's DestItemId. For example, ids
                    // 5 and 9 under alias tags_link_ggg3 give "tags_link_ggg3.DestItemId in (5,
                    // 9)".
                    filterManager.Conditions.Add(new SearchCondition(string.Format("{0}.DestItemId in ({1})", nword, s)));
                }

                return true;
            }
            return true;
        }

    }
}
