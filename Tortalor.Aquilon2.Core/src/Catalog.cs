/*
 * Maps a catalog row from the Catalogs table and manages the per-catalog database objects that go
 * with it: tables, indexes and T-SQL functions whose names end in the catalog's ID. Creating a
 * catalog inserts its row first, then uses the new ID to build those objects in the same
 * transaction; deleting one drops them and then removes the row. LoadCache reads a catalog's
 * properties groups, properties and group links and sorts them into global and per-group
 * dictionaries that the internal properties expose. SaveCatalogStructure writes a catalog per
 * language as a run of XML blocks, and LoadCatalogStructure replays that run in one transaction,
 * inserting on the first language and updating on later ones. Delete and the transactional insert
 * mark CatalogsCache as not actual.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.ComponentModel;
using System.Linq;
using XmlSerializerPlus.Core;
using XmlSerializerPlus.Core.Transformers;
using Tortalor.KORM;
using static Tortalor.KORM.ORM;
using static Tortalor.KORM.ORM.DataQueries;
using Newtonsoft.Json.Linq;

namespace Tortalor.Aquilon2.Core
{
 
    /// <summary>
    /// Besides the fields inherited from DbItem, a catalog holds collections that start out null:
    /// Groups loads itself on first read, while the property and properties-group dictionaries stay
    /// null until ClearCache or LoadCache runs, so their getters return null before that.
    /// </summary>
    [Serializable]
    [ClassMap("Catalogs")]
    public class Catalog : DbItem
    {
        /// <summary>
        /// Initialized here, so CurrentLink is never null unless a caller assigns null through the
        /// setter.
        /// </summary>
        private CurrentLink _currentLink = new CurrentLink();
        /// <summary>
        /// Backing store for Groups; null means not loaded yet, and the getter then fills it from
        /// the database.
        /// </summary>
        private Dictionary<long, Group> _groups;
        [TransformerAttribute(typeof(TypeConverterTransformer<CatalogType>))]
        private CatalogType _type;
        /// <summary>
        /// Every property of the catalog keyed by property ID, as filled by LoadCache.
        /// </summary>
        private Dictionary<long, Property> _properties;
        /// <summary>
        /// The same properties keyed by Alias. LoadCache fills it with Dictionary.Add, so two
        /// properties that share an alias make LoadCache throw ArgumentException.
        /// </summary>
        private Dictionary<string, Property> _aliasProperties;
        /// <summary>
        /// Every properties group of the catalog keyed by its ID; LoadCache also attaches each
        /// property to its entry here.
        /// </summary>
        private Dictionary<long, PropertiesGroup> _propertiesGroups;
        /// <summary>
        /// Global properties with IsGroup false, keyed by property ID.
        /// </summary>
        private Dictionary<long, Property> _globalPropertiesForItems;
        /// <summary>
        /// Global properties with IsGroup true, keyed by property ID.
        /// </summary>
        private Dictionary<long, Property> _globalPropertiesForGroups;
        /// <summary>
        /// Properties groups for items, filled both from groups flagged global with IsGroup false
        /// and from the groups of global item properties.
        /// </summary>
        private Dictionary<long, PropertiesGroup> _globalPropertiesGroupsForItems;
        /// <summary>
        /// Properties groups for groups, filled both from groups flagged global with IsGroup true
        /// and from the groups of global group properties.
        /// </summary>
        private Dictionary<long, PropertiesGroup> _globalPropertiesGroupsForGroups;
        /// <summary>
        /// Outer key is a group ID, 0 included; the inner dictionary holds the non-global
        /// properties groups linked to that group through PropertyGroupsToGroups_{ID}, keyed by
        /// properties group ID.
        /// </summary>
        private Dictionary<long, Dictionary<long, PropertiesGroup>> _localPropertiesGroups;
        /// <summary>
        /// Outer key is a group ID, 0 included; the inner dictionary holds, by property ID, the
        /// non-global properties whose properties group is linked to that group.
        /// </summary>
        private Dictionary<long, Dictionary<long, Property>> _localProperties;
        /// <summary>
        /// Set only by the full constructor from its itemTemplate argument and copied by Clone.
        /// </summary>
        private Dictionary<long, PropertiesGroup> _itemTemplates;

        #region Constructors

        /// <summary>
        /// Constructor for Catalog
        /// </summary>
        public Catalog()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Catalog"/> class.
        /// </summary>
        /// <param name="currentLanguage">The current language.</param>
        public Catalog(ContentLanguage currentLanguage)
        {
            this.CurrentLanguage = currentLanguage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Catalog"/> class.
        /// </summary>
        /// <param name="currentLanguage">The current language.</param>
        /// <param name="id">The id.</param>
        public Catalog(ContentLanguage currentLanguage, long id)
        {
            // With ID set, a later Select or a first read of Groups loads by this ID;
            // SaveCatalogStructure uses this form and then calls Select.
            this.CurrentLanguage = currentLanguage;
            this.ID = id;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Catalog"/> class.
        /// </summary>
        /// <param name="currentLanguage">The current language.</param>
        /// <param name="alias">The alias.</param>
        public Catalog(ContentLanguage currentLanguage, string alias)
        {
            // GetCatalogId uses this form and then calls Select to find the catalog by alias.
            this.CurrentLanguage = currentLanguage;
            this.Alias = alias;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Catalog"/> class.
        /// </summary>
        /// <param name="curLanguage">The cur language.</param>
        /// <param name="descript">The descript.</param>
        /// <param name="title">The title.</param>
        /// <param name="owner">The owner.</param>
        public Catalog(ContentLanguage curLanguage, string descript, string title, User owner)
        {
            this.CurrentLanguage = curLanguage;
            this.Description = descript;
            this.Title = title;
            this.Owner = owner;
            // owner must not be null, since its ID is read here to fill OwnerId.
            this.OwnerId = owner.ID;
        }

        /// <summary>
        /// Constructor for Catalog
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="title">Title</param>
        /// <param name="description">Description</param>
        /// <param name="metaTitle">Meta title</param>
        /// <param name="metaDescription">Meta description</param>
        /// <param name="metaKeywords">Meta keywords</param>
        /// <param name="creationDate">Creation date</param>
        /// <param name="currentLanguage">Current language</param>
        /// <param name="lastChangeAuthor">Author</param>
        /// <param name="lastChangeAuthorId">Author ID</param>
        /// <param name="lastModification">Last busines operation with this item</param>
        /// <param name="owner">Owner</param>
        /// <param name="ownerId">Owner ID</param>
        /// <param name="sortIndex">Sorting order number</param>
        /// <param name="metaStatus">Meta status</param>
        /// <param name="isSystem">Is system flag</param>
        /// <param name="groups">Groups</param>
        /// <param name="itemTemplate">Item template</param>
        /// <param name="globalPropertiesGroupsForItems">Global properties groups for items</param>
        /// <param name="globalPropertiesGroupsForGroups">Global properties groups for groups</param>
        /// <param name="alias">Alias</param>
        public Catalog(long id, string title, string description, string metaTitle, string metaDescription, string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage, User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification, User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus, bool isSystem, Dictionary<long, Group> groups, Dictionary<long, PropertiesGroup> itemTemplate, Dictionary<long, PropertiesGroup> globalPropertiesGroupsForItems, Dictionary<long, PropertiesGroup> globalPropertiesGroupsForGroups, string alias)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor, lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, alias, isSystem)
        {
            // The dictionaries are stored as passed, not copied, so the caller and this catalog
            // share them; Clone passes in the results of Utils.CloneDictionary instead.
            this._isSystem = isSystem;
            this._groups = groups;
            this._itemTemplates = itemTemplate;
            this._globalPropertiesGroupsForItems = globalPropertiesGroupsForItems;
            this._globalPropertiesGroupsForGroups = globalPropertiesGroupsForGroups;
        }

        /// <summary>
        /// Callback type for CreateGlobalItemProperty, which hands the new property to it before
        /// the property is inserted.
        /// </summary>
        public delegate void PropertyConfiguration<T>(T propertyToConfigure);

        #endregion

        #region Properties

        [Category("Разное")]
        [PropertyMap(Ignore = true)]
        public Dictionary<long, Group> Groups
        {
            get
            {
                // Lazy load: the query uses CurrentLanguage and ID as they are on the first read,
                // and the result is kept. Later changes to either don't reload it, so set both
                // first; assigning null through the setter makes the next read query again.
                if (this._groups == null)
                {
                    this._groups = Group.GetGroups(this.CurrentLanguage, this.ID, 0);
                }

                return this._groups;
            }
            set
            {
                // No copy is made. InsertIdentity(IDbTransaction, bool) inserts whatever groups
                // this dictionary holds when it is not null.
                this._groups = value;
            }
        }

        [Category("Разное")]
        public CatalogType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                _type = value;
            }
        }
        #endregion

        /// <summary>
        /// Assigns new empty dictionaries rather than calling Clear, so a dictionary a caller took
        /// earlier from Properties or the other getters keeps its old contents and is no longer the
        /// one this catalog uses.
        /// </summary>
        internal void ClearCache()
        {
            _properties = new Dictionary<long, Property>();
            _globalPropertiesForGroups = new Dictionary<long, Property>();
            _globalPropertiesForItems = new Dictionary<long, Property>();
            _localProperties = new Dictionary<long, Dictionary<long, Property>>();
            _propertiesGroups = new Dictionary<long, PropertiesGroup>();
            _globalPropertiesGroupsForGroups = new Dictionary<long, PropertiesGroup>();
            _globalPropertiesGroupsForItems = new Dictionary<long, PropertiesGroup>();
            _localPropertiesGroups = new Dictionary<long, Dictionary<long, PropertiesGroup>>();
            _aliasProperties = new Dictionary<string, Property>();
        }

        internal void LoadCache(ContentLanguage lang)
        {
            // Same load with no transaction; the null is passed on to every query.
            LoadCache(lang, null);
        }
        internal void LoadCache(ContentLanguage lang, IDbTransaction tran)
        {
            // ClearCache must come first. The code below calls Add on _localProperties,
            // _localPropertiesGroups and the global dictionaries, which are null before the first
            // load and, on a repeat load, would still hold keys that make Add throw.
            this.ClearCache();

            // Properties groups are read in the catalog's CurrentLanguage while properties use the
            // lang argument, so the two differ when lang is not CurrentLanguage.
            _propertiesGroups = PropertiesGroup.GetAllPropertiesGroups(this.ID, this.CurrentLanguage, tran);
            _properties = Property.GetAllProperties(this.ID, lang, tran);

            //Clearing the properties values caches
            foreach (PropertiesGroup pg in _propertiesGroups.Values)
            {
                // Emptying each group's Properties here means the loop further down rebuilds them
                // only from this load. Without it a repeat load would call Add on IDs that are
                // already present and throw.
                pg.Properties = new Dictionary<long, Property>();
            }

            //Collection of properties groups local for groups (include group 0)
            Group tmpGroup = new Group();
            //Group 0 is the parent of top level groups
            _localProperties.Add(0, new Dictionary<long, Property>());
            _localPropertiesGroups.Add(0, new Dictionary<long, PropertiesGroup>());
            // All group IDs of the catalog are read first, so every group gets a dictionary in
            // both local maps even when no properties group is linked to it, and later lookups by
            // group ID find an entry.
            List<long> tmpIDs = new List<long>();
            IDataReader reader = Tortalor.KORM.ORM.DataProvider.GetNewDbCommand(String.Format("select id from Groups_{0}",
                this.ID), tran).ExecuteReader();
            while (reader.Read())
            {
                tmpIDs.Add(Convert.ToInt64(reader[0]));
            }
            // The reader is closed before the next command runs, because SQL Server without MARS
            // allows only one open reader per connection.
            reader.Close();
            foreach (long groupId in tmpIDs)
            {
                _localProperties.Add(groupId, new Dictionary<long, Property>());
                _localPropertiesGroups.Add(groupId, new Dictionary<long, PropertiesGroup>());
            }

            //Create global collections
            Dictionary<long, List<long>> GrPropGr = GetPropGroupsToGroups(tran);
            // Sorts each properties group by its flags. For example, IsGlobal true with IsGroup
            // true goes to _globalPropertiesGroupsForGroups, IsGlobal true with IsGroup false goes
            // to _globalPropertiesGroupsForItems, and IsGlobal false goes to every group the link
            // table ties it to.
            foreach (PropertiesGroup pg in _propertiesGroups.Values)
            {
                if (pg.IsGlobal)
                {
                    if (pg.IsGroup)
                    {
                        if (!(_globalPropertiesGroupsForGroups.ContainsKey(pg.ID)))
                        {
                            _globalPropertiesGroupsForGroups.Add(pg.ID, pg);
                        }
                    }
                    else
                    {
                        if (!(_globalPropertiesGroupsForItems.ContainsKey(pg.ID)))
                        {
                            _globalPropertiesGroupsForItems.Add(pg.ID, pg);
                        }
                    }
                }
                else
                {
                    //Create and fill local groups
                    pg.Groups = new Dictionary<long, Group>();
                    // Groups was just rebuilt from scratch, so a non-global properties group with
                    // no link rows ends up with an empty Groups and appears in no entry of
                    // _localPropertiesGroups. Each linked Group is built from its IDs alone.
                    if (GrPropGr.ContainsKey(pg.ID))
                    {
                        foreach (long groupId in GrPropGr[pg.ID])
                        {
                            if (!(pg.Groups.ContainsKey(groupId)))
                            {
                                pg.Groups.Add(groupId, new Group(this.CurrentLanguage, this.ID, groupId));
                            }
                            // These ContainsKey checks keep Add from throwing when the group ID
                            // already got entries from the Groups_ scan above, which is the usual
                            // case.
                            if (!(_localProperties.ContainsKey(groupId)))
                            {
                                _localProperties.Add(groupId, new Dictionary<long, Property>());
                            }
                            if (!(_localPropertiesGroups.ContainsKey(groupId)))
                            {
                                _localPropertiesGroups.Add(groupId, new Dictionary<long, PropertiesGroup>());
                            }
                            // Duplicate link rows give repeated group IDs in the list; this check
                            // skips them so each properties group is listed once per group.
                            if (!(_localPropertiesGroups[groupId].ContainsKey(pg.ID)))
                            {
                                _localPropertiesGroups[groupId].Add(pg.ID, pg);
                            }
                        }
                    }
                }
            }

            //end creation of global collections

            //start of local properties load
            foreach (Property prop in this.Properties.Values)
            {
                // Add throws on a repeated alias, which ends the load with the caches left partly
                // filled.
                _aliasProperties.Add(prop.Alias, prop);
                // Each property's PropertiesGroupId must be a key of _propertiesGroups, or the
                // indexer throws KeyNotFoundException. The property goes into its group's
                // Properties and gets a back reference to the group.
                this._propertiesGroups[prop.PropertiesGroupId].Properties.Add(prop.ID, prop);
                prop.PropertiesGroup = _propertiesGroups[prop.PropertiesGroupId];
                // A global property also puts its own properties group into the matching global
                // group list, even when that group isn't flagged global. For example, global item
                // property 12 in non-global group 5 lands in _globalPropertiesForItems[12] and
                // adds group 5 to _globalPropertiesGroupsForItems.
                if (prop.IsGlobal)
                {
                    if (prop.IsGroup)
                    {
                        _globalPropertiesForGroups.Add(prop.ID, prop);
                        if (!(_globalPropertiesGroupsForGroups.ContainsKey(prop.PropertiesGroupId)))
                        {
                            _globalPropertiesGroupsForGroups.Add(prop.PropertiesGroupId, prop.PropertiesGroup);
                        }
                    }
                    else
                    {
                        _globalPropertiesForItems.Add(prop.ID, prop);
                        if (!(_globalPropertiesGroupsForItems.ContainsKey(prop.PropertiesGroupId)))
                        {
                            _globalPropertiesGroupsForItems.Add(prop.PropertiesGroupId, prop.PropertiesGroup);
                        }
                    }
                }
                else
                {
                    // A non-global property is copied into every group its properties group is
                    // linked to. For example, property 12 in properties group 5 with link rows
                    // (5,1) and (5,3) ends up in _localProperties[1][12] and
                    // _localProperties[3][12].
                    if (GrPropGr.ContainsKey(prop.PropertiesGroupId))
                    {
                        foreach (long groupId in GrPropGr[prop.PropertiesGroupId])
                        {
                            // Every GroupId in the link table has a foreign key to Groups_, so the
                            // Groups_ scan above already gave it an entry and the indexer finds
                            // it.
                            if (!(_localProperties[groupId].ContainsKey(prop.ID)))
                            {
                                _localProperties[groupId].Add(prop.ID, prop);
                            }
                        }
                    }
                }
            }

            //end of local properties load
        }

        /// <summary>
        /// Reads the link table into a map from properties group ID to the list of group IDs. For
        /// example, rows (5,1), (5,3) and (7,1) give {5: [1, 3], 7: [1]}. A repeated row repeats
        /// the ID in its list, and LoadCache skips such repeats.
        /// </summary>
        private Dictionary<long, List<long>> GetPropGroupsToGroups(IDbTransaction tran)
        {
            Dictionary<long, List<long>> propGroupIdGroupId = new Dictionary<long, List<long>>();
            IDataReader reader = Tortalor.KORM.ORM.DataProvider.GetNewDbCommand("select PropGroupId, GroupId from PropertyGroupsToGroups_" + this.ID.ToString(), tran).ExecuteReader();
            while (reader.Read())
            {
                if (!(propGroupIdGroupId.ContainsKey(Convert.ToInt64(reader[0]))))
                {
                    propGroupIdGroupId.Add(Convert.ToInt64(reader[0]), new List<long>());
                }
                propGroupIdGroupId[Convert.ToInt64(reader[0])].Add(Convert.ToInt64(reader[1]));
            }
            reader.Close();

            return propGroupIdGroupId;
        }

        /// <summary>
        /// Null until ClearCache or LoadCache has run; afterwards it is the live dictionary, so
        /// changes made through it change the cache.
        /// </summary>
        [PropertyMap(Ignore=true)]
        public Dictionary<long, Property> Properties
        {
            get
            {
                return this._properties;
            }
        }

        /// <summary>
        /// Filled together with Properties by LoadCache, keyed by Alias.
        /// </summary>
        [PropertyMap(Ignore=true)]
        public Dictionary<string, Property> AliasProperties
        {
            get
            {
                return _aliasProperties;
            }
        }

        [PropertyMap(Ignore = true)]
        public Dictionary<long, PropertiesGroup> PropertiesGroups
        {
            get
            {
                return this._propertiesGroups;
            }
        }

        /// <summary>
        /// These internal getters hand out the live dictionaries, not copies; after a new LoadCache
        /// they point to new instances, so read them again rather than keeping old references.
        /// </summary>
        [PropertyMap(Ignore = true)]
        internal Dictionary<long, Property> GlobalPropertiesForItems
        {
            get
            {
                return _globalPropertiesForItems;
            }
        }
        [PropertyMap(Ignore = true)]
        internal Dictionary<long, Property> GlobalPropertiesForGroups
        {
            get
            {
                return _globalPropertiesForGroups;
            }
        }
        [PropertyMap(Ignore = true)]
        internal Dictionary<long, PropertiesGroup> GlobalPropertiesGroupsForItems
        {
            get
            {
                return _globalPropertiesGroupsForItems;
            }
        }
        [PropertyMap(Ignore = true)]
        internal Dictionary<long, PropertiesGroup> GlobalPropertiesGroupsForGroups
        {
            get
            {
                return _globalPropertiesGroupsForGroups;
            }
        }
        /// <summary>
        /// Indexed first by group ID, 0 for the top level, then by properties group ID.
        /// </summary>
        [PropertyMap(Ignore = true)]
        internal Dictionary<long, Dictionary<long, PropertiesGroup>> LocalPropertiesGroups
        {
            get
            {
                return _localPropertiesGroups;
            }
        }
        /// <summary>
        /// Indexed first by group ID, then by property ID.
        /// </summary>
        [PropertyMap(Ignore = true)]
        internal Dictionary<long, Dictionary<long, Property>> LocalProperties
        {
            get
            {
                return _localProperties;
            }
        }
        [PropertyMap(Ignore = true)]
        public CurrentLink CurrentLink
        {
            get
            {
                return _currentLink;
            }
            set
            {
                _currentLink = value;
            }
        }

        //---------------------------------------------------------------------------------
        //  STATIC FUNCTIONS
        //---------------------------------------------------------------------------------
        
        /// <summary>
        /// Returns catalog by id
        /// </summary>
        /// <param name="catalogId"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        [Obsolete]
        public static Catalog GetCatalog(long catalogId, ContentLanguage language)
        {
            // The {Names:*} placeholder is left for DataQueries.Build.BuildCommand, which also
            // gets a Catalog in the requested language.
            string sql = "select {Names:*} from Catalogs where Id =" + catalogId.ToString();

            IDbCommand comm = DataQueries.Build.BuildCommand(sql, new Catalog(language));
            Catalog outCatalog = (Catalog)ObjectFactory.GetObject(comm, typeof(Catalog), new[] { new NameValuePair("CurrentLanguage.ID", language.ID) });
            // Set again after loading so the returned object carries the very language instance
            // the caller passed.
            outCatalog.CurrentLanguage = language;
            return outCatalog;
        }

        //---------------------------------------------------------------------------------


        /// <summary>
        /// Deletes the DbItem from underlayer dbtable
        /// </summary>
        /// <returns>true - if the object has been deleted, false - in another situation</returns>
        public override bool Delete()
        {
            // Runs the transactional Delete in its own connection and transaction. Only
            // SqlException is caught: it rolls back, then either rethrows in ThrowOut mode or logs
            // the error and returns false.
            bool res = true;
            using (IDbConnection conn = Tortalor.KORM.ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    this.Delete(tran);
                    tran.Commit();

                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw ex;
                    Logs err = new Logs(1, "Cannot delete existing catalog from DB, Error: " + ex.Message, ex.StackTrace);
                    err.InsertIdentity();
                    res = false;
                }
                finally
                {
                    conn.Close();
                }
                // Reached only when no exception leaves the try block, so the catalog cache is
                // marked stale after a commit or after a logged failure.
                CatalogsCache.IsActual = false;
            }
            return res;
        }

        
        public override bool Delete(IDbTransaction transaction)
        {
            // Removes link properties that point at this catalog, then drops the catalog's own
            // tables and functions, then deletes the Catalogs row, all within the given
            // transaction.
            long catId = this.ID;

            //Перебираем все каталоги и удаляем свойства-ссылки на этот каталог
            Dictionary<long, Catalog> cats = GetAllCatalogs(CurrentLanguage, transaction);

            StringBuilder sb = new StringBuilder();
            // Every catalog, this one included, is searched for link collection properties whose
            // DefaultCatalogId is this catalog, and each match is deleted so no property keeps
            // pointing at the removed catalog.
            foreach (long catalogId in cats.Keys)
            {
                foreach (Property p in Property.GetAllProperties(catalogId, CurrentLanguage, transaction).Values)
                    if (p is LinkCollectionProperty)
                        if ((p as LinkCollectionProperty).DefaultCatalogId == ID)
                            p.Delete(transaction);
            }

            //Таблицы доступов к элементам каталога
            sb.AppendFormat("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[UserPermissions_{0}]') AND type in (N'U'))", catId);
            // Only the UserPermissions drop is guarded by IF EXISTS; CreateTablesSql does not
            // create that table.
            sb.AppendFormat("DROP TABLE [UserPermissions_{0}]", catId);

            // The order matters: RolePermissions_ and PropertyGroupsToGroups_ hold foreign keys to
            // Groups_ and PropertiesGroups_, and ItemData_ holds one to Items_. Each of them is
            // dropped before the table it references, because SQL Server refuses to drop a table
            // that a foreign key still references.
            sb.AppendFormat("drop table RolePermissions_{0} ", catId);

            sb.AppendFormat("drop table PropertyGroupsToGroups_{0} ", catId);
            sb.AppendFormat("drop table PropertiesGroups_{0} ", catId);
            sb.AppendFormat("drop table Groups_{0} ", catId);
            sb.AppendFormat("drop table ItemData_{0} ", catId);
            sb.AppendFormat("drop table ItemsLinks_{0} ", catId);
            sb.AppendFormat("drop table Items_{0} ", catId);
            sb.AppendFormat("drop table Properties_{0} ", catId);
            sb.AppendFormat("DROP FUNCTION GetTopGroup_{0} ", catId);
            sb.AppendFormat("DROP FUNCTION GetGroupPath_{0} ", catId);

            // All drops go as one batch inside the caller's transaction, so rolling back that
            // transaction also undoes the property deletions above.
            DataQueries.Command(sb.ToString(), transaction);
            // The Catalogs row is removed last, once nothing left in the script depends on it.
            return base.Delete(transaction);
        }

        /// <summary>
        /// Inserting catalog structure to DB
        /// </summary>
        /// <returns></returns>
        public override object InsertIdentity()
        {
            // Uses false for IsUseID.
            return this.InsertIdentity(false);
        }

        /// <summary>
        /// Напрямую создает каталог в базе
        /// </summary>
        /// <param name="isUseID"></param>
        /// <returns></returns>
        public override object InsertIdentity(bool IsUseID)
        {
            // Runs the transactional insert in its own connection and transaction. The result is a
            // boxed bool, true after commit and false when the error is only logged, whereas the
            // transactional overload returns the catalog itself.
            bool res = true;
            using (IDbConnection conn = Tortalor.KORM.ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();

                    this.InsertIdentity(tran);
                   
                    tran.Commit();

                }
                catch (Exception ex)
                {
                    // Unlike Delete, every exception type is caught here and rolled back before
                    // being rethrown or logged.
                    tran.Rollback();
                    
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw ex;
                    Logs err = new Logs(1, "Cannot add new catalog to DB, Error: " + ex.Message, ex.StackTrace);
                    err.InsertIdentity();
                    res = false;
                }
                finally
                {
                    conn.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// Script of the tables of a catalog: its counter columns in DictionariesValues and the
        /// tables Groups_, Items_, PropertiesGroups_, Properties_, ItemData_, PropertyGroupsToGroups_,
        /// RolePermissions_ and ItemsLinks_ with the catalog's ID, with per-language columns for
        /// BaseInfo.ContentLanguages.
        /// </summary>
        public static string CreateTablesSql(long id)
        {
            // Each statement starts with a space so the appended statements stay apart in one
            // batch. The per-language columns come from BaseInfo.ContentLanguages, which must be
            // loaded first. For example, id 7 with languages 1 and 2 gives Groups_7 with Title_1
            // and Title_2. Items_ precedes ItemData_, and Groups_ and PropertiesGroups_ precede
            // the tables whose foreign keys reference them.
            StringBuilder sb = new StringBuilder();

            // Each catalog adds two bigint columns to the shared DictionariesValues table; because
            // they are NOT NULL with a default, SQL Server fills existing rows with 0.
            sb.AppendFormat(" alter Table DictionariesValues add ItemsCount_{0} bigint not null default (0) ", id);
            sb.AppendFormat(" alter Table DictionariesValues add GroupsCount_{0} bigint not null default (0) ", id);

            sb.AppendFormat(" CREATE TABLE [Groups_{0}] (", id);
            sb.Append("[Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
            sb.Append("[CatalogId] [bigint] NOT NULL ,");
            sb.Append("[ParentId] [bigint] NOT NULL ,");
            sb.Append("[IsPublic] [bit] NOT NULL ,");
            sb.Append("[Status] [int] NOT NULL ,");
            sb.Append("[CreationDate] [datetime] NULL DEFAULT (getdate()),");
            sb.Append("[LastChangeAuthorId] [bigint] NOT NULL ,");
            sb.Append("[IsSystem] [bit] NOT NULL ,");
            sb.Append("[ReadOnly] [bit] NOT NULL ,");
            sb.Append("[LastModification] [datetime] NOT NULL ,");
            sb.Append("[OwnerId] [bigint] NOT NULL ,");
            sb.Append("[SortIndex] [bigint] NOT NULL ,");
            sb.Append("[Alias] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '', ");
            // Every language column ends with a comma, so the CONSTRAINT clause that follows the
            // loop completes the column list.
            foreach (long langId in BaseInfo.ContentLanguages.Keys)
            {
                sb.AppendFormat("[Description_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[Title_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaDescription_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaKeywords_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaTitle_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
            }
            sb.AppendFormat("CONSTRAINT [PK_Groups_{0}] PRIMARY KEY  CLUSTERED", id);
            sb.Append("(");
            sb.Append("[Id]");
            sb.Append(")  ON [PRIMARY]");
            sb.Append(") ON [PRIMARY]");

            sb.AppendFormat(" CREATE TABLE [Items_{0}] (", id);
            sb.Append("[Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
            sb.Append("[CatalogId] [bigint] NOT NULL ,");
            sb.Append("[GroupId] [bigint] NOT NULL ,");
            sb.Append("[IsPublic] [bit] NOT NULL ,");
            sb.Append("[Status] [int] NOT NULL ,");
            sb.Append("[CreationDate] [datetime] NOT NULL DEFAULT (getdate()),");
            sb.Append("[LastChangeAuthorId] [bigint] NOT NULL ,");
            sb.Append("[IsSystem] [bit] NOT NULL ,");
            sb.Append("[ReadOnly] [bit] NOT NULL ,");
            sb.Append("[LastModification] [datetime] NOT NULL ,");
            sb.Append("[OwnerId] [bigint] NOT NULL ,");
            sb.Append("[SortIndex] [bigint] NOT NULL ,");
            sb.Append("[Alias] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '', ");
            // Only Items_ gets RevisionId, defaulting to -1.
            sb.Append("[RevisionId] bigint NOT NULL DEFAULT (-1), ");
            foreach (long langId in BaseInfo.ContentLanguages.Keys)
            {
                sb.AppendFormat("[Description_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[Title_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaDescription_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaKeywords_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaTitle_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
            }
            sb.AppendFormat("CONSTRAINT [PK_Items_{0}] PRIMARY KEY  CLUSTERED", id);
            sb.Append("(");
            sb.Append("[Id]");
            sb.Append(")  ON [PRIMARY] ");
            sb.Append(") ON [PRIMARY]");

            sb.AppendFormat(" CREATE TABLE [PropertiesGroups_{0}] (", id);
            sb.Append("[Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
            sb.Append("[IsGlobal] [bit] NOT NULL ,");
            sb.Append("[IsGroup] [bit] NOT NULL ,");
            sb.Append("[CatalogId] [bigint] NOT NULL ,");
            sb.Append("[CreationDate] [datetime] NULL DEFAULT (getdate()),");
            sb.Append("[LastChangeAuthorId] [bigint] NOT NULL ,");
            sb.Append("[IsSystem] [bit] NOT NULL ,");
            sb.Append("[ReadOnly] [bit] NOT NULL ,");
            sb.Append("[LastModification] [datetime] NOT NULL ,");
            sb.Append("[OwnerId] [bigint] NOT NULL ,");
            sb.Append("[SortIndex] [bigint] NOT NULL ,");
            sb.Append("[Alias] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '', ");
            foreach (long langId in BaseInfo.ContentLanguages.Keys)
            {
                sb.AppendFormat("[Description_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[Title_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaDescription_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaKeywords_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaTitle_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
            }
            sb.AppendFormat("CONSTRAINT [PK_PropertiesGroups_{0}] PRIMARY KEY  CLUSTERED", id);
            sb.Append("(");
            sb.Append("[Id]");
            sb.Append(")  ON [PRIMARY]");
            sb.Append(") ON [PRIMARY]");

            sb.AppendFormat(" CREATE TABLE [Properties_{0}] (", id);
            sb.Append("[Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
            sb.Append("[PropertiesGroupId] [bigint] NOT NULL ,");
            sb.Append("[CatalogId] [bigint] NOT NULL ,");
            sb.Append("[Ptype] [int] NOT NULL ,");
            sb.Append("[IsGlobal] [bit] NOT NULL ,");
            sb.Append("[IsLingual] [bit] NOT NULL ,");
            sb.Append("[IsMain] [bit] NOT NULL ,");
            sb.Append("[IsRequired] [bit] NOT NULL ,");
            sb.Append("[IsUnique] [bit] NOT NULL ,");
            sb.Append("[IsGroup] [bit] NOT NULL ,");
            sb.Append("[AdditionalInfo] [nvarchar] (255) NOT NULL DEFAULT '',");
            sb.Append("[CreationDate] [datetime] NULL DEFAULT (getdate()),");
            sb.Append("[LastChangeAuthorId] [bigint] NOT NULL ,");
            sb.Append("[IsSystem] [bit] NOT NULL ,");
            sb.Append("[ReadOnly] [bit] NOT NULL ,");
            sb.Append("[LastModification] [datetime] NOT NULL ,");
            sb.Append("[OwnerId] [bigint] NOT NULL ,");
            sb.Append("[SortIndex] [bigint] NOT NULL ,");
            // _systemColumnType has no default, so every insert into Properties_ must supply it.
            sb.Append("[_systemColumnType] [nvarchar] (255) NOT NULL,");
            sb.Append("[Alias] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '', ");
            foreach (long langId in BaseInfo.ContentLanguages.Keys)
            {
                sb.AppendFormat("[Description_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[Title_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaDescription_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaKeywords_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[MetaTitle_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                // DefaultValue is nvarchar(max), unlike the other per-language columns, which are
                // limited to 4000 or 255 characters.
                sb.AppendFormat("[DefaultValue_{0}] [nvarchar] (max) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
            }
            sb.AppendFormat("CONSTRAINT [PK_Properties_{0}] PRIMARY KEY  CLUSTERED", id);
            sb.Append("(");
            sb.Append("[Id]");
            sb.Append(")  ON [PRIMARY]");
            sb.Append(") ON [PRIMARY]");

            sb.AppendFormat(" CREATE TABLE [ItemData_{0}] (", id);
            sb.Append("    [Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
            sb.Append("    [ItemId] [bigint] NOT NULL ,");
            sb.Append("    [GroupId] [bigint] NOT NULL ,");
            sb.Append("    [PropertyId] [bigint] NOT NULL ,");
            sb.Append("    [PropertiesGroupId] [bigint] NOT NULL ,");
            sb.Append("    [LanguageId] [bigint] NOT NULL ,");
            sb.Append("    [StringData] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT (''),");
            sb.Append("    [IntData] [bigint] NOT NULL DEFAULT (0),");
            sb.Append("    [FloatData] [float] NOT NULL DEFAULT (0),");
            sb.Append("    [BoolData] [bit] NOT NULL DEFAULT (0),");
            sb.Append("    [TextData] [nvarchar] (max) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT (''),");
            sb.AppendFormat("    CONSTRAINT [PK_DinamicItemData_{0}] PRIMARY KEY  CLUSTERED ", id);
            sb.Append("    (");
            sb.Append("        [Id]");
            sb.Append("    )  ON [PRIMARY] ,");
            sb.AppendFormat("    CONSTRAINT [FK_ItemData_Items_{0}] FOREIGN KEY ", id);
            sb.Append("    (");
            sb.Append("        [ItemId]");
            sb.AppendFormat("    ) REFERENCES [Items_{0}] (", id);
            sb.Append("        [Id]");
            // Cascading from Items_ means deleting an item row also deletes its ItemData_ rows,
            // and changing its Id updates them.
            sb.Append("    ) ON DELETE CASCADE  ON UPDATE CASCADE ");
            sb.Append(") ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");

            sb.AppendFormat(" CREATE TABLE [PropertyGroupsToGroups_{0}] (", id);
            sb.Append("    [Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
            sb.Append("    [PropGroupId] [bigint] NOT NULL ,");
            sb.Append("    [GroupId] [bigint] NOT NULL ,");
            sb.AppendFormat("    CONSTRAINT [PK_PropertyGroups_to_Groups_{0}] PRIMARY KEY  CLUSTERED ", id);
            sb.Append("    (");
            sb.Append("        [Id]");
            sb.Append("    )  ON [PRIMARY] ,");
            sb.AppendFormat("    CONSTRAINT [FK_PropertyGroupsToGroups_Groups_{0}] FOREIGN KEY", id);
            sb.Append("    (");
            sb.Append("        [GroupId]");
            sb.AppendFormat("    ) REFERENCES [Groups_{0}] (", id);
            sb.Append("        [Id]");
            // Both foreign keys of the link table cascade on delete, so deleting a group or a
            // properties group also removes its link rows.
            sb.Append("    ) ON DELETE CASCADE ,");
            sb.AppendFormat("    CONSTRAINT [FK_PropertyGroupsToGroups_PropertiesGroups_{0}] FOREIGN KEY ", id);
            sb.Append("    (");
            sb.Append("        [PropGroupId]");
            sb.AppendFormat("    ) REFERENCES [PropertiesGroups_{0}] (", id);
            sb.Append("        [Id]");
            sb.Append("    ) ON DELETE CASCADE ");
            sb.Append(") ON [PRIMARY]");

            sb.AppendFormat(" CREATE TABLE [RolePermissions_{0}] (", id);
            sb.Append("[Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
            sb.Append("[RoleId] [bigint] NOT NULL ,");
            sb.Append("[GroupId] [bigint] NOT NULL ,");
            sb.Append("[Permission] [bigint] NOT NULL DEFAULT (0),");
            sb.Append("[CanCreate] [bit] NOT NULL ,");
            sb.Append("[CanDelete] [bit] NOT NULL ,");
            sb.Append("[CanRead] [bit] NOT NULL ,");
            sb.Append("[CanWrite] [bit] NOT NULL ,");
            sb.AppendFormat("CONSTRAINT [PK_RolePermissions_{0}] PRIMARY KEY  CLUSTERED" , id);
            sb.Append("(");
            sb.Append("    [Id]");
            sb.Append(")  ON [PRIMARY] ,");
            sb.AppendFormat("\tCONSTRAINT [FK_RolePermissions_{0}_Groups_{0}] FOREIGN KEY  "  , id);
            sb.Append("\t(");
            sb.Append("\t\t[GroupId]");
            sb.AppendFormat("\t) REFERENCES [Groups_{0}] (  "  , id);
            sb.Append("\t\t[Id]");
            sb.Append("\t) ON DELETE CASCADE  ON UPDATE CASCADE ");
            sb.Append(") ON [PRIMARY]");
            // NOCHECK turns the constraint off after creation, so SQL Server no longer checks
            // inserts and updates of RolePermissions_ against Groups_ and accepts GroupId values
            // with no matching group row.
            sb.AppendFormat(" ALTER TABLE [dbo].[RolePermissions_{0}] noCHECK CONSTRAINT [FK_RolePermissions_{0}_Groups_{0}] " , id);

            sb.AppendFormat(" CREATE TABLE [ItemsLinks_{0}] (", id);
            sb.Append("[Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
            sb.Append("[SourceCatalogId] [bigint] NOT NULL ,");
            sb.Append("[SourceGroupId] [bigint] NOT NULL ,");
            sb.Append("[SourceItemId] [bigint] NOT NULL ,");
            sb.Append("[SourcePropId] [bigint] NOT NULL ,");
            sb.Append("[DestCatalogId] [bigint] NOT NULL ,");
            sb.Append("[DestGroupId] [bigint] NOT NULL ,");
            sb.Append("[DestItemId] [bigint] NOT NULL ,");
            sb.Append("[DestPropId] [bigint] NOT NULL ,");
            sb.Append("[LinkType] [bigint] NOT NULL ,");
            // ItemsLinks_ has no foreign keys; it keeps three values per language for each link.
            foreach (long langId in BaseInfo.ContentLanguages.Keys)
            {
                sb.AppendFormat("[Value1_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[Value2_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
                sb.AppendFormat("[Value3_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", langId);
            }
            sb.AppendFormat("CONSTRAINT [PK_ItemsLinks_{0}] PRIMARY KEY  CLUSTERED ", id);
            sb.Append("(");
            sb.Append("    [Id]");
            sb.Append(")  ON [PRIMARY]");
            sb.Append(") ON [PRIMARY]");

            return sb.ToString();
        }

        /// <summary>
        /// Создание нового каталога, создаются таблицы для групп свойств объектов и объектов, для пользователей и групп пользователей.
        /// </summary>
        /// <param name="CreateCatTran">Транзакция, в которой будет создан каталог</param>
        /// <param name="IsUseID">Передается в базовую вставку</param>
        /// <returns>Объект <code>Catalog</code></returns>
        public override object InsertIdentity(IDbTransaction CreateCatTran, bool IsUseID)
        {
            long id = 0;
            // The base insert has to run first, because the table, index and function names below
            // all need the ID it assigns.
            base.InsertIdentity(CreateCatTran, IsUseID);
            id = this.ID;

            // Languages are reloaded inside the transaction so the per-language columns match the
            // languages stored in the database at this moment.
            BaseInfo.ContentLanguages = ContentLanguage.GetAllFromDB(CreateCatTran);

            //здесь будем создавать все необходимые для работы с каталогом таблицы
            Sql2kDBManager db = new Sql2kDBManager(CreateCatTran);
            StringBuilder sb = new StringBuilder();

            sb.Append(CreateTablesSql(id));

            DataQueries.Command(sb.ToString(), CreateCatTran);

            //Создание индексов

            db.CreateIndex("Groups_" + id, new KeyValuePair<string, bool>("Alias", true));
            // Sql2kDBManager is built with the same transaction, so the indexes are created
            // alongside the tables.
            db.CreateIndex("Items_" + id, new KeyValuePair<string, bool>("Alias", true));
            db.CreateIndex("PropertiesGroups_" + id, new KeyValuePair<string, bool>("Alias", true));
            db.CreateIndex("Properties_" + id, new KeyValuePair<string, bool>("Alias", true));
            db.CreateIndex("ItemData_" + id, new KeyValuePair<string, bool>("LanguageId", true), new KeyValuePair<string, bool>("ItemId", true));
            //tbl_groups
            db.CreateIndex("Groups_" + id, new KeyValuePair<string, bool>("SortIndex", true), new KeyValuePair<string, bool>("Status", true), new KeyValuePair<string, bool>("ParentId", false));
            //tbl_propertiesgroups
            db.CreateIndex("PropertiesGroups_" + id, new KeyValuePair<string, bool>("SortIndex", false), new KeyValuePair<string, bool>("IsGlobal", false), new KeyValuePair<string, bool>("IsGroup", true));
            //tbl_items
            db.CreateIndex("Items_" + id, new KeyValuePair<string, bool>("SortIndex", true), new KeyValuePair<string, bool>("Status", true), new KeyValuePair<string, bool>("GroupId", false));
            //tbl_propertygroupstogroups
            db.CreateIndex("PropertyGroupsToGroups_" + id, new KeyValuePair<string, bool>("GroupId", true), new KeyValuePair<string, bool>("PropGroupId", true));
            // The same two columns are indexed in both orders, so lookups that start from either a
            // properties group or a group have an index whose leading column matches.
            db.CreateIndex("PropertyGroupsToGroups_" + id, new KeyValuePair<string, bool>("PropGroupId", true), new KeyValuePair<string, bool>("GroupId", true));
            //tbl_properties
            db.CreateIndex("Properties_" + id, new KeyValuePair<string, bool>("PropertiesGroupId", true), new KeyValuePair<string, bool>("IsGlobal", true));
            db.CreateIndex("Properties_" + id, new KeyValuePair<string, bool>("PropertiesGroupId", true), new KeyValuePair<string, bool>("SortIndex", true));
            db.CreateIndex("Properties_" + id, new KeyValuePair<string, bool>("IsGroup", true), new KeyValuePair<string, bool>("IsGlobal", true), new KeyValuePair<string, bool>("SortIndex", false));
            //tbl_itemslinks
            db.CreateIndex("ItemsLinks_" + id, new KeyValuePair<string, bool>("SourcePropId", true), new KeyValuePair<string, bool>("DestCatalogId", true), new KeyValuePair<string, bool>("LinkType", true), new KeyValuePair<string, bool>("DestItemId", true), new KeyValuePair<string, bool>("SourceGroupId", false));
            db.CreateIndex("ItemsLinks_" + id, new KeyValuePair<string, bool>("SourcePropId", true), new KeyValuePair<string, bool>("DestCatalogId", true), new KeyValuePair<string, bool>("LinkType", true), new KeyValuePair<string, bool>("DestGroupId", true), new KeyValuePair<string, bool>("SourceGroupId", false));
            db.CreateIndex("ItemsLinks_" + id, new KeyValuePair<string, bool>("SourcePropId", true), new KeyValuePair<string, bool>("DestCatalogId", true), new KeyValuePair<string, bool>("LinkType", true), new KeyValuePair<string, bool>("DestGroupId", true), new KeyValuePair<string, bool>("SourceItemId", false));

            //функция возвращает группу верхнего уровня для заданной группы
            sb = new StringBuilder();
            // Each CREATE FUNCTION is sent as its own command, because T-SQL requires it to be the
            // only statement in its batch. The function walks up ParentId until it reaches 0: with
            // groups 3 (parent 0), 5 (parent 3) and 9 (parent 5), GetTopGroup(9) calls
            // GetTopGroup(5), then GetTopGroup(3), and returns 3.
            sb.AppendFormat(" CREATE FUNCTION GetTopGroup_{0} (@groupid bigint)  ", id);
            sb.Append("RETURNS bigint AS ");
            sb.Append("BEGIN ");
            sb.AppendFormat("return (select case ParentId when 0 then id else [dbo].GetTopGroup_{0}(Parentid) end from Groups_{0} where id = @groupid) ", id);
            sb.Append("END ");
            DataQueries.Command(sb.ToString(), CreateCatTran);

            sb = new StringBuilder();
            // A recursive CTE starts at the given group and joins children by ParentId; with the
            // groups above, GetAllSubGroups(3) returns 3, 5 and 9, the group itself included.
            sb.AppendFormat("\r\n            create FUNCTION [dbo].[GetAllSubGroups_{0}]\r\n            (\t\r\n\t            @pGroupId bigint\r\n            )\r\n            RETURNS TABLE \r\n            AS\r\n            RETURN \r\n            (\r\n\t            WITH CTE(id, ParentId, nestlevel) \r\n\t            AS\r\n\t            (\r\n\t\t            SELECT P.ID, P.ParentId, 1 FROM Groups_{0} P WHERE P.ID = @pGroupId\r\n\t\t            UNION ALL\r\n\t\t            SELECT P.ID, P.ParentId, (nestlevel + 1) FROM Groups_{0} P\r\n\t\t\t            INNER JOIN CTE ON CTE.ID = P.ParentId\r\n\t            )\r\n\r\n\t            SELECT id FROM CTE\r\n            )", id);
            DataQueries.Command(sb.ToString(), CreateCatTran);

            //путь группы в дереве групп
            //строится по связи parentId аттрибута группы
            sb = new StringBuilder();
            // The path is built from the leaf upward by prepending each ID. With the groups above,
            // GetGroupPath(9, '') calls GetGroupPath(5, ', 9'), then GetGroupPath(3, ', 5, 9'),
            // whose parent is 0, and returns '3, 5, 9'.
            sb.AppendFormat(" CREATE function GetGroupPath_{0} (@groupId bigint, @tex varchar(4000)) ", id);
            sb.Append("returns varchar(4000) ");
            sb.Append("as ");
            sb.Append("begin ");
            sb.AppendFormat("return (select case ParentId when 0 then cast(id as varchar) + @tex else [dbo].GetGroupPath_{0}(ParentId,  ', ' + cast(id as varchar) + @tex) end ", id);
            sb.AppendFormat("from Groups_{0} where id = @groupId) ", id);
            sb.Append("end ");

            DataQueries.Command(sb.ToString(), CreateCatTran);
            // Marks the catalog cache stale so GetCatalogId queries the database instead of
            // missing the new catalog.
            CatalogsCache.IsActual = false;

            // The field is checked rather than the Groups getter, which would otherwise start a
            // lazy load from the database. Groups held in memory are inserted only now, after
            // their tables exist.
            if (this._groups != null)
                foreach (Group grp in this.Groups.Values)
                    grp.InsertIdentity(CreateCatTran);

            // Unlike the non-transactional overloads, this returns the catalog itself, whose ID is
            // now set.
            return this;
        }

        /// <summary>
        /// Создание глобального свойства, новые свойства могут быть созданы только для объектов, но не для групп, так как параметр IsGroup установлен в false
        /// </summary>
        /// <typeparam name="T">Creating property type</typeparam>
        /// <param name="title">New property title</param>
        /// <param name="pg">Properties group</param>
        /// <param name="propertyConfiguration">Optional delegate that configures the new property before it is inserted</param>
        /// <returns>Новое глобальное свойство (Property type T)</returns>
        public T CreateGlobalItemProperty<T>(string title, PropertiesGroup pg, PropertyConfiguration<T> propertyConfiguration) where T : Property, new()
        {
            // The new property is global and for items, and belongs to this catalog and its owner.
            // It is stored in its own insert, without a transaction, and is then added to
            // pg.Properties.
            T prop = new T();
            prop.Title = title;
            prop.OwnerId = this.OwnerId;
            prop.IsGlobal = true;
            prop.IsGroup = false;
            prop.IsChanged = false;
            prop.CatalogId = this.ID;
            prop.CurrentLanguage = this.CurrentLanguage;
            prop.CreationDate = DateTime.Now;
            prop.LastModification = DateTime.Now;
            prop.PropertiesGroupId = pg.ID;
            // The callback runs after the defaults above and before the insert, so anything it
            // changes, even IsGlobal or IsGroup, is what gets stored.
            if (propertyConfiguration != null)
            {
                propertyConfiguration(prop);
            }
            prop.InsertIdentity();
            // pg.Properties must not be null here. The catalog-level dictionaries filled by
            // LoadCache are left alone, so the new property shows up there only after the next
            // LoadCache.
            if (!(pg.Properties.ContainsKey(prop.ID)))
            {
                pg.Properties.Add(prop.ID, prop);
            }
            return prop;
        }

        /// <summary>
        /// Получить все каталоги (системные и пользовательские) по текущему языку
        /// </summary>
        /// <param name="language">Языковый регион, возвращаемый каталог</param>
        /// <returns><Code>Dictionary(of Long, Catalog)</code></returns>
        public static Dictionary<long, Catalog> GetAllCatalogs(ContentLanguage language)
        {
            Dictionary<long, Catalog> CatalogsColl;
            using (IDbConnection conn = Tortalor.KORM.ORM.DataProvider.GetNewDbConnection())
            {
                conn.Open();
                // Uses its own connection, opened and closed around the single query.
                CatalogsColl = Tortalor.KORM.ORM.Core.GetNewDictionary<long, Catalog>(ObjectFactory.GetIndexedObjects(DataQueries.Build.BuildCommand("select {Names:*} from Catalogs Order by SortIndex ", new Catalog(language), conn), "Id", new Catalog(language)));
                // Each loaded catalog gets the caller's language instance.
                foreach (Catalog curCatalog in CatalogsColl.Values)
                {
                    curCatalog.CurrentLanguage = language;
                }
                conn.Close();
            }
            return CatalogsColl;
        }

        /// <summary>
        /// Получить все каталоги (системные и пользовательские) по текущему языку в транзакции
        /// </summary>
        /// <param name="language">Языковый регион, возвращаемый каталог</param>
        /// <param name="tran">Транзакция</param>
        /// <returns><Code>Dictionary(of Long, Catalog)</code></returns>
        public static Dictionary<long, Catalog> GetAllCatalogs(ContentLanguage language, IDbTransaction tran)
        {
            // Without a transaction this falls back to the overload that opens its own connection.
            if (tran == null)
                return GetAllCatalogs(language);
            Dictionary<long, Catalog> CatalogsColl;
            CatalogsColl = Tortalor.KORM.ORM.Core.GetNewDictionary<long, Catalog>(ObjectFactory.GetIndexedObjects(DataQueries.Build.BuildCommand("select {Names:*} from Catalogs Order by SortIndex ", new Catalog(language), tran), "Id", new Catalog(language)));
            foreach (Catalog curCatalog in CatalogsColl.Values)
            {
                curCatalog.CurrentLanguage = language;
            }
            return CatalogsColl;
        }

        /// <summary>
        /// Get all only system catalogues
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public static Dictionary<long, Catalog> GetAllSystemCatalogs(ContentLanguage language)
        {
            Dictionary<long, Catalog> CatalogsColl;
            // Only rows with IsSystem = 1 are loaded, with no connection or transaction passed to
            // the command builder.
            CatalogsColl = Tortalor.KORM.ORM.Core.GetNewDictionary<long, Catalog>(ObjectFactory.GetIndexedObjects(DataQueries.Build.BuildCommand("select {Names:*} from Catalogs where (IsSystem = 1) Order by SortIndex ", new Catalog(language)), "Id", typeof(Catalog)));
            foreach (Catalog curCatalog in CatalogsColl.Values)
            {
                curCatalog.CurrentLanguage = language;
            }
            return CatalogsColl;
        }

        /// <summary>
        /// Get all only user catalogues
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        [Obsolete]
        public static Dictionary<long, Catalog> GetAllUserCatalogs(ContentLanguage language)
        {
            // Forwards with a null transaction to the transactional overload.
            return GetAllUserCatalogs(language, null);
        }

        /// <summary>
        /// Get all only user catalogues in transaction
        /// </summary>
        /// <param name="language"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static Dictionary<long, Catalog> GetAllUserCatalogs(ContentLanguage language, IDbTransaction tran)
        {
            Dictionary<long, Catalog> CatalogsColl;
            // Only rows with IsSystem = 0 are loaded.
            CatalogsColl = Tortalor.KORM.ORM.Core.GetNewDictionary<long, Catalog>(ObjectFactory.GetIndexedObjects(DataQueries.Build.BuildCommand("select {Names:*} from Catalogs where (IsSystem = 0)  Order by SortIndex ", new Catalog(language), tran), "Id", typeof(Catalog)));
            foreach (Catalog curCatalog in CatalogsColl.Values)
            {
                curCatalog.CurrentLanguage = language;
            }
            return CatalogsColl;
        }


        /// <summary>
        /// Busisness function that write catalog structure to a file
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="catid">catalog id</param>
        /// <returns>true if the operation has done succesfully, false if not</returns>
        public static bool SaveCatalogStructure(string fileName, long catid)
        {
            bool result = true;
            // An existing file is truncated before writing. On an early false return the writer is
            // left open.
            System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(new System.IO.FileInfo(fileName).Open(System.IO.FileMode.Create, System.IO.FileAccess.Write));

            // The XML declaration is written once; LoadCatalogStructure reads it back and puts it
            // in front of every block it parses.
            streamWriter.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");//XML declaration
            // Per language the order is: language block, catalog block, the two sets of global
            // properties groups, then the groups. LoadCatalogStructure relies on that order, since
            // the first language block makes it insert and each later one makes it update.
            foreach (ContentLanguage cl in BaseInfo.ContentLanguages.Values)//Save data for each language 
            {
                // The catalog is read again for each language, so its texts come out in that
                // language.
                Catalog mCat = new Catalog(cl, catid);
                mCat.Select();

                result = XMLIO.SaveObjectsToXML<ContentLanguage>(cl, streamWriter, true);//write description of current language
                if (!result)
                {
                    return false;
                }
                result = XMLIO.SaveObjectsToXML<Catalog>(mCat, streamWriter, false);//write description of current catalog
                if (!result)
                {
                    return false;
                }

                //Write global properties groups
                foreach (PropertiesGroup pg in PropertiesGroup.GetGlobalPropertiesGroups(mCat.ID, cl, true).Values)
                {
                    // Global properties groups are written before any group, so when the loader
                    // meets them it takes the IsGlobal branch and needs no current group.
                    DataMassLoad.ProcessPropertiesGroups(pg, streamWriter);
                }
                //Write global properties groups
                foreach (PropertiesGroup pg in PropertiesGroup.GetGlobalPropertiesGroups(mCat.ID, cl, false).Values)
                {
                    DataMassLoad.ProcessPropertiesGroups(pg, streamWriter);
                }

                // Groups come last. The loader attaches each non-global properties group to the
                // group block read most recently.
                foreach (Group group in mCat.Groups.Values)
                {
                    DataMassLoad.ProcessGroups(group, streamWriter);
                }
            }
            streamWriter.Close();
            return true;
        }

        /// <summary>
        /// Busisness function that load catalog structure from a file
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>id of the loaded catalog</returns>
        public static long LoadCatalogStructure(string fileName)
        {
            // Reads the header, then one block at a time, and turns each block into an object
            // inside a single transaction. On success it returns the new catalog ID; if the error
            // is only logged it returns 0.
            System.IO.FileStream fs = new System.IO.FileInfo(fileName).OpenRead();
            System.IO.StreamReader streamReader = new System.IO.StreamReader(fs);

            #region Header reading

            char value = ' ';//последний считанный символ
            int IsHeader = 0;//состояние - где мы находимся при чтении xml заголовка, скипаем <? skip ?>, открыли скобку, закрыли скобку
            System.Text.StringBuilder header = new System.Text.StringBuilder();
            // Header state machine: 0 waits for '<' and moves to 2; 2 needs '?' next and throws
            // otherwise; 1 waits for '>' and sets 99, which ends the loop. For example, '<?xml
            // version="1.0"?>' passes through 0, 2, 1 and stops at the first '>'.
            while (!streamReader.EndOfStream)
            {
                value = (char)streamReader.Read();//начинаем читать заголовок
                switch (IsHeader)
                {
                    case 0:
                        {
                            if (value == '<')
                                IsHeader = 2;
                            break;
                        }
                    case 1:
                        {
                            if (value == '>')
                            {
                                IsHeader = 99;
                            }
                            break;
                        }
                    case 2:
                        {
                            if (value == '?')
                                IsHeader = 1;
                            else
                                throw (new Exception("Отсутствует XML header"));
                            break;
                        }
                }
                // Every character read, including any before the '<', goes into the header, which
                // is later put in front of each block.
                header.Append(value);
                if (IsHeader == 99)
                {
                    break;//заголовок прочитан
                }
            }


            #endregion

            ContentLanguage lang = null;//текущий язык
            Catalog cat = null;//текущий каталог
            Group group = null;//текущая группа
            PropertiesGroup propGroup = null;//текущая группа свойств
            bool reload = false;//повторная загрузка для следующего языка
            Dictionary<long, PropertiesGroup> loadedPropsGroups = new Dictionary<long, PropertiesGroup>();

            //Для пропуска свойств уже загруженной группы свойств
            bool IsNeedToSkipLoading = false;

            // The catalog cache is switched off for the load; it is switched on again after commit
            // or after a logged failure.
            CatalogsCache.IsUseCache = false;

            using (IDbConnection conn = Tortalor.KORM.ORM.DataProvider.GetNewDbConnection())
            {
                string strNameType = "";//тип текущего блока
                long catalogId = 0;
                IDbTransaction tran = null;//транзакция
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();//открыли транзакцию
                    bool bEndFile = false;//достигнут ли конец файла

                    while (!bEndFile)//Загрузка всего файла
                    {
                        // GetObjectFromStream returns the next block and sets strNameType through
                        // ref; an empty type means the file is finished.
                        string XMLBlock = header.ToString() + DataMassLoad.GetObjectFromStream(streamReader, ref strNameType);
                        // Each block becomes its own in-memory stream, so every XMLIO load parses
                        // one complete document made of the header and the block.
                        System.IO.Stream memStream = new System.IO.MemoryStream(Encoding.GetEncoding(65001).GetBytes(XMLBlock));

                        switch (strNameType)//преобразуем блоки XML в наши объекты
                        {
                            case "":
                                {
                                    bEndFile = true;//достигнут конец файла
                                    break;
                                }
                            case "ContentLanguage":
                                {
                                    // Any language block after the first switches to update mode
                                    // for the rest of the file.
                                    if (lang != null)
                                        reload = true;

                                    lang = XMLIO.LoadObjectsFromXML<ContentLanguage>(memStream, true);
                                    // The loaded language is given the default language from the
                                    // database and then read back from the database by Select.
                                    lang.CurrentLanguage = ContentLanguage.GetDefaultFromDB(tran);
                                    lang.Select();
                                    break;
                                }

                            case "Catalog":
                                {
                                    // The first catalog block has catalogId 0 and is inserted,
                                    // which sets catalogId. Later blocks get that same ID and are
                                    // updated, so every language writes to the same row. The
                                    // duplicate tracking for properties groups starts afresh with
                                    // each catalog block.
                                    loadedPropsGroups = new Dictionary<long, PropertiesGroup>();
                                    cat = XMLIO.LoadObjectsFromXML<Catalog>(memStream, false);
                                    cat.CurrentLanguage = lang;
                                    cat.ID = catalogId;
                                    if (reload)
                                        cat.Update(tran);
                                    else
                                    {
                                        cat.InsertIdentity(tran);
                                        catalogId = cat.ID;
                                    }
                                    break;
                                }
                            case "Group":
                                {
                                    group = XMLIO.LoadObjectsFromXML<Group>(memStream, false);
                                    group.CurrentLanguage = lang;
                                    // Every group is tied to the catalog loaded in this run,
                                    // whatever CatalogId the file held.
                                    group.CatalogId = catalogId;
                                    if (reload)
                                        group.Update(tran);
                                    else
                                        group.InsertIdentity(tran, true);

                                    // The group's local properties groups are read now, so the
                                    // PropertiesGroup case can tell whether a link already exists.
                                    group.LocalPropertiesGroups = group.GetLocalPropertiesGroups(tran);
                                    break;
                                }
                            case "PropertiesGroup":
                                {
                                    // Reset for each properties group, so only properties that
                                    // follow a repeated group are skipped.
                                    IsNeedToSkipLoading = false;
                                    propGroup = XMLIO.LoadObjectsFromXML<PropertiesGroup>(memStream, false);
                                    propGroup.CurrentLanguage = lang;
                                    propGroup.CatalogId = catalogId;
                                    if (reload)
                                        propGroup.Update(tran);
                                    else
                                    {
                                        // A non-global properties group linked to several groups
                                        // is written under each of them. Only its first appearance
                                        // is inserted; later appearances set the skip flag, so its
                                        // properties aren't inserted twice.
                                        if (!loadedPropsGroups.ContainsKey(propGroup.ID))
                                        {
                                            loadedPropsGroups.Add(propGroup.ID, propGroup);
                                            propGroup.InsertIdentity(tran, true);
                                        }
                                        else
                                        {
                                            IsNeedToSkipLoading = true;
                                        }

                                    }

                                    // The IsGlobal test comes first, so global groups, which
                                    // arrive before any Group block, never touch a null group. A
                                    // repeated local group is still linked to the current group,
                                    // which gives it one link per group it appears under.
                                    if (!(propGroup.IsGlobal) && (!(group.LocalPropertiesGroups.ContainsKey(propGroup.ID))))
                                    {
                                        group.AddPropertiesGroup(propGroup, tran);
                                    }
                                    break;
                                }
                            case "Property":
                                {
                                    // The break leaves only the switch, so the resets at the end
                                    // of the loop still run.
                                    if (IsNeedToSkipLoading) break;//Пропуск свойств группы свойств, которая уже загружена

                                    Property property = new Property();
                                    property = XMLIO.LoadObjectsFromXML<Property>(memStream, false);
                                    property.CatalogId = catalogId;
                                    property.CurrentLanguage = lang;
                                    // The property is turned into the concrete subtype named by
                                    // its Ptype before it is stored, so the insert or update runs
                                    // on that type.
                                    property = property.ToProperty(Property.PropertyNameToType(property.Ptype.ToString()));
                                    if (reload)
                                        property.UpdateAsDbItem(tran);
                                    else
                                        property.InsertIdentity(tran, true);

                                    break;
                                }
                        }
                        // Both are cleared so the next loop pass starts with no leftover type.
                        XMLBlock = "";
                        strNameType = "";
                    }

                    tran.Commit();//зафиксировали транзакцию
                    fs.Close();

                    CatalogsCache.IsUseCache = true;

                    return catalogId;
                }
                catch (Exception ex)
                {
                    // Rollback undoes every insert and update of this run, the catalog's tables
                    // included.
                    tran.Rollback();//ошибка, транзакция отменена

                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw ex;
                    Logs err = new Logs(1, "Cannot load the structure from file \"" + fileName + "\", Error: " + ex.Message, ex.StackTrace);
                    err.InsertIdentity();
                    CatalogsCache.IsUseCache = true;
                    // When the error is only logged, the method returns 0, because no catalog
                    // remains after the rollback.
                    return 0;
                }
                finally
                {
                    // The check avoids closing a connection that never opened.
                    if (conn.State == ConnectionState.Open)
                        conn.Close();
                }
            }
        }

        /// <summary>
        /// Получить id каталога по alias
        /// </summary>
        /// <param name="alias"></param>
        /// <returns></returns>
        public static long GetCatalogId(string alias)
        {
            // When the cache is current, only default-language catalogs are searched, with a
            // case-sensitive alias comparison, and -1 is returned when none matches. Otherwise the
            // catalog is selected from the database by alias in the default language.
            if (CatalogsCache.IsActual)
            {
                foreach (Catalog c in CatalogsCache.Catalogs[BaseInfo.ConfigSettings.DefaultLanguage.ID].Values)
                {
                    if (c.Alias == alias)
                        return c.ID;
                }
                return -1;
            }
            else
            {
                Catalog c = new Catalog(BaseInfo.ConfigSettings.DefaultLanguage, alias);
                c.Select();
                return c.ID;
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Clones the current 
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Author and owner are passed as null while their IDs are kept. The four dictionaries
            // go through Utils.CloneDictionary, and a null dictionary is passed on to it as null.
            // Type, CurrentLink and the dictionaries filled by LoadCache aren't passed to the
            // constructor.
            return new Catalog(this._ID, this._title.Clone().ToString(), this._description.Clone().ToString(), this._metaTitle.Clone().ToString(), this._metaDescription.Clone().ToString(), this._metaKeywords.Clone().ToString(), this._creationDate, this._currentLanguage, null, this._lastChangeAuthorId, this._lastModification, null, this._ownerId, this._sortIndex, this.MetaStatus, this._isSystem, Utils.CloneDictionary<long, Group>(this._groups), Utils.CloneDictionary<long, PropertiesGroup>(this._itemTemplates), Utils.CloneDictionary<long, PropertiesGroup>(this._globalPropertiesGroupsForItems), Utils.CloneDictionary<long, PropertiesGroup>(this._globalPropertiesGroupsForGroups), this._alias);
        }
        #endregion

    }
}
