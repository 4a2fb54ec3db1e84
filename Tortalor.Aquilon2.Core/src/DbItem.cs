/*
 * Maps a database row to an abstract entity that has an ID, per-language title, description and
 * meta texts, an alias, a sort index and lazily loaded owner and last-author users. Each ORM
 * operation comes in two forms. The form without a transaction opens its own connection and
 * transaction, calls the transactional overload, commits, and rolls back on any exception. The
 * transactional overloads make the alias unique and compute or compact SortIndex before they hand
 * over to TableBinding. The table is LastInteractionTableName when set, else the ORM default for
 * the runtime type, and the positioning methods rewrite SortIndex in that table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using Tortalor.KORM;
using XmlSerializerPlus.Core;
using XmlSerializerPlus.Core.Transformers;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// Subclasses must supply Clone. CompareTo orders instances by SortIndex, so sorting a list in
    /// memory gives the same ascending order the SortIndex mapping asks of the database.
    /// </summary>
    [Serializable]
    public abstract class DbItem : TableBinding, ICloneable, IComparable
    {
        #region Fields
        /// <summary>
        /// The default value (DateTime.MinValue) means "unset". The CreationDate getter replaces it
        /// with the current time on the first read.
        /// </summary>
        [Transformer(typeof(TypeConverterTransformer<DateTime>))]
        protected DateTime _creationDate;
        /// <summary>
        /// Its ID is part of the column names of Title, Description and the meta fields. Its
        /// ShortName drives transliteration for aliases. The lazy user loaders also pass it on. It
        /// is null after the default constructor, so those paths need it assigned first.
        /// </summary>
        protected ContentLanguage _currentLanguage;
        /// <summary>
        /// Cache for LastChangeAuthor. It is filled on the first read from _lastChangeAuthorId,
        /// which stays the key that is actually stored.
        /// </summary>
        protected User _lastChangeAuthor;
        protected long _lastChangeAuthorId;
        protected bool _isSystem = false;
        protected bool _readOnly = false;
        /// <summary>
        /// Starts as null, unlike the other strings here. Null or empty makes the insert and update
        /// paths build an alias from Title.
        /// </summary>
        protected string _alias;
        [Transformer(typeof(TypeConverterTransformer<DateTime>))]
        protected DateTime _lastModification;
        protected string _description = "";
        /// <summary>
        /// -1 marks an object not yet in the table. Select then looks the row up by Alias instead
        /// of by ID. InsertIdentity forces the ID back to -1 unless told to keep it.
        /// </summary>
        protected long _ID = -1;
        protected string _metaDescription = "";
        protected string _metaKeywords = "";
        protected string _metaTitle = "";
        protected string _title = "";
        protected User _owner;
        /// <summary>
        /// Any assignment through the SortIndex setter sets this flag, including the assignments
        /// made by Delete, Update(tran), Insert and the move methods, and no method here clears it.
        /// While it is true, InsertIdentity keeps the current SortIndex instead of appending the
        /// row at the end.
        /// </summary>
        protected bool _isSortIndexChanget = false;
        /// <summary>
        /// Position among siblings. Generated values start at 1, because max over an empty scope is
        /// turned into 0 and then 1 is added.
        /// </summary>
        protected long _sortIndex = 0;
        protected long _ownerId = 0;
        protected EntityMetaStatus _metaStatus;
        /// <summary>
        /// Scope of the sort index. It is matched against the GroupId column for Item and the
        /// ParentId column for Group. It stays 0 unless a subclass assigns it.
        /// </summary>
        protected long _groupId = 0;
        protected string _buffer = "";
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves ID at -1 and every reference field null, so CurrentLanguage must be set before
        /// anything reads language-dependent columns or aliases.
        /// </summary>
        public DbItem()
            : base()
        { }

        /// <summary>
        /// Fields are assigned directly, not through properties. The sort-index flag therefore
        /// stays false, and a later InsertIdentity still recomputes SortIndex whatever sortIndex
        /// was passed.
        /// </summary>
        public DbItem(long id, string title, string description, string metaTitle, string metaDescription,
                      string metaKeywords, DateTime creationDate, ContentLanguage currentLanguage,
                      User lastChangeAuthor, long lastChangeAuthorId, DateTime lastModification,
                      User owner, long ownerId, long sortIndex, EntityMetaStatus metaStatus, string alias,
                      bool isSystem)
        {
            _ID = id;
            _title = title;
            _description = description;
            _metaTitle = metaTitle;
            _metaDescription = metaDescription;
            _metaKeywords = metaKeywords;
            _creationDate = creationDate;
            _currentLanguage = currentLanguage;
            _lastChangeAuthor = lastChangeAuthor;
            _lastChangeAuthorId = lastChangeAuthorId;
            _lastModification = lastModification;
            _owner = owner;
            _ownerId = ownerId;
            _sortIndex = sortIndex;
            _metaStatus = metaStatus;
            _alias = alias;
            _isSystem = isSystem;
        }

        #endregion

        #region Base Properties
        /// <summary>
        /// Дата создания объекта
        /// </summary>
        [Category("Базовые свойства")]
        public DateTime CreationDate
        {
            get 
            {
                // Stamps the time of the first read, not the time of construction, and stores it.
                // Later reads return that same value even if the object is never saved.
                if (_creationDate == default(System.DateTime)) { _creationDate = DateTime.Now; }
                return _creationDate; 
            }
            set { _creationDate = value; }
        }
        /// <summary>
        /// Текущий язык
        /// </summary>
        [Category("Разное")]
        [PropertyMap(Ignore = true)]
        public virtual ContentLanguage CurrentLanguage
        {
            get { return _currentLanguage; }
            set { _currentLanguage = value; }
        }
        /// <summary>
        /// Описание объекта
        /// </summary>
        [Category("Базовые свойства")]
        [PropertyMap(Rename = "Description_{CurrentLanguage.ID}")]
        public string Description
        {
            // The column name is built from CurrentLanguage.ID, so the mapped column depends on
            // the language assigned when the ORM runs. The object holds only one language's text.
            get { return _description; }
            set { _description = value; }
        }
        /// <summary>
        /// Идентификатор объекта
        /// </summary>
        [Category("Базовые свойства")]
        [PropertyMap(IsKeyColumn = true, Rename = "Id")]
        public long ID
        {
            // Key column named Id. The value -1 is reserved for "not inserted yet"; see Select and
            // InsertIdentity.
            get { return _ID; }
            set { _ID = value; }
        }
        /// <summary>
        /// Последний изменивший
        /// </summary>
        [Category("Разное")]
        [PropertyMap(Ignore = true)]
        public User LastChangeAuthor
        {
            get 
            {
                // Lazy load. The first read builds a User for the current language and the stored
                // id, then calls Select to fill it. The Select result is not checked, and the
                // object is cached either way.
                if (_lastChangeAuthor == null)
                {
                    _lastChangeAuthor = new User(CurrentLanguage, LastChangeAuthorId);
                    _lastChangeAuthor.Select();
                }

                return _lastChangeAuthor; 
            }
            set 
            { 
                _lastChangeAuthor = value; 
                // Assigning null drops only the cached object and keeps _lastChangeAuthorId. The
                // next read therefore reloads the user with the old id.
                if (value != null) 
                { _lastChangeAuthorId = value.ID; } 
            }
        }
        /// <summary>
        /// Идентификатор последнего изменившего
        /// </summary>
        [Category("Разное")]
        public long LastChangeAuthorId 
        {
            get { return _lastChangeAuthorId; }
            set { _lastChangeAuthorId = value; }
        }
        /// <summary>
        /// Признак системного объекта
        /// </summary>
        [Category("Разное")]
        public bool IsSystem
        {
            get { return _isSystem; }
            set { _isSystem = value; }
        }
        /// <summary>
        /// Признак объекта только для чтения
        /// </summary>
        [Category("Разное")]
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; }
        }
        /// <summary>
        /// Транслетирированный заголовок объекта
        /// </summary>
        [Category("Разное")]
        public string Alias
        {
            // Must be unique in its table among rows with a different ID. Insert and update paths
            // run it through CreateAlias, which may append "_N".
            get { return _alias; }
            set { _alias = value; }
        }
        /// <summary>
        /// Дата изменения объекта
        /// </summary>
        [Category("Разное")]
        public DateTime LastModification
        {
            get
            { 
                // Same lazy stamping as CreationDate. An unsaved object reports the time of the
                // first read.
                if(_lastModification == default(System.DateTime)) { _lastModification = DateTime.Now; }
                return _lastModification; 
            }
            set { _lastModification = value; }
        }
        /// <summary>
        /// Meta-описание объекта
        /// </summary>
        [Category("МETA-тэги")]
        [PropertyMap(Rename = "MetaDescription_{CurrentLanguage.ID}")]
        public string MetaDescription
        {
            // Like Title and Description, the column name includes CurrentLanguage.ID, so each
            // language keeps its own meta texts.
            get { return _metaDescription; }
            set { _metaDescription = value; }
        }
        /// <summary>
        /// Meta-ключевые слова объекта
        /// </summary>
        [Category("МETA-тэги")]
        [PropertyMap(Rename = "MetaKeywords_{CurrentLanguage.ID}")]
        public string MetaKeywords
        {
            get { return _metaKeywords; }
            set { _metaKeywords = value; }
        }
        /// <summary>
        /// Meta-заголовок объекта
        /// </summary>
        [Category("МETA-тэги")]
        [PropertyMap(Rename = "MetaTitle_{CurrentLanguage.ID}")]
        public string MetaTitle
        {
            get { return _metaTitle; }
            set { _metaTitle = value; }
        }
        /// <summary>
        /// Владелец объекта (пользователь его создавший)
        /// </summary>
        [Category("Базовые свойства")]
        [PropertyMap(Ignore = true)]
        public User Owner
        {
            get 
            {
                // Same lazy pattern as LastChangeAuthor: a User is built from CurrentLanguage and
                // OwnerId, then Select is called once and the result is cached.
                if (_owner == null)
                {
                    _owner = new User(CurrentLanguage, OwnerId);
                    _owner.Select();
                }
                return _owner; 
            }
            set 
            { 
                _owner = value;
                // Null clears only the cache and keeps _ownerId. Setting OwnerId alone does not
                // reset a cached Owner, so assign null here as well to make Owner follow a new id.
                if (value != null) 
                { _ownerId = value.ID; }
            }
        }
        /// <summary>
        /// Сортирующий индекс
        /// </summary>
        [Category("Разное")]
        [PropertyMap(OrderBy=OrderByType.ASC)]
        public long SortIndex
        {
            get { return _sortIndex; }
            set 
            {
                // Marks the index as chosen by the caller. InsertIdentity then keeps it instead of
                // computing max + 1 for the scope.
                _sortIndex = value;
                _isSortIndexChanget = true;
            }
        }
        /// <summary>
        /// Заголовок объекта (имя объекта)
        /// </summary>
        [Category("Базовые свойства")]
        [PropertyMap(Rename = "Title_{CurrentLanguage.ID}")]
        public string Title
        {
            // Besides display, an empty Alias is generated from this text, transliterated with
            // CurrentLanguage.ShortName.
            get { return _title; }
            set { _title = value; }
        }
        
        #endregion

        /// <summary>
        /// Проверяет занят ли указанный алиас или нет. 
        /// </summary>
        /// <param name="item">Объект</param>
        public static bool IsAliasExist(DbItem item, string alias)
        {
            // Runs without a transaction, so the check uses a separate read outside any caller's
            // transaction.
            return IsAliasExist(item, alias, null);
        }

        /// <summary>
        /// Проверяет занят ли указанный алиас или нет. 
        /// Независимо от наличия объекта в БД проверяется как id объекта, так и его алиас.
        /// </summary>
        /// <param name="item">Объект</param>
        /// <param name="tran">Транзакция</param>
        public static bool IsAliasExist(DbItem item, string alias, IDbTransaction tran)
        {
            // True when another row, one whose id differs from item.ID, already has exactly this
            // alias. The private helper returns a non-zero next suffix only in that case. An item
            // with ID -1 therefore clashes with every stored row that has the alias.
            return IsAliasExist(string.IsNullOrEmpty(item.LastInteractionTableName) ? ORM.Core.GetDefaultTableName(item) : item.LastInteractionTableName, alias, item.ID, tran) != 0;
        }
        
        /// <summary>
        /// Сериализация объекта в облегчённый формат (NOXML)
        /// </summary>
        /// <returns></returns>
        public virtual string SerializeLite()
        {
            // Only the key as decimal text. An unsaved object gives "-1".
            return ID.ToString();
        }
        
        /// <summary>
        /// Returns 0 when the alias is free for the given ID, otherwise the next free numeric
        /// suffix for the alias's base name.
        /// </summary>
        private static long IsAliasExist(string tableName, string alias, long ID)
        {
            return IsAliasExist(tableName, alias, ID, null);
        }

        private static long IsAliasExist(string tableName, string alias, long ID, IDbTransaction tran)
        {
            long ret = 0;
            string newAlias = alias;

            // A trailing "_<number>" is treated as a suffix and removed to get the base name:
            // "news_3" gives "news". "news_a" keeps its text because the tail does not parse. ret
            // only serves as the TryParse target and is reset before use.
            if (alias.Contains("_"))
            {
                if(long.TryParse(alias.Substring(alias.LastIndexOf('_') + 1), out ret))
                {
                    newAlias = alias.Remove(alias.LastIndexOf('_'));
                }

                ret = 0;
            }

            // Single quotes are doubled because both values are placed inside SQL string literals.
            string sqlAlias = alias.Replace("'", "''");
            string sqlNewAlias = newAlias.Replace("'", "''");

            // The query counts rows other than this ID that have the exact alias; if there are
            // none it returns 0. Otherwise it takes the largest number N over "base_N" rows,
            // ignoring tails with letters, dots, dashes or underscores after the digits, and adds
            // 1. The bare "base" row adds 0, since casting the empty remainder to bigint gives 0
            // in SQL Server. With rows news, news_1 and news_2 and alias "news", the result is
            // max(2, 0) + 1 = 3.
            string query = string.Format(
@"  if((select count(*) as tt from {0} where Alias = '{3}' and id <> {2}) > 0)
	                  select max(tt) + 1 from
		                (select max(cast(substring(Alias, {4} + 2, len(Alias) - {4} + 2) as bigint)) as tt from {0} where Alias like '{1}[_][0-9]%' and Alias not like '{1}[_][0-9]%[a-z._-]%'
		                union
		                select max(cast(substring(Alias, {4} + 2, len(Alias) - {4} + 2) as bigint)) as tt from {0} where Alias = '{1}')gg 
	                else
		                select 0", tableName, sqlNewAlias, ID, sqlAlias, newAlias.Length);

            if (tran != null)
            {
                object o = ORM.DataQueries.GetScalar(query, tran);
                // A NULL scalar counts as "free" (0). Otherwise the value is the suffix to append.
                if (o is DBNull) ret = 0; else ret = Convert.ToInt32(o);
            }
            else 
            {
                object o = ORM.DataQueries.GetScalar(query);
                if (o is DBNull) ret = 0; else ret = Convert.ToInt32(o);
            }
            return ret;
        }

        internal string CreateAlias(string tableName, string title)
        {
            return CreateAlias(tableName, title, null);
        }

        /// <summary>
        /// title must not be null; an empty title becomes "unknown". The full input is checked, but
        /// on a clash the suffix is put on the base name. With news and news_1 stored, the title
        /// "news_1" becomes base "news" with query result 2, giving "news_2". When the input is
        /// free it is returned unchanged, suffix included.
        /// </summary>
        internal string CreateAlias(string tableName, string title, IDbTransaction tran)
        {
            string _alias;

            _alias = title;

            if (_alias == "") { _alias = "unknown"; }
            long aliasId = 0;
            string tmp = _alias;
            if (_alias.Contains("_"))
            {
                // The parsed number is not kept. aliasId is overwritten by the query result just
                // below, and the parse only decides whether the suffix is stripped.
                if (long.TryParse(_alias.Substring(_alias.LastIndexOf('_') + 1), out aliasId))
                {
                    _alias = _alias.Remove(_alias.LastIndexOf('_'));
                }
            }

            // The original text, not the stripped base, is checked for an exact clash. ID excludes
            // this object's own row, so an update that keeps its alias does not rename itself.
            aliasId = IsAliasExist(tableName, tmp, ID, tran);

            if (aliasId != 0)
            {
                _alias += "_" + aliasId;
            }
            else
            {
                // No clash, so the caller's text is used exactly, for example "news_7" stays
                // "news_7" even though the base was stripped above.
                _alias = tmp;
            }

            return _alias;
        }

        /// <summary>
        /// Массовое копирование строчек из БД
        /// </summary>
        /// <param name="fm">Фильтр выборки строчек для копирования</param>
        /// <param name="fieldsForInsert">Имена полей, которые будут вставлены</param>
        /// <param name="fieldsForSelect">Выражения (как правило имена полей), которые будут выбраны</param>
        /// <returns></returns>
        public int MassCopy(FilterManager fm, string fieldsForInsert, string fieldsForSelect)
        {
            // Stays -1 when the copy throws. The exception is swallowed after rollback, so -1 is
            // the only failure signal.
            int ret = -1;

            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    ret = MassCopy(fm, fieldsForInsert, fieldsForSelect, tran);
                    tran.Commit();
                    return ret;
                }
                catch (Exception)
                {
                    tran.Rollback();
                    return ret;
                }
                finally
                {
                    // The using block disposes the connection anyway. This only closes it earlier
                    // when it is still open.
                    if (conn.State == ConnectionState.Open) { conn.Close(); }
                }
            }
        }

        /// <summary>
        /// Массовое копирование строчек из БД
        /// </summary>
        /// <param name="fm">Фильтр выборки строчек для копирования</param>
        /// <param name="fieldsForInsert">Имена полей, которые будут вставлены</param>
        /// <param name="fieldsForSelect">Выражения (как правило имена полей), которые будут выбраны</param>
        /// <param name="tran">Перекрывающая транзакция</param>
        /// <returns></returns>
        public int MassCopy(FilterManager fm, string fieldsForInsert, string fieldsForSelect, IDbTransaction tran)
        {
            // Builds one INSERT … SELECT statement on the same table. The mapped columns come
            // first and the caller's extra lists follow, so fieldsForInsert and fieldsForSelect
            // must match in count and order.
            string tableName = string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName;
            string insertQuery = string.Format(@" insert into {0} ({1}, {2})", tableName, "{Names:*}", fieldsForInsert);
            // The {Names:...} placeholders are turned into SQL through ORM.Core.MetaQueryToSql
            // using this instance and its runtime type. The text "ID, " is then removed from both
            // column lists, so the copies do not carry the source key and both lists stay aligned.
            insertQuery = ORM.Core.MetaQueryToSql(insertQuery, this, GetType());
            insertQuery = insertQuery.Replace("ID, ", "");

            // "where 1=1" lets the filter string begin with "and". updlock keeps update locks on
            // the source rows until the enclosing transaction ends.
            string selectQuery = string.Format(@" select {1}, {4} from {0} maintable with (updlock) {2} where 1=1 {3}", tableName, "{Names:maintable.*}", fm.GetAddTablesString(), fm.GetFilterSqlString(), fieldsForSelect);
            selectQuery = ORM.Core.MetaQueryToSql(selectQuery, this, GetType());
            selectQuery = selectQuery.Replace("ID, ", "");

            // Insert and select are concatenated and run as one command in the given transaction.
            // The return value is whatever Command reports.
            return ORM.DataQueries.Command(insertQuery + selectQuery, tran);
        }

        #region Standard Properties
        /// <summary>
        /// Идентификатор владельца объекта 
        /// </summary>
        [Category("Базовые свойства")]
        public long OwnerId 
        {
            get { return _ownerId; }
            set { _ownerId = value; }
        }
        protected EntityMetaStatus MetaStatus
        {
            get { return _metaStatus; }
            set { _metaStatus = value; }
        }
        #endregion

        #region ORM Methods

        public override Dictionary<string, object> Select()
        {
            // An unsaved object (ID -1) is looked up by Alias, so setting Alias alone is enough to
            // load a row.
            if (ID != -1)
            {
                return base.Select();
            }
            else
            {
                return SelectBy("Alias");
            }
        }

        public override Dictionary<string, object> Select(IDbTransaction tran)
        {
            // Same ID-or-alias choice as Select(), run inside the caller's transaction.
            if (ID != -1)
            {
                return base.Select(tran);
            }
            else
            {
                return SelectBy("Alias", tran);
            }
        }

        public override bool Delete()
        {
            bool res = false;

            // Wraps the transactional delete in its own connection and transaction. Any exception
            // is caught, the work is rolled back and false is returned.
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    res = Delete(string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName, tran);
                    tran.Commit();
                    return true;
                }
                catch
                {
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        protected override bool Delete(string tableName)
        {
            bool res = false;

            // Same wrapper as Delete() for an explicit table name. Here the transactional
            // overload's result is returned after commit.
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    res = Delete(tableName, tran);
                    tran.Commit();
                    return res;
                }
                catch
                {
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public override bool Delete(IDbTransaction transaction)
        {
            // Resolves the table the same way as the other overloads: the last one used, or else
            // the ORM default.
            return Delete(string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName, transaction);
        }

        protected override bool Delete(string tableName, IDbTransaction transaction)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            if (string.IsNullOrEmpty(tableName)) { throw new ArgumentException("tableName"); }

            bool res = false;

            // Reads the stored index first, because the gap closed below must match the row's real
            // position, not a possibly changed value in memory. The row must exist, since the
            // result is unboxed straight to long.
            SortIndex = (long)ORM.DataQueries.GetScalar("SELECT SortIndex FROM " + tableName + " WHERE ID = " + ID, transaction);
            
            res = base.Delete(tableName, transaction);

            // Closes the gap after a delete by moving every later sibling up one place. Deleting
            // index 3 from 1..5 leaves 1, 2, 3, 4. Tables listed under NOSORTINDEX are left
            // untouched.
            if (!BaseInfo.ConfigSettings.GetExclusions(transaction, "NOSORTINDEX").Contains(tableName))
            {
                if (this is Item)
                {
                    // For Item, compaction happens only when CatalogsCache is actual. The catalog
                    // type is read for this language and CatalogId.
                    if (CatalogsCache.IsActual)
                    {
                        if (CatalogsCache.Catalogs[CurrentLanguage.ID][(this as Item).CatalogId].Type == CatalogType.Revisioned)
                        {
                            // The NOT EXISTS test does not depend on the rows being updated. If
                            // the row with id RevisionId has Status 3, no sibling is shifted at
                            // all.
                            ORM.DataQueries.Command(string.Format(@"UPDATE {0} SET SortIndex = SortIndex - 1 
                                    WHERE SortIndex > {1} and GroupId = {2} 
                                    and not exists (select id from {0} where id = {3} and Status = 3)", tableName, SortIndex, _groupId, (this as Item).RevisionId), transaction);
                        }
                        else
                        {
                            ORM.DataQueries.Command(string.Format("UPDATE {0} SET SortIndex = SortIndex - 1 WHERE SortIndex > {1} and GroupId = {2}", tableName, SortIndex, _groupId), transaction);
                        }
                    }
                }
                else if (this is Group)
                {
                    // Groups are compacted among rows with the same ParentId. Other types are
                    // compacted across the whole table.
                    ORM.DataQueries.Command(string.Format("UPDATE {0} SET SortIndex = SortIndex - 1 WHERE SortIndex > {1} and ParentId = {2}", tableName, SortIndex, _groupId), transaction);
                }
                else
                {
                    ORM.DataQueries.Command("UPDATE " + tableName + " SET SortIndex = SortIndex - 1 WHERE SortIndex > " + SortIndex, transaction);
                }
            }

            return res;
        }

        public override object InsertIdentity()
        {
            return InsertIdentity(false);
        }

        /// <summary>
        /// Runs the insert in its own transaction. On failure it rolls back, then either rethrows
        /// when Logs.LoggingType is ThrowOut or writes a Logs entry and returns null.
        /// </summary>
        public virtual object InsertIdentity(bool isUseID)
        {
            object res = null;

            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    res = InsertIdentity(string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName, tran, isUseID);
                    tran.Commit();
                    return res;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) { throw ex; }
                    else { new Logs(1, "Cannot add new " + this.GetType().ToString() + " to DB, Error: " + ex.Message, ex.StackTrace).InsertIdentity(); }
                    return null;
                }
                finally 
                { conn.Close(); }
            }
        }

        protected override object InsertIdentity(string tableName)
        {
            return InsertIdentity(tableName, false);
        }

        /// <summary>
        /// Same wrapper as InsertIdentity(bool) for an explicit table. The log message here names
        /// DbItem instead of the runtime type.
        /// </summary>
        protected virtual object InsertIdentity(string tableName, bool isUseID)
        {
            object res;
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    res = InsertIdentity(tableName, tran, isUseID);
                    tran.Commit();
                    return res;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) { throw ex; }
                    else { new Logs(1, "Cannot add new DbItem to DB, Error: " + ex.Message, ex.StackTrace).InsertIdentity(); }
                    return null;
                }
                finally { conn.Close(); }
            }
        }

        public override object InsertIdentity(IDbTransaction transaction)
        {
            return InsertIdentity(transaction, false);
        }

        public virtual object InsertIdentity(IDbTransaction transaction, bool isUseID)
        {
            return InsertIdentity(string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName, transaction, isUseID);   
        }

        public override object InsertIdentity(string tableName, IDbTransaction transaction, bool isUseID)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            if (string.IsNullOrEmpty(tableName)) { throw new ArgumentException("tableName"); }

            // Unless the caller asked to keep the ID, the object is treated as new. This also
            // makes CreateAlias count every stored row with the same alias as a clash.
            if (!isUseID && ID != -1)
            {
                ID = -1;
            }

            // Tables listed under NOALIAS always store an empty alias. Otherwise an empty alias is
            // generated from the transliterated Title, and a given one is made unique with a "_N"
            // suffix.
            if (!BaseInfo.ConfigSettings.GetExclusions(transaction, "NOALIAS").Contains(tableName))
            {
                if (string.IsNullOrEmpty(Alias))
                {
                    Alias = CreateAlias(tableName, TranslitizationManager.TransliterizeIt(Title, CurrentLanguage.ShortName), transaction);
                }
                else
                {
                    Alias = CreateAlias(tableName, Alias, transaction);
                }
            }
            else
            {
                Alias = "";
            }

            // Appends the row at the end of its scope unless the caller set SortIndex explicitly.
            // An empty scope gives 1 and a maximum of 4 gives 5. Assigning through the property
            // sets the flag, so calling this again on the same object keeps the index.
            if (!BaseInfo.ConfigSettings.GetExclusions(transaction, "NOSORTINDEX").Contains(tableName) && !_isSortIndexChanget)
            {
                if (this is Item)
                {
                    // The read uses nolock and the maximum is taken among rows with GroupId equal
                    // to _groupId.
                    SortIndex = Convert.ToInt64(ORM.DataQueries.GetScalar(string.Format("select isnull(max(SortIndex), 0) from {0} with (nolock) where GroupId = {1}", tableName, _groupId), transaction)) + 1;
                }
                else if (this is Group)
                {
                    SortIndex = Convert.ToInt64(ORM.DataQueries.GetScalar(string.Format("select isnull(max(SortIndex), 0) from {0} with (nolock) where ParentId = {1}", tableName, _groupId), transaction)) + 1;
                }
                else
                {
                    SortIndex = Convert.ToInt64(ORM.DataQueries.GetScalar(string.Format("select isnull(max(SortIndex), 0) from {0} with (nolock) ", tableName), transaction)) + 1;
                }
            }

            // The base result is dropped. The method returns this instance, so callers get the
            // object itself rather than a raw identity value.
            base.InsertIdentity(tableName, transaction, isUseID);
            return this;
        }

        public override bool Update()
        {
            string tableName = string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName;
            if(string.IsNullOrEmpty(Alias))
            {
                // Without a transaction, alias generation and the index read each run on their
                // own, separate from base.Update().
                Alias = CreateAlias(tableName, TranslitizationManager.TransliterizeIt(Title, CurrentLanguage.ShortName));
            }
            else
            {
                Alias = CreateAlias(tableName, Alias);
            }
            
            // Writing the field directly reloads the stored index without setting the change flag.
            // Any in-memory change to SortIndex is thereby replaced, and Update keeps the row's
            // position.
            _sortIndex = (long)ORM.DataQueries.GetScalar("SELECT SortIndex FROM " + tableName + " with (nolock) WHERE ID = " + ID);

            return base.Update();
        }

        public override bool Update(IDbTransaction transaction)
        {
            string tableName = string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName;
            if (string.IsNullOrEmpty(Alias))
            {
                Alias = CreateAlias(tableName, TranslitizationManager.TransliterizeIt(Title, CurrentLanguage.ShortName), transaction);
            }
            else
            {
                Alias = CreateAlias(tableName, Alias, transaction);
            }

            // Reloads the stored index like Update(), but assigns it through the property, which
            // also sets _isSortIndexChanget.
            SortIndex = (long)ORM.DataQueries.GetScalar("SELECT SortIndex FROM " + tableName + " with (nolock) WHERE ID = " + ID, transaction);

            return base.Update(transaction);
        }

        protected override bool Insert()
        {
            bool res = false;

            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    // Same own-transaction wrapper as Delete(): rollback and false on any
                    // exception.
                    res = Insert(string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName, tran);
                    tran.Commit();
                    return res;
                }
                catch
                {
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        protected override bool Insert(string tableName)
        {
            bool res = false;

            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    res = Insert(tableName, tran);
                    tran.Commit();
                    return res;
                }
                catch
                {
                    tran.Rollback();
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        protected override bool Insert(IDbTransaction transaction)
        {
            return Insert(string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName, transaction);
        }

        protected override bool Insert(string tableName, IDbTransaction transaction)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            if (string.IsNullOrEmpty(tableName)) { throw new ArgumentException("tableName"); }

            // Unlike InsertIdentity, this always recomputes SortIndex as max + 1 for the scope,
            // ignores _isSortIndexChanget, and does no alias handling.
            if (!BaseInfo.ConfigSettings.GetExclusions(transaction, "NOSORTINDEX").Contains(tableName))
            {
                if (this is Item)
                {
                    SortIndex = Convert.ToInt64(ORM.DataQueries.GetScalar(string.Format("select isnull(max(SortIndex), 0) from {0} where GroupId = {1}", tableName, _groupId), transaction)) + 1;
                }
                else if (this is Group)
                {
                    SortIndex = Convert.ToInt64(ORM.DataQueries.GetScalar(string.Format("select isnull(max(SortIndex), 0) from {0} where ParentId = {1}", tableName, _groupId), transaction)) + 1;
                }
                else
                {
                    SortIndex = Convert.ToInt64(ORM.DataQueries.GetScalar(string.Format("select isnull(max(SortIndex), 0) from {0}", tableName), transaction)) + 1;
                }
            }

            return base.Insert(tableName, transaction);
        }

        #endregion

        public void MakeFirst()
        {
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    MakeFirst(tran);
                    tran.Commit();
                    return;
                }
                catch
                {
                    tran.Rollback();
                    return;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public virtual void MakeFirst(IDbTransaction transaction)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }

            string tableName = string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName;
            // Uses the smallest index in the whole table, not just among siblings, minus one. A
            // minimum of 1 gives 0, so indexes can drop to zero or below. A NULL result becomes 1.
            long? aid = (long?)ORM.DataQueries.GetScalar(string.Format("SELECT MIN(SortIndex) FROM {0}", tableName), transaction);
            
            if (aid == null)
            {
                aid = 1;
            }
            else
            {
                aid = (aid == null ? null : (long?)aid.Value - 1);
            }

            // The row is updated in the database first, then the in-memory value is set through
            // the property, which sets _isSortIndexChanget.
            ORM.DataQueries.Command(string.Format("update {0} set SortIndex = {1} where id = {2}", tableName, aid, ID), transaction);
            SortIndex = aid.Value;
        }

        public void MakeLast()
        {
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    MakeLast(tran);
                    tran.Commit();
                    return;
                }
                catch
                {
                    tran.Rollback();
                    return;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public virtual void MakeLast(IDbTransaction transaction)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }

            string tableName = string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName;
            // Mirror of MakeFirst: the largest index in the whole table plus one, with a NULL
            // result becoming 1.
            long? aid = (long?)ORM.DataQueries.GetScalar(string.Format("SELECT MAX(SortIndex) FROM {0}", tableName), transaction);

            if (aid == null)
            {
                aid = 1;
            }
            else
            {
                aid = (aid == null ? null : (long?)aid.Value + 1);
            }

            ORM.DataQueries.Command(string.Format("update {0} set SortIndex = {1} where id = {2}", tableName, aid, ID), transaction);
            SortIndex = aid.Value;
        }
        
        public void MoveUp()
        {
             using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    MoveUp(tran);
                    tran.Commit();
                    return;
                }
                catch
                {
                    tran.Rollback();
                    return;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public virtual void MoveUp(IDbTransaction transaction)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            // The check uses the in-memory index, so an object whose stored index differs from the
            // loaded one may still move.
            if (SortIndex == 1) { return; }
            string tableName = string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName;

            // Swaps with the nearest lower index in the whole table. With this row at 3 and
            // another at 2, this row first takes 2, then the other row at 2 gets the saved 3. With
            // no lower index, the row just drops by one and nothing else changes.
            string q = string.Format(@"      

                declare @oldSi bigint 
                SELECT @oldSi = SortIndex FROM {0} where id = {1}
      
                update {0} 
                set {0}.SortIndex = isnull((select top 1 gg.SortIndex 
							                from {0} gg 
							                where gg.SortIndex < {0}.SortIndex
							                order by SortIndex desc), {0}.SortIndex - 1)
                where {0}.Id = {1}

                update {0} 
                set {0}.SortIndex = @oldSi
                where {0}.Id != {1} and {0}.SortIndex = (select sortindex from {0} where {0}.Id = {1})
                
                select SortIndex from {0} where id = {1}
                ", tableName, ID);
            // The script's last SELECT returns the new stored index, which is copied back through
            // the property.
            SortIndex = Convert.ToInt64(ORM.DataQueries.GetScalar(ORM.DataProvider.GetNewDbCommand(q, transaction)));
        }

        public void MoveDown()
        {
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    tran = conn.BeginTransaction();
                    MoveDown(tran);
                    tran.Commit();
                    return;
                }
                catch
                {
                    tran.Rollback();
                    return;
                }
                finally
                {
                    conn.Close();
                }
            }
        }

        public virtual void MoveDown(IDbTransaction transaction)
        {
            if (transaction == null) { throw new ArgumentNullException("transaction"); }
            string tableName = string.IsNullOrEmpty(LastInteractionTableName) ? ORM.Core.GetDefaultTableName(this) : LastInteractionTableName;

            // Mirror of MoveUp: takes the nearest higher index in the whole table and gives its
            // old index to the row it displaced. With no higher index it adds one. There is no
            // early return at the top.
            string q = string.Format(@"        

                declare @oldSi bigint 
                SELECT @oldSi = SortIndex FROM {0} where id = {1}

                update {0} 
                set {0}.SortIndex = isnull((select top 1 gg.SortIndex 
							                from {0} gg 
							                where gg.SortIndex > {0}.SortIndex
							                order by SortIndex), {0}.SortIndex + 1)
                where {0}.Id = {1}

                update {0} 
                set {0}.SortIndex = @oldSi
                where {0}.Id != {1} and {0}.SortIndex = (select sortindex from {0} where {0}.Id = {1}) 
                
                select SortIndex from {0} where id = {1}
                ", tableName, ID);
            SortIndex = Convert.ToInt64(ORM.DataQueries.GetScalar(ORM.DataProvider.GetNewDbCommand(q, transaction)));
        }

        #region ICloneable Members
        /// <summary>
        /// Клонирование
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();

        /// <summary>
        /// MemberwiseClone copies each field. Reference fields such as the cached users and the
        /// language stay shared with the original.
        /// </summary>
        public object ShallowClone()
        {
            return MemberwiseClone();
        }
        #endregion

        #region Buffer
        /// <summary>
        /// Буфер объекта
        /// </summary>
        [PropertyMap(Ignore = true)]
        public string Buffer
        {
            // The mapping ignores it, so it is never stored and lives only in memory on the
            // instance.
            get { return _buffer; }
            set { _buffer = value; }
        }
        #endregion


        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Orders by SortIndex alone. Anything that is not a DbItem, null included, compares as
            // equal (0), so mixed lists keep no defined order for those elements.
            if (obj is DbItem)
            {
                if (SortIndex == (obj as DbItem).SortIndex) { return 0; }
                else if (SortIndex > (obj as DbItem).SortIndex) { return 1; }
                else { return -1; }
            }
            else { return 0; }
        }


        #endregion
    }
}
