/*
 * Maps one properties group of a catalog to the table PropertiesGroups_{CatalogId} through the
 * DbItem base, and keeps the static CatalogsCache in step whenever the group is inserted, linked,
 * unlinked or deleted. A group can be linked to catalog groups through
 * PropertyGroupsToGroups_{CatalogId}. Linking writes ItemData_{CatalogId} rows filled with each
 * property's default value, and unlinking deletes them; both cascade down the group's subgroups.
 * Groups and Properties load lazily on first read. The static loaders read from CatalogsCache
 * while CatalogsCache.IsActual is true and from the database otherwise. The group can also be
 * written to and read back from a short XML form that carries only the catalog id, the group id
 * and the serialized property list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static Tortalor.KORM.ORM;
using Tortalor.KORM;
using static Tortalor.KORM.ORM;
using Tortalor.Aquilon2.Core;
using System.Xml;
using System.Data;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Группа свойств
    /// </summary>
    /// <remarks>
    /// DataTable:
    /// PropertiesGroups_{CatalogId}
    /// </remarks>
    [Serializable()]
    [ClassMap("PropertiesGroups_{CatalogId}")]
    public class PropertiesGroup : DbItem
    {
        #region TAG Constants

        /// <summary>
        /// Names of the XML elements and attributes shared by SerializeLite,
        /// SerializeLitePropertiesGroupsList and the two deserializers; renaming one makes strings
        /// produced with the old name unreadable by the deserializing constructor.
        /// </summary>
        public static class TagConstants
        {
            /// <summary>
            /// Root element that SerializeLitePropertiesGroupsList wraps around the per-group
            /// elements.
            /// </summary>
            public const string PropertyGroupsTagName = "groups";
            /// <summary>
            /// Element written once per properties group; its children are the serialized
            /// properties.
            /// </summary>
            public const string PropertyGroupTagName = "pg";
            /// <summary>
            /// Attribute on the group element holding CatalogId; the deserializing constructor
            /// parses it as Int64.
            /// </summary>
            public const string PropertyGroupCIDTagName = "cId";
            /// <summary>
            /// Attribute on the group element holding the group's ID.
            /// </summary>
            public const string PropertyGroupGIDTagName = "gId";
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>        
        public PropertiesGroup() { }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        /// <param name="currentLanguage">Язык по умолчанию</param>
        public PropertiesGroup(ContentLanguage currentLanguage) { CurrentLanguage = currentLanguage; }

        /// <summary>
        /// Конструктор 
        /// </summary>
        /// <param name="catalogId">Id каталога</param>
        /// <param name="currentLanguage">Язык по умолчанию</param>
        public PropertiesGroup(ContentLanguage currentLanguage, long catalogId)
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
        }

        /// <summary>
        /// Индексный конструктор
        /// </summary>
        /// <param name="catalogId">Id каталога</param>
        /// <param name="id">Id группы свойств</param>
        /// <param name="currentLanguage">Язык по умолчанию</param>
        public PropertiesGroup(ContentLanguage currentLanguage, long catalogId, long id)
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
            // Sets the same key pair that the deserializing constructor assigns before it calls
            // Select.
            ID = id;
        }

        /// <summary>
        /// Конструктор по псевдниму
        /// </summary>
        /// <param name="catalogId">Id каталога</param>
        /// <param name="alias">Псевдним</param>
        /// <param name="currentLanguage">Язык по умолчанию</param>
        public PropertiesGroup(ContentLanguage currentLanguage, long catalogId, string alias)
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
            Alias = alias;
        }

        /// <summary>
        /// Used by Clone. The groups and properties dictionaries are stored as given, not copied,
        /// so they become this instance's lazy caches; passing null for either leaves it to load
        /// from the database on first access.
        /// </summary>
        public PropertiesGroup(
            long id,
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
            bool isGroup,
            bool isGlobal,
            Dictionary<long, Group> groups,
            Dictionary<long, Property> properties,
            string alias,
            bool isSystem)
            : base(id, title, description, metaTitle, metaDescription, metaKeywords, creationDate, currentLanguage, lastChangeAuthor,
                lastChangeAuthorId, lastModification, owner, ownerId, sortIndex, metaStatus, alias, isSystem)
        {
            _catalogId = catalogId;
            _isGroup = isGroup;
            _isGlobal = isGlobal;
            _groups = groups;
            _properties = properties;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Null means not loaded yet: the Properties getter fills it through GetProperties.
        /// AddToCache sets it to an empty dictionary, and AddGroup loads it inside its transaction.
        /// </summary>
        Dictionary<long, Property> _properties;

        /// <summary>
        /// Table suffix used in every SQL string here, and the second key into
        /// CatalogsCache.Catalogs.
        /// </summary>
        long _catalogId;
        /// <summary>
        /// Only matters for global groups: it decides between GlobalPropertiesGroupsForGroups and
        /// GlobalPropertiesGroupsForItems in AddToCache, and it is the IsGroup filter in
        /// GetGlobalPropertiesGroups.
        /// </summary>
        bool _isGroup;
        /// <summary>
        /// A global group has no link rows. GetGroups() returns an empty dictionary for it,
        /// GetGroups(tran) and AddGroup throw NotSupportedException, and Delete skips the link
        /// delete.
        /// </summary>
        bool _isGlobal;

        /// <summary>
        /// Null means not loaded yet: the Groups getter fills it through GetGroups().
        /// </summary>
        Dictionary<long, Group> _groups;
        #endregion        

        #region Serializators
        /// <summary>
        /// De Serializator
        /// </summary>
        /// <param name="currentLanguage">Язык по умолчанию</param>
        /// <param name="serializeData">Serialize Data XML</param>
        public PropertiesGroup(ContentLanguage currentLanguage, string serializeData)
        {
            // Takes the attributes from doc.FirstChild, which is the pg element for strings
            // produced by SerializeLite because they carry no XML declaration. A missing attribute
            // yields null and the .Value access throws; a non-numeric value makes Int64.Parse
            // throw FormatException.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(serializeData);
            CatalogId = Int64.Parse(doc.FirstChild.Attributes[TagConstants.PropertyGroupCIDTagName].Value);
            ID = Int64.Parse(doc.FirstChild.Attributes[TagConstants.PropertyGroupGIDTagName].Value);
            CurrentLanguage = currentLanguage;

            // Select runs only after CatalogId, ID and CurrentLanguage are assigned. The property
            // list that follows comes from the XML, and assigning it through the setter keeps the
            // Properties getter from querying the database.
            Select();

            Properties = new Dictionary<long, Property>();
            foreach (XmlNode childNode in doc.FirstChild.ChildNodes)
            {
                // Each child node of the group element is taken as one serialized property; the
                // object returned by Property.GetPropertyObject replaces the parsed one and is the
                // one stored.
                Property prop = new Property(currentLanguage, childNode.OuterXml);
                prop = Property.GetPropertyObject(prop);

                // Keyed by property ID, so two children with the same ID make Dictionary.Add throw
                // ArgumentException.
                Properties.Add(prop.ID, prop);
            }
        }

        /// <summary>
        /// Writes one group element carrying cId and gId attributes, with the serialized property
        /// list as its content. Reading Properties here may run a database query if the list has
        /// not been loaded yet.
        /// </summary>
        public override string SerializeLite()
        {
            //Формат:
            //--------------------------------------------------------------------
            //-- [ Data ]
            //--------------------------------------------------------------------
            //-- groups - Root tag
            //-------------
            //---- pg - Property Group Liite Tag
            //------ cId = "CatalogiId"
            //------ gId = "PropertyGroupId"
            //---- /pg
            //-------------
            //---- pg - Property Group Liite Tag
            //------ cId = "CatalogiId"
            //------ gId = "PropertyGroupId"
            //---- /pg
            //-------------
            //... и так далее
            //-------------
            //-- /groups
            //--------------------------------------------------------------------
            //-- [ / Data ]
            //--------------------------------------------------------------------

            StringBuilder res = new StringBuilder();
            // The placeholders are not in argument order: {1}="{3}" pairs the cId name with
            // CatalogId, and {2}="{4}" pairs the gId name with ID. For CatalogId 3 and ID 17 the
            // result is <pg cId="3" gId="17">[data]</pg>, and [data] is then replaced by the
            // property list.
            string pgMarkUp = "<{0} {1}=\"{3}\" {2}=\"{4}\">[data]</{0}>";          
            pgMarkUp = String.Format(pgMarkUp,
                PropertiesGroup.TagConstants.PropertyGroupTagName,
                PropertiesGroup.TagConstants.PropertyGroupCIDTagName,
                PropertiesGroup.TagConstants.PropertyGroupGIDTagName,
                CatalogId.ToString(),
                ID.ToString());

            res.Append(pgMarkUp);

            string propertiesSerialized = Property.SerializeLitePropertyList(this.Properties);

            // Replace works on the markup text only, so a "[data]" sequence inside the serialized
            // properties is not substituted again.
            return res.ToString().Replace("[data]", propertiesSerialized);
        }

        /// <summary>
        /// Concatenates each group's SerializeLite output inside one groups root element, in
        /// dictionary enumeration order. An empty dictionary gives "&lt;groups&gt;&lt;/groups&gt;".
        /// </summary>
        public static string SerializeLitePropertiesGroupsList(Dictionary<long, PropertiesGroup> groups)
        {
            StringBuilder res = new StringBuilder();
            res.Append("<" + PropertiesGroup.TagConstants.PropertyGroupsTagName + ">");
            foreach (PropertiesGroup group in groups.Values)
                res.Append(group.SerializeLite());
            res.Append("</" + PropertiesGroup.TagConstants.PropertyGroupsTagName + ">");

            return res.ToString();
        }

        /// <summary>
        /// Reverses SerializeLitePropertiesGroupsList. Each child of the root element goes through
        /// the deserializing constructor, so every group costs one Select plus the building of its
        /// properties. An empty root gives an empty dictionary, and a repeated gId makes Add throw.
        /// </summary>
        public static Dictionary<long, PropertiesGroup> DeSerializeLitePropertiesGroupsList(ContentLanguage currentLanguage, string serializeData)
        {
            Dictionary<long, PropertiesGroup> res = new Dictionary<long, PropertiesGroup>();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(serializeData);

            foreach (XmlNode childNode in doc.DocumentElement.ChildNodes)
            {
                PropertiesGroup pg = new PropertiesGroup(currentLanguage, childNode.OuterXml);
                res.Add(pg.ID, pg);
            }

            return res;
        }

        #region Properties

        /// <summary>
        /// Id Каталога
        /// </summary>
        /// <value>Id Каталога</value>
        public long CatalogId
        {
            get { return _catalogId; }
            set { _catalogId = value; }
        }

        /// <summary>
        /// Тип группы свойств
        /// </summary>
        public bool IsGroup
        {
            get { return _isGroup; }
            set { _isGroup = value; }
        }
        /// <summary>
        /// Флаг глобальности группы свойств
        /// </summary>
        public bool IsGlobal
        {
            get { return _isGlobal; }
            set { _isGlobal = value; }
        }
        /// <summary>
        /// Список групп которым принадлежит группа свойств
        /// </summary>
        [PropertyMap(Ignore = true)]
        public Dictionary<long, Group> Groups
        {
            // The first read runs the non-transactional GetGroups(), which gives a global group an
            // empty dictionary without a query. Later reads return the stored dictionary until the
            // setter replaces it.
            get
            {
                if (_groups == null)
                {
                    _groups = GetGroups();
                }
                return _groups;
            }
            // Assigning null makes the next read load from the database again.
            set { _groups = value; }
        }

        #endregion

        #endregion


        ///// <summary>
        ///// Вставка объекта в БД
        ///// </summary>
        ///// <returns>Id добавленного объекта</returns>
        public override object InsertIdentity()
        {
            // Each InsertIdentity overload lets the base insert first and only then calls
            // AddToCache, because AddToCache files the group under this.ID.
            object res = base.InsertIdentity();
            AddToCache();
            return res;
        }
        public override object InsertIdentity(IDbTransaction tran)
        {
            object res = base.InsertIdentity(tran);
            AddToCache();
            return res;
        }
        public override object InsertIdentity(bool isUseId)
        {
            object res = base.InsertIdentity(isUseId);
            AddToCache();
            return res;
        }

        public override object InsertIdentity(IDbTransaction tran, bool isUseId)
        {
            object res = base.InsertIdentity(tran, isUseId);
            // Only this overload resets Groups to an empty dictionary, so a new group starts with
            // no links and does not query for them; the other overloads leave _groups as it was.
            Groups = new Dictionary<long, Group>();
            AddToCache();
            return res;
        }

        /// <summary>
        /// Registers the new group in the cache for every content language. All languages get this
        /// same instance rather than a copy. A global group is filed as "for groups" or "for items"
        /// according to IsGroup, and _properties is reset to empty because a freshly inserted group
        /// has none. The ContainsKey checks make a second call harmless.
        /// </summary>
        private void AddToCache()
        {
            if (CatalogsCache.IsActual)
            {
                _properties = new Dictionary<long, Property>();                
                foreach (ContentLanguage cl in BaseInfo.ContentLanguages.Values)
                {
                    if (!CatalogsCache.Catalogs[cl.ID][this.CatalogId].PropertiesGroups.ContainsKey(this.ID))
                        CatalogsCache.Catalogs[cl.ID][this.CatalogId].PropertiesGroups.Add(this.ID, this);

                    // A non-global group is only added to PropertiesGroups here; it enters a
                    // group's local lists when AddGroup links it.
                    if (this.IsGlobal && this.IsGroup)
                    {
                        if (!CatalogsCache.Catalogs[cl.ID][this.CatalogId].GlobalPropertiesGroupsForGroups.ContainsKey(this.ID))
                            CatalogsCache.Catalogs[cl.ID][this.CatalogId].GlobalPropertiesGroupsForGroups.Add(this.ID, this);
                    }
                    else if (this.IsGlobal)
                    {
                        if (!CatalogsCache.Catalogs[cl.ID][this.CatalogId].GlobalPropertiesGroupsForItems.ContainsKey(this.ID))
                            CatalogsCache.Catalogs[cl.ID][this.CatalogId].GlobalPropertiesGroupsForItems.Add(this.ID, this);
                    }
                }

            }
        }

        #region static загрузчики групп свойств
        /// <summary>
        /// Вернуть группы, которым принадлежит группа свойств
        /// </summary>
        /// <returns>Список групп</returns>
        public Dictionary<long, Group> GetGroups()
        {
            // A global group has no link rows, so the empty result is returned without a query.
            // GetGroups(tran) throws in the same case instead.
            if (IsGlobal)
                return new Dictionary<long, Group>();

            // The {Names:gr.*} token is passed as argument {1} so that its braces survive
            // string.Format and reach BuildCommand. For CatalogId 3 and ID 17 the query reads
            // "select {Names:gr.*} from Groups_3 gr JOIN PropertyGroupsToGroups_3 pgg ON
            // pgg.GroupId = gr.Id where pgg.PropGroupId = 17".
            string sqlText = string.Format("select {1} from Groups_{0} gr " +
               "JOIN PropertyGroupsToGroups_{0} pgg ON pgg.GroupId = gr.Id where pgg.PropGroupId = {2}",
               CatalogId, "{Names:gr.*}", ID);

            Dictionary<long, Group> res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, Group>(ObjectFactory.GetIndexedObjects(DataQueries.Build.BuildCommand(sqlText, new Group(CurrentLanguage)), "Id", typeof(Group)));
            // Each loaded group gets this group's CurrentLanguage instance, not a clone.
            foreach (Group gr in res.Values)
                gr.CurrentLanguage = CurrentLanguage;
            return res;
        }

        /// <summary>
        /// Вернуть группы, которым принадлежит группа свойств
        /// </summary>
        /// <returns>Список групп</returns>
        public Dictionary<long, Group> GetGroups(IDbTransaction tran)
        {
            if (IsGlobal)
                throw new NotSupportedException("Groups collection supported only for " +
                   "Non Global Properties Groups");

            string sqlText = string.Format("select {1} from Groups_{0} gr " +
               "JOIN PropertyGroupsToGroups_{0} pgg ON pgg.GroupId = gr.Id where pgg.PropGroupId = {2}",
               CatalogId, "{Names:gr.*}", ID);

            // This pair goes to ModifyDynamicalBindings together with Group's attribute mapping,
            // and the resulting mapping drives CreateObjectsByDataReader.
            NameValuePair[] withoutMembers = { new NameValuePair("CurrentLanguage.ID", CurrentLanguage.ID) };

            // The command runs inside tran. The reader is closed before returning because AddGroup
            // goes on to issue more commands on the same transaction.
            IDataReader reader = DataQueries.Build.BuildCommand(sqlText, new Group(CurrentLanguage), tran).ExecuteReader();

            Dictionary<long, Group> res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, Group>(Tortalor.KORM.ORM.Core.CreateObjectsByDataReader(reader, "Id", typeof(Group),
                Tortalor.KORM.ORM.Core.ModifyDynamicalBindings(typeof(Group), Tortalor.KORM.ORM.Core.GetMappingByAttributes(typeof(Group)), withoutMembers)));

            reader.Close();

            foreach (Group gr in res.Values)
                gr.CurrentLanguage = CurrentLanguage;

            return res;
        }
        #endregion

        #region Групповые операции

        /// <summary>
        /// Добавить новую группу в группу свойств
        /// </summary>
        /// <param name="group">Новая группа</param>
        public bool AddGroup(Group group)
        {
            // Opens its own connection and transaction and delegates to AddGroup(group, tran). Any
            // exception rolls back and is swallowed, so the caller only sees false.
            bool result = true;

            IDbTransaction transaction = null;
            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                try
                {
                    connection.Open();

                    transaction = connection.BeginTransaction();
                    this.AddGroup(group, transaction);

                    transaction.Commit();
                }
                catch
                {
                    // transaction is still null if Open or BeginTransaction threw.
                    if (transaction != null) transaction.Rollback();
                    result = false;
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                }
            }

            return result;
        }
        /// <summary>
        /// Добавить новую группу в группу свойств
        /// </summary>
        /// <param name="group">Новая группа</param>
        public void AddGroup(Group group, IDbTransaction tran)
        {
            // Both checks run before any database write.
            if (IsGlobal)
                throw new NotSupportedException("Groups collection supported only for " +
                   "Non Global Properties Groups");

            if (group == null)
                throw new ArgumentNullException("Group");

            // Tests the field, not the property, so the first load goes through tran instead of
            // the Groups getter's own connection; this way link rows written earlier in the same
            // transaction are visible.
            if (_groups == null)
                Groups = GetGroups(tran);

            // A duplicate link is rejected before the insert, so the link table gets no second row
            // for the pair.
            if (Groups.ContainsKey(group.ID))
                throw new ArgumentException("Group alredy exist in that property group");


            // For CatalogId 3, group 5 and this ID 17 the statement is "insert into
            // PropertyGroupsToGroups_3 (GroupId, PropGroupId) values (5, 17)".
            string mmq = string.Format("insert into PropertyGroupsToGroups_{0} (GroupId, PropGroupId) " +
               "values ({1}, {2})", CatalogId, group.ID, ID);
            DataQueries.Command(mmq, tran);

            // Both sides of the link are updated in memory; group.PropertiesGroups.Add throws if
            // that group already lists this ID.
            group.PropertiesGroups.Add(this.ID, this);
            Groups.Add(group.ID, group);

            StringBuilder sqlText = new StringBuilder();

            // Loads through tran for the same reason as the Groups load above; the Properties
            // getter would open a separate connection.
            if (_properties == null)
                _properties = GetProperties(ID, CurrentLanguage, CatalogId, tran);

            // With no properties sqlText stays empty, and the length check further down skips the
            // ItemData batch entirely.
            if (Properties.Count > 0)
            {
                // Builds one INSERT…SELECT per content language and runs them all as one batch.
                // Each one writes a row for every item in the group and every property of this
                // properties group. Only the column that matches the property's
                // _systemColumnType gets the DefaultValue_{lang} value; the rest get '' or 0.
                foreach (long languageID in BaseInfo.ContentLanguages.Keys)
                {
                    sqlText.AppendFormat(" insert into ItemData_{0} ", CatalogId);

                    sqlText.AppendFormat(" select it.id as ItemId, it.groupId as GroupId, pt.Id as PropertyId, pt.PropertiesGroupId, {0} as LanguageID, ", languageID);
                    // For a property whose _systemColumnType is 'IntData' and whose DefaultValue_2
                    // is '42', the row for language 2 gets IntData 42, StringData and TextData '',
                    // and FloatData and BoolData 0. Single quotes are stripped from string and
                    // text defaults by replace.
                    sqlText.AppendFormat(" (case pt._systemColumnType when 'StringData' then replace(pt.DefaultValue_{0}, '''', '') else '' end) as StringData, ", languageID);
                    sqlText.AppendFormat(" (case pt._systemColumnType when 'IntData' then cast(pt.DefaultValue_{0} as bigint) else 0 end) as IntData, ", languageID);
                    sqlText.AppendFormat(" (case pt._systemColumnType when 'FloatData' then cast(pt.DefaultValue_{0} as float) else 0 end) as FloatData, ", languageID);
                    sqlText.AppendFormat(" (case pt._systemColumnType when 'BoolData' then cast(pt.DefaultValue_{0} as bit) else 0 end) as BoolData, ", languageID);
                    sqlText.AppendFormat(" (case pt._systemColumnType when 'TextData' then replace(pt.DefaultValue_{0}, '''', '') else '' end) as TextData ", languageID);

                    // Every item of the group is paired with every property of this properties
                    // group, so 4 items and 3 properties give 12 rows for each language.
                    sqlText.AppendFormat(" from Items_{0} it, Properties_{0} pt ", CatalogId);
                    sqlText.AppendFormat(" JOIN PropertiesGroups_{0} pg ON pt.PropertiesGroupId = pg.Id ", CatalogId);
                    // This join only matches because the link row was inserted earlier in the same
                    // transaction; if the link insert ran after this batch, nothing would be
                    // inserted.
                    sqlText.AppendFormat(" JOIN PropertyGroupsToGroups_{0} pgg ON pgg.PropGroupId = pg.Id ", CatalogId);
                    // The filter covers only this properties group among those linked to the
                    // group, so rows of earlier linked groups are not inserted again.
                    sqlText.AppendFormat(" where it.GroupId = {0} and pgg.GroupId = {0} and pg.Id = {1}", group.ID, ID);
                }
            }

            if (sqlText.Length > 0)
                DataQueries.Command(sqlText.ToString(), tran);


            // Reloads the subgroups inside tran and links each one not yet linked, so linking
            // cascades down the hierarchy, and each recursive call writes its own ItemData rows
            // and cache entries. A subgroup that is already linked is skipped together with its
            // descendants.
            group.SubGroups = Group.GetGroups(group.CurrentLanguage, group.CatalogId, group.ID, tran);
            foreach (Group gr in group.SubGroups.Values)
                if (!Groups.ContainsKey(gr.ID))
                    this.AddGroup(gr, tran);


            CatalogsCache.IsLoading = true;
            System.Threading.Thread.CurrentThread.IsBackground = true;
            // The cache is only edited while it is actual. For each language it expects this ID in
            // PropertiesGroups and group.ID in LocalPropertiesGroups and LocalProperties. The
            // cached instance, which may be this very object because AddToCache stores this, is
            // what goes into the local lists.
            if (CatalogsCache.IsActual)
            {
                foreach (ContentLanguage cl in BaseInfo.ContentLanguages.Values)
                {
                    PropertiesGroup cachedPG = CatalogsCache.Catalogs[cl.ID][this.CatalogId].PropertiesGroups[this.ID];
                    if (!CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalPropertiesGroups[group.ID].ContainsKey(this.ID))
                        CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalPropertiesGroups[group.ID].Add(this.ID, cachedPG);
                    // If the cached instance has not loaded its properties yet, this read queries
                    // the database outside tran.
                    foreach (Property p in cachedPG.Properties.Values)
                    {
                        if (!CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalProperties[group.ID].ContainsKey(p.ID))
                            CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalProperties[group.ID].Add(p.ID, p);
                    }

                    // When cachedPG is this object, Groups already holds the group from the
                    // earlier Add, and the check prevents a duplicate key.
                    if (!cachedPG.Groups.ContainsKey(group.ID))
                        cachedPG.Groups.Add(group.ID, group);
                }
            }
            System.Threading.Thread.CurrentThread.IsBackground = false;
            CatalogsCache.IsLoading = false;
        }

        /// <summary>
        /// Удалить группу из группы свойств
        /// </summary>
        /// <param name="group">Удаляемая группа</param>
        public bool RemoveGroup(Group group)
        {
            // Same wrapper pattern as AddGroup(Group): own connection and transaction, with any
            // exception rolled back and turned into false.
            bool result = true;

            IDbTransaction transaction = null;
            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                try
                {
                    connection.Open();

                    transaction = connection.BeginTransaction();
                    this.RemoveGroup(group, transaction);
                    transaction.Commit();
                }
                catch
                {
                    if (transaction != null) transaction.Rollback();
                    result = false;
                }
                finally
                {
                    connection.Close();
                }
            }

            return result;
        }
        /// <summary>
        /// Удалить группу из группы свойств
        /// </summary>
        /// <param name="group">Удаляемая группа</param>
        public void RemoveGroup(Group group, IDbTransaction tran)
        {
            // Groups may load here without the transaction. For a global group it is always empty,
            // so this throws ArgumentException before any write.
            if (!Groups.ContainsKey(group.ID))
                throw new ArgumentException("Group does not exist in that property group");


            string mmq = string.Format("delete from PropertyGroupsToGroups_{0} where GroupId = {1} " +
               "and PropGroupId = {2}", CatalogId, group.ID, this.ID);
            // A result of 0 from DataQueries.Command is taken to mean no link row existed, and the
            // method throws before any in-memory change.
            if (DataQueries.Command(mmq, tran) == 0)
                throw new ArgumentException("Group does not exist in that property group");

            // Dictionary.Remove on an absent key simply returns false, so these two calls do not
            // fail on a missing entry.
            group.PropertiesGroups.Remove(this.ID);
            Groups.Remove(group.ID);

            // There is no LanguageID filter, so the group's ItemData rows for this properties
            // group are removed for every language. For catalog 3, group 5 and ID 17 the statement
            // reads "delete from ItemData_3 where GroupId = 5 and PropertiesGroupId = 17".
            string sqlText = string.Format(" delete from ItemData_{0} where GroupId = {1} and PropertiesGroupId = {2} ", CatalogId, group.ID, this.ID);
            DataQueries.Command(sqlText, tran);

            // Unlike AddGroup, this passes HolderStatus.All. Only subgroups still present in
            // Groups are unlinked recursively.
            group.SubGroups = Group.GetGroups(group.CurrentLanguage, group.CatalogId, group.ID, HolderStatus.All, tran);
            foreach (Group gr in group.SubGroups.Values)
                if (Groups.ContainsKey(gr.ID))
                    RemoveGroup(gr, tran);

            CatalogsCache.IsLoading = true;
            System.Threading.Thread.CurrentThread.IsBackground = true;
            if (CatalogsCache.IsActual)
            {
                foreach (ContentLanguage cl in BaseInfo.ContentLanguages.Values)
                {
                    // Read through the indexer before any check, so this ID is expected in
                    // PropertiesGroups for every language.
                    PropertiesGroup cachedPG = CatalogsCache.Catalogs[cl.ID][this.CatalogId].PropertiesGroups[this.ID];
                    if (CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalPropertiesGroups[group.ID].ContainsKey(this.ID))
                        CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalPropertiesGroups[group.ID].Remove(this.ID);
                    foreach (Property p in cachedPG.Properties.Values)
                    {
                        if (CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalProperties[group.ID].ContainsKey(p.ID))
                            CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalProperties[group.ID].Remove(p.ID);
                    }

                    if (cachedPG.Groups.ContainsKey(group.ID))
                        cachedPG.Groups.Remove(group.ID);
                }
            }
            System.Threading.Thread.CurrentThread.IsBackground = false;
            CatalogsCache.IsLoading = false;
        }
        #endregion

        #region Restrictions Update and Delete Routines
        /// <summary>
        /// Own connection and transaction around Update(transaction); result becomes true only
        /// after Commit, and any exception rolls back and yields false.
        /// </summary>
        public override bool Update()
        {
            bool result = false;

            IDbTransaction transaction = null;
            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                try
                {
                    connection.Open();
                    transaction = connection.BeginTransaction();

                    this.Update(transaction);

                    transaction.Commit();
                    result = true;
                }
                catch
                {
                    if (transaction != null) transaction.Rollback();
                    result = false;
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                }
            }

            return result;
        }
        public override bool Update(IDbTransaction transaction)
        {
            // Both checks throw before the cache flag changes or any SQL runs.
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction.Connection == null)
                throw new ArgumentNullException("transaction.Connection");

            // CatalogsCache.IsActual is a single static flag, and it is cleared before the base
            // update runs, whether or not the update succeeds. From then on every cached read in
            // this file (GetAllPropertiesGroups, GetProperties and the rest) goes to the database
            // until something sets the flag again.
            CatalogsCache.IsActual = false;

            return base.Update(transaction);
        }

        /// <summary>
        /// Opens a connection and hands it to Delete(connection), which catches its own exceptions
        /// and returns false on failure.
        /// </summary>
        public override bool Delete()
        {
            bool result;

            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                connection.Open();
                result = this.Delete(connection);
                connection.Close();
            }

            return result;
        }
        /// <summary>
        /// Starts a transaction on the given connection, runs Delete(transaction), commits, and on
        /// any exception rolls back and returns false.
        /// </summary>
        protected override bool Delete(IDbConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            IDbTransaction transaction = connection.BeginTransaction();
            bool res = true;

            try
            {
                this.Delete(transaction);
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                res = false;
            }


            return res;
        }
        public override bool Delete(IDbTransaction transaction)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction.Connection == null)
                throw new ArgumentNullException("transaction.Connection");

            // Link rows exist only for non-global groups, so only they need this delete.
            if (!IsGlobal)
            {
                string mmq = string.Format("delete from PropertyGroupsToGroups_{0} where PropGroupId = {1}", CatalogId, ID);
                DataQueries.Command(mmq, transaction);
            }


            // Properties are deleted inside the same transaction before base.Delete removes the
            // group row. Reading Properties may load the list without the transaction.
            foreach (Property prop in Properties.Values)
                prop.Delete(transaction);

            CatalogsCache.IsLoading = true;
            System.Threading.Thread.CurrentThread.IsBackground = true;
            // For each language the group leaves PropertiesGroups and every group's local list,
            // and each of its properties leaves every LocalProperties list.
            if (CatalogsCache.IsActual)
            {
                foreach (ContentLanguage cl in BaseInfo.ContentLanguages.Values)
                {
                    // Read before the ContainsKey check below, so the entry is expected to exist
                    // for every language.
                    PropertiesGroup cachedPG = CatalogsCache.Catalogs[cl.ID][this.CatalogId].PropertiesGroups[this.ID];

                    if (CatalogsCache.Catalogs[cl.ID][this.CatalogId].PropertiesGroups.ContainsKey(this.ID))
                        CatalogsCache.Catalogs[cl.ID][this.CatalogId].PropertiesGroups.Remove(this.ID);

                    foreach (Dictionary<long, PropertiesGroup> dic in CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalPropertiesGroups.Values)
                    {
                        if (dic.ContainsKey(this.ID))
                            dic.Remove(this.ID);
                    }

                    foreach (Property p in cachedPG.Properties.Values)
                    {
                        foreach (Dictionary<long, Property> dic in CatalogsCache.Catalogs[cl.ID][this.CatalogId].LocalProperties.Values)
                        {
                            if (dic.ContainsKey(p.ID))
                                dic.Remove(p.ID);
                        }
                    }
                }
            }
            System.Threading.Thread.CurrentThread.IsBackground = false;
            CatalogsCache.IsLoading = false;
            // The group's own row is removed last, after its links, its properties and its cache
            // entries.
            return base.Delete(transaction);
        }
        #endregion

        #region Static Methods
        public static Dictionary<long, PropertiesGroup> GetAllPropertiesGroups(long catalogId, ContentLanguage currentLanguage)
        {
            // Null transaction: the overload opens and closes its own connection when it has to
            // query.
            return GetAllPropertiesGroups(catalogId, currentLanguage, null);
        }
        public static Dictionary<long, PropertiesGroup> GetAllPropertiesGroups(long catalogId, ContentLanguage currentLanguage, IDbTransaction tran)
        {
            // While the cache is actual the result comes from CloneDictionary of the cached
            // dictionary; no query runs and tran is not used.
            if (CatalogsCache.IsActual)
                return CatalogsCache.Catalogs[currentLanguage.ID][catalogId].PropertiesGroups.CloneDictionary<long, PropertiesGroup>();

            NameValuePair[] withoutMembers = { new NameValuePair("CurrentLanguage.ID", currentLanguage.ID) };
            IDbCommand cmd = DataQueries.Build.BuildCommand("select {Names:*} from PropertiesGroups_" + catalogId + " Order by SortIndex ",
               typeof(PropertiesGroup), withoutMembers);
            Dictionary<long, PropertiesGroup> res = null;

            // With a transaction the command is moved onto its connection and left open. Without
            // one, the command's own connection is opened and then disposed by the using block.
            if (tran != null)
            {
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, PropertiesGroup>(ObjectFactory.GetIndexedObjects(cmd, "ID", typeof(PropertiesGroup), withoutMembers));
            }
            else
            {
                using (IDbConnection connection = cmd.Connection)
                {
                    connection.Open();
                    res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, PropertiesGroup>(ObjectFactory.GetIndexedObjects(cmd, "ID", typeof(PropertiesGroup), withoutMembers));
                    connection.Close();
                }
            }

            // Each group gets its own clone of the language, so changing one group's
            // CurrentLanguage does not touch another's.
            foreach (PropertiesGroup pg in res.Values)
                pg.CurrentLanguage = (ContentLanguage)currentLanguage.Clone();

            return res;
        }

        public static Dictionary<long, PropertiesGroup> GetGlobalPropertiesGroups(long catalogId, ContentLanguage currentLanguage, bool IsGroup)
        {
            return GetGlobalPropertiesGroups(catalogId, currentLanguage, IsGroup, null);
        }
        /// <summary>
        /// The IsGroup argument selects the cached list on the cache path and sets the IsGroup
        /// filter on the query path.
        /// </summary>
        public static Dictionary<long, PropertiesGroup> GetGlobalPropertiesGroups(long catalogId, ContentLanguage currentLanguage, bool IsGroup, IDbTransaction tran)
        {
            if (CatalogsCache.IsActual)
                return IsGroup ?
                   CatalogsCache.Catalogs[currentLanguage.ID][catalogId].GlobalPropertiesGroupsForGroups.CloneDictionary<long, PropertiesGroup>() :
                   CatalogsCache.Catalogs[currentLanguage.ID][catalogId].GlobalPropertiesGroupsForItems.CloneDictionary<long, PropertiesGroup>();

            NameValuePair[] withoutMembers = { new NameValuePair("CurrentLanguage.ID", currentLanguage.ID) };
            // For catalogId 3 and IsGroup true the query reads "select {Names:*} from
            // PropertiesGroups_3 where IsGroup = 1 and IsGlobal = 1 Order by SortIndex".
            IDbCommand cmd = DataQueries.Build.BuildCommand("select {Names:*} from PropertiesGroups_" + catalogId + " where IsGroup = " + (IsGroup ? "1" : "0") + " and IsGlobal = 1 Order by SortIndex ",
               typeof(PropertiesGroup), withoutMembers);
            Dictionary<long, PropertiesGroup> res = null;

            if (tran != null)
            {
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, PropertiesGroup>(ObjectFactory.GetIndexedObjects(cmd, "ID", typeof(PropertiesGroup), withoutMembers));
            }
            else
            {
                using (IDbConnection connection = cmd.Connection)
                {
                    connection.Open();
                    res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, PropertiesGroup>(ObjectFactory.GetIndexedObjects(cmd, "ID", typeof(PropertiesGroup), withoutMembers));
                    connection.Close();
                }
            }

            foreach (PropertiesGroup pg in res.Values)
                pg.CurrentLanguage = (ContentLanguage)currentLanguage.Clone();

            return res;
        }

        public static Dictionary<long, PropertiesGroup> GetLocalPropertiesGroups(
            long GroupId, long catalogId, ContentLanguage lang)
        {
            return GetLocalPropertiesGroups(GroupId, catalogId, lang, null);
        }
        public static Dictionary<long, PropertiesGroup> GetLocalPropertiesGroups(
           long GroupId, long catalogId, ContentLanguage lang, IDbTransaction tran)
        {
            // The cache path expects a LocalPropertiesGroups entry for GroupId.
            if (CatalogsCache.IsActual)
                return CatalogsCache.Catalogs[lang.ID][catalogId].LocalPropertiesGroups[GroupId].CloneDictionary<long, PropertiesGroup>();

            NameValuePair[] withoutMembers = { new NameValuePair("CurrentLanguage.ID", lang.ID) };

            StringBuilder sqlText = new StringBuilder();
            // For catalogId 3 and GroupId 5 the built text is "select {Names:pg.*} from
            // PropertiesGroups_3 pg JOIN PropertyGroupsToGroups_3 pgg ON pgg.PropGroupId = pg.Id
            // WHERE pgg.GroupId = 5".
            sqlText.AppendFormat("select {1} from PropertiesGroups_{0} pg ", catalogId, "{Names:pg.*}");
            sqlText.AppendFormat("JOIN PropertyGroupsToGroups_{0} pgg ON pgg.PropGroupId = pg.Id ", catalogId);
            sqlText.AppendFormat("WHERE pgg.GroupId = {0}", GroupId);

            IDbCommand cmd = DataQueries.Build.BuildCommand(sqlText.ToString(), typeof(PropertiesGroup), withoutMembers);
            Dictionary<long, PropertiesGroup> res = null;

            if (tran != null)
            {
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, PropertiesGroup>(ObjectFactory.GetIndexedObjects(cmd, "Id", typeof(PropertiesGroup), withoutMembers));
            }
            else
            {
                using (IDbConnection connection = cmd.Connection)
                {
                    connection.Open();
                    res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, PropertiesGroup>(ObjectFactory.GetIndexedObjects(cmd, "Id", typeof(PropertiesGroup), withoutMembers));
                    connection.Close();
                }
            }

            foreach (PropertiesGroup pg in res.Values)
                pg.CurrentLanguage = (ContentLanguage)lang.Clone();

            return res;
        }
        #endregion

        #region Static Properties Methods
        [PropertyMap(Ignore = true)]
        public Dictionary<long, Property> Properties
        {
            get
            {
                // GetProperties returns null when its query fails. The field then stays null, the
                // getter returns null, and the next read tries again.
                if (_properties == null)
                    _properties = PropertiesGroup.GetProperties(this.ID, this.CurrentLanguage, this.CatalogId);

                return _properties;
            }

            set { _properties = value; }
        }

        /// <summary>
        /// Вернуть список всех свойств группы свойств
        /// </summary>
        public static Dictionary<long, Property> GetProperties(long pGroupId, ContentLanguage language,
           long catalogId)
        {
            // Wraps the transactional overload in its own connection and transaction. Any
            // exception is rolled back and swallowed, and the method returns null.
            Dictionary<long, Property> res = null;

            using (IDbConnection connection = DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    connection.Open();
                    tran = connection.BeginTransaction();

                    res = GetProperties(pGroupId, language, catalogId, tran);

                    tran.Commit();
                }
                catch
                {
                    if (tran != null) tran.Rollback();
                }
                finally
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                }
            }

            return res;
        }

        public static Dictionary<long, Property> GetProperties(long pGroupId, ContentLanguage language,
           long catalogId, IDbTransaction tran)
        {
            // The cache path indexes PropertiesGroups by pGroupId and reads that cached group's
            // Properties; no query runs and tran is not used.
            if (CatalogsCache.IsActual)
                return CatalogsCache.Catalogs[language.ID][catalogId].PropertiesGroups[pGroupId].Properties.CloneDictionary<long, Property>();

            // For catalogId 3 and pGroupId 17 the text is "select {Names:*} from Properties_3
            // where PropertiesGroupId = 17".
            string sqlText = string.Format("select {2} from Properties_{0} where PropertiesGroupId = {1}",
               catalogId, pGroupId, "{Names:*}");
            IDbCommand cmd = DataQueries.Build.BuildCommand(sqlText,
               new Property(language));

            Dictionary<long, Property> res = null;

            if (tran != null)
            {
                cmd.Transaction = tran;
                cmd.Connection = tran.Connection;
                res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, Property>(ObjectFactory.GetIndexedObjects(
                   cmd, "Id", new Property(language), delegate(Map mappedData, Dictionary<string, object> unassigmentData)
                   {
                       // The factory picks each row's object from its Ptype value, which is cast
                       // to PropertyType and passed by name to Property.GetPropertyObject.
                       return Property.GetPropertyObject(((PropertyType)mappedData["Ptype"]).ToString());
                   }));
            }
            else
            {
                using (IDbConnection connection = cmd.Connection)
                {
                    connection.Open();
                    res = Tortalor.KORM.ORM.Core.GetNewDictionary<long, Property>(ObjectFactory.GetIndexedObjects(
                      cmd, "Id", new Property(language), delegate(Map mappedData, Dictionary<string, object> unassigmentData)
                      {
                          return Property.GetPropertyObject(((PropertyType)mappedData["Ptype"]).ToString());
                      }));
                    connection.Close();
                }
            }

            // All loaded properties share the caller's language instance, not clones.
            foreach (Property prop in res.Values)
                prop.CurrentLanguage = language;

            return res;
        }
        #endregion
        
        public override object Clone()
        {
            // The author and owner objects are passed as null, and only their IDs are kept.
            // _groups is passed as the same dictionary, so the clone and the original share their
            // group links. _properties goes through CloneDictionary, and _currentLanguage is
            // shared.
            return new PropertiesGroup(this._ID, this._title.Clone().ToString(),
                this._description.Clone().ToString(),
                this._metaTitle.Clone().ToString(),
                this._metaDescription.Clone().ToString(),
                this._metaKeywords.Clone().ToString(),
                this._creationDate,
                this._currentLanguage,
                null,
                this._lastChangeAuthorId,
                this._lastModification,
                null,
                this._ownerId,
                this._sortIndex,
                this._metaStatus,
                this._catalogId,
                this._isGroup,
                this._isGlobal,
                this._groups,
                this._properties.CloneDictionary<long, Property>(),
                this._alias,
                this._isSystem);
        }
    }
}
