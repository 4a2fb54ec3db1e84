/*
 * Creates and removes the core database schema and caches system settings read from it. InitDB
 * builds the base tables in one transaction. When asked, it then seeds a system user, a role, two
 * catalogs, property groups, properties and settings, and stores each created id in the DbInfo
 * table under the SystemSettings group. The ConfigSettings getters later read those ids back on
 * first use and keep them in static fields. ClearDB drops the foreign keys, tables, functions and
 * procedures whose names match a fixed list of patterns. ContentLanguages and Exclusions are
 * process-wide caches that last until they are reset or replaced.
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
    /// Системная информация
    /// </summary>
    public static class BaseInfo
    {
        /// <summary>
        /// Process-wide cache of all content languages, keyed by id. Null means not loaded yet, so
        /// the next ContentLanguages read goes to the database.
        /// </summary>
        private static Dictionary<long, ContentLanguage> _contentLanguages;

        /// <summary>
        /// Добавлена для очистки кэша языков, для случая когда возникает необходимость получить из базы языки,
        /// которые были созданы после запуска сайта
        /// </summary>
        public static void EmptyCashe()
        {
            // Setting the cache to null makes the next ContentLanguages read call
            // ContentLanguage.GetAllFromDB again, so languages added since the cache was filled
            // become visible.
            _contentLanguages = null;
        }

        /// <summary>
        /// Языки создается при первом обращении к нему
        /// и далее уже берется из кэша, чтобы не дергать
        /// базу
        /// </summary>
        public static Dictionary<long, ContentLanguage> ContentLanguages
        {
            get
            {
                // The database is queried only while the cache is null. After a successful load,
                // each read returns the same dictionary instance until EmptyCashe or the setter
                // replaces it.
                if (_contentLanguages == null)
                {
                    _contentLanguages = ContentLanguage.GetAllFromDB();

                    // A null result is not cached: the field stays null and the exception is
                    // thrown, so each later read retries the database.
                    if (_contentLanguages == null)
                    {
                        throw new FatalDbAccessException(" Details: cant get list of ContentLanguages from database table - Languages.");
                    }
                }

                return _contentLanguages;
            }
            set
            {
                // Lets callers install a dictionary directly. Assigning null has the same effect
                // as EmptyCashe.
                _contentLanguages = value;
            }
        }

        /// <summary>
        /// Older entry point that stores the connection string and the user and role catalog ids in
        /// ConfigSettings without touching the database.
        /// </summary>
        [Obsolete]
        public static void InitInfo(string connectionString, long userCatalogId, long roleCatalogId)
        {
            // A null or empty connection string is rejected before any setting changes, so a
            // failed call leaves the previous configuration in place.
            if (connectionString == null || connectionString.Length == 0)
            {
                throw new ArgumentException("connectionString");
            }
                

            // The ConnectionString setter also registers the string with ORM as the default
            // connection, so the next call passes the same value again.
            ConfigSettings.ConnectionString = connectionString;
            ORM.SetDefaultConnection(ConfigSettings.ConnectionString);
            // Assigning real ids replaces the -1 sentinel, so the UserCatalog and RoleCatalog
            // getters return them without reading DbInfo.
            ConfigSettings.UserCatalog = userCatalogId;
            ConfigSettings.RoleCatalog = roleCatalogId;
        }

        /// <summary>
        /// Builds the core schema (DbInfo, Languages, Catalogs, Logs, UsersToRoles, Dictionaries,
        /// DictionariesValues) in one transaction. When CreateSystemCatalogs is true and that
        /// transaction committed, it then seeds the system data outside it. Returns true only if the schema transaction
        /// committed.
        /// </summary>
        public static bool InitDB(bool CreateSystemCatalogs)
        {
            // result becomes true only after the schema transaction commits. The seeding block
            // after the using statement runs only when it is true.
            bool result = false;
            // Clears the cached default language. Once DefaultLanguageID has been written to
            // DbInfo during seeding, the DefaultLanguage getter therefore reloads it from the new
            // database instead of returning a language cached from an earlier one.
            ConfigSettings.DefaultLanguage = null;
            // если базу чистим это значит что русский язык установлен,
            // при распаковке базы языков может и не быть
            ContentLanguage defLang = new ContentLanguage(1, "Русский", "rus");
            // The language is its own current language. This is what lets the alias step below
            // read language.CurrentLanguage.ShortName for transliteration.
            defLang.CurrentLanguage = defLang;
            ContentLanguage[] langs = new ContentLanguage[1] { defLang };

            // Without system catalogs the array is empty. The Languages, Catalogs, Dictionaries
            // and DictionariesValues tables then get none of the per-language columns, and no
            // language row is inserted.
            if (!CreateSystemCatalogs)
            {
                langs = new ContentLanguage[0];
            }

            // A new connection is used for the schema step. The seeding step after this block
            // writes through each object's own insert calls and DbInfo.AddValue, none of which
            // receive this transaction.
            using (IDbConnection con = ORM.DataProvider.GetNewDbConnection())
            {
                // Declared outside the try so that the catch block can tell whether a transaction
                // was ever started.
                IDbTransaction tran = null;
                try
                {
                    con.Open();
                    tran = con.BeginTransaction();

                    // The manager is bound to the same transaction, so the indexes it creates are
                    // committed or rolled back together with the tables.
                    Sql2kDBManager manager = new Sql2kDBManager(tran);

                    #region create DbInfo table

                    // DbInfo is a key-value store addressed by the pair (_Group, _Key), and the
                    // primary key allows one value per key within a group. The SystemSettings
                    // entries written during seeding and the groups read by GetExclusions both
                    // live in this table.
                    StringBuilder sqlDbinfo = new StringBuilder();

                    sqlDbinfo.Append(" CREATE TABLE [DbInfo]( ");
                    sqlDbinfo.Append(" [_Group] [varchar](400) NOT NULL, ");
                    sqlDbinfo.Append(" [_Key] [varchar](400) NOT NULL, ");
                    sqlDbinfo.Append(" [_Value] [nvarchar](4000) NULL, ");
                    sqlDbinfo.Append("  CONSTRAINT [PK_DbInfo] PRIMARY KEY CLUSTERED  ");
                    sqlDbinfo.Append(" ( ");
                    sqlDbinfo.Append("   [_Group] ASC, ");
                    sqlDbinfo.Append("   [_Key] ASC ");
                    sqlDbinfo.Append(" )");
                    sqlDbinfo.Append(" ) ON [PRIMARY] ");

                    // Each statement goes through ORM.DataQueries.Command with tran. Otherwise it
                    // would run outside the transaction and survive a rollback.
                    ORM.DataQueries.Command(sqlDbinfo.ToString(), tran);

                    #endregion

                    #region create languages

                    // The common columns come first, followed by five text columns per language,
                    // each suffixed with the language id. Example: for a single language with ID 1
                    // the statement adds Description_1, Title_1, MetaDescription_1, MetaKeywords_1
                    // and MetaTitle_1.
                    StringBuilder sqlLang = new StringBuilder();

                    sqlLang.Append(" CREATE TABLE [Languages] (");
                    sqlLang.Append("        [Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
                    sqlLang.Append("        [CreationDate] [datetime] NULL DEFAULT (getdate()),");
                    sqlLang.Append("        [LastChangeAuthorId] [bigint] NULL ,");
                    sqlLang.Append("        [IsSystem] [bit] NOT NULL ,");
                    sqlLang.Append("        [ReadOnly] [bit] NOT NULL ,");
                    sqlLang.Append("        [LastModification] [datetime] NULL ,");
                    sqlLang.Append("        [OwnerId] [bigint] NULL ,");
                    sqlLang.Append("        [SortIndex] [bigint] NULL ,");
                    sqlLang.Append("        [Alias] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '', ");
                    
                    // Column names use lang.ID as it stands at this point, before the loop further
                    // down numbers the languages from 1.
                    foreach (ContentLanguage lang in langs)
                    {
                        sqlLang.AppendFormat("[Description_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                        sqlLang.AppendFormat("[Title_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                        sqlLang.AppendFormat("[MetaDescription_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                        sqlLang.AppendFormat("[MetaKeywords_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                        sqlLang.AppendFormat("[MetaTitle_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                    }
                    sqlLang.Append("    [ShortName] [varchar] (10) COLLATE Cyrillic_General_CI_AS NOT NULL ,");
                    sqlLang.Append("    CONSTRAINT [PK_Languages] PRIMARY KEY  CLUSTERED ");
                    sqlLang.Append("    (");
                    sqlLang.Append("        [Id]");
                    sqlLang.Append("    )  ON [PRIMARY] ");
                    sqlLang.Append(") ON [PRIMARY] ");
                    
                    ORM.DataQueries.Command(sqlLang.ToString(), tran);

                    // Adds indexes on Alias and SortIndex through the transaction-bound manager.
                    // The boolean in each pair is passed to CreateIndex unchanged.
                    manager.CreateIndex("Languages", new KeyValuePair<string, bool>("Alias", true));
                    manager.CreateIndex("Languages", new KeyValuePair<string, bool>("SortIndex", true));

                    // Languages are numbered from 1 in array order, matching the IDENTITY(1,1)
                    // seed of the new table. The single default language gets ID 1, which seeding
                    // later stores as DefaultLanguageID.
                    int langId = 1;

                    foreach (ContentLanguage language in langs)
                    {
                        language.ID = langId;
                        langId++;
                        // The alias is built from the transliterated title and checked against the
                        // Languages table within tran, so rows inserted earlier in this
                        // transaction are visible to that check.
                        language.Alias = language.CreateAlias("Languages",
                                                              TranslitizationManager.TransliterizeIt(language.Title,
                                                                                                     language.
                                                                                                         CurrentLanguage.
                                                                                                         ShortName), tran);
                        ORM.DataQueries.Tabled.Insert(language, "Languages", tran);
                    }
                    #endregion

                    #region create catalogs

                    // Catalogs follows the same layout as Languages, adds a Type column and has no
                    // ShortName column.
                    StringBuilder sqlCat = new StringBuilder();
                    sqlCat.Append(" CREATE TABLE [Catalogs] (");
                    sqlCat.Append("        [Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
                    sqlCat.Append("        [CreationDate] [datetime] NULL DEFAULT (getdate()),");
                    sqlCat.Append("        [LastChangeAuthorId] [bigint] NULL ,");
                    sqlCat.Append("        [IsSystem] [bit] NOT NULL ,");
                    sqlCat.Append("        [ReadOnly] [bit] NOT NULL ,");
                    sqlCat.Append("        [LastModification] [datetime] NULL ,");
                    sqlCat.Append("        [OwnerId] [bigint] NULL ,");
                    sqlCat.Append("        [SortIndex] [bigint] NULL ,");
                    sqlCat.Append("        [Type] [int] NULL ,");
                    sqlCat.Append("        [Alias] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '', ");
                    foreach (ContentLanguage lang in langs)
                    {
                        sqlCat.AppendFormat("[Description_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                        sqlCat.AppendFormat("[Title_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                        sqlCat.AppendFormat("[MetaDescription_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                        sqlCat.AppendFormat("[MetaKeywords_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                        sqlCat.AppendFormat("[MetaTitle_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NULL DEFAULT '' ,", lang.ID);
                    }
                    sqlCat.Append("        CONSTRAINT [PK_Catalogs] PRIMARY KEY  CLUSTERED ");
                    sqlCat.Append("        (");
                    sqlCat.Append("            [Id]");
                    sqlCat.Append("        )  ON [PRIMARY] ");
                    sqlCat.Append("    ) ON [PRIMARY] ");
                    
                    ORM.DataQueries.Command(sqlCat.ToString(), tran);

                    // Only the Alias index is created here. The SortIndex index on Catalogs is
                    // added at the end of the dictionaries region, still inside the same
                    // transaction.
                    manager.CreateIndex("Catalogs", new KeyValuePair<string, bool>("Alias", true));

                    // Logs holds error records with an optional user id. The catch block below
                    // writes to this table through the Logs class when logging is not set to
                    // rethrow.
                    StringBuilder sqlLogs = new StringBuilder();
                    sqlLogs.Append(" CREATE TABLE [Logs] (");
                    sqlLogs.Append("    [Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
                    sqlLogs.Append("    [UserId] [bigint] NULL ,");
                    sqlLogs.Append("    [Message] [varchar] (8000) COLLATE Cyrillic_General_CI_AS NULL ,");
                    sqlLogs.Append("    [StackTrace] [varchar] (8000) COLLATE Cyrillic_General_CI_AS NULL ,");
                    sqlLogs.Append("    [Date] [datetime] NULL DEFAULT (getdate())");
                    sqlLogs.Append("    CONSTRAINT [PK_Logs] PRIMARY KEY  CLUSTERED ");
                    sqlLogs.Append("    (");
                    sqlLogs.Append("        [Id]");
                    sqlLogs.Append("    )  ON [PRIMARY] ");
                    sqlLogs.Append(") ON [PRIMARY]");
                    
                    ORM.DataQueries.Command(sqlLogs.ToString(), tran);

                    // Links users to roles, with the pair (UserId, RoleId) as the clustered key.
                    // IGNORE_DUP_KEY = ON makes SQL Server discard an insert of a pair that is
                    // already present, with a warning, instead of failing the statement.
                    StringBuilder sqlUserRole = new StringBuilder();
                    sqlUserRole.Append(" CREATE TABLE [dbo].[UsersToRoles](");
		            sqlUserRole.Append("    [UserId] [bigint] NOT NULL,");
		            sqlUserRole.Append("    [RoleId] [bigint] NOT NULL,");
                    sqlUserRole.Append(" CONSTRAINT [PK_UsersToRoles] PRIMARY KEY CLUSTERED ");
                    sqlUserRole.Append(" (");
			        sqlUserRole.Append("    [UserId] ASC,");
			        sqlUserRole.Append("    [RoleId] ASC");
			        sqlUserRole.Append(" )WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = ON, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON, FILLFACTOR = 1) ON [PRIMARY]");
                    sqlUserRole.Append(" ) ON [PRIMARY] ");

                    ORM.DataQueries.Command(sqlUserRole.ToString(), tran);

                    // Separate indexes on each column serve lookups by user alone and by role
                    // alone. The composite key already serves lookups by both.
                    manager.CreateIndex("UsersToRoles", new KeyValuePair<string, bool>("UserId", true));
                    manager.CreateIndex("UsersToRoles", new KeyValuePair<string, bool>("RoleId", true));

                    #endregion

                    #region create Dictionaries and dictionaryValues

                    // Both tables are built into one string and sent as one command. Dictionaries
                    // is created first, so the foreign key of DictionariesValues can refer to it.
                    // Unlike Languages and Catalogs, every column here is NOT NULL, so inserts
                    // must supply author, owner, sort index and modification date.
                    StringBuilder sqlSqlDictionaries = new StringBuilder();

                    sqlSqlDictionaries.Append(" CREATE TABLE [Dictionaries] (");
                    sqlSqlDictionaries.Append("[Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
                    sqlSqlDictionaries.Append("[CreationDate] [datetime] NOT NULL DEFAULT (getdate()),");
                    sqlSqlDictionaries.Append("[LastChangeAuthorId] [bigint] NOT NULL ,");
                    sqlSqlDictionaries.Append("[IsSystem] [bit] NOT NULL ,");
                    sqlSqlDictionaries.Append("[ReadOnly] [bit] NOT NULL ,");
                    sqlSqlDictionaries.Append("[LastModification] [datetime] NOT NULL ,");
                    sqlSqlDictionaries.Append("[OwnerId] [bigint] NOT NULL ,");
                    sqlSqlDictionaries.Append("[SortIndex] [bigint] NOT NULL ,");
                    sqlSqlDictionaries.Append("[Alias] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '', ");
                    foreach (ContentLanguage lang in langs)
                    {
                        sqlSqlDictionaries.AppendFormat("[Description_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", lang.ID);
                        sqlSqlDictionaries.AppendFormat("[Title_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", lang.ID);
                        sqlSqlDictionaries.AppendFormat("[MetaDescription_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", lang.ID);
                        sqlSqlDictionaries.AppendFormat("[MetaKeywords_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", lang.ID);
                        sqlSqlDictionaries.AppendFormat("[MetaTitle_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", lang.ID);
                    }
                    sqlSqlDictionaries.Append("CONSTRAINT [PK_Items] PRIMARY KEY  CLUSTERED");
                    sqlSqlDictionaries.Append("(");
                    sqlSqlDictionaries.Append("[Id]");
                    sqlSqlDictionaries.Append(")  ON [PRIMARY] ");
                    sqlSqlDictionaries.Append(") ON [PRIMARY]");

                    sqlSqlDictionaries.Append(" CREATE TABLE [DictionariesValues] (");
                    sqlSqlDictionaries.Append("[Id] [bigint] IDENTITY (1, 1) NOT NULL ,");
                    sqlSqlDictionaries.Append("[DictionaryId] [bigint] NOT NULL ,");
                    // Each value row holds one display value and three data values per language.
                    // For language 1 these are DisplayValue_1, DataValue1_1, DataValue2_1 and
                    // DataValue3_1.
                    foreach (ContentLanguage lang in langs)
                    {
                        sqlSqlDictionaries.AppendFormat("[DisplayValue_{0}] [nvarchar] (255) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '' ,", lang.ID);
                        sqlSqlDictionaries.AppendFormat("[DataValue1_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '',", lang.ID);
                        sqlSqlDictionaries.AppendFormat("[DataValue2_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '',", lang.ID);
                        sqlSqlDictionaries.AppendFormat("[DataValue3_{0}] [nvarchar] (4000) COLLATE Cyrillic_General_CI_AS NOT NULL DEFAULT '',", lang.ID);
                    }
                    // ON DELETE CASCADE removes the values of a dictionary when its row is
                    // deleted. ON UPDATE NO ACTION rejects changing a Dictionaries.Id that values
                    // still refer to.
                    sqlSqlDictionaries.Append("CONSTRAINT [FK_DictionariesValues_Dictionaries] FOREIGN KEY ");
                    sqlSqlDictionaries.Append("(");
                    sqlSqlDictionaries.Append("	[DictionaryId]");
                    sqlSqlDictionaries.Append(") REFERENCES [Dictionaries] (");
                    sqlSqlDictionaries.Append("	[Id]");
                    sqlSqlDictionaries.Append(")ON UPDATE  NO ACTION ON DELETE CASCADE ");
                    sqlSqlDictionaries.Append(") ON [PRIMARY]");
                    ORM.DataQueries.Command(sqlSqlDictionaries.ToString(), tran);

                    manager.CreateIndex("Dictionaries", new KeyValuePair<string, bool>("Alias", true));
                    // Indexes DictionaryId so that fetching the values of one dictionary, and the
                    // cascade on delete, can find the rows by key.
                    manager.CreateIndex("DictionariesValues", new KeyValuePair<string, bool>("DictionaryId", true));
                    
                    manager.CreateIndex("Catalogs", new KeyValuePair<string, bool>("SortIndex", true));

                    #endregion

                    // Every statement above ran on tran, so the whole schema appears at once here.
                    // A SqlException thrown before this point is handled by the catch block, which
                    // rolls the transaction back.
                    tran.Commit();
                    result = true;
                }
                catch (SqlException ex)
                {
                    // tran is null when Open or BeginTransaction failed, and in that case there is
                    // nothing to roll back.
                    if (tran != null)
                        tran.Rollback();
                    // With LoggingType ThrowOut, the SqlException propagates to the caller after
                    // the rollback and the connection close. Otherwise it is logged and InitDB
                    // returns false. Exceptions other than SqlException are not caught here and
                    // also propagate.
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw;
                    // The log row is written through the Logs class, outside the transaction that
                    // was just rolled back.
                    new Logs(1,"Cannot add Initialisation Tables to DB, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                    result = false;
                }
                finally
                {
                    // Closing here covers success, a logged failure and a rethrow. The using block
                    // then disposes the connection.
                    if (con.State == ConnectionState.Open)
                        con.Close();
                }
            }

            // Seeding runs only when system catalogs were requested and the schema committed. None
            // of the writes below share a transaction, so an exception from any of them propagates
            // out of InitDB while the schema and the rows already written stay in place.
            if (CreateSystemCatalogs && result)
            {
                // The version is kept in ConfigSettings for this process and stored in DbInfo,
                // where the DataBaseVersion getter of a later process will read it.
                ConfigSettings.DataBaseVersion = "2.0.05";

                DbInfo.AddValue("SystemSettings", "DataBaseVersion", ConfigSettings.DataBaseVersion);
                // langs[0] is the default language numbered 1 above. Its id becomes the
                // DefaultLanguageID that the DefaultLanguage getter reads.
                DbInfo.AddValue("SystemSettings", "DefaultLanguageID", langs[0].ID.ToString());

                // The system role is only built in memory here. It is inserted at the very end,
                // after the catalogs, groups and properties exist.
                Role sysRole = new Role();
                sysRole.CurrentLanguage = langs[0];
                sysRole.ID = 1;
                sysRole.GroupId = 0;
                sysRole.IsPublic = false;
                // Hard-coded catalog ids. On the freshly created Catalogs table, userCatalog is
                // inserted first and gets identity 1, and roleCatalog is inserted second and gets
                // 2. This value and SysUser.CatalogId = 1 depend on that order.
                sysRole.CatalogId = 2;
                sysRole.OwnerId = 1;
                sysRole.Description = "System Role";
                sysRole.Title = "System";
                sysRole.LastModification = DateTime.Now;

                // The system user has ID 1 and is its own owner and last change author. It holds
                // the system role in its Roles dictionary and is written to the database at the
                // end, together with the role.
                User SysUser = new User(new Item(langs[0], 1));
                (SysUser.GetItem() as Item).LastChangeAuthor = SysUser;
                (SysUser.GetItem() as Item).LastChangeAuthorId = 1;
                SysUser.CatalogId = 1;
                SysUser.ID = 1;
                SysUser.GroupId = 0;
                (SysUser.GetItem() as Item).IsPublic = false;
                // Roles is keyed by role id, so adding sysRole puts it under key 1.
                SysUser.Roles = new Dictionary<long, Role>();
                SysUser.Roles.Add(sysRole.ID, sysRole);
                SysUser.GetItem().OwnerId = 1;
                SysUser.Description = "System User";
                SysUser.Title = "System";
                (SysUser.GetItem() as Item).LastModification = DateTime.Now;
                sysRole.LastChangeAuthor = SysUser;
                sysRole.LastChangeAuthorId = 1;
                // Both catalogs are created with SysUser and flagged IsSystem. Only the roles
                // catalog also gets a title and description set here in the default language.
                Catalog userCatalog = new Catalog(langs[0], "Users Catalog", "Users", SysUser);

                userCatalog.LastModification = DateTime.Now;
                userCatalog.IsSystem = true;
                Catalog roleCatalog = new Catalog(langs[0], "Roles Catalog", "Roles", SysUser);
                roleCatalog.LastModification = DateTime.Now;
                roleCatalog.IsSystem = true;

                roleCatalog.CurrentLanguage = langs[0];
                roleCatalog.Description = "Каталог групп пользователей";
                roleCatalog.Title = "Роли";

                // Insert order sets the identities: users catalog first, roles catalog second.
                // Their ids are then recorded in DbInfo as UserCatalogId and RoleCatalogId, the
                // keys that ConfigSettings.UserCatalog and RoleCatalog read.
                userCatalog.InsertIdentity();
                roleCatalog.InsertIdentity();

                DbInfo.AddValue("SystemSettings", "UserCatalogId", userCatalog.ID.ToString());
                DbInfo.AddValue("SystemSettings", "RoleCatalogId", roleCatalog.ID.ToString());

                // Each catalog gets its own global group. group.ID and roleGroup.ID are filled in by
                // InsertIdentity, and later inserts use them as PropertiesGroupId.
                PropertiesGroup group = new PropertiesGroup();
                // Bound to the users catalog. The user properties below are created in this group,
                // and the CMS settings property of the users catalog refers to group.ID.
                group.CurrentLanguage = langs[0];
                group.CatalogId = userCatalog.ID;
                group.Title = "Основные свойства";
                group.IsGlobal = true;
                group.IsGroup = false;
                group.OwnerId = SysUser.ID;
                group.LastChangeAuthorId = SysUser.ID;
                group.InsertIdentity();

                // Same kind of global group, for the roles catalog. The CMS settings property of
                // the roles catalog refers to roleGroup.ID.
                PropertiesGroup roleGroup = new PropertiesGroup();
                roleGroup.CurrentLanguage = langs[0];
                roleGroup.CatalogId = roleCatalog.ID;
                roleGroup.Title = "Основные свойства";
                roleGroup.IsGlobal = true;
                roleGroup.IsGroup = false;
                roleGroup.OwnerId = SysUser.ID;
                roleGroup.LastChangeAuthorId = SysUser.ID;
                roleGroup.InsertIdentity();

                // Each CreateGlobalItemProperty call creates a global property in group, and its
                // delegate sets the owner, the author and the non-lingual flag. The resulting id
                // is stored in DbInfo under a SystemSettings key that the matching ConfigSettings
                // getter reads back, for example Login for LoginProperty and Password for
                // PasswordProperty.
                Property login = userCatalog.CreateGlobalItemProperty<StringProperty>("Логин", group,
                                                                delegate(StringProperty property)
                                                                {
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                });
                // The value is stored as the decimal text of the id, which is the format the
                // ConfigSettings getters expect when they parse it with int.Parse.
                DbInfo.AddValue("SystemSettings", "Login", login.ID.ToString());
                Property password = userCatalog.CreateGlobalItemProperty<PasswordProperty>("Пароль", group,
                                                                delegate(PasswordProperty property)
                                                                {
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                });
                DbInfo.AddValue("SystemSettings", "Password", password.ID.ToString());
                Property firstName = userCatalog.CreateGlobalItemProperty<StringProperty>("Имя", group,
                                                                delegate(StringProperty property)
                                                                {
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                });
                DbInfo.AddValue("SystemSettings", "FirstName", firstName.ID.ToString());
                // FirstName and LastName must be in DbInfo before the FIO property below is
                // created, because its formula reads their ids through ConfigSettings.
                Property lastName = userCatalog.CreateGlobalItemProperty<StringProperty>("Фамилия", group,
                                                                delegate(StringProperty property)
                                                                {
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                });
                DbInfo.AddValue("SystemSettings", "LastName", lastName.ID.ToString());
                // The formula joins the last name and first name columns of the default language
                // with a space. Example: with DefaultLanguage.ID 1, LastNameProperty 4 and
                // FirstNameProperty 3 it becomes Property_1_4 + ' ' + Property_1_3.
                // DefaultLanguage reloads from the stored DefaultLanguageID because InitDB cleared
                // it at the start. The two property getters read DbInfo only while their cached
                // field is still -1.
                Property FIO = userCatalog.CreateGlobalItemProperty<ComputeProperty>("ФИО", group,
                                                                delegate(ComputeProperty property)
                                                                {
                                                                    property.ComputeType = PropertyType.StringProperty;
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                    property.ComputeFormula =
                                                                        string.Format("Property_{0}_{1} + ' ' + Property_{0}_{2}",
                                                                                      ConfigSettings.DefaultLanguage.ID,
                                                                                      ConfigSettings.LastNameProperty,
                                                                                      ConfigSettings.FirstNameProperty);
                                                                });
                DbInfo.AddValue("SystemSettings", "FIO", FIO.ID.ToString());

                Property email = userCatalog.CreateGlobalItemProperty<EMailProperty>("Email", group,
                                                                delegate(EMailProperty property)
                                                                {
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                });
                DbInfo.AddValue("SystemSettings", "Email", email.ID.ToString());
                // Stored under IsConfirmed, which ConfigSettings.IsConfirmedProperty reads.
                Property isConfirmed = userCatalog.CreateGlobalItemProperty<BooleanProperty>("IsConfirmed", group,
                                                                delegate(BooleanProperty property)
                                                                {
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                });
                DbInfo.AddValue("SystemSettings", "IsConfirmed", isConfirmed.ID.ToString());
                // Stored under LastLoggined, the key that ConfigSettings.LastLogginedProperty
                // reads.
                Property lastLoggined = userCatalog.CreateGlobalItemProperty<DateTimeProperty>("LastLoggined", group,
                                                                delegate(DateTimeProperty property)
                                                                {
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                });
                DbInfo.AddValue("SystemSettings", "LastLoggined", lastLoggined.ID.ToString());
                Property avatarImage = userCatalog.CreateGlobalItemProperty<ImageProperty>("AvatarImage", group,
                                                                delegate(ImageProperty property)
                                                                {
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                });
                DbInfo.AddValue("SystemSettings", "AvatarImage", avatarImage.ID.ToString());
                // The GUID property is stored under the key UniqId, which
                // ConfigSettings.UserUniqProperty reads.
                Property userUniqId = userCatalog.CreateGlobalItemProperty<UIDProperty>("GUID", group,
                                                                delegate(UIDProperty property)
                                                                {
                                                                    property.OwnerId = SysUser.ID;
                                                                    property.LastChangeAuthorId = SysUser.ID;
                                                                    property.IsLingual = false;
                                                                    property.Description = "Unique identifier for email verifaction mechanism.";
                                                                });
                DbInfo.AddValue("SystemSettings", "UniqId", userUniqId.ID.ToString());
                // The variable is reused for a separate boolean property with the alias
                // IsOpenIdAccount. It is inserted directly with PropertiesGroupId 1, and its id is
                // not recorded in DbInfo.
                userUniqId = new BooleanProperty(ConfigSettings.DefaultLanguage, 1);
                userUniqId.IsGlobal = true;
                userUniqId.IsGroup = false;
                userUniqId.Title = "OpenId account";
                userUniqId.Alias = "IsOpenIdAccount";
                userUniqId.Description = "Пользователь - OpenId";
                userUniqId.IsLingual = false;
                userUniqId.PropertiesGroupId = 1;
                userUniqId.InsertIdentity();
                // ConfigSettings.UserCatalog returns its cached id, or reads UserCatalogId from
                // DbInfo while the field is -1. RoleCatalog works the same way for the second
                // property. Each CMS settings property goes into the global group of its own
                // catalog.
                new XMLProperty(ConfigSettings.DefaultLanguage, ConfigSettings.UserCatalog)
                {
                    IsGlobal = true,
                    IsGroup = false,
                    IsLingual = false,
                    IsSystem = true,
                    Title = "CMS Settings",
                    Alias = "CMSSettings",
                    PropertiesGroupId = group.ID
                }.InsertIdentity();

                new XMLProperty(ConfigSettings.DefaultLanguage, ConfigSettings.RoleCatalog)
                {
                    IsGlobal = true,
                    IsGroup = false,
                    IsLingual = false,
                    IsSystem = true,
                    Title = "CMS Settings",
                    Alias = "CMSSettings",
                    PropertiesGroupId = roleGroup.ID
                }.InsertIdentity();

                // The procedure looks up the default constraint of a column, then drops that
                // constraint and the column in one dynamic statement. SQL Server refuses to drop a
                // column that still has a default constraint. When the column has no default
                // constraint, the procedure does nothing. ClearDB matches this procedure by name,
                // so it is removed with the rest.
                StringBuilder sqlQuery = new StringBuilder();
                sqlQuery.Append(@" CREATE procedure DropColumnWithConstraint 
	                @tablename varchar(250), 
	                @ColumnName varchar(250)
                    as
                    begin
                    DECLARE @DefName sysname

                    SELECT 
                      @DefName = o1.name
                    FROM
                      sys.objects o1
                      INNER JOIN sys.columns c ON o1.object_id = c.default_object_id
                      INNER JOIN sys.objects o2 ON c.object_id = o2.object_id
                    WHERE
                      o2.name = @tablename AND
                      c.name = @ColumnName
                      
                    IF @DefName IS NOT NULL
                      EXECUTE ('ALTER TABLE ' + @tablename + ' DROP CONSTRAINT ' + @DefName + ' ALTER TABLE ' + @tablename + ' DROP COLUMN ' + @ColumnName)

                    end ");

                // Runs on the ORM default connection without a transaction, like the rest of the
                // seeding.
                ORM.DataQueries.Command(sqlQuery.ToString());

                // Inserted last, after the catalogs, groups and properties that the user and role
                // refer to already exist.
                SysUser.InsertIdentity();
                sysRole.InsertIdentity();
            }
            return result;
        }

        /// <summary>
        /// Runs ClearDB(tran) in its own transaction on a new connection. Any exception rolls
        /// everything back and yields false. The exception itself is neither logged nor rethrown.
        /// </summary>
        public static bool ClearDB()
        {
            bool result = false;
            using (IDbConnection con = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    con.Open();
                    tran = con.BeginTransaction();

                    ClearDB(tran);

                    tran.Commit();
                    result = true;
                }
                catch
                {
                    if (tran != null)
                        tran.Rollback();
                    result = false;
                }
                finally
                {
                    if (con.State == ConnectionState.Open)
                        con.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Drops every object matched by the patterns below, inside the caller's transaction. The
        /// caller owns commit and rollback, so a failure partway leaves the decision to the caller.
        /// </summary>
        public static void ClearDB(IDbTransaction tran)
        {
            // The server version string decides between the sysobjects form and the sys.objects
            // form of the query below.
            string version = (string)ORM.DataQueries.GetScalar("select @@version", tran);


            // The first cursor drops each foreign key whose parent table matches a pattern, so the
            // second cursor can drop the tables in any order. The second cursor drops tables (U),
            // scalar functions (FN), inline table functions (IF) and procedures (P), and leaves
            // other matching object types. In LIKE, _ matches any single character, so 'Items_%'
            // matches any name that starts with Items followed by at least one character, such as
            // ItemsLinks_3.
            string sql =
@"
            declare @name varchar(500) 
            declare @str nvarchar(4000)
            declare @xtype nvarchar(40)
            declare @tbname nvarchar(500)
                 

            declare qwe cursor for 
            select tb.name, fk.xtype, fk.name from sysobjects fk join 
            sysobjects tb on fk.parent_obj = tb.id
            where fk.xtype = 'F' and fk.parent_obj in
                    (select id from sysobjects where 
                         name like 'Items_%' or 
                         name like 'Groups_%' or 
                         name like 'Propert_%' or
                         name like 'ItemData_%' or
			             name like 'ItemsLinks_%' or
			             name like 'UsersToRoles' or
                         name like 'UserPermissions_%' or
                         name like 'RolePermissions_%' or             
                         name like 'Logs' or
                         name like 'Languages' or
                         name like 'Dictionaries' or
                         name like 'DictionariesValues' or
                         name like 'DbInfo' or
                         name like 'Catalogs' or
                         name like 'GetGroupPath_%' or
                         name like 'GetTopGroup_%' or
                         name like 'GetAllSubGroups_%' or
                         name like 'DropColumnWithConstraint')
            open qwe
            fetch next from qwe 
                 into @name, @xtype, @tbname
            WHILE @@FETCH_STATUS = 0
            BEGIN

                 set @str = 'alter table ' + @name + ' drop constraint ' + @tbname
	             print @str
                 exec sp_executesql @str

                 FETCH NEXT FROM qwe
                 into @name, @xtype, @tbname
            END
            CLOSE qwe
            DEALLOCATE qwe     

            declare qwe cursor for 
            select name, xtype from sysobjects where 
                         name like 'Items_%' or 
                         name like 'Groups_%' or 
                         name like 'Propert_%' or
                         name like 'ItemData_%' or
			             name like 'ItemsLinks_%' or
			             name like 'UsersToRoles' or
                         name like 'UserPermissions_%' or
                         name like 'RolePermissions_%' or             
                         name like 'Logs' or
                         name like 'Languages' or
                         name like 'Dictionaries' or
                         name like 'DictionariesValues' or
                         name like 'DbInfo' or
                         name like 'Catalogs' or
                         name like 'GetGroupPath_%' or
                         name like 'GetTopGroup_%' or
                         name like 'GetAllSubGroups_%' or
                         name like 'DropColumnWithConstraint'
            open qwe
            fetch next from qwe 
                 into @name, @xtype
            WHILE @@FETCH_STATUS = 0
            BEGIN
                 if (@xtype = 'U')
                 begin
                     set @str = 'drop table ' + @name
		             print @str
                     exec sp_executesql @str
                 end
                 if(@xtype = 'FN')
                 BEGIN
                     set @str = 'drop function ' + @name
		             print @str
                     exec sp_executesql @str
                 END
                 if(@xtype = 'IF')
                 BEGIN
                     set @str = 'drop function ' + @name
		             print @str
                     exec sp_executesql @str
                 END
                 if (@xtype = 'P')
                 begin
                     set @str = 'drop procedure ' + @name
		             print @str
                     exec sp_executesql @str
                 end
                 FETCH NEXT FROM qwe
                 into @name, @xtype    
            END
            CLOSE qwe
            DEALLOCATE qwe";

            // On SQL Server 2005 the query is rewritten for the sys.objects view: sysobjects,
            // xtype, id and parent_obj become sys.objects, type, object_id and parent_object_id.
            // Replace is ordinal and case-sensitive, so each lowercase "id" in the text is
            // rewritten, turning tb.id into tb.object_id. Other versions keep the sysobjects form.
            if (version.Contains("Microsoft SQL Server 2005"))
            {
                sql = sql.Replace("sysobjects", "sys.objects").Replace("xtype", "type").Replace("id", "object_id").Replace("parent_obj", "parent_object_id");
            }
            ORM.DataQueries.Command(sql, tran);
        }

        /// <summary>
        /// Класс для хранения системных настроек
        /// </summary>
        public static class ConfigSettings
        {
            /// <summary>
            /// Null until assigned. The getter throws instead of returning null, so any use before
            /// InitInfo or a direct assignment fails with its message.
            /// </summary>
            private static string _connectionString;
            /// <summary>
            /// Строка подключения для БД
            /// </summary>
            public static string ConnectionString
            {
                get
                {
                    if (_connectionString == null)
                    {
                        throw new Exception(
                            "Aquilon2 Core subsystem didn`t initialized correctly! Please call BaseInfo.InitInfo method for initialize Aq2Core subsystem.");
                    }
                    return _connectionString;
                }

                set 
                { 
                    _connectionString = value;
                    ORM.SetDefaultConnection(_connectionString);
                }
            }

            /// <summary>
            /// -1 marks the value as not loaded. The first read fetches UserCatalogId from DbInfo
            /// and caches it, and assigning -1 forces another read. int.Parse throws
            /// FormatException for non-numeric text and OverflowException for values outside the
            /// int range.
            /// </summary>
            private static long _userCatalog = -1;
            /// <summary>
            /// ID каталога, содержащиего пользователей
            /// </summary>
            public static long UserCatalog
            {
                get
                {
                    if (_userCatalog == -1)
                    {
                        // A value of 5 stored in DbInfo as "5" becomes 5 here and is returned from
                        // the cache on every later read.
                        _userCatalog = int.Parse(DbInfo.GetValue("SystemSettings", "UserCatalogId"));
                    }
                    return _userCatalog;
                }
                set
                {
                    _userCatalog = value;
                }
            }

            /// <summary>
            /// Same lazy pattern as UserCatalog, keyed by RoleCatalogId, the id of the roles
            /// catalog written during seeding.
            /// </summary>
            private static long _roleCatalog = -1;
            /// <summary>
            /// ID каталога, содержащиего роли пользователей
            /// </summary>
            public static long RoleCatalog
            {
                get
                {
                    if (_roleCatalog == -1)
                    {
                        _roleCatalog = int.Parse(DbInfo.GetValue("SystemSettings", "RoleCatalogId"));
                    }
                    return _roleCatalog;
                }
                set
                {
                    _roleCatalog = value;
                }
            }

            /// <summary>
            /// Same lazy pattern, reading the id stored under the key Login when the login property
            /// was created.
            /// </summary>
            private static long _loginProperty = -1;
            /// <summary>
            /// ID колонки, содержащей Логин
            /// </summary>
            public static long LoginProperty
            {
                get
                {
                    if (_loginProperty == -1)
                    {
                        _loginProperty = int.Parse(DbInfo.GetValue("SystemSettings", "Login"));
                    }
                    return _loginProperty;
                }
                set
                {
                    _loginProperty = value;
                }
            }

            /// <summary>
            /// Same lazy pattern, reading the key Password.
            /// </summary>
            private static long _passwordProperty = -1;
            /// <summary>
            /// ID колонки, содержащей пароль пользователя
            /// </summary>
            public static long PasswordProperty
            {
                get
                {
                    if (_passwordProperty == -1)
                    {
                        _passwordProperty = int.Parse(DbInfo.GetValue("SystemSettings", "Password"));
                    }
                    return _passwordProperty;
                }
                set
                {
                    _passwordProperty = value;
                }
            }

            /// <summary>
            /// Same lazy pattern, reading the key FirstName. The FIO formula built during seeding
            /// depends on this value.
            /// </summary>
            private static long _firstNameProperty = -1;
            /// <summary>
            /// ID колонки, содержащей имя пользователя
            /// </summary>
            public static long FirstNameProperty
            {
                get
                {
                    if (_firstNameProperty == -1)
                    {
                        _firstNameProperty = int.Parse(DbInfo.GetValue("SystemSettings", "FirstName"));
                    }
                    return _firstNameProperty;
                }
                set
                {
                    _firstNameProperty = value;
                }
            }

            /// <summary>
            /// Same lazy pattern, reading the key LastLoggined.
            /// </summary>
            private static long _lastLogginedProperty = -1;
            /// <summary>
            /// ID колонки, содержащей время последней активности пользователя на сайте
            /// </summary>
            public static long LastLogginedProperty
            {
                get
                {
                    if (_lastLogginedProperty == -1)
                    {
                        _lastLogginedProperty = int.Parse(DbInfo.GetValue("SystemSettings", "LastLoggined"));
                    }
                    return _lastLogginedProperty;
                }
                set
                {
                    _lastLogginedProperty = value;
                }
            }

            /// <summary>
            /// Same lazy pattern, reading the key IsConfirmed.
            /// </summary>
            private static long _isConfirmedProperty = -1;
            /// <summary>
            /// ID колонки, содержащей флаг подтверждения регистрации пользователя
            /// </summary>
            public static long IsConfirmedProperty
            {
                get
                {
                    if (_isConfirmedProperty == -1)
                    {
                        _isConfirmedProperty = int.Parse(DbInfo.GetValue("SystemSettings", "IsConfirmed"));
                    }
                    return _isConfirmedProperty;
                }
                set
                {
                    _isConfirmedProperty = value;
                }
            }

            /// <summary>
            /// Same lazy pattern, reading the key FIO, the id of the computed full-name property.
            /// </summary>
            private static long _fIOProperty = -1;
            /// <summary>
            /// ID колонки, содержащей ФИО пользователя
            /// </summary>
            public static long FIOProperty
            {
                get
                {
                    if (_fIOProperty == -1)
                    {
                        _fIOProperty = int.Parse(DbInfo.GetValue("SystemSettings", "FIO"));
                    }
                    return _fIOProperty;
                }
                set
                {
                    _fIOProperty = value;
                }
            }

            /// <summary>
            /// Same lazy pattern, reading the key LastName. The FIO formula built during seeding
            /// depends on this value.
            /// </summary>
            private static long _lastNameProperty = -1;
            /// <summary>
            /// ID колонки, содержащей фамилию пользователя
            /// </summary>
            public static long LastNameProperty
            {
                get
                {
                    if (_lastNameProperty == -1)
                    {
                        _lastNameProperty = int.Parse(DbInfo.GetValue("SystemSettings", "LastName"));
                    }
                    return _lastNameProperty;
                }
                set
                {
                    _lastNameProperty = value;
                }
            }

            /// <summary>
            /// Same lazy pattern, reading the key Email.
            /// </summary>
            private static long _emailProperty = -1;
            /// <summary>
            /// ID колонки, содержащей адрес электронной почты пользователя
            /// </summary>
            public static long EmailProperty
            {
                get
                {
                    if (_emailProperty == -1)
                    {
                        _emailProperty = int.Parse(DbInfo.GetValue("SystemSettings", "Email"));
                    }
                    return _emailProperty;
                }
                set
                {
                    _emailProperty = value;
                }
            }

            /// <summary>
            /// Same lazy pattern, reading the key UniqId, which is the name seeding uses for the
            /// GUID property.
            /// </summary>
            private static long _userUniqProperty = -1;
            /// <summary>
            /// ID колонки, содержащей уникальный ID пользователя
            /// </summary>
            public static long UserUniqProperty
            {
                get
                {
                    if (_userUniqProperty == -1)
                    {
                        _userUniqProperty = int.Parse(DbInfo.GetValue("SystemSettings", "UniqId"));
                    }
                    return _userUniqProperty;
                }
                set
                {
                    _userUniqProperty = value;
                }
            }

            /// <summary>
            /// Null means not loaded. The getter creates a language, reads DefaultLanguageID from
            /// DbInfo and, unless that value is -1, makes the language its own current language and
            /// calls Select on it. A stored -1 resets the field to null, so null is returned and
            /// the next read tries again.
            /// </summary>
            private static ContentLanguage _defaultLanguage = null;
            /// <summary>
            /// ID языка по умолчанию
            /// </summary>
            public static ContentLanguage DefaultLanguage
            {
                get
                {
                    if (_defaultLanguage == null)
                    {
                        _defaultLanguage = new ContentLanguage();
                        lock (_defaultLanguage)
                        {
                            _defaultLanguage.ID = int.Parse(DbInfo.GetValue("SystemSettings", "DefaultLanguageID"));
                            if (_defaultLanguage.ID == -1)
                            {
                                _defaultLanguage = null;
                                return null;
                            }
                            _defaultLanguage.CurrentLanguage = _defaultLanguage;
                            _defaultLanguage.Select();
                        }
                    }
                    else
                    {
                        if (_defaultLanguage.ID == -1)
                        {
                            lock (_defaultLanguage)
                            {
                            }
                        }
                    }

                    return _defaultLanguage;
                }
                set
                {
                    _defaultLanguage = value;
                }
            }

            /// <summary>
            /// An empty string marks the value as not loaded. If DbInfo also returns an empty
            /// string, each read queries DbInfo again.
            /// </summary>
            private static string _dataBaseVersion = "";
            /// <summary>
            /// Версия БД
            /// </summary>
            public static string DataBaseVersion
            {
                get
                {
                    if (_dataBaseVersion == "")
                    {
                        _dataBaseVersion = DbInfo.GetValue("SystemSettings", "DataBaseVersion");
                    }
                    return
                        _dataBaseVersion;
                }
                set { _dataBaseVersion = value; }
            }

            /// <summary>
            /// Массив исключений. Группа - группа ключей исключений
            /// Для каждой группы - список ключей, которые указывают
            /// на исключения vs изменений или нововведений вКОРМ
            /// </summary>
            public static System.Collections.Generic.Dictionary<string, List<string>> Exclusions = new Dictionary<string, List<string>>();

            /// <summary>
            /// Same lookup without a transaction, delegated to GetExclusions(tran, group) with tran
            /// null.
            /// </summary>
            public static List<string> GetExclusions(string group)
            {
                return GetExclusions(null, group);
            }

            /// <summary>
            /// Returns the keys of all DbInfo rows in the given group, cached per group in
            /// Exclusions after the first call. A group with no rows caches an empty list, and rows
            /// added later are not seen until the entry is removed from Exclusions. A null group
            /// throws from ContainsKey.
            /// </summary>
            public static List<string> GetExclusions(IDbTransaction tran, string group)
            {
                if (!Exclusions.ContainsKey(group))
                {
                    // Single quotes are doubled so the group name stays inside the SQL string
                    // literal. For example, a'b becomes a''b.
                    string safeGroup = group.Replace("'", "''");
                    List<object> list;
                    // With a transaction the query runs inside it, so rows written earlier in that
                    // transaction are visible.
                    if (tran == null)
                         list = ORM.ObjectFactory.GetObjects("select _Group, _Key, _Value from DbInfo where _Group = '" + safeGroup + "'", new DbInfoValue());
                    else
                        list = ORM.ObjectFactory.GetObjects("select _Group, _Key, _Value from DbInfo where _Group = '" + safeGroup + "'", new DbInfoValue(), tran);
                    var value = new List<string>();
                    foreach (DbInfoValue item in list)
                    {
                        value.Add(item.Key);
                    }
                    // Only the keys are cached. _Value is selected but not kept.
                    Exclusions.Add(group, value);
                }
                return Exclusions[group];

            }
        }
    }
}
