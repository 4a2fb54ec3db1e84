/*
 * Keeps a process-wide store of User objects and answers lookups by ID, token, filial and name
 * pattern, either from memory or by querying the user catalog. It holds two stores. UsersCache
 * maps ID to user and is filled by ReloadCache, by token lookups and by RegisterUserInCache.
 * SortedUsers is a list in query order that only ReloadCache replaces, so the methods that read it
 * return nothing until the first reload.
 */
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Analytics;

using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.UtilsContainer;


namespace DRADELIN.Base.Users
{
    public class UserItemsFactory
    {
        /// <summary>
        /// Built lazily by Instance, where the lock and the second null check stop two threads that
        /// both saw null from each creating one.
        /// </summary>
        private static UserItemsFactory _instance;

        public static UserItemsFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (Lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new UserItemsFactory();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Can gain single entries between reloads, so it may hold users that SortedUsers lacks.
        /// </summary>
        private ConcurrentDictionary<long, User> UsersCache { get; } = new ConcurrentDictionary<long, User>();
        /// <summary>
        /// Replaced whole by ReloadCache and not changed in place here; empty until the first
        /// reload.
        /// </summary>
        private List<User> SortedUsers { get; set; } = new List<User>();
        private static readonly object Lock = new object();

        public UserItemsFactory() {}

        public ConcurrentDictionary<long, User> GetUsersCache()
        {
            return UsersCache;
        }

        /// <summary>
        /// Finds a user by the Guid in property 10. A null or empty token gives null, and text that
        /// is not a Guid makes the Guid constructor throw FormatException. From cache, a database
        /// hit on a miss is stored in UsersCache; with onlyEnabled, a user whose property 7 is true
        /// becomes null.
        /// </summary>
        public User GetUser(string token, bool fromCache = true, bool onlyEnabled = false, IDbTransaction transaction = null)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            User user = null;
            var tokenId = new Guid(token);

            if (fromCache == false)
            {
                Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 1L).
                    Condition(10L, tokenId);
                query.Transaction = transaction;
                if (onlyEnabled) query = query.Condition(7L, false);
                Item item = query.QueryItem();
                if (item != null)
                {
                    user = new User(item);
                }
            }
            else
            {
                // Linear scan of every cached user; each cached item needs a UIDProperty at key
                // 10, or the cast gives null and the access throws.
                user = UsersCache.Values.FirstOrDefault(x => (x.GetItem().Properties[10L] as UIDProperty).TypedValue == tokenId);
                if (user == null)
                {
                    Query query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 1L).
                   Condition(10L, tokenId);
                    query.Transaction = transaction;
                    Item item = query.QueryItem();
                    if (item != null)
                    {
                        user = new User(item);
                        if (UsersCache.ContainsKey(user.ID))
                        {
                            UsersCache[user.ID] = user;
                        }
                        else
                        {
                            UsersCache.AddOrUpdate(user.ID, user, (id, u) => u);
                        }
                    }
                }

                // Applied after caching, so a user rejected here stays in UsersCache.
                if (user != null && onlyEnabled)
                {
                    if ((user.GetItem().Properties[7L] as BooleanProperty).TypedValue)
                    {
                        user = null;
                    }
                }
            }

