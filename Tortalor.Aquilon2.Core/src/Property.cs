/*
 * Keeps catalog property definitions and their values in per-catalog tables, and mirrors each
 * change into the shared CatalogsCache. A definition lives as a row in Properties_{CatalogId}. A
 * global property's value lives in a Property_{languageId}_{propertyId} column of Items_ or
 * Groups_; a local one lives in ItemData_ rows. Insert and Update gather their SQL into one batch,
 * run it on the caller's transaction and then upsert this object into the cache for every content
 * language; Delete undoes the same pieces. Each public call without a transaction opens its own
 * connection and transaction, delegates, and then either rethrows or logs depending on
 * Logs.LoggingType. Static lookups read the cache while it is actual; otherwise they query the
 * database and build the subclass named by the stored Ptype.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Data.SqlClient;
using Tortalor.KORM;
using ORM = Tortalor.KORM.ORM;
using System.Data;
using System.Threading;
using System.Data.SqlTypes;
using XmlSerializerPlus.Core;
using XmlSerializerPlus.Core.Transformers;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// The table name comes from a placeholder, so each instance reads and writes Properties_ for
    /// its own CatalogId. For example, CatalogId 5 maps to Properties_5.
    /// </summary>
    [Serializable]
    [ClassMap("Properties_{CatalogId}")]
    public class Property : DbItem
    {
        /// <summary>
        /// Holds type-name-to-Type results for PropertyNameToType. The cache is static and shared
        /// by every instance, and entries are only added, never removed.
        /// </summary>
        protected static Dictionary<string, Type> _propertiesTypesCache = new Dictionary<string, Type>();

        /// <summary>
        /// SerializeLite and the XML constructor use the same names as string literals, so a change
        /// here must also be made there.
        /// </summary>
        public static class TagConstants
        {
            public const string PropertyTagName = "p";
            public const string PropertyCIDTagName = "cId";
            public const string PropertyIDTagName = "pId";
        }

        /// <summary>
        /// Writes a one-element XML form with the catalog and property ids, and puts Buffer in the
        /// body when it is not empty. For example, CatalogId 3, ID 12 and Buffer "a&lt;b" give
        /// &lt;p cId="3" pId="12"&gt;a&amp;lt;b&lt;/p&gt;. An empty Buffer gives the self-closing
        /// element.
        /// </summary>
        public override string SerializeLite()
        {
            if (Buffer == "")
                return "<p cId=\"" + CatalogId.ToString() + "\" pId=\"" + ID.ToString() + "\" />";
            else
                return "<p cId=\"" + CatalogId.ToString() + "\" pId=\"" + ID.ToString() + "\">" + System.Security.SecurityElement.Escape(Buffer) + "</p>";
        }

        /// <summary>
        /// Joins the lite elements with no wrapping root, so the result is a fragment rather than
        /// one XML document. The elements appear in dictionary enumeration order, and an empty
        /// dictionary gives an empty string.
        /// </summary>
        public static string SerializeLitePropertyList(Dictionary<long,Property> properties)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Property prop in properties.Values)
                sb.Append(prop.SerializeLite());
            return sb.ToString();
        }

        /// <summary>
        /// Activator.CreateInstance(Type) and the new T() constraint in GetPropertyObject need this
        /// parameterless constructor. The field initializers still apply: _isChanged is true and
        /// _holderId is -1.
        /// </summary>
        public Property()
        {}

        internal Property(ContentLanguage currentLanguage) : base()
        {
            CurrentLanguage = currentLanguage;
            _isChanged = true;
        }

        protected Property(ContentLanguage currentLanguage, long catalogId) 
            : base()
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
            _isChanged = true;
        }

        /// <summary>
        /// Identifies an existing definition by catalog and id, ready for Select. The static
        /// lookups use it before they reload the row.
        /// </summary>
        public Property(ContentLanguage currentLanguage, long catalogId, long id) 
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
            ID = id;
            _isChanged = true;
        }

        /// <summary>
        /// Identifies a definition by alias instead of id for a later Select. _isChanged keeps its
        /// initializer value of true.
        /// </summary>
        public Property(ContentLanguage currentLanguage,
            long catalogId, string alias)
            : base()
        {
            CurrentLanguage = currentLanguage;
            CatalogId = catalogId;
            Alias = alias;
        }

        /// <summary>
        /// GetPropertyObject(Type, Property) and Clone call this full-state constructor
        /// positionally. The reflective call is only checked at runtime, so every subclass needs a
        /// constructor with exactly this parameter list and order.
        /// </summary>
        protected Property(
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
            long propertiesGroupId,
            PropertyType ptype,
            Object value, 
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
            bool   isSystem
            ) : 
            base (
            id,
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
            alias,
            isSystem)
        {
            _holderId = holderId;
            _isLingual = isLigual;
            _catalogId = catalogId;
            _propertiesGroupId = propertiesGroupId;
            _ptype = ptype;
            _value = value;
            _group = group;
            _isGroup = isGroup;
            _isGlobal = isGlobal;
            _isMain = isMain;
            _isGroup = isGroup;
            _isChanged = true;
            _additionalInfo = additionalInfo;
            _defaultValue = defaultValue;
            _isRequired = isRequired;
            _isUnique = isUnique;
        }

        /// <summary>
        /// Parses the output of SerializeLite. The first node of the document must be the p
        /// element, because its attributes are read directly; an XML declaration in front of it
        /// would be the first child instead.
        /// </summary>
        public Property(ContentLanguage currentLanguage, string serializeData) : base()
        {
            _isChanged = true;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(serializeData);
            ID = Int64.Parse(xmlDoc.FirstChild.Attributes["pId"].Value);
            CatalogId = Int64.Parse(xmlDoc.FirstChild.Attributes["cId"].Value);
            CurrentLanguage = currentLanguage;
            // An element with no text leaves Buffer at its default instead of setting it to an
            // empty string.
            if (xmlDoc.FirstChild.InnerText != "")
            {
                Buffer = xmlDoc.FirstChild.InnerText;
            }
        }

        /// <summary>
        /// The default is later placed verbatim into DEFAULT clauses and UPDATE statements, so it
        /// must already be SQL literal text, such as 0 or a quoted string.
        /// </summary>
        public void Init(string defaultValue, PropertyType ptype)
        {
            _systemDefaultValue = defaultValue;
            Ptype = ptype;
        }

        /// <summary>
        /// CatalogId is the suffix for every table this class touches: Properties_, Items_,
        /// Groups_, ItemData_ and PropertyGroupsToGroups_.
        /// </summary>
        protected long _catalogId;
        public long CatalogId
        {
            get
            {
                return _catalogId;
            }
            set
            {
                _catalogId = value;
            }
        }

        /// <summary>
        /// PropertiesGroupId is the key into the cached PropertiesGroups and the join column
        /// against PropertyGroupsToGroups_. Those two decide which groups receive a local property.
        /// </summary>
        protected long _propertiesGroupId;
        public long PropertiesGroupId
        {
            get
            {
                return _propertiesGroupId;
            }
            set
            {
                _propertiesGroupId = value;
            }
        }

        /// <summary>
        /// InsertIdentity and Update read this flag to choose where the column default comes from.
        /// When it is false, the stored default is reused. The bulk loaders clear it, and so do a
        /// successful insert and a successful value update.
        /// </summary>
        protected bool _isChanged = true;
        [PropertyMap(Ignore=true)]
        public virtual bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            set
            {
                _isChanged = value;
            }
        }

        /// <summary>
        /// Ptype.ToString() is used as a class name when subclasses are found by reflection. Each
        /// enum member name must therefore match a public class in this assembly.
        /// </summary>
        [TransformerAttribute(typeof(TypeConverterTransformer<PropertyType>))]
        protected PropertyType _ptype;
        public PropertyType Ptype
        {
            get
            {
                return _ptype;
            }
            set
            {
                _ptype = value;
            }
        }

        protected Object _value;
        [PropertyMap(Ignore=true)]
        public virtual Object ObjectValue
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                _isChanged = true;
            }
        }

        [PropertyMap(Ignore = true)]
        public virtual string StringValue
        {

            // Returns _value.ToString(), so a null _value makes this getter throw, and ToString
            // throws with it.
            get
            {
                return _value.ToString();
            }
            // The base setter stores the string itself, so ObjectValue afterwards returns that
            // string. No conversion to a typed value happens here.
            set
            {
                _value = value;
                _isChanged = true;
            }
        }

        protected PropertiesGroup _group;
        [PropertyMap(Ignore = true)]
        public PropertiesGroup PropertiesGroup
        {
            get
            {
                // The group is loaded lazily from the full group list of the catalog for the
                // current language, keyed by PropertiesGroupId. It is then kept for later reads.
                if (_group == null)
                    _group = PropertiesGroup.GetAllPropertiesGroups(CatalogId, CurrentLanguage)[PropertiesGroupId];
                return _group;
            }
            set
            {
                // Assigning a group also syncs PropertiesGroupId; assigning null clears only the
                // reference and keeps the old id.
                _group = value;
                if (_group != null)
                    PropertiesGroupId = _group.ID;
            }
        }

        /// <summary>
        /// A global property gets its own column in Items_ or Groups_. A non-global (local)
        /// property stores its values as rows in ItemData_.
        /// </summary>
        protected bool _isGlobal;
        public bool IsGlobal
        {
            get
            {
                return _isGlobal;
            }
            set
            {
                _isGlobal = value;
            }
        }

        /// <summary>
        /// A lingual property has a separate column or row for each content language. A non-lingual
        /// one uses only the default language's column.
        /// </summary>
        protected bool _isLingual;
        public bool IsLingual
        {
            get
            {
                return _isLingual;
            }
            set
            {
                _isLingual = value;
            }
        }

        protected bool _isMain;
        public bool IsMain
        {
            get
            {
                return _isMain;
            }
            set
            {
                _isMain = value;
            }
        }

        protected bool _isRequired;
        public bool IsRequired
        {
            get
            {
                return _isRequired;
            }
            set
            {
                _isRequired = value;
            }
        }

        /// <summary>
        /// Chooses between group holders (Groups_ table, Group class) and item holders (Items_
        /// table, Item class).
        /// </summary>
        protected bool _isGroup;
        public bool IsGroup
        {
            get
            {
                return _isGroup;
            }
            set
            {
                _isGroup = value;
            }
        }

        protected bool _isUnique;
        public bool IsUnique
        {
            get
            {
                return _isUnique;
            }
            set
            {
                _isUnique = value;
            }
        }

        /// <summary>
        /// -1 means the object is a definition with no holder. Update uses exactly that value to
        /// choose between saving the definition and saving a holder's value.
        /// </summary>
        protected long _holderId = -1;
        [PropertyMap(Ignore=true)]
        public long HolderId
        {
            get
            {
                return _holderId;
            }
            set
            {
                _holderId = value;
            }
        }

        protected IHolder _holder;
        [PropertyMap(Ignore=true)]
        public IHolder Holder
        {
            get
            {
                // Loads the holder on first access when HolderId is positive, as a Group or an
                // Item according to IsGroup. A HolderId of zero or less returns whatever was
                // assigned, which may be null.
                if (_holder == null && HolderId > 0)
                {
                    if (IsGroup)
                    {
                        Group holder = new Group(CurrentLanguage, CatalogId, HolderId);
                        holder.Select();
                        _holder = holder;
                    }
                    else
                    {
                        Item holder = new Item(CurrentLanguage, CatalogId, HolderId);
                        holder.Select();
                        _holder = holder;
                    }
                }
                return _holder;
            }
            set
            {
                _holder = value;
            }
        }


        protected string __systemColumnType;
        /// <summary>
        /// The base property returns an empty string and ignores assignments. Insert and Update
        /// read it as an SQL type when they add a column, and as the ItemData_ column name (for
        /// example FloatData) for local values. The backing field is copied by ToProperty.
        /// </summary>
        public virtual string _systemColumnType
        {
            get { return ""; }
            set { }
        }

        protected string _additionalInfo = "";
        public string AdditionalInfo
        {
            get { return _additionalInfo; } 
            set { _additionalInfo = value; }
        }

        /// <summary>
        /// The rename maps this value to a column per language. For example, CurrentLanguage.ID 2
        /// reads and writes DefaultValue_2.
        /// </summary>
        protected string _defaultValue;
        [PropertyMap(Rename = "DefaultValue_{CurrentLanguage.ID}")]
        public string _systemDefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        /// <summary>
        /// Opens a dedicated connection and delegates. The result is false only when the failure
        /// was logged rather than rethrown.
        /// </summary>
        override public bool Delete()
        {
            bool isComplete = false;
            using (IDbConnection connection = ORM.DataProvider.GetNewDbConnection())
            {
                connection.Open();
                isComplete = Delete(connection);
                if (connection.State == ConnectionState.Open)
                    connection.Close();
            }
            return isComplete;
        }

        protected override bool Delete(IDbConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            // Every schema and row change of the deletion runs in one transaction. On any
            // exception the transaction is rolled back before the error is rethrown or logged.
            IDbTransaction tran = connection.BeginTransaction();
            bool isComplete = true;
            try
            {
                Delete(tran);
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                    throw ex;
                else
                    new Logs(1, "Cannot delete Property from DB, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                isComplete = false;
            }
            return isComplete;
        }
         
        /// <summary>
        /// Drops the storage first, then the definition row, then removes the property from every
        /// language's cache. The cache is edited inside this call, before the caller commits the
        /// transaction.
        /// </summary>
        public override bool  Delete(IDbTransaction transaction)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");
            if (transaction.Connection == null)
                throw new ArgumentNullException("transaction.Connection");
            //Удаляем данные из таблицы ItemData_{CatalogId}
            //Удаляем (если нужно) колонку из таблиц Items_{CatalogId} или из таблицы Groups_{CatalogId}
            if (!(this is ComputeProperty))
            if (IsGlobal)
            {
                // Each column is bound to a default constraint named
                // DF_Property_{language}_{id}_{catalog}, and the constraint is dropped before the
                // column. For example, catalog 5, language 1 and id 42 drop DF_Property_1_42_5 and
                // then column Property_1_42 from Items_5.
                if(IsLingual)
                {
                    foreach (long Language in BaseInfo.ContentLanguages.Keys)
                    {
                        if (!IsGroup)
                        ORM.DataQueries.Command(String.Format(" alter table Items_{0} drop constraint [DF_Property_{1}_{2}_{0}] ", CatalogId, Language, ID) + 
                            String.Format(" alter table Items_{0} drop column {1}_{2}_{3}", CatalogId, "Property", Language, ID), transaction);
                        else
                        ORM.DataQueries.Command(String.Format(" alter table Groups_{0} drop constraint [DF_Property_{1}_{2}_{0}] ", CatalogId, Language, ID) +
                            String.Format(" alter table Groups_{0} drop column {1}_{2}_{3}", CatalogId, "Property", Language, ID), transaction);
                    }
                }
                else
                {
                    // A non-lingual global property has exactly one column, the one for the
                    // default language, so only that column is dropped.
                    if (!IsGroup)
                        ORM.DataQueries.Command(String.Format(" alter table Items_{0} drop constraint [DF_Property_{1}_{2}_{0}] ", CatalogId, BaseInfo.ConfigSettings.DefaultLanguage.ID, ID) +
                            String.Format(" alter table Items_{0} drop column {1}_{2}_{3}", CatalogId, "Property", BaseInfo.ConfigSettings.DefaultLanguage.ID, ID), transaction);
                    else
                        ORM.DataQueries.Command(String.Format(" alter table Groups_{0} drop constraint [DF_Property_{1}_{2}_{0}] ", CatalogId, BaseInfo.ConfigSettings.DefaultLanguage.ID, ID) +
                            String.Format(" alter table Groups_{0} drop column {1}_{2}_{3}", CatalogId, "Property", BaseInfo.ConfigSettings.DefaultLanguage.ID, ID), transaction);
                }

            }
            else
                ORM.DataQueries.Command("DELETE FROM ItemData_" + CatalogId + " WHERE PropertyId = " + ID, transaction);
            //Метод Delete родительского класса (удаляет само свойство)
            base.Delete(transaction);

            //Удаляем из кеша
            CatalogsCache.IsLoading = true;
            Thread.CurrentThread.IsBackground = true;
            // The cache is changed only while it is actual. Otherwise nothing in the cache is
            // touched.
            if (CatalogsCache.IsActual)
                foreach (ContentLanguage language in BaseInfo.ContentLanguages.Values)
                {
                    // The entry for this property's group must exist in the cached catalog,
                    // because it is indexed directly.
                    PropertiesGroup pg = CatalogsCache.Catalogs[language.ID][CatalogId].PropertiesGroups[PropertiesGroupId];
                    if (pg.Properties.ContainsKey(ID))
                        pg.Properties.Remove(ID);
                    if (CatalogsCache.Catalogs[language.ID][CatalogId].Properties.ContainsKey(ID))
                        CatalogsCache.Catalogs[language.ID][CatalogId].Properties.Remove(ID);
                    // Removes the property from the same collections AddToCache fills. Global
                    // properties are removed from the group-level or item-level list; local ones
                    // from the list of every group linked to the property group.
                    if (IsGlobal)
                    {
                        if (IsGroup)
                        {
                            if (CatalogsCache.Catalogs[language.ID][CatalogId].GlobalPropertiesForGroups.ContainsKey(ID))
                                CatalogsCache.Catalogs[language.ID][CatalogId].GlobalPropertiesForGroups.Remove(ID);
                        }
                        else
                        {
                            if (CatalogsCache.Catalogs[language.ID][CatalogId].GlobalPropertiesForItems.ContainsKey(ID))
                                CatalogsCache.Catalogs[language.ID][CatalogId].GlobalPropertiesForItems.Remove(ID);
                        }
                    }
                    else
                        foreach (long groupId in pg.Groups.Keys)
                        {
                            if (CatalogsCache.Catalogs[language.ID][CatalogId].LocalProperties[groupId].ContainsKey(ID))
                                CatalogsCache.Catalogs[language.ID][CatalogId].LocalProperties[groupId].Remove(ID);
                        }
                }
            Thread.CurrentThread.IsBackground = false;
            CatalogsCache.IsLoading = false;
            // Always returns true when it gets this far; failures reach the caller only as
            // exceptions.
            return true; 
        }

        /// <summary>
        /// Writes only the Properties_ row through the base class. No column, default or cache
        /// logic from the Update override runs.
        /// </summary>
        public bool UpdateAsDbItem()
        {
            return base.Update();
        }

        public bool UpdateAsDbItem(IDbTransaction tran)
        {
            return base.Update(tran);
        }

        /// <summary>
        /// Runs the transactional Update on a new connection. The finally block closes the
        /// connection on both success and failure.
        /// </summary>
        public override bool Update()
        {
            bool isCompete = true;
            using (IDbConnection connection = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    connection.Open();
                    tran = connection.BeginTransaction();
                    Update(tran);
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw ex;
                    else
                        new Logs(1, "Cannot update Property, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                    isCompete = false;
                }
                finally
                {
                    connection.Close();
                }
            }
            return isCompete;
        }

      


        /// <summary>
        /// Works in two modes. With HolderId -1 it saves the definition and keeps the table schema
        /// and cache in step with it. With any other HolderId it writes ObjectValue into the
        /// holder's column or ItemData_ row.
        /// </summary>
        public override bool Update(IDbTransaction transaction)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");
            if (transaction.Connection == null)
                throw new ArgumentNullException("transaction.Connection");

            //Проверяем, данные определяющие тип свойству ( комплексные данные: загружается ссылка, группа данных настроек загружается таблица.. )

            string DefaultValueStr = "";
            // Picks the default literal. A complex type gives its XML, quoted with doubled
            // apostrophes. An unchanged object reuses the stored default. A changed object with a
            // value gives Object2SqlString of that value, and the stored default is the fallback.
            // For example, a changed ObjectValue of 3.5 gives 3.5.
            if (isComplexVlaued())
                DefaultValueStr = "'" + GetComplexValue().Replace("'", "''") + "'";
            else if (!IsChanged)
                DefaultValueStr = _systemDefaultValue;
            else if (ObjectValue != null)
                DefaultValueStr = Object2SqlString(ObjectValue);
            else
                DefaultValueStr = _systemDefaultValue;
            // The same empty-default check applies to every property, not only lingual ones.
            if (DefaultValueStr == "")
                throw new Exception("DefaultValue not set for current language on Lingual Property update ");
            StringBuilder cs = new StringBuilder();

            //Сохраняем свойство в таблице Properties.
            if (HolderId == -1)
            {
                //Если меняется первоначальное значение Property (Занчение которое прописывается в ALTER TABLE)
                //при этом значение не null!Меняем дефолтное значение колонки и сохраняем в базе
                bool defaultValueChanged = _systemDefaultValue != DefaultValueStr;
                _systemDefaultValue = DefaultValueStr;
                // Writes the Properties_ row, including DefaultValue_ for the current language,
                // before the extra statements are built and run.
                base.Update(transaction);

                if (defaultValueChanged)
                {
                    // A non-lingual property copies its default into every language's
                    // DefaultValue_ column, so all languages report the same value.
                    if (!IsLingual)
                    {
                        foreach (long Language in BaseInfo.ContentLanguages.Keys)
                            cs.AppendFormat(" update Properties_{0} set DefaultValue_{1} = {2} where ID = {3} ", CatalogId, Language, _systemDefaultValue, ID);
                    }
                    //Если свойство глобальное, то меняем значение в таблицы Items_{0} колонка Property_{1}_{2}, где first parm LanguageId second ID
                    if (IsGlobal)
                    {
                        // A column default cannot be changed in place, so the constraint is
                        // dropped and added again with the new literal. It applies to the current
                        // language's column for lingual properties and the default language's
                        // column otherwise.
                        if (IsGroup)
                        {
                            cs.AppendFormat("alter table Groups_{0} drop constraint [DF_Property_{1}_{2}_{0}]", CatalogId, (IsLingual) ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID, ID);
                            cs.AppendFormat("ALTER TABLE Groups_{0} ADD CONSTRAINT [DF_Property_{1}_{2}_{0}] DEFAULT {3} FOR Property_{1}_{2}", CatalogId, (IsLingual) ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID, ID, _systemDefaultValue);
                        }
                        else
                        {
                            cs.AppendFormat("alter table Items_{0} drop constraint [DF_Property_{1}_{2}_{0}]", CatalogId, (IsLingual) ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID, ID);
                            cs.AppendFormat("ALTER TABLE Items_{0} ADD CONSTRAINT [DF_Property_{1}_{2}_{0}] DEFAULT {3} FOR Property_{1}_{2}", CatalogId, (IsLingual) ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID, ID, _systemDefaultValue);
                        }
                    }
                }

                if (IsLingual)
                {
                    string columnType = _systemColumnType;
                    // The cache still holds the state from before this update, because AddToCache
                    // runs later. The cache entry is indexed directly, without checking IsActual.
                    if (!CatalogsCache.Catalogs[CurrentLanguage.ID][CatalogId].Properties[ID].IsLingual && IsGlobal)
                    {
                        // The decimal type is widened before use. For example, a property that
                        // becomes lingual in languages {1 default, 2, 3} with id 42 adds
                        // Property_2_42 and Property_3_42 as decimal (18, 6).
                        if (columnType == "decimal")
                            columnType = "decimal (18, 6)";

                        foreach (long Language in BaseInfo.ContentLanguages.Keys)
                        {
                            if (Language != BaseInfo.ConfigSettings.DefaultLanguage.ID)
                                cs.AppendFormat(" alter table {5}_{0} add Property_{1}_{2} {3} NOT NULL CONSTRAINT [DF_Property_{1}_{2}_{0}] DEFAULT ({4})", CatalogId, Language, ID, columnType, _systemDefaultValue, (IsGroup) ? "Groups" : "Items");
                        }
                    }
                }
                else
                {
                    // Reloads the stored definition on the same transaction. When the loaded row
                    // is lingual and global, the non-default-language constraints and columns are
                    // dropped.
                    Property prop = new Property(BaseInfo.ConfigSettings.DefaultLanguage, CatalogId, ID);
                    prop.Select(transaction);
                    if (prop.IsLingual && IsGlobal)
                    {
                        foreach (long Language in BaseInfo.ContentLanguages.Keys)
                        {
                            if (Language != BaseInfo.ConfigSettings.DefaultLanguage.ID)
                            {
                                cs.AppendFormat("  alter table {3}_{0} drop constraint [DF_Property_{1}_{2}_{0}] ", CatalogId, Language, ID, (IsGroup) ? "Groups" : "Items");
                                cs.AppendFormat("  alter table {4}_{0} drop column {1}_{2}_{3}", CatalogId, "Property", Language, ID, (IsGroup) ? "Groups" : "Items");
                            }
                        }
                    }
                }
                // All collected statements run as one command on the caller's transaction. The
                // cache is refreshed only after that command succeeds.
                if (cs.Length > 0)
                    ORM.DataQueries.Command(cs.ToString(), transaction);
                AddToCache();
            }
            else
            {
                // A value update with a null ObjectValue writes nothing and returns true.
                // IsChanged is left as it was.
                if (ObjectValue==null)
                    return true;
                if (IsGroup)
                {
                    // Group holders support only global properties; a local property on a group
                    // throws.
                    if (IsGlobal)
                        //Если свойство глобальное обновляем значения в таблице Groups (группа всегдя глобальная) по колонке Property_{LanguageId}_{PropertyId}
                    {
                        cs.AppendFormat("update Groups_{0} set ", CatalogId);
                        if (IsLingual)
                            //Если свойство ligual обновляем на значение для текущего языка
                            cs.Append("Property_" + CurrentLanguage.ID + "_" + ID + " = @Value ");
                        else
                            //Если свойство global и не ligual обновляем по колонке для языка по умолчанию
                            cs.Append("Property_" + BaseInfo.ConfigSettings.DefaultLanguage.ID + "_" + ID + " = @Value ");
                        // For example, lingual language 2, id 42, catalog 5 and holder 7 give:
                        // update Groups_5 set Property_2_42 = @Value where id = 7.
                        cs.AppendFormat("where id = {0}", HolderId);
                        IDbCommand c = ORM.DataProvider.GetNewDbCommand(cs.ToString(), transaction);
                        // The value is passed as a parameter, so it is not formatted into the SQL
                        // text the way defaults are.
                        IDataParameter sqlpar = c.CreateParameter();
                        sqlpar.Value = ObjectValue;
                        sqlpar.ParameterName = "@Value";
                        c.Parameters.Add(sqlpar);

                        c.ExecuteNonQuery();
                    }
                    else
                        throw new Exception("Local properties is not implemented for groups");
                }
                else
                    if (IsGlobal)
                        // Если свойство глобальное обновляем значения в таблице Items  по колонке Property_{LanguageId}_{PropertyId}
                    {
                        cs.AppendFormat("update Items_{0} set ", CatalogId);
                        if (IsLingual)
                            //Если свойство ligual обновляем на значение для текущего языка
                            cs.Append("Property_" + CurrentLanguage.ID + "_" + ID + " = @Value ");
                        else
                            //Если свойство global и не ligual обновляем по колонке для языка по умолчанию
                            cs.Append("Property_" + BaseInfo.ConfigSettings.DefaultLanguage.ID + "_" + ID + " = @Value ");
                        cs.AppendFormat("where id = {0}", HolderId);

                        // Item holders send the value through a SqlParameter via
                        // DataQueries.Command, while the group branch uses a provider-created
                        // parameter.
                        SqlParameter[] sqlparams = new SqlParameter[1];
                        sqlparams[0] = new SqlParameter("@Value", ObjectValue);
                        ORM.DataQueries.Command(cs.ToString(), sqlparams, transaction);

                    }
                    else
                        //если свойство локальное меняем значения в таблице ItemData по колонке FloatData...
                    {
                        string updateQuery = "";
                        // The ItemData_ row is found by item and property. A lingual property also
                        // filters on the current language. A non-lingual one updates the rows for
                        // every language, which keeps the per-language rows created at insert time
                        // equal.
                        if (IsLingual)
                            //для ligual  меняем еще LanguageId
                            updateQuery = "UPDATE ItemData_" + CatalogId +
                                " SET " + _systemColumnType + " = @Value " +
                                " WHERE ItemId = " + HolderId + " AND PropertyId = " + ID + " AND LanguageId = " + CurrentLanguage.ID;
                        else
                            updateQuery = "UPDATE ItemData_" + CatalogId +
                                " SET " + _systemColumnType + " = @Value " +
                                " WHERE ItemId = " + HolderId + " AND PropertyId = " + ID;

                        // In the FloatData column the parameter is wrapped in a float cast by
                        // replacing the @Value placeholder in the SQL text.
                        if (_systemColumnType == "FloatData")
                        updateQuery = updateQuery.Replace("@Value", " cast(@Value as float) ");
                        
                        IDbCommand c = ORM.DataProvider.GetNewDbCommand(updateQuery, transaction);
                        IDataParameter sqlpar = c.CreateParameter();
                       
                        sqlpar.Value = ObjectValue;
                        sqlpar.ParameterName = "@Value";
                        c.Parameters.Add(sqlpar);
                        c.ExecuteNonQuery();


                    }
                // Only the value mode clears the flag. After a definition update IsChanged keeps
                // its previous value.
                IsChanged = false;
                }
                return true;
            }

        public override object InsertIdentity()
        {
            // The plain overloads pass isUseID false, so the base insert does not use the current
            // ID for the new row.
            return InsertIdentity(false);
        }

        public override object InsertIdentity(IDbTransaction tran)
        {
            return InsertIdentity(tran,false);
        }

        /// <summary>
        /// Returns null when the error was logged instead of thrown. On success it returns what the
        /// transactional overload returned: this object, or a boxed true for a ComputeProperty.
        /// </summary>
        public override object InsertIdentity(bool isUseID)
        {
            bool isCompelte = true;
            object returnValue = null;
            using (IDbConnection connection = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    connection.Open();
                    tran = connection.BeginTransaction();
                    returnValue = InsertIdentity(tran,isUseID);
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw ex;
                    else
                        new Logs(1, "Cannot add new property to DB, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                    isCompelte = false;
                }
                finally
                {
                    connection.Close();
                }
            }
            if (!isCompelte)
                return null;
            return returnValue;
        }

        /// <summary>
        /// Добавялет в таблицну Properties запись о новом свойстве 
        /// Создает колонку в таблице items  типа PType с дефолтным значением  defaultValue        
        /// </summary>
        /// <param name="PropTran">Транзация</param>
        public override object InsertIdentity(IDbTransaction PropTran, bool isUseID)
        {
            // The language is required because the mapped columns, such as
            // DefaultValue_{CurrentLanguage.ID}, are resolved from it.
            if (CurrentLanguage == null)
              throw new ArgumentNullException("CurrentLanguage");
            // Chooses the default in the same order as Update, but does not check for an empty
            // result. The chosen literal becomes the stored default.
            string DefaultValueStr = "";
            if (isComplexVlaued())
                DefaultValueStr = "'" + GetComplexValue().Replace("'", "''") + "'";
            else if (!IsChanged)
                DefaultValueStr = _systemDefaultValue;
            else if (ObjectValue != null)
                DefaultValueStr = Object2SqlString(ObjectValue);
            else
                DefaultValueStr = _systemDefaultValue;
            _systemDefaultValue = DefaultValueStr;
            string ColumnType = _systemColumnType;
            // decimal is widened to decimal (18, 6) only for column definitions. The original text
            // stays in _systemColumnType.
            if (ColumnType == "decimal")
                ColumnType = "decimal (18, 6)";
            StringBuilder cs = new StringBuilder();
            //Если свойство не глобальное оно всегда компилящиеся,
            //Для компилящихся свойств выфставляем значение непостоянных колонок в их первоначальное значение а не null
            //Обновляем все строки в таблице Properties для данного свойства. Все языки всегда обрабатываем.
            base.InsertIdentity(string.Format("Properties_{0}", CatalogId), PropTran, isUseID);
            // A ComputeProperty stops here. It gets no per-language defaults, no columns or
            // ItemData_ rows, and no cache update.
            if (this is ComputeProperty)
                return true;

            foreach (long language in BaseInfo.ContentLanguages.Keys)
            {
                // Every language gets the same default. Because it goes through @value, the stored
                // text is the literal itself: a string default is kept as 'abc', quotes included.
                cs.AppendFormat(" update Properties_{0} set DefaultValue_{1} = @value where ID = {2} ", CatalogId, language, ID);
            }

            //add a new column to Items_{CatalogID} table named Property_{LAnguageIdForLingualProperty.Id}_{NewPropertyID} (type=type Property)
            if (IsGlobal)
            {
                // Adds a NOT NULL column with a named default constraint, so the server fills
                // every existing row with the default. For example, catalog 5, language 1, id 42
                // and int type give Property_1_42 int on Items_5 with DF_Property_1_42_5 DEFAULT
                // (0) for a default of 0.
                if (IsLingual)
                {
                    foreach (long Language in BaseInfo.ContentLanguages.Keys)
                    {
                        cs.AppendFormat(" alter table {5}_{0} add Property_{1}_{2} {3} NOT NULL CONSTRAINT [DF_Property_{1}_{2}_{0}] DEFAULT ({4})", CatalogId, Language, ID, ColumnType, _systemDefaultValue, (IsGroup) ? "Groups" : "Items");
                    }
                }
                else
                {
                    // A non-lingual global property gets only the default language's column.
                    cs.AppendFormat(" alter table {5}_{0} add Property_{1}_{2} {3} NOT NULL CONSTRAINT [DF_Property_{1}_{2}_{0}] DEFAULT ({4})", CatalogId, BaseInfo.ConfigSettings.DefaultLanguage.ID, ID, ColumnType, _systemDefaultValue, (IsGroup) ? "Groups" : "Items");
                }
            }
            else
            {
                // Creates one ItemData_ row for each item whose group is linked to this property's
                // group and for each row in Languages. The data columns start empty or zero, then
                // the type column named by _systemColumnType is set to the default literal.
                cs.AppendFormat(" insert into ItemData_{0}", CatalogId);
                cs.Append(" select it.id as ItemId, it.GroupId as GroupId, pt.id as PropertyId, pt.PropertiesGroupId, lg.Id as LanguageId, ");
                cs.Append(" '' as StringData, 0 as IntData, 0 as FloatData, 0 as BoolData, '' as TextData  ");
                cs.AppendFormat(" from Items_{0} it, Languages lg, Properties_{0} pt ", CatalogId);
                cs.AppendFormat(" JOIN PropertyGroupsToGroups_{0} pgg ON pgg.PropGroupId = pt.PropertiesGroupId ", CatalogId);
                cs.AppendFormat(" where pgg.GroupId = it.GroupId and pt.Id = {0} ", ID);
                cs.AppendFormat(" update ItemData_{0} ", CatalogId);
                cs.AppendFormat(" set {0} = {1} ", _systemColumnType, _systemDefaultValue);
                cs.AppendFormat(" where PropertyId = {0} ", ID);
            }
            // The @value parameter is used only by the DefaultValue_ updates; column defaults and
            // ItemData_ values use the literal embedded in the SQL text.
            ORM.DataQueries.Command(cs.ToString(), new SqlParameter[] { new SqlParameter("@value", _systemDefaultValue) }, PropTran);
            IsChanged = false;

            AddToCache();  

            return this;
        }

        /// <summary>
        /// Upserts this object into every language's cached catalog: the catalog-wide list, the
        /// alias map, the list of its property group, and either the global list (groups or items)
        /// or the local list of every linked group. The same instance is stored under every
        /// language.
        /// </summary>
        private void AddToCache()
        {
            CatalogsCache.IsLoading = true;
            Thread.CurrentThread.IsBackground = true;
            // Does nothing unless the cache is actual; the lookups reload from the database in
            // that case.
            if (CatalogsCache.IsActual)
            {
                foreach (ContentLanguage language in BaseInfo.ContentLanguages.Values)
                {
                    SDV(CatalogsCache.Catalogs[language.ID][CatalogId].Properties,this);
                    if (!CatalogsCache.Catalogs[language.ID][CatalogId].AliasProperties.ContainsKey(this.Alias))
                        CatalogsCache.Catalogs[language.ID][CatalogId].AliasProperties.Add(this.Alias, this);
                    else
                        CatalogsCache.Catalogs[language.ID][CatalogId].AliasProperties[this.Alias] = this;
                    SDV(CatalogsCache.Catalogs[language.ID][CatalogId].PropertiesGroups[PropertiesGroupId].Properties,this);
                    if (IsGlobal)
                    {
                        if (IsGroup)
                            SDV(CatalogsCache.Catalogs[language.ID][CatalogId].GlobalPropertiesForGroups,this);
                        else
                            SDV(CatalogsCache.Catalogs[language.ID][CatalogId].GlobalPropertiesForItems,this);
                    }
                    else
                        foreach (long groupId in CatalogsCache.Catalogs[language.ID][CatalogId].PropertiesGroups[PropertiesGroupId].Groups.Keys)
                        {
                            SDV(CatalogsCache.Catalogs[language.ID][CatalogId].LocalProperties[groupId],this);
                        }
                }
            }
            Thread.CurrentThread.IsBackground = false;
            CatalogsCache.IsLoading = false;
        }

        /// <summary>
        /// Adds the property under its ID, or replaces the entry already stored there, so a
        /// repeated insert or update never throws for a duplicate key.
        /// </summary>
        private void SDV(IDictionary<long, Property> dict,Property pty)
        {
            if (!dict.ContainsKey(pty.ID))
            {
                dict.Add(pty.ID, pty);
            }
            else
            {
                dict[pty.ID] = pty;
            }
        }

        /// <summary>
        /// Builds a base Property from the fields through the full constructor. Author objects and
        /// owner objects are left null, while the value and group references are shared with the
        /// original.
        /// </summary>
        override public object Clone()
        {
            return new Property(_ID, _title.Clone().ToString(), _description.Clone().ToString(),
                _metaTitle.Clone().ToString(), _metaDescription.Clone().ToString(), 
                _metaKeywords.Clone().ToString(), _creationDate, _currentLanguage, null,
                _lastChangeAuthorId, _lastModification, null, _ownerId, _sortIndex, _metaStatus,
                _catalogId, _propertiesGroupId, _ptype, _value, 
                _group, _isGlobal, _isLingual, _isMain, _isGroup, 
                _holderId,_additionalInfo,_defaultValue,_alias,
                _isRequired,_isUnique,_isSystem);
        }

        /// <summary>
        /// Runs the check in its own transaction. A logged failure returns false, so a database
        /// error reads as "not unique".
        /// </summary>
        public bool IsValueUnique(object value)
        {
            bool isComplete = true;
            using (IDbConnection connection = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    connection.Open();
                    tran = connection.BeginTransaction();
                    isComplete = IsValueUnique(value, tran);
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    if (tran != null) tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw ex;
                    else
                        new Logs(1, "Cannot update Property, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                    isComplete = false;
                }
                finally
                {
                    connection.Close();
                }
            }
            return isComplete;
        }

        /// <summary>
        /// Counts rows that already hold the value and reports unique only for a count of zero. The
        /// holder's own row is counted too, so the value it already stores reads as taken.
        /// </summary>
        public bool IsValueUnique(object value, IDbTransaction tran)
        {
            string Table = "";
            string CommandText = "";
            if (IsGlobal)
            {
                if (IsGroup)
                    Table = "Groups";
                else
                    Table = "Items";
                // Global properties are checked in the holder table's column for the current
                // language (lingual) or the default language. For example, catalog 5, default
                // language 1, id 42 gives Items_5.Property_1_42.
                CommandText = String.Format("select count(*) from {0}_{1} where Property_{2}_{3} = {4}",
                    Table, CatalogId, (IsLingual) ? CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID, ID, "@Value");

            }
            else
            {
                // Local properties are checked in ItemData_ rows of this property in the chosen
                // language, compared on the column named by _systemColumnType.
                CommandText = String.Format(@"select count(*) from ItemData_{0} where LanguageId = {1}
                        and PropertyId = {2} and {3} = {4}",
                        CatalogId, (IsLingual) ?  CurrentLanguage.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID, ID, _systemColumnType, "@Value");
            }
            IDbCommand command = null;
            if (tran != null)
                command = ORM.DataProvider.GetNewDbCommand(CommandText, tran);
            else
                command = ORM.DataProvider.GetNewDbCommand(CommandText);
            command.Parameters.Add(new SqlParameter("@Value", value));
            return Convert.ToInt64(command.ExecuteScalar()) <= 0;
        }
        #region Static methods
        /// <summary>
        /// Возвращают для ptype (тип текущего свойства) value - то есть сырое значение. Например для PropertyType.Float вернет значение ObjectValue ("3"), а для PropertyType.Currency вернет только ID.
        /// </summary>
        public static string GetStringValue<ptype>(object value) where ptype : Property
        {
            // Builds an empty instance of ptype via ToProperty, sets the raw value and reads it
            // back as a string. The subclass's own conversions therefore decide the result.
            Property prop = new Property();
            Property prProp = prop.ToProperty(typeof(ptype));
            prProp.ObjectValue = value;
            return prProp.StringValue;
        }

        /// <summary>
        /// Преобразут сырое значение в объект для данного типа.
        /// Для PropertyType.Currency "12" - превращаем в Money - "12" и конвертим по курсу. 
        /// </summary>
        /// <typeparam name="ptype"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object GetObjectValue<ptype>(string value) where ptype : Property
        {
            // Does the reverse of GetStringValue: sets StringValue on a fresh ptype instance and
            // returns the resulting ObjectValue.
            Property prop = new Property();
            Property prProp = prop.ToProperty(typeof(ptype));
            prProp.StringValue = value;
            return prProp.ObjectValue;
        }

        /// <summary>
        /// Возвращает глобальные свойства для каталога
        /// </summary>
        /// <param name="catalogId">ID каталога</param>
        /// <param name="currentLanguage">Текущий язык</param>
        /// <returns>Массив ключ значение</returns>

        public static Dictionary<long, Property> GetGlobalProperties(long catalogId, ContentLanguage currentLanguage)
        {
            // Defaults to item properties (IsGroup false) and no transaction.
            return GetGlobalProperties(catalogId, currentLanguage, false);
        }

        public static Dictionary<long, Property> GetGlobalProperties(long catalogId, ContentLanguage currentLanguage, bool IsGroup)
        {
            return GetGlobalProperties(catalogId, currentLanguage, IsGroup, null);
        }

        public static Dictionary<long, Property> GetGlobalProperties(long catalogId, ContentLanguage currentLanguage, bool IsGroup, IDbTransaction tran)
        {
            // An actual cache is answered with a copy of the cached dictionary, so callers can add
            // or remove entries without changing the cache.
            if (CatalogsCache.IsActual)
            {
                if (IsGroup)
                    return Utils.CloneDictionary(CatalogsCache.Catalogs[currentLanguage.ID][catalogId].GlobalPropertiesForGroups);
                else
                    return Utils.CloneDictionary(CatalogsCache.Catalogs[currentLanguage.ID][catalogId].GlobalPropertiesForItems);
            }
            else
            {
                // The filter binds CurrentLanguage.ID, so the per-language mapped columns such as
                // DefaultValue_{CurrentLanguage.ID} resolve to the requested language.
                NameValuePair[] filter = new NameValuePair[] { new NameValuePair("CurrentLanguage.ID", currentLanguage.ID) };
                IDbCommand command =
                    ORM.DataQueries.Build.BuildCommand("select {Names:*} from Properties_" + catalogId + " where IsGroup = " + (IsGroup ? "1" : "0") + " and IsGlobal = 1 Order by SortIndex ", typeof(Property), filter);
                Dictionary<long, Property> resultSet = null;
                // With a transaction, the reader runs on the transaction's connection and only the
                // reader is closed. Without one, the command's own connection is opened and
                // disposed here.
                if (tran != null)
                {
                    command.Transaction = tran;
                    command.Connection = tran.Connection;
                    IDataReader reader = ORM.Core.ExecuteDataReader(command);
                    resultSet = ORM.Core.GetNewDictionary<long, Property>(ORM.Core.CreateObjectsByDataReader(reader, "ID", typeof(Property), new CustomObjectInitializer((mappedData, unassigmentData) =>
                    {
                        // Each row is instantiated as the subclass named by its Ptype value, so
                        // the dictionary holds typed properties.
                        return Property.GetPropertyObject(((PropertyType)mappedData["Ptype"]).ToString());
                    }), ORM.Core.ModifyDynamicalBindings(typeof(Property), ORM.Core.GetMappingByAttributes(typeof(Property)), filter)));
                    reader.Close();
                }
                else
                {
                    using (command.Connection)
                    {
                        command.Connection.Open();
                        IDataReader reader = ORM.Core.ExecuteDataReader(command);
                        resultSet = ORM.Core.GetNewDictionary<long, Property>(ORM.Core.CreateObjectsByDataReader(reader, "ID", typeof(Property), new CustomObjectInitializer((mappedData, unassigmentData) =>
                        {
                            return Property.GetPropertyObject(((PropertyType)mappedData["Ptype"]).ToString());
                        }), ORM.Core.ModifyDynamicalBindings(typeof(Property), ORM.Core.GetMappingByAttributes(typeof(Property)), filter)));
                        reader.Close();
                        command.Connection.Close();
                    }
                }

                // Loaded objects are marked unchanged, so a later Update without a new value keeps
                // the stored default. Each object gets its own clone of the language.
                foreach (Property prop in resultSet.Values)
                    prop.IsChanged = false;
                foreach (Property prop in resultSet.Values)
                    prop.CurrentLanguage = (ContentLanguage)currentLanguage.Clone();
                return resultSet;
            }
        }

        /// <summary>
        /// Возвращает расширенные свойства для  группы
        /// </summary>
        /// <param name="groupId">ID группы</param>
        /// <param name="catalogId">ID каталога</param>
        /// <param name="currentLanguage">Текущий язык</param>
        /// <returns>Массив ключ значение</returns>

        public static Dictionary<long, Property> GetLocalProperties(long groupId, long catalogId, ContentLanguage currentLanguage)
        {
            return GetLocalProperties(groupId, catalogId, currentLanguage, null);
        }

        /// <summary>
        /// CatalogsCache.Transaction is set to the caller's transaction before IsActual is read. It
        /// is reset to null only on the database path.
        /// </summary>
        public static Dictionary<long, Property> GetLocalProperties(long groupId, long catalogId, ContentLanguage currentLanguage, IDbTransaction tran)
        {
            CatalogsCache.Transaction = tran;
            if (CatalogsCache.IsActual)
            {
                return Utils.CloneDictionary(CatalogsCache.Catalogs[currentLanguage.ID][catalogId].LocalProperties[groupId]);
            }
            else
            {
                CatalogsCache.Transaction = null;
                NameValuePair[] filter = new NameValuePair[] { new NameValuePair("CurrentLanguage.ID", currentLanguage.ID) };
                StringBuilder cs = new StringBuilder();
                // Selects the properties whose property group is linked to the given group, in
                // descending SortIndex order, unlike the ascending order of the other loaders.
                cs.AppendFormat("select {1} from Properties_{0} pr ", catalogId, "{Names:pr.*}");
                cs.AppendFormat("JOIN PropertyGroupsToGroups_{0} pgg ON pr.PropertiesGroupId = pgg.PropGroupId and pgg.GroupId = {1}", catalogId, groupId);
                cs.AppendFormat("ORDER BY pr.SortIndex DESC");
                IDbCommand command = ORM.DataQueries.Build.BuildCommand(cs.ToString(), typeof(Property), filter);
                Dictionary<long, Property> resultSet;
                if (tran != null)
                {
                    command.Transaction = tran;
                    command.Connection = tran.Connection;
                    IDataReader reader = ORM.Core.ExecuteDataReader(command);
                    resultSet = ORM.Core.GetNewDictionary<long, Property>(ORM.Core.CreateObjectsByDataReader(reader, "ID", typeof(Property), new CustomObjectInitializer((mappedData, unassigmentData) =>
                    {
                        return Property.GetPropertyObject(((PropertyType)mappedData["Ptype"]).ToString());
                    }), ORM.Core.ModifyDynamicalBindings(typeof(Property), ORM.Core.GetMappingByAttributes(typeof(Property)), filter)));
                    reader.Close();
                }
                else
                {
                    using (command.Connection)
                    {
                        command.Connection.Open();
                        IDataReader reader = ORM.Core.ExecuteDataReader(command);
                        resultSet = ORM.Core.GetNewDictionary<long, Property>(ORM.Core.CreateObjectsByDataReader(reader, "ID", typeof(Property), new CustomObjectInitializer((mappedData, unassigmentData) =>
                        {
                            return Property.GetPropertyObject(((PropertyType)mappedData["Ptype"]).ToString());
                        }), ORM.Core.ModifyDynamicalBindings(typeof(Property), ORM.Core.GetMappingByAttributes(typeof(Property)), filter)));

                        reader.Close();
                        command.Connection.Close();
                    }
                }

                foreach (Property prop in resultSet.Values)
                    prop.IsChanged = false;
                foreach (Property prop in resultSet.Values)
                    prop.CurrentLanguage = (ContentLanguage)currentLanguage.Clone();
                return resultSet;
            }
        }


        /// <summary>
        /// Возвращает все свойства для каталога
        /// </summary>
        /// <param name="catalogId">ID каталога</param>
        /// <param name="currentLanguage">Текущий язык</param>
        /// <returns>Массив ключ значение</returns>

        public static Dictionary<long, Property> GetAllProperties(long catalogId, ContentLanguage currentLanguage)
        {
            return GetAllProperties(catalogId, currentLanguage, null);
        }

        /// <summary>
        /// Loads every definition in the catalog, global and local, in ascending SortIndex order.
        /// </summary>
        public static Dictionary<long, Property> GetAllProperties(long catalogId, ContentLanguage currentLanguage,IDbTransaction tran)
        {
            if (CatalogsCache.IsActual)
            {
                return Utils.CloneDictionary(CatalogsCache.Catalogs[currentLanguage.ID][catalogId].Properties);
            }
            else
            {
                NameValuePair[] filter = new NameValuePair[] { new NameValuePair("CurrentLanguage.ID", currentLanguage.ID) };
                IDbCommand command =
                    ORM.DataQueries.Build.BuildCommand("select {Names:*} from Properties_" + catalogId + " Order by SortIndex ", typeof(Property), filter);
                Dictionary<long, Property> resultSet = null;
                if (tran != null)
                {
                    command.Transaction = tran;
                    command.Connection = tran.Connection;
                    IDataReader reader = ORM.Core.ExecuteDataReader(command);
                    resultSet = ORM.Core.GetNewDictionary<long, Property>(ORM.Core.CreateObjectsByDataReader(reader, "ID", typeof(Property), new CustomObjectInitializer((mappedData, unassigmentData) =>
                    {
                        return Property.GetPropertyObject(((PropertyType)mappedData["Ptype"]).ToString());
                    }), ORM.Core.ModifyDynamicalBindings(typeof(Property), ORM.Core.GetMappingByAttributes(typeof(Property)), filter)));
                    reader.Close();
                }
                else
                {
                    using (command.Connection)
                    {
                        command.Connection.Open();
                        IDataReader reader = ORM.Core.ExecuteDataReader(command);
                        resultSet = ORM.Core.GetNewDictionary<long, Property>(ORM.Core.CreateObjectsByDataReader(reader, "ID", typeof(Property), new CustomObjectInitializer((mappedData, unassigmentData) =>
                        {
                            return Property.GetPropertyObject(((PropertyType)mappedData["Ptype"]).ToString());
                        }), ORM.Core.ModifyDynamicalBindings(typeof(Property), ORM.Core.GetMappingByAttributes(typeof(Property)), filter)));
                        reader.Close();
                        command.Connection.Close();
                    }
                }

                foreach (Property prop in resultSet.Values)
                    prop.IsChanged = false;
                foreach (Property prop in resultSet.Values)
                    prop.CurrentLanguage = (ContentLanguage)currentLanguage.Clone();
                return resultSet;
            }
        }

        /// <summary>
        /// Возвращает тип свойства
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static Type PropertyNameToType(string propertyName)
        {
            // Null or empty names throw. Found types are cached, while misses return null and are
            // not cached, so each miss scans the assembly again.
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");
            if (propertyName.Length == 0)
                throw new ArgumentException("propertyName");
            if (_propertiesTypesCache.ContainsKey(propertyName))
                return _propertiesTypesCache[propertyName];
            // Matches on the simple class name among public classes of this assembly, ignoring
            // namespace. The first match wins.
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
                if (type.IsPublic && type.IsClass && type.Name == propertyName)
                {
                    _propertiesTypesCache.Add(propertyName, type);
                    return type;
                }
            return null;
        }

        /// <summary>
        /// Получить объект Property по его имени
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public static Property GetPropertyObject(string propertyName)
        {
            // Creates the type through its parameterless constructor, so only catalog and type
            // defaults are set. An unknown name returns null.
            Type propertyType = PropertyNameToType(propertyName);
            if (propertyType == null)
                return null;
            return (Property)Activator.CreateInstance(propertyType);
        }

        public static Property GetPropertyObject(ContentLanguage currentLanguage, long catalogId, long id)
        {
            Property retVal = null;
            if (CatalogsCache.IsActual)
            {
                // The cache path returns a clone, so callers can change it without affecting the
                // cached object. The column type is then copied across from the cached instance.
                retVal = (Property)CatalogsCache.Catalogs[currentLanguage.ID][catalogId].Properties[id].Clone();
                retVal._systemColumnType = CatalogsCache.Catalogs[currentLanguage.ID][catalogId].Properties[id]._systemColumnType;
            }
            else
            {
                // The database path first loads a base Property, then rebuilds it as the subclass
                // named by its Ptype.
                retVal = new Property(currentLanguage, catalogId, id);
                retVal.Select();
                retVal = GetPropertyObject(PropertyNameToType(retVal.Ptype.ToString()), retVal);
            }
            return retVal;
        }

        public static Property GetPropertyObject(ContentLanguage currentLanguage,long catalogId,string alias)
        {
            Property retVal = null;
            if (CatalogsCache.IsActual)
            {
                // The cache path returns null when the alias is unknown.
                if (CatalogsCache.Catalogs[currentLanguage.ID][catalogId].AliasProperties.ContainsKey(alias))
                    retVal = (Property)CatalogsCache.Catalogs[currentLanguage.ID][catalogId].AliasProperties[alias].Clone();
            }
            else
            {
                retVal = new Property(currentLanguage, catalogId, alias);
                retVal.Select();
                retVal = GetPropertyObject(PropertyNameToType(retVal.Ptype.ToString()), retVal);
            }
            return retVal;
        }

        public static T GetPropertyObject<T>(ContentLanguage currentLanguage, long catalogId, long id) where T : Property,new()
        {
            T retVal = null;
            if (CatalogsCache.IsActual)
            {
                retVal = (T)CatalogsCache.Catalogs[currentLanguage.ID][catalogId].Properties[id].Clone();
            }
            else
            {
                // The database path loads straight into T through Select, without rebuilding from
                // Ptype.
                retVal =new T();
                retVal.CurrentLanguage = currentLanguage ;
                retVal.CatalogId = catalogId;
                retVal.ID = id;
                retVal.Select();
            }
            return retVal;
        }

        public static Property GetPropertyObject(Property property)
        {
            Property retVal = null;
            if (CatalogsCache.IsActual)
            {
                // An ID of -1 means the caller knows only the alias, so the lookup falls back to
                // the alias.
                if(property.ID != -1)
                    retVal = GetPropertyObject(property.CurrentLanguage, property.CatalogId, property.ID);
                else
                    retVal = GetPropertyObject(property.CurrentLanguage, property.CatalogId, property.Alias);
            }
            else
            {
                // Without an actual cache, the given object is converted to its Ptype subclass
                // without reloading anything.
                retVal = GetPropertyObject(PropertyNameToType(property.Ptype.ToString()), property);
            }
            // Carries the caller's value, but only when it is not null, along with the raw Buffer
            // onto the resolved definition.
            if (property.ObjectValue != null)
                retVal.ObjectValue = property.ObjectValue;
            retVal.Buffer = property.Buffer;
            return retVal;
        }

        /// <summary>
        /// Получить объект Property по указанному типу
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Property GetPropertyObject(Type type)
        {
            return (Property)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Прообразует свойство в свойство конечного типа
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static Property GetPropertyObject(Type type, Property prop)
        {
            // Arguments must follow the order of the protected full constructor. The group is
            // passed as null, so it is reloaded lazily from PropertiesGroupId.
            return (Property)Activator.CreateInstance(type,
                prop.ID,
                    prop.Title,
                    prop.Description,
                    prop.MetaTitle,
                    prop.MetaDescription,
                    prop.MetaKeywords,
                    prop.CreationDate,
                    prop.CurrentLanguage,
                    null,
                    prop.LastChangeAuthorId,
                    prop.LastModification,
                    null,
                    prop.OwnerId,
                    prop.SortIndex,
                    prop.MetaStatus,
                    prop.CatalogId,
                    prop.PropertiesGroupId,
                    prop.Ptype,
                    prop.ObjectValue,
                    null,
                    prop.IsGlobal,
                    prop.IsLingual,
                    prop.IsMain,
                    prop.IsGroup,
                    prop.HolderId,
                    prop.AdditionalInfo,
                    prop._systemDefaultValue,
                    prop._alias,
                    prop._isRequired,
                    prop._isUnique,
                    prop._isSystem);
        }

        #endregion

        #region Helpers methods
        #region complex property methods
        /// <summary>
        /// Метод выполняется перед массовым обновлением полей в Property
        /// Для комплексного типа свойства выполняет настройку свойств конкретного типа данных
        /// в соответствии со значением этого свойства в Filter Managere
        /// </summary>
        /// <param name="tran">Транзакция</param>
        /// <param name="language">Текущий язык</param>
        /// <param name="catalogId">Текущий каталог</param>
        /// <param name="fm">Filter manager с которым будет производиться обновление</param> 
        internal virtual void BeforeMassUpdate(ContentLanguage language, long catalogId, FilterManager fm, IDbTransaction tran)
        {
        }
        /// <summary>
        /// Метод который вызывается перед любым обновлением свойства.
        /// В комплексных свойствах в нем должны происходить операции, по изменению физического состояния свойства.
        /// </summary>
        /// <param name="tran">Выоплняемая транзация</param>
        internal virtual void BeforeUpdate(IDbTransaction tran)
        {
        }
        /// <summary>
        /// Метод вызывается перед удалением свойства
        /// Комплексные свойства должны реализовывать  удаление вторичных данных 
        /// Например если бы был класс MyComplexClass он мог бы хранить в себе Image float и т.д.
        /// то в Delete бы вызывались DeleteImage и другие. 
        /// </summary>
        /// <param name="tran">Выполняемая транзация</param>
        internal virtual void BeforeDelete(IDbTransaction tran)
        {
        }
        #endregion

        /// <summary>
        /// только для примитивных типов (String, int,float,bool)
        /// преобразет object в строку которую можно использовать в SQL выражении
        /// </summary>
        /// <param name="ObjectValue">(String, int,float,bool)</param>
        /// <returns></returns>
        public string Object2SqlString(object ObjectValue)
        {
            string DefaultValueStr="";
            // A SqlParameter is built only to infer the SqlDbType of the CLR value, and that type
            // decides the formatting.
            SqlParameter par = new SqlParameter("", ObjectValue);
            if (par.SqlDbType == SqlDbType.DateTime)
            {
                // A datetime becomes a float literal: days since 1900-01-01 plus the fraction of
                // the day. For example, 1900-01-02 12:00 gives DayTicks 1 plus 0.5, so 1.5.
                SqlDateTime SqlDate = (SqlDateTime)par.SqlValue;
                double ddVal = SqlDate.DayTicks + SqlDate.Value.TimeOfDay.TotalDays;
                DefaultValueStr = ddVal.ToString();
            }
            else
            {
                DefaultValueStr = par.SqlValue.ToString();
            }
            // Text, guid, xml and bit types are quoted with apostrophes doubled. For example,
            // O'Neil becomes 'O''Neil' and true becomes 'True'.
            if (par.SqlDbType == SqlDbType.Char ||
                par.SqlDbType == SqlDbType.NChar ||
                par.SqlDbType == SqlDbType.NVarChar ||
                par.SqlDbType == SqlDbType.UniqueIdentifier ||
                par.SqlDbType == SqlDbType.VarChar ||
                par.SqlDbType == SqlDbType.Xml ||
                par.SqlDbType == SqlDbType.SmallDateTime ||
                par.SqlDbType == SqlDbType.Bit)
                DefaultValueStr = "'" + DefaultValueStr.Replace("'", "''") + "'";
            // A comma written by culture-specific number formatting is changed to a dot, so 3,5
            // becomes 3.5.
            if (par.SqlDbType == SqlDbType.Float ||
                par.SqlDbType == SqlDbType.Decimal ||
                par.SqlDbType == SqlDbType.Money ||
                par.SqlDbType == SqlDbType.Real ||
                par.SqlDbType == SqlDbType.DateTime ||
                par.SqlDbType == SqlDbType.SmallMoney)
                DefaultValueStr = DefaultValueStr.Replace(',', '.');
            return DefaultValueStr;
        }

        public Property ToProperty(Type conversionType)
        {
            // Rebuilds this object as conversionType with the full constructor. The base backing
            // field of the column type is then assigned through the target's property.
            Property prop = GetPropertyObject(conversionType, this);
            prop._systemColumnType = __systemColumnType;
            return prop;
        }

        #endregion

        virtual internal string GetComplexValue()
        {
            // Serializes every public property marked ComplexValue with XmlSerializer. The output
            // is stored as the escaped text of an element named after the property, under a root
            // element.
            Type type = this.GetType();
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            XmlWriter w = XmlWriter.Create(sb, settings);
            w.WriteStartDocument();
            w.WriteStartElement("root");
            foreach (PropertyInfo pi in type.GetProperties())
            {
                if (pi.GetCustomAttributes(typeof(ComplexValue), true).Length != 0)
                {
                    Object value = pi.GetValue(this, null);
                    XmlSerializer ser = new XmlSerializer(pi.PropertyType);
                    StringWriter strWriter = new StringWriter();
                    ser.Serialize(strWriter, value);
                    w.WriteElementString(pi.Name, strWriter.ToString());
                }
            }
            w.WriteEndElement();
            w.WriteEndDocument();
            w.Close();
            return sb.ToString();
        }

        /// <summary>
        /// Reverses GetComplexValue. Each child of the first root element must be named after a
        /// public property, whose type is used to deserialize the element's text.
        /// </summary>
        virtual internal void SetComplexValue(string value)
        {
            Type type = this.GetType();
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(value);
            if (xml.DocumentElement != null)
            {
                foreach (XmlNode node in xml.GetElementsByTagName("root")[0].ChildNodes)
                {
                    PropertyInfo pi = type.GetProperty(node.Name);
                    XmlSerializer ser = new XmlSerializer(pi.PropertyType);
                    StringReader strRead = new StringReader(node.InnerText);
                    Object objVal = ser.Deserialize(strRead);
                    pi.SetValue(this,objVal,null);
                }
            }
        }

        /// <summary>
        /// The check is on the runtime type and includes ComplexValue attributes inherited from
        /// base classes.
        /// </summary>
        internal bool isComplexVlaued()
        {
            return (this.GetType().GetCustomAttributes(typeof(ComplexValue), true).Length != 0);
        }

        public override string ToString()
        {
            // Same text as StringValue, so the subclass conversions apply here as well.
            return StringValue;
        }
    }
}
