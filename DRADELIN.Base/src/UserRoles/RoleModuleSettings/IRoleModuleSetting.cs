/*
 * Exposes nine read-only CommonPermitionLevels values, one for each kind of action, and their
 * names match the module getters of IUserRole. The levels are spaced numbers such as Limited 5000
 * and Full 30000, so any two levels can be compared with ordinary enum comparison.
 */
namespace DRADELIN.Base.UserRoles.RoleModuleSettings
{
    /// <summary>
    /// Доступ роли к определенному модулю
    /// </summary>
    public interface IRoleModuleSetting
    {
        CommonPermitionLevels DataReadingAccessLevel { get; }

        CommonPermitionLevels DataAddingAccessLevel { get; }

        CommonPermitionLevels ModuleFunctionsAccessLevel { get; }

        CommonPermitionLevels DataModificationAccessLevel { get; }

        CommonPermitionLevels DataDropAccessLevel { get; }

        CommonPermitionLevels DataOutloadingAccessLevel { get; }

        CommonPermitionLevels FinancialDataAccessLevel { get; }

        CommonPermitionLevels DataReportsAccessLevel { get; }

        CommonPermitionLevels FlagsAccessLevel { get; }
    }
}
