/*
 * Describes a role through four groups of members: identity and sort fields, flat permission
 * flags, role-wide access levels, and per-module access levels looked up by a module string. Each
 * per-module getter takes an optional IDbTransaction that defaults to null, so existing calls can
 * omit it. The getters return CommonPermitionLevels, whose values run from None 0 to Super 40000.
 */
using System.Data;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.UserRoles
{
    public interface IUserRole
    {
        string Id { get; }

        string RoleName { get; }

        int SortIndex { get; }

        bool SettingsManagmentPermitted { get; }

        bool UsersManagmentPermitted { get; }

        bool RolesManagmentPermitted { get; }

        CommonPermitionLevels PersonalDataAccessLevel { get; }

        CommonPermitionLevels UsersManagmentAccessLevel { get; }

        CommonPermitionLevels AllFilialsAccessLevel { get; }

        bool AllModulesAccessPermitted { get; }

        bool NotificationsManagmentPermitted { get; }

        string Description { get; }

        /// <summary>
        /// Each of these nine getters has the same name as one IRoleModuleSetting property with Get
        /// added in front, from GetDataReadingAccessLevel through GetFlagsAccessLevel.
        /// </summary>
        CommonPermitionLevels GetDataReadingAccessLevel(string module, IDbTransaction transaction = null);

        CommonPermitionLevels GetDataAddingAccessLevel(string module, IDbTransaction transaction = null);

        CommonPermitionLevels GetModuleFunctionsAccessLevel(string module, IDbTransaction transaction = null);

        CommonPermitionLevels GetDataModificationAccessLevel(string module, IDbTransaction transaction = null);

        CommonPermitionLevels GetDataDropAccessLevel(string module, IDbTransaction transaction = null);

        CommonPermitionLevels GetDataOutloadingAccessLevel(string module, IDbTransaction transaction = null);

        CommonPermitionLevels GetFinancialDataAccessLevel(string module, IDbTransaction transaction = null);

        CommonPermitionLevels GetDataReportsAccessLevel(string module, IDbTransaction transaction = null);

        CommonPermitionLevels GetFlagsAccessLevel(string module, IDbTransaction transaction = null);
    }
}
