/*
 * Process-wide cache of user roles keyed by role id, reached through a lazily created singleton.
 * ReloadCache reads all roles and all module settings in one transaction and groups the settings
 * by role and module id. It then clears the cache and registers one UserRoleCacheItem per role.
 * RegisterData, GetById, GetAll and RemoveData read or edit single entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.UserRoles {
    public class UserRolesCacheManager {
        private static UserRolesCacheManager _instance;

        /// <summary>
        /// Creation is double-checked under the static Lock, so concurrent first callers share one
        /// instance.
        /// </summary>
        public static UserRolesCacheManager Instance {
            get {
                if (_instance == null) {
                    lock (Lock) {
                        if (_instance == null) {
                            _instance = new UserRolesCacheManager();
                        }
                    }
                }
                return _instance;
            }
        }

        private ConcurrentDictionary<string, IUserRole> Cache { get; } =
            new ConcurrentDictionary<string, IUserRole>();

        private UserRolesCacheManager() {
        }

        public bool ReloadCache(IDbTransaction transaction = null) {
            Exception ex;
            return ExceptionsEater.TryCallDefault(() => {
                IEnumerable<IUserRole> roles = null;
                Dictionary<string, Dictionary<string, IRoleModuleSetting>> settings = null;
                TransactionHelper.InTransaction(t => {
                    roles = new UserRoleItemsFactory().GetAll(false, t).ToList();
                    // Settings are grouped by RoleId and then keyed by ModuleId. Two settings with
                    // the same role and module would make ToDictionary throw.
                    settings = new RoleModuleSettingItemsFactory().GetAll(t).GroupBy(s => s.RoleId)
                        .ToDictionary(g => g.Key, 
                            g => g.ToDictionary(s => s.ModuleId, s => (IRoleModuleSetting) s));
                }, transaction);
                Cache.Clear();
                foreach (var role in roles) {
                    // Roles with no stored settings get an empty dictionary, so every role is
                    // still cached and its levels fall back to None or the all-modules override.
                    RegisterData(role, settings.ContainsKey(role.Id)
                        ? settings[role.Id]
                        : new Dictionary<string, IRoleModuleSetting>());
                }
            }, out ex);
        }

        public void RegisterData(IUserRole role, Dictionary<string, IRoleModuleSetting> settings) {
            if (role == null) {
                throw new ArgumentNullException(nameof(role));
            }
            if (settings == null) {
                throw new ArgumentNullException(nameof(settings));
            }
            var item = new UserRoleCacheItem(role, settings);
            Cache.AddOrUpdate(role.Id, item, (id, i) => i);
        }

        public IUserRole GetById(string id) {
            IUserRole item;
            // An unknown id returns null. A null id makes ConcurrentDictionary throw.
            if (!Cache.TryGetValue(id, out item)) {
                return null;
            }
            return item;
        }

        public IEnumerable<IUserRole> GetAll() {
            // Returns a snapshot list, so callers can enumerate it while other threads change the
            // cache.
            return Cache.Values.ToList();
        }

        public void RemoveData(string id) {
            IUserRole item;
            Cache.TryRemove(id, out item);
        }

        private static readonly object Lock = new object();
    }
}
