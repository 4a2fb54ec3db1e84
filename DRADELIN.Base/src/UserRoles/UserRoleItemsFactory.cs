/*
 * Data access for user roles, built on the generic task items factory and bound to the UserRole
 * table. Reads come either from UserRolesCacheManager or straight from storage, and both paths are
 * sorted by SortIndex. Deleting a role, synchronously or asynchronously, first removes the role's
 * module settings and then the role, all under one transaction object. GetTabModulesForUserRole
 * builds a comma-separated list of tab page names for a role.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.ModuleViewSettings;
using DRADELIN.Base.Modules;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.UserRoles {
    public class UserRoleItemsFactory : DefaultMyVerySmartTaskItemsFactory<UserRole, string> {
        protected override string TableName => "UserRole";

        /// <summary>
        /// Passing fromCache=false bypasses the cache and queries with a fresh NewFilter and the
        /// given transaction. UserRolesCacheManager.ReloadCache relies on this path, since reading
        /// the cache there would return the data being rebuilt.
        /// </summary>
        public IEnumerable<IUserRole> GetAll(bool fromCache = true, IDbTransaction transaction = null) {
            if (fromCache) {
                return UserRolesCacheManager.Instance.GetAll().OrderBy(x => x.SortIndex);
            }
            var filter = NewFilter;
            return GetByFilter(filter, transaction).OrderBy(x => x.SortIndex);
        }

        /// <summary>
        /// A null item goes straight to the base delete. Otherwise the role's settings rows are
        /// deleted first and then the role, all passed the same transaction t.
        /// </summary>
        public override void Delete(UserRole item, IDbTransaction transaction = null) {
            if (item == null) {
                base.Delete(null, transaction);
                return;
            }
            var settingsFactory = new RoleModuleSettingItemsFactory();
            TransactionHelper.InTransaction(t => {
                var settings = settingsFactory.GetByRole(item.Id, t);
                foreach (var setting in settings) {
                    settingsFactory.Delete(setting, t);
                }
                base.Delete(item, t);
            }, transaction);
        }

        /// <summary>
        /// Async counterpart of Delete with the same order of steps, passing the cancellation token
        /// to every awaited call.
        /// </summary>
        public override async Task DeleteAsync(UserRole item, IDbTransaction transaction, CancellationToken ct) {
            if (item == null) {
                await base.DeleteAsync(null, transaction, ct);
                return;
            }
            var settingsFactory = new RoleModuleSettingItemsFactory();
            await TransactionHelper.InTransactionAsync(async (t, c) => {
                var settings = await settingsFactory.GetByRoleAsync(item.Id, t, c);
                foreach (var setting in settings) {
                    await settingsFactory.DeleteAsync(setting, t, c);
                }
                await base.DeleteAsync(item, t, c);
            }, transaction, ct);
        }

        public string GetTabModulesForUserRole(string roleId) {
            string result = "";
            Exception ex;
            ExceptionsEater.TryCallDefault(() => {
                IEnumerable<RoleModuleSetting> settings = new RoleModuleSettingItemsFactory().GetByRole(roleId, null);
                List<long> ids = new List<long>();
                if (ModuleManager.Instance != null && ModuleManager.Instance.BaseModulesSettings != null) {
                    // Modules are visited by ascending PageOrder, so tab ids are grouped per
                    // module in page order. Settings with an empty ModulesTabsIds are skipped.
                    foreach (var pair in ModuleManager.Instance.BaseModulesSettings.OrderBy(s => s.Value.PageOrder)) {
                        var moduleUserIds = settings.Where(x => x.ModuleId == pair.Key && x.ModulesTabsIds.Count > 0)
                            .SelectMany(x => x.ModulesTabsIds).ToList();
                        ids.AddRange(moduleUserIds);
                    }
                }
                var names = new ModuleViewSettingsFactory().GetModuleSettingsListTabPageName(ids, null);
                // Example: for ids [3, 7], where 3 has the name "A" and 7 has "B" and "C", the
                // result is "A, " after 3 and "A, B, C" after 7, because no separator follows the
                // last id.
                foreach (long id in ids) {
                    var n = names.Where(x => x.Item1 == id);
                    result += String.Join(", ", n.Select(x => x.Item2));
                    if (ids.Last() != id) {
                        result += ", ";
                    }
                }
            }, out ex);
            // Errors caught by ExceptionsEater are rethrown as a plain Exception carrying only the
            // message.
            if (ex != null) {
                throw new Exception(ex.Message);
            }
            return result;
        }
    }
}
