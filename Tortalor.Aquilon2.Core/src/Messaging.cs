/*
 * Runs a message subsystem on the catalog model: messages are items of one dedicated catalog, and
 * each message category is a group in it. The catalog id is read once from the SystemSettings
 * values and cached in a static field. Category groups are loaded lazily into a static,
 * title-keyed dictionary that Messaging and UserMessage share. InitMessaging runs once, in a
 * single transaction, to create the catalog, the four default categories and the ToUser,
 * ParentMessage and FromUserName properties that messages rely on. Every GetMessages overload
 * builds a FilterManager and LoadingArguments, then wraps the items from Item.GetItems as
 * UserMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Tortalor.Aquilon2.Core
{
    [Serializable]
    public static class Messaging
    {
        /// <summary>
        /// Zero means the id has not been loaded yet. A stored id of zero would therefore be read
        /// from the database again on every access.
        /// </summary>
        private static long _messagingCatalogId = 0;

        public static long MessCatId
        {
            get
            {
                // The first read parses the stored setting and caches it. A value that is not a
                // number makes long.Parse throw.
                if (_messagingCatalogId == 0)
                {
                    _messagingCatalogId =
                        long.Parse(DbInfo.GetValue("SystemSettings", "MessagingCatalogId"));
                }
                return _messagingCatalogId;
            }
            private set {
                // The setting is written to the database before the cache is updated, so the cache
                // changes only if that write does not throw.
                DbInfo.SetValue("SystemSettings", "MessagingCatalogId", value.ToString());
                _messagingCatalogId = value;
            }
        }

        /// <summary>
        /// This is captured once when the class initializes. Later changes to the configured
        /// default language do not reach the queries and groups that use cl.
        /// </summary>
        internal static ContentLanguage cl = Core.BaseInfo.ConfigSettings.DefaultLanguage; 

        #region Категории сообщений

        /// <summary>
        /// Null until the first load. AddCategory(title, tran) and UserMessage.Category test this
        /// field directly, so that when it is still null they load the categories with their own
        /// transaction.
        /// </summary>
        internal static Dictionary<string, Category> _categories = null;
        internal static Dictionary<string, Category> pCategories
        {
            get {
                // On first access the groups are loaded with no transaction.
                if (_categories == null) {
                    _categories = GetCategories(null);
                }

                return Messaging._categories;
            }
            set { _categories = value; }
        }

        /// <summary>
        /// Получить Id группы соответсвующей категории сообщения
        /// </summary>
        /// <param name="name">Название категории</param>
        /// <returns></returns>
        public static long GetCategoryId(string name)
        {
            // Returns -1 both for an unknown name and for a category whose group is null; for
            // example, GetCategoryId("Nope") returns -1.
            if (pCategories.ContainsKey(name) && pCategories[name].gp !=null) {
                return pCategories[name].gp.ID;
            }
            else {
                return -1;
            }
        }

        /// <summary>
        /// Получить список категорий сообщений
        /// </summary>
        public static List<string> Categories {
            // Returns a new list on each call, so a caller can change it without touching the
            // cache.
            get { return new List<string>(pCategories.Keys); }
        }

        /// <summary>
        /// Инициализировать систему сообщений
        /// </summary>
        /// <param name="owner">текущий пользователь</param>
        /// <returns></returns>
        public static bool InitMessaging(User owner)
        {
            CatalogsCache.IsUseCache = false;
            bool result = true;
            using (IDbConnection conn = KORM.ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction tran = null;
                try
                {
                    conn.Open();
                    // Every step below runs in this transaction, which is committed only after the
                    // categories have been reloaded through it.
                    tran = conn.BeginTransaction();
                    
                    //Создаем каталог
                    Catalog cat = new Catalog(cl, "Messaging subsystem", "Messaging", owner);
                    cat.IsSystem = true;
                    cat.Type = CatalogType.None;
                    // cat.ID is read right after this insert to store the setting and to set
                    // MessCatId.
                    cat.InsertIdentity(tran);
                    
                    //Сохраняем Id каталога в БД
                    DbInfo.AddValue("SystemSettings", "MessagingCatalogId", cat.ID.ToString());
                    // The id was just added to SystemSettings through DbInfo.AddValue. The
                    // MessCatId setter writes it again and fills the static cache, so the
                    // categories and properties below go to the new catalog. Neither DbInfo call
                    // takes the transaction.
                    MessCatId = cat.ID; 

                    //Создаем категории сообщений
                    AddCategory("Errors", tran);
                    // The first AddCategory call finds _categories still null and loads it through
                    // tran. A title that already exists returns false without an exception and
                    // does not stop the setup.
                    AddCategory("Warnings", tran);
                    AddCategory("Messages", tran);
                    AddCategory("Logs", tran);

                    //Создаем доп группу свойств в каталоге "Messaging subsystem"
                    PropertiesGroup ProperiesGroup = new PropertiesGroup(cl, MessCatId);
                    // One global, non-group properties group in the messaging catalog holds the
                    // three message properties created below.
                    ProperiesGroup.Title = "Message properties";
                    ProperiesGroup.IsGroup = false;
                    ProperiesGroup.IsGlobal = true;
                    ProperiesGroup.InsertIdentity(tran);

                    //Создаем свойства, относящиеся к сообщениям в каталоге "Messaging subsystem"
                    new IntegerProperty(cl, MessCatId) { 
                        // UserMessage reads these properties through Item.AliasProperties under
                        // the keys ToUser, ParentMessage and FromUserName. The recipient filter in
                        // GetMessages looks up ToUser by name in the messaging catalog.
                        Title = "ToUser", PropertiesGroupId = ProperiesGroup.ID, IsGlobal = true, IsGroup = false, 
                    }.InsertIdentity(tran);
                    new IntegerProperty(cl, MessCatId) {
                        Title = "ParentMessage", PropertiesGroupId = ProperiesGroup.ID, IsGlobal = true, IsGroup = false, 
                    }.InsertIdentity(tran);
                    // Uses the configured default language directly rather than cl. The two differ
                    // only if the configuration changed after the class initialized.
                    new StringProperty(BaseInfo.ConfigSettings.DefaultLanguage, MessCatId) {
                        Title = "Имя пользователя", Description = "Имя пользователя, от которого исходит сообщение", Alias = "FromUserName",
                        IsGlobal = true, IsGroup = false, PropertiesGroupId = ProperiesGroup.ID, 
                    }.InsertIdentity(tran);


                    // Reloads the categories through the same transaction, so the cached groups
                    // carry the ids assigned during this setup.
                    pCategories = GetCategories(tran);
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // tran is still null when Open or BeginTransaction failed, so there is nothing
                    // to roll back.
                    if (tran != null) {
                        tran.Rollback();
                    }

                    // In ThrowOut mode the caller receives the exception. Otherwise a log entry is
                    // inserted without the rolled-back transaction and false is returned.
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut) {
                        throw ex;
                    }
                    else {
                        new Logs(1, "Cannot init messaging subsystem, Error: " + ex.Message, ex.StackTrace).InsertIdentity();
                        result = false;
                    }

                    
                }
                finally
                {
                    conn.Close();
                }
            }
            CatalogsCache.IsUseCache = true;

            return result; 
        }

        /// <summary>
        /// Добавить новую категорию сообщений 
        /// </summary>
        /// <param name="title">Название новой категории</param>
        /// <returns>true - если все прошло успешно</returns>
        public static bool AddCategory(string title)
        {
            // A duplicate title returns false. The new group enters the cache only when
            // Category.InsertIdentity reports a non-empty alias.
            if (pCategories.ContainsKey(title))
                return false;

            Category cat = new Category(title);
            if (cat.InsertIdentity()) {
                pCategories.Add(title, cat);
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Добавить новую категорию сообщений 
        /// </summary>
        /// <param name="title">Название новой категории</param>
        /// <param name="tran">Транзакция сохранения</param>
        /// <returns>true - если все прошло успешно</returns>
        public static bool AddCategory(string title, IDbTransaction tran)
        {
            // Tests the field instead of pCategories, so that the first load goes through tran
            // rather than through a load with no transaction.
            if (_categories == null) {
                pCategories = GetCategories(tran);
            }

            if (pCategories.ContainsKey(title))
                return false;

            Category cat = new Category(title);
            if (cat.InsertIdentity(tran)) {
                pCategories.Add(title, cat);
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Удалить категорию сообщений
        /// </summary>
        /// <param name="title">Название удаляемой категории</param>
        /// <returns>true - если все прошло успешно</returns>
        public static bool RemoveCategory(string title)
        {
            // The indexer throws KeyNotFoundException for an unknown title. The cache entry is
            // removed only when Delete reports success.
            Category cat = pCategories[title];

            if (cat.Delete())
            {
                pCategories.Remove(title);
                return true; 
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Удалить категорию сообщений
        /// </summary>
        /// <param name="title">Название удаляемой категории</param>
        /// <param name="tran">Транзакция удаления</param>
        /// <returns>true - если все прошло успешно</returns>
        public static bool RemoveCategory(string title, IDbTransaction tran)
        {
            Category cat = pCategories[title];

            // Category.Delete(tran) always returns true, so the entry leaves the cache whenever no
            // exception is thrown, before the caller commits the transaction.
            if (cat.Delete(tran))
            {
                pCategories.Remove(title);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Получить список категорий
        /// </summary>
        /// <param name="tran"></param>
        /// <returns></returns>
        internal static Dictionary<string, Category> GetCategories(IDbTransaction tran)
        {
            // Each group that Group.GetGroups returns for the messaging catalog becomes a category
            // keyed by its title. Two groups with the same title make Dictionary.Add throw
            // ArgumentException.
            Dictionary<string, Category> dict = new Dictionary<string, Category>();

            Dictionary<long, Group> dg = Group.GetGroups(cl, MessCatId, 0, HolderStatus.All, tran);
            foreach (Group g in dg.Values)
            {
                dict.Add(g.Title, new Category(g));
            }

            return dict;
        }
        #endregion

        #region работа с сообщениями

        /// <summary>
        /// Получить Сообщения по их категории
        /// </summary>
        /// <param name="category">Категория сообщений</param>
        /// <returns>List<UserMessage></returns>
        public static List<UserMessage> GetMessages(string category)
        {
            // Uses no transaction and passes -1 for the parent, so only the category filter
            // applies.
            return GetMessages(category, (IDbTransaction)null);
        }

        /// <summary>
        /// Получить Сообщения по их категории
        /// </summary>
        /// <param name="category">Категория сообщений</param>
        /// <param name="tran"></param>
        /// <returns>List<UserMessage></returns>
        public static List<UserMessage> GetMessages(string category, IDbTransaction tran)
        {
            FilterManager fm = new FilterManager(Messaging.cl, MessCatId);
            // A parent of -1 makes the private overload restrict results to the category's group
            // tree.
            return GetMessages(fm, category, -1, tran);
        }


        /// <summary>
        /// Получить Сообщения по их категории
        /// </summary>
        /// <param name="category">Категория сообщений</param>
        /// <param name="parentMessage">Id родительского сообщения
        /// Если не нужно использовать фильтр по родительскому сообщению - указать -1</param>
        /// <returns>List<UserMessage></returns>
        public static List<UserMessage> GetMessages(string category, long parentMessage)
        {
            // Delegates with no transaction; the parentMessage rule is the one the private
            // overload applies.
            return GetMessages(category, parentMessage, (IDbTransaction)null);
        }

        /// <summary>
        /// Получить Сообщения по их категории
        /// </summary>
        /// <param name="category">Категория сообщений</param>
        /// <param name="parentMessage">Id родительского сообщения
        /// Если не нужно использовать фильтр по родительскому сообщению - указать -1</param>
        /// <param name="tran"></param>
        /// <returns>List<UserMessage></returns>
        public static List<UserMessage> GetMessages(string category, long parentMessage, IDbTransaction tran)
        {
            FilterManager fm = new FilterManager(Messaging.cl, MessCatId);
            return GetMessages(fm, category, parentMessage, tran);
        }

        /// <summary>
        /// Получить Сообщения по их категории
        /// </summary>
        /// <param name="category">Категория сообщений</param>
        /// <param name="sourceUser">Id пользователя - создателя сообщения</param>
        /// <param name="destUser">Id пользователя, которому адресовано сообщение</param>
        /// <param name="parentMessage">Id родительского сообщения</param>
        /// <returns>List<UserMessage></returns>
        public static List<UserMessage> GetMessages(string category, long sourceUser, long destUser, long parentMessage)
        {
            return GetMessages(category, sourceUser, destUser, parentMessage, (IDbTransaction)null);
        }

        /// <summary>
        /// Получить Сообщения по их категории
        /// </summary>
        /// <param name="category">Категория сообщений</param>
        /// <param name="sourceUser">Id пользователя - создателя сообщения</param>
        /// <param name="destUser">Id пользователя, которому адресовано сообщение</param>
        /// <param name="parentMessage">Id родительского сообщения</param>
        /// <param name="tran"></param>
        /// <returns>List<UserMessage></returns>
        public static List<UserMessage> GetMessages(string category, long sourceUser, long destUser, long parentMessage, IDbTransaction tran)
        {
            FilterManager fm = new FilterManager(Messaging.cl, MessCatId);
            // A value of -1 skips the sender or the recipient condition. The sender is matched on
            // the item owner, and the recipient on the ToUser property in the messaging catalog.
            if (sourceUser != -1) {
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.OwnerId, SearchSign.Equal, LogicOperators.AND, sourceUser));
            }
            if (destUser != -1)
            {
                fm.Conditions.Add(
                    new SearchCondition("ToUser", MessCatId, SearchSign.Equal, LogicOperators.AND, destUser));
            }

            return GetMessages(fm, category, parentMessage, tran);
        }

        /// <summary>
        /// Получить Сообщения по их категории
        /// </summary>
        /// <param name="fm">Фильтр пользователя</param>
        /// <param name="category">Категория сообщений</param>
        /// <param name="parentMessage">Id родительского сообщения
        /// Если не нужно использовать фильтр по родительскому сообщению - указать -1</param>
        /// <param name="tran"></param>
        /// <returns>List<UserMessage></returns>
        private static List<UserMessage> GetMessages(FilterManager fm, string category, long parentMessage, IDbTransaction tran)
        {
            //если родительское сообщение не задано - добавляем условия выборки по категории
            if (parentMessage == -1) {
                // The category is used only when no parent is given: the group condition covers
                // the category group and all of its subgroups. An unknown category throws
                // KeyNotFoundException here. When a parent is given, the category argument is
                // ignored.
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.GroupId, SearchSign.In, LogicOperators.AND, SearchCondition.AllSubGroups(MessCatId, pCategories[category].gp.ID)));
            }

            LoadingArguments args = new LoadingArguments(MessCatId);
            args.currentLanguage = cl;
            // args.groupId receives the parent message id, or -1 when there is no parent. Only
            // active holders are loaded, in the language held in cl.
            args.groupId = parentMessage;
            args.holderStatus = HolderStatus.Active;
            args.filterManager = fm;
            args.transaction = tran;

            // The loaded items are wrapped as UserMessage objects through
            // DataElement.ItemsToElements.
            return DataElement.ItemsToElements<UserMessage>(Item.GetItems(args).Values);
        }

        /// <summary>
        /// Получить сообщения в заданной категории, фильтруя и сортируя их по заданным условиям
        /// </summary>
        /// <param name="category">Категория сообщений</param>
        /// <param name="fromUserId">Пользователь, который создал сообщения</param>
        /// <param name="title">Фильтр по заголовку</param>
        /// <param name="descr">Фильтр по описанию</param>
        /// <param name="dateFrom">Дата начала публикации</param>
        /// <param name="dateTo">Дата окончания публикации</param>
        /// <param name="pageNumber">Номер страницы в постраничном выводе</param>
        /// <param name="pageSize">Размер страницы для загрузки</param>
        /// <param name="pageCount">Количество страниц загружено</param>
        /// <returns>Список сообщений в заданной категории, отфильтрованных по заданным критериям</returns>
        public static List<UserMessage> GetMessages(string category, long fromUserId, string title, string descr, 
            DateTime dateFrom, DateTime dateTo, long pageNumber, long pageSize, out long pageCount)
        {
            // Unlike the overloads above, an unknown category is not an error: groupId stays -1
            // and no category filter is applied. holderStatus and the transaction are left at the
            // LoadingArguments defaults.
            LoadingArguments args = new LoadingArguments(MessCatId);

            FilterManager fm = new FilterManager(BaseInfo.ConfigSettings.DefaultLanguage, MessCatId);
            // The sender filter applies only to positive ids, so both 0 and -1 mean any sender.
            if (fromUserId > 0) {
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.OwnerId, SearchSign.Equal, LogicOperators.AND, fromUserId));
            }
            // DateTime.MinValue leaves that bound open. Both bounds are inclusive on the creation
            // date.
            if (dateFrom != DateTime.MinValue)
            {
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.CreationDate, SearchSign.GreaterOrEqual, LogicOperators.AND, dateFrom));
            }
            if (dateTo != DateTime.MinValue)
            {
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.CreationDate, SearchSign.LowerOrEqual, LogicOperators.AND, dateTo));
            }
            if (!string.IsNullOrEmpty(title))
            {
                // Title and description are substring matches ANDed together. The caller's text is
                // placed between % signs as given, so any % or _ in it acts as a LIKE wildcard.
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.Title, SearchSign.LIKE, LogicOperators.AND, "%" + title + "%"));
            }
            if (!string.IsNullOrEmpty(descr))
            {
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.Description, SearchSign.LIKE, LogicOperators.AND, "%" + descr + "%"));
            }

            SortManager sm = new SortManager();
            sm.Conditions = new List<SortCondition>();
            // Results are sorted newest first by creation date.
            sm.Conditions.Add(new SortCondition(DbItemField.CreationDate, SortModes.DESC));
            args.sortManager = sm;

            long groupId = -1;
            if (pCategories.ContainsKey(category)) {
                groupId = pCategories[category].gp.ID;
            }

            args.filterManager = fm;
            args.groupId = groupId;
            args.pageNumber = pageNumber;
            args.pageSize = pageSize;
            // Item.GetItems fills pageCount for the requested page size and returns the items of
            // pageNumber.
            return DataElement.ItemsToElements<UserMessage>(Item.GetItems(args, out pageCount).Values);
        }

        /// <summary>
        /// Получить сообщения в заданной категории, фильтруя и сортируя их по заданным условиям
        /// </summary>
        /// <param name="category">Категория сообщений</param>
        /// <param name="fromUserId">Пользователь, который создал сообщения</param>
        /// <param name="filter">Фильтр либо по заголовку, либо по описанию сообщения</param>
        /// <param name="dateFrom">Дата начала публикации</param>
        /// <param name="dateTo">Дата окончания публикации</param>
        /// <param name="pageNumber">Номер страницы в постраничном выводе</param>
        /// <param name="pageSize">Размер страницы для загрузки</param>
        /// <param name="pageCount">Количество страниц загружено</param>
        /// <returns>Список сообщений в заданной категории, отфильтрованных по заданным критериям</returns>
        public static List<UserMessage> GetMessages(string category, long fromUserId, string filter,
            DateTime dateFrom, DateTime dateTo, long pageNumber, long pageSize, out long pageCount)
        {
            LoadingArguments args = new LoadingArguments(MessCatId);

            FilterManager fm = new FilterManager(BaseInfo.ConfigSettings.DefaultLanguage, MessCatId);
            if (fromUserId > 0)
            {
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.OwnerId, SearchSign.Equal, LogicOperators.AND, fromUserId));
            }
            if (dateFrom != DateTime.MinValue)
            {
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.CreationDate, SearchSign.GreaterOrEqual, LogicOperators.AND, dateFrom));
            }
            if (dateTo != DateTime.MinValue)
            {
                fm.Conditions.Add(
                    new SearchCondition(DbItemField.CreationDate, SearchSign.LowerOrEqual, LogicOperators.AND, dateTo));
            }
            if (!string.IsNullOrEmpty(filter))
            {
                // Grouping condition: its SubConditions match the filter text in Title or, through
                // OR, in Description. The group as a whole is ANDed with the sender and date
                // conditions.
                var sc = new SearchCondition(1, SearchSign.Equal, LogicOperators.AND, 0);
                sc.SubConditions = new List<SearchCondition>();
                sc.SubConditions.Add(new SearchCondition(DbItemField.Title, SearchSign.LIKE, LogicOperators.AND, "%" + filter + "%"));
                sc.SubConditions.Add(new SearchCondition(DbItemField.Description, SearchSign.LIKE, LogicOperators.OR, "%" + filter + "%"));
                fm.Conditions.Add(sc);
            }

            SortManager sm = new SortManager();
            sm.Conditions = new List<SortCondition>();
            sm.Conditions.Add(new SortCondition(DbItemField.CreationDate, SortModes.DESC));
            args.sortManager = sm;

            long groupId = -1;
            if (pCategories.ContainsKey(category))
            {
                groupId = pCategories[category].gp.ID;
            }

            args.filterManager = fm;
            args.groupId = groupId;
            args.pageNumber = pageNumber;
            args.pageSize = pageSize;
            return DataElement.ItemsToElements<UserMessage>(Item.GetItems(args, out pageCount).Values);
        }

        /// <summary>
        /// Получить сообщения в заданной категории, фильтруя и сортируя их по заданным условиям
        /// </summary>
        /// <param name="category">Категория сообщений</param>
        /// <param name="fromUserId">Пользователь, который создал сообщения</param>
        /// <param name="filter">Фильтр либо по заголовку, либо по описанию сообщения</param>
        /// <param name="pageNumber">Номер страницы в постраничном выводе</param>
        /// <param name="pageSize">Размер страницы для загрузки</param>
        /// <param name="pageCount">Количество страниц загружено</param>
        /// <returns>Список сообщений в заданной категории, отфильтрованных по заданным критериям</returns>
        public static List<UserMessage> GetMessages(string category, long fromUserId, string filter, long pageNumber, long pageSize, out long pageCount)
        {
            // Passing MinValue for both dates leaves the date range open.
            return GetMessages(category, fromUserId, filter, DateTime.MinValue, DateTime.MinValue, pageNumber, pageSize, out pageCount);
        }


        #endregion
    }

    /// <summary>
    /// Wraps one group of the messaging catalog. A title alone gives an unsaved group with ParentId
    /// 0 until InsertIdentity runs.
    /// </summary>
    internal class Category
    {
        internal Group gp;
        public Category(string title)
        {
            gp = new Group(Messaging.cl, Messaging.MessCatId);
            gp.ParentId = 0;
            gp.Title = title;
        }
        public Category(Group group)
        {
            gp = group;    
        }

        public bool InsertIdentity()
        {
            gp.InsertIdentity();
            // Success is judged by a non-empty Alias after the insert, not by a return value from
            // the group.
            return !string.IsNullOrEmpty(gp.Alias);
        }

        public bool InsertIdentity(IDbTransaction tran)
        {
            gp.InsertIdentity(tran);
            return !string.IsNullOrEmpty(gp.Alias);
        }

        public bool Delete()
        {
            // Because && short-circuits, Erase runs only after Delete succeeds.
            if (gp.Delete() && gp.Erase()) {
                return true;
            }else
            {
                return false; 
            }
        }

        public bool Delete(IDbTransaction tran)
        {
            // The results of Delete and Erase are not checked; true is returned whenever neither
            // call throws.
            gp.Delete(tran);
            gp.Erase(tran);
            return true;
        }
    }

    /// <summary>
    /// A message is an Item in the messaging catalog. Its sender is the item's owner, and its
    /// category is the item's group.
    /// </summary>
    public class UserMessage : DataElement
    {
        /// <summary>
        /// The name is held here until Insert, because the FromUserName setter only stores it in
        /// this field.
        /// </summary>
        private string _fromUserName = "";
        public UserMessage()
        {
            // Reading MessCatId here loads it from SystemSettings if it is not cached yet.
            this.Item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, Messaging.MessCatId);
        }

        public UserMessage(long id)
        {
            this.Item = new Item(BaseInfo.ConfigSettings.DefaultLanguage, Messaging.MessCatId, id);
        }

        public UserMessage(Item it)
        {
            this.Item = it;
        }

        /// <summary>
        /// Пользователь, от которого отправлено сообщение 
        /// </summary>
        public long FromUser {
            get{ return Item.OwnerId; }
            set { Item.OwnerId = value; }
        }

        /// <summary>
        /// Id Пользователь, которому сообщение адресовано
        /// </summary>
        public long ToUser {
            // The cast unboxes, so it throws InvalidCastException unless the stored object is a
            // boxed long; a boxed int, for example, fails.
            get{ return (long)Item.AliasProperties["ToUser"].ObjectValue; }
            set { Item.AliasProperties["ToUser"].ObjectValue = value; }
        }

        /// <summary>
        /// Логин пользователя, от которого исходит сообщение
        /// </summary>
        public string FromUserName {
            // The getter reads the stored property, but the setter fills only _fromUserName. A
            // value set after Insert is not saved by this class.
            get { return Item.AliasProperties["FromUserName"].StringValue; }
            set {
                _fromUserName = value;
            }
        }

        public override long Insert()
        {
            // The base insert runs first. Then the name is written into the property, and the item
            // is saved again with Update.
            long res = base.Insert();

            //Сохранем в свойство логин username пользователя
            Item.AliasProperties["FromUserName"].StringValue = _fromUserName;
            Item.Update();

            return res;
        }

        /// <summary>
        /// Категория сообщения
        /// </summary>
        public string Category {
            get
            {
                //проверяем был ли заполнен список категорий сообщений. Если нет - заполняем
                if (Messaging._categories == null) {
                    // Loads with this element's Transaction while the shared cache is still empty.
                    Messaging.pCategories = Messaging.GetCategories(Transaction);
                }

                //Ищем нужную категорию
                foreach (Category cat in Messaging.pCategories.Values) {
                    // Looks for a category whose group id equals the item's group. A group that is
                    // not itself a category, such as a subgroup, gives null.
                    if (cat.gp.ID == this.GroupId) {
                        return cat.gp.Title; 
                    }
                }
                return null;
            }
            set
            {
                //проверяем был ли заполнен список категорий сообщений. Если нет - заполняем
                if (Messaging._categories == null)
                {
                    Messaging.pCategories = Messaging.GetCategories(Transaction);
                }

                // An unknown category title throws KeyNotFoundException.
                this.GroupId = Messaging.pCategories[value].gp.ID;
            }
        }

        /// <summary>
        /// Идентификатор родительского сообщения, к которому данное сообщение является ответом
        /// </summary>
        public long ParentMessage {
            // The same unboxing rule as ToUser applies: the stored object must be a boxed long.
            get { return (long)Item.AliasProperties["ParentMessage"].ObjectValue;}
            set { Item.AliasProperties["ParentMessage"].ObjectValue = value; } 
        }
    }
}
