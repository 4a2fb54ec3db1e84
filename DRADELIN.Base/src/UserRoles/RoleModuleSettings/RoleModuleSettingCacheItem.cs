/*
 * Holds a read-only copy of one module's permission settings for a role. The constructor reads
 * each of the nine access levels from any IRoleModuleSetting once, and the get-only properties
 * never read the source again. UserRoleCacheItem wraps every module setting it is given in one of
 * these.
 */
using System;

namespace DRADELIN.Base.UserRoles.RoleModuleSettings {
    public class RoleModuleSettingCacheItem : IRoleModuleSetting {
        /// <summary>
        /// A null source fails at once with ArgumentNullException rather than producing an item
        /// with default levels.
        /// </summary>
        public RoleModuleSettingCacheItem(IRoleModuleSetting setting) {
            if (setting == null) {
                throw new ArgumentNullException(nameof(setting));
            }
            this.DataReadingAccessLevel = setting.DataReadingAccessLevel;
            this.DataAddingAccessLevel = setting.DataAddingAccessLevel;
            this.ModuleFunctionsAccessLevel = setting.ModuleFunctionsAccessLevel;
            this.DataModificationAccessLevel = setting.DataModificationAccessLevel;
            this.DataDropAccessLevel = setting.DataDropAccessLevel;
            this.DataOutloadingAccessLevel = setting.DataOutloadingAccessLevel;
            this.FinancialDataAccessLevel = setting.FinancialDataAccessLevel;
            this.DataReportsAccessLevel = setting.DataReportsAccessLevel;
            this.FlagsAccessLevel = setting.FlagsAccessLevel;
        }

        public CommonPermitionLevels DataReadingAccessLevel { get; }
        public CommonPermitionLevels DataAddingAccessLevel { get; }
        public CommonPermitionLevels ModuleFunctionsAccessLevel { get; }
        public CommonPermitionLevels DataModificationAccessLevel { get; }
        public CommonPermitionLevels DataDropAccessLevel { get; }
        public CommonPermitionLevels DataOutloadingAccessLevel { get; }
        public CommonPermitionLevels FinancialDataAccessLevel { get; }
        public CommonPermitionLevels DataReportsAccessLevel { get; }
        public CommonPermitionLevels FlagsAccessLevel { get; }
    }
}