            return user;
        }

        /// <summary>
        /// обновляет профиль пользователя
        /// </summary>
        /// <param name="userId">код пользователя, профиль которого обновляется</param>
        /// <param name="profile">экземпляр профила</param>
        /// <param name="transaction">транзакция</param>
        public void UpdateUserProfile(long userId, UserProfileInfo profile, IDbTransaction transaction)
        {
            if (profile == null)
                return;

            // Loaded fresh from the database, so a cached User for this ID keeps its old profile
            // value.
            User user = GetUserFromDb(userId, transaction);
            if (user == null)
                return;

            Item item = user.GetItem() as Item;

            item.AliasProperties["UserProfileInfo"].ObjectValue = JsonConvert.SerializeObject(profile, Config.JsonDateFormatSettings);
            // A null profile or unknown user returns earlier without writing; a failed save throws
            // here.
            if (item.Update(transaction) == false)
                throw new Exception("ошибка сохранения профиля пользователя");
        }

        public void RegisterUserInCache(User user)
        {
            // Overwrites or adds by ID; SortedUsers is left unchanged.
            if (UsersCache.ContainsKey(user.ID))
                UsersCache[user.ID] = user;
            else
                UsersCache.TryAdd(user.ID, user);
        }

        /// <summary>
        /// Reloads every user from the database, enabled or not, and rebuilds both stores. Returns
        /// true with an empty error when TryCallDefault reports success, otherwise false with the
        /// exception text.
        /// </summary>
        public bool ReloadCache(IDbTransaction transaction, out string error)
        {
            if (ExceptionsEater.TryCallDefault(() =>
            {
                TransactionHelper.InTransaction(t => {
                    // The ID comparer keeps the first user of each ID, so a duplicated ID yields
                    // one entry in both stores.
                    var users = GetUsers(false, false, t).NotNull()
                        .Distinct(new UserEqualityComparer()).ToList();
                    // The list is assigned whole, then the dictionary is cleared and refilled from
                    // it.
                    SortedUsers = users;
                    UsersCache.Clear();
                    foreach (var user in SortedUsers)
                    {
                        UsersCache.TryAdd(user.ID, user);
                    }
                }, transaction);

            }, out var ex))
            {
                error = "";
                return true;
            }
            else
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Compares by ID only; two nulls are equal and null hashes to 0.
        /// </summary>
        private class UserEqualityComparer : IEqualityComparer<User>
        {
            public bool Equals(User x, User y)
            {
                return x?.ID == y?.ID;
            }

            public int GetHashCode(User obj)
            {
                return obj?.ID.GetHashCode() ?? 0;
            }
        }

        /// <summary>
        /// Keeps the filial's cached users whose property 27 reads true.
        /// </summary>
        public IEnumerable<User> GetDoverennostUser(long filialId)
        {
            return GetUsersForFilial(filialId)
                .NotNull().Where(u => true == u.CurrentItem.GetItemPropertyBool(27));
        }

        public IEnumerable<User> GetUsersForFilial(long filialId, bool onlyEnabled = false)
        {
            // Reads SortedUsers, so it reflects the last reload; null users and users without a
            // filial never match.
            return GetUsers(true, onlyEnabled).Where(u =>
            {
                if (u == null) return false;
                return u.GetUserFilial()?.ID == filialId;
            });
        }

        /// <summary>
        /// IDs of zero or below give null. With onlyCache a miss gives null; otherwise the user is
        /// read from the database without being cached, so each later miss queries again.
        /// </summary>
        public User GetUser(long userId, bool onlyCache = false, IDbTransaction transaction = null)
        {
            if (userId <= 0)
                return null;

            if (UsersCache.TryGetValue(userId, out var user) == true || onlyCache == true)
                return user;

            return GetUserFromDb(userId, transaction);
        }

        /// <summary>
        /// Example: ID 0 or an ID not found gives an empty string, and a found user with an empty
        /// FIO gives the placeholder text.
        /// </summary>
        public string GetUserFio(long userId, bool onlyCache = false, IDbTransaction transaction = null)
        {
            if (userId <= 0)
                return "";

            var fio = "";
            User user = null;
            if (UsersCache.TryGetValue(userId, out var cacheUser) || onlyCache)
            {
                user = cacheUser;
            }
            else
            {
                user = GetUserFromDb(userId, transaction);
            }

            if (user != null)
            {
                fio = string.IsNullOrEmpty(user.FIO) ? "неизвестно" : user.FIO;
            }

            return fio;
        }

        /// <summary>
        /// The Select is deferred, so lookups rerun on every enumeration and need the transaction
        /// still open; unknown IDs give null items in place.
        /// </summary>
        public IEnumerable<User> GetUsersByIds(IEnumerable<long> userIds, bool onlyCache = false, IDbTransaction transaction = null)
        {
            if (userIds == null)
                return null;

            return userIds.Select(id => GetUser(id, onlyCache, transaction));
        }

        public IEnumerable<string> GetUsersFioByIds(IEnumerable<long> userIds, bool onlyCache = false, IDbTransaction transaction = null)
        {
            if (userIds == null)
                return null;

            return userIds.Select(id => GetUserFio(id, onlyCache, transaction));
        }

        /// <summary>
        /// Returns the first catalog item with this ID, or null when none matches.
        /// </summary>
        public User GetUserFromDb(long userId, IDbTransaction transaction)
        {
            return TransactionHelper.InTransaction(t =>
            {
                var items = new Query(BaseInfo.ConfigSettings.DefaultLanguage, BaseInfo.ConfigSettings.UserCatalog)
                {
                    Transaction = t
                }.Condition(DbItemField.ID, userId).QueryItems().Values.NotNull();

                return items.Select(i => new User(i)).FirstOrDefault();
            }, transaction);
        }

        /// <summary>
        /// From cache without onlyEnabled, the live SortedUsers list is returned, not a copy. It
        /// is replaced, not changed, on reload, and edits by callers alter the cache.
        /// </summary>
        public IEnumerable<User> GetUsers(bool fromCache = true, bool onlyEnabled = false, IDbTransaction transaction = null)
        {
            if (fromCache)
            {
                if (onlyEnabled)
                {
                    return SortedUsers.Where(x => (x.CurrentItem.Properties[7L] as BooleanProperty).TypedValue == false).ToList();
                }
                return SortedUsers;
            }
            // Goes to the private database overload; its User wrappers are built lazily, so each
            // enumeration creates new objects.
            return GetUsers(null, onlyEnabled, transaction);
        }

        public IEnumerable<User> GetUsers(string searchPattern, bool fromCache = true, bool onlyEnabled = false, IDbTransaction transaction = null)
        {
            // Reads UsersCache rather than SortedUsers, so order is the dictionary's and users
            // added outside reloads are included.
            if (fromCache)
            {
                var users = UsersCache.Values.ToList();
                if (onlyEnabled)
                {
                    users = users.Where(x => (x.CurrentItem.Properties[7L] as BooleanProperty).TypedValue == false).ToList();
                }

                if (string.IsNullOrEmpty(searchPattern) == false)
                {
                    // Case-insensitive substring match; the pattern "IV" matches the FIO "Ivanov".
                    users = users.Where(x => x.FIO.ToLower().IndexOf(searchPattern.ToLower())>=0).ToList();
                }

                return users;
            }
            // The database path filters with LIKE instead and is materialized here.
            return GetUsers(searchPattern, onlyEnabled, transaction).ToList();
        }

        /// <summary>
        /// запрашивает из в БД список пользователей
        /// </summary>
        /// <param name="textPattern">текст для фильтрации</param>
        /// <param name="transaction"></param>
        private IEnumerable<User> GetUsers(string textPattern, bool onlyEnabled = false, IDbTransaction transaction = null)
        {
            var query = GetUsersQuery(textPattern, onlyEnabled);
            query.Transaction = transaction;
            return query.QueryItems().Values.NotNull().Select(i => new User(i));
        }

        /// <summary>
        /// Only builds the query: onlyEnabled requires property 7 false, a pattern requires FIO to
        /// contain it, and ordering by Familiya applies only when SortUsersByFio is exactly "1".
        /// </summary>
        public Query GetUsersQuery(string textPattern, bool onlyEnabled = false)
        {
            var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, BaseInfo.ConfigSettings.UserCatalog);

            if (onlyEnabled)
                query.Condition(7L, false);

            if (!string.IsNullOrEmpty(textPattern))
                query.Condition(BaseInfo.ConfigSettings.FIOProperty, SearchSign.LIKE, "%" + textPattern + "%");


            if (Filials.Config.SortUsersByFio == "1")
                query.OrderBy("Familiya");

            return query;
        }

        public IEnumerable<UserProxy> GetUsersProxy(string searchPatter, bool fromCache = true, bool onlyEnabled = false, IDbTransaction transaction = null)
        {
            return GetUsers(searchPatter, fromCache, onlyEnabled, transaction).Select(u => new UserProxy(u));
        }

        /// <summary>
        /// Writes the Guid from Config.RestoreGuidString into property 10 of each user matched with
        /// onlyEnabled, so old tokens stop matching; the first failed update throws and stops the
        /// loop.
        /// </summary>
        public void ResetSessionKey(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var guid = new Guid(Config.RestoreGuidString);
                foreach (User user in GetUsers(false, true, t))
                {
                    user.CurrentItem.Properties[10L].ObjectValue = guid;
                    if (user.GetItem().Update(t) == false)
                    {
                        throw new Exception("Ошибка сохранения профиля в БД, профиль: " + user.ID);
                    }
                }

                // The cached list's User objects get the same value in memory, so cached token
                // lookups agree without a reload.
                foreach (var user in GetUsers(true, true, t))
                {
                    user.CurrentItem.Properties[10L].ObjectValue = guid;
                }

            }, transaction);
        }
    }
}
