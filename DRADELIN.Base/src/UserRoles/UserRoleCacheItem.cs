/*
 * Builds an in-memory view of one user role for the role cache. The constructor copies the role's
 * flags and levels and wraps each module setting in a RoleModuleSettingCacheItem under the same
 * module key. The nine Get...AccessLevel methods all pass GetAccessLevel a lambda that picks one
 * field of the module setting. GetAccessLevel looks the module up and then applies the role-wide
 * AllModulesAccessPermitted override. UserRolesCacheManager creates these items and hands them out
 * as IUserRole.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.UserRoles {
    public class UserRoleCacheItem : IUserRole {
        /// <summary>
        /// Per-role table from module id to that module's settings, filled only by the constructor,
        /// so later edits to the caller's dictionary are not seen here. Keys use the default
        /// ordinal, case-sensitive string comparison.
        /// </summary>
        private Dictionary<string, IRoleModuleSetting> Settings { get; } =
            new Dictionary<string, IRoleModuleSetting>();

        public UserRoleCacheItem(IUserRole role, Dictionary<string, IRoleModuleSetting> settings) {
            if (role == null) {
                throw new ArgumentNullException(nameof(role));
            }
            if (settings == null) {
                throw new ArgumentNullException(nameof(settings));
            }
            Id = role.Id;
            RoleName = role.RoleName;
            SortIndex = role.SortIndex;
            Description = role.Description;
            SettingsManagmentPermitted = role.SettingsManagmentPermitted;
            UsersManagmentPermitted = role.UsersManagmentPermitted;
            RolesManagmentPermitted = role.RolesManagmentPermitted;
            UsersManagmentAccessLevel = role.UsersManagmentAccessLevel;
            AllFilialsAccessLevel = role.AllFilialsAccessLevel;
            AllModulesAccessPermitted = role.AllModulesAccessPermitted;
            PersonalDataAccessLevel = role.PersonalDataAccessLevel;
            NotificationsManagmentPermitted = role.NotificationsManagmentPermitted;
            // Each entry is re-wrapped rather than stored as given, so the cache keeps its own
            // copies. Duplicate keys cannot arrive here because the source is itself a dictionary.
            foreach (var setting in settings) {
                Settings.Add(setting.Key, new RoleModuleSettingCacheItem(setting.Value));
            }
        }

        public string Id { get; }
        public string RoleName { get; }
        public int SortIndex { get; }
        public string Description { get; }
        public bool SettingsManagmentPermitted { get; }
        public bool RolesManagmentPermitted { get; }
        public bool UsersManagmentPermitted { get; }
        public CommonPermitionLevels UsersManagmentAccessLevel { get; }
        public CommonPermitionLevels AllFilialsAccessLevel { get; }
        public CommonPermitionLevels PersonalDataAccessLevel { get; }
        public bool AllModulesAccessPermitted { get; }
        public bool NotificationsManagmentPermitted { get; }

        /// <summary>
        /// Shared lookup behind all the public getters. A null extractor, a null or empty module
        /// name, or a module with no stored setting all yield None before the override below.
        /// Example: an absent module gives None, and if AllModulesAccessPermitted is true that None
        /// is raised to Full.
        /// </summary>
        private CommonPermitionLevels GetAccessLevel(string module,
            Func<IRoleModuleSetting, CommonPermitionLevels> extractor, IDbTransaction transaction = null) {
            CommonPermitionLevels level = extractor != null && !(string.IsNullOrEmpty(module)) && Settings.ContainsKey(module)
                ? extractor(Settings[module])
                : CommonPermitionLevels.None;
            // The all-modules flag only raises low levels: any level below Full becomes Full.
            // Higher stored levels (Super) are returned unchanged. This also lifts the None given
            // for a missing module.
            if (AllModulesAccessPermitted) {
                level = level < CommonPermitionLevels.Full ? CommonPermitionLevels.Full : level;
            }
            return level;
        }

        /// <summary>
        /// The getters differ only in the field their lambda selects. A new per-module permission
        /// needs a property on the setting types plus one getter here passing a matching selector.
        /// </summary>
        public CommonPermitionLevels GetDataReadingAccessLevel(string module, IDbTransaction transaction = null) {
            return this.GetAccessLevel(module, s => s.DataReadingAccessLevel, transaction);
        }

        public CommonPermitionLevels GetDataAddingAccessLevel(string module, IDbTransaction transaction = null) {
            return this.GetAccessLevel(module, s => s.DataAddingAccessLevel, transaction);
        }

        public CommonPermitionLevels GetModuleFunctionsAccessLevel(string module, IDbTransaction transaction = null) {
            return this.GetAccessLevel(module, s => s.ModuleFunctionsAccessLevel, transaction);
        }

        public CommonPermitionLevels GetDataModificationAccessLevel(string module, IDbTransaction transaction = null) {
            return this.GetAccessLevel(module, s => s.DataModificationAccessLevel, transaction);
        }

        public CommonPermitionLevels GetDataDropAccessLevel(string module, IDbTransaction transaction = null) {
            return this.GetAccessLevel(module, s => s.DataDropAccessLevel, transaction);
        }

        public CommonPermitionLevels GetDataOutloadingAccessLevel(string module, IDbTransaction transaction = null) {
            return this.GetAccessLevel(module, s => s.DataOutloadingAccessLevel, transaction);
        }

        public CommonPermitionLevels GetFinancialDataAccessLevel(string module, IDbTransaction transaction = null) {
            return this.GetAccessLevel(module, s => s.FinancialDataAccessLevel, transaction);
        }

        public CommonPermitionLevels GetDataReportsAccessLevel(string module, IDbTransaction transaction = null) {
            return this.GetAccessLevel(module, s => s.DataReportsAccessLevel, transaction);
        }

        public CommonPermitionLevels GetFlagsAccessLevel(string module, IDbTransaction transaction = null) {
            return this.GetAccessLevel(module, s => s.FlagsAccessLevel, transaction);
        }
    }
}
