/*
 * Creates a fixed set of user roles with per-module permission settings and moves users from their
 * old role aliases onto those roles, all within one database transaction. MigrateRoles first
 * builds each fixed role only if its id is not already stored. It then adds a role for every entry
 * in the old user-roles dictionary. Finally it rewrites each version-0 user's role list and
 * default role, marks the user as version 1, and reloads the role cache. The private helpers build
 * one settings record per known module, starting at None, and raise levels either for one record
 * or for a whole set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.KORM;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Users;
using DRADELIN.Base.Dictionaries;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Common.Modules;
using DRADELIN.Base.Modules.Configs.Common;
using DRADELIN.Base.Modules.Configs.Telephony;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common;

namespace DRADELIN.Common.DbMigrations.UserRoles
{
    /// <summary>
    /// Holds the role migration as static methods only, so no state is kept between calls.
    /// </summary>
    public class Actual
    {
        /// <summary>
        /// Opens a transaction with no outer transaction passed in and reads each version-0 user
        /// and all of that user's roles. The loop body is empty, so nothing is changed or written.
        /// </summary>
        public static void Test()
        {
            TransactionHelper.InTransaction((t) =>
            {
                foreach (var u in UserExtension.GetUsersByVersion(0, t).ToList())
                {
                    foreach (var r in u.GetAllRoles(t).Values)
                    {
                    }
                }
            }, null);
        }

        /// <summary>
        /// Runs the whole migration through TransactionHelper.InTransaction, joining the caller's
        /// transaction when one is given; with the default null, a transaction is managed inside
        /// the helper. Role creation is guarded by lookups by id, and users move to migration
        /// version 1. Because of this, a second run should not recreate roles or re-read users that
        /// were already migrated.
        /// </summary>
        public static void MigrateRoles(IDbTransaction transaction = null)
        {
            // Every factory call and user update below receives t, so all of the migration's
            // writes belong to the same transaction.
            TransactionHelper.InTransaction((t) =>
            {
                // These seven ids are used three times: as keys for the fixed roles, as targets of
                // the alias mapping, and as values written to the configuration below. Changing
                // one here changes all three uses together.
                string managerRoleId = "1CF544A2C01A44D6B8A829C2457BC573";
                string mainMaineManagerRoleId = "F815DA182AB04DC28581D7CC3B101358";
                string adminRoleId = "5013AB8335D14D29BA7C528328E7DD7F";
                string techRoleId = "BD8D99BA1D9E420F87C3C92A9A1DC18E";
                string kassirRoleId = "D353E9EDFE6E400AA397D5CEF654804A";
                string securityRoleId = "F1C8A54D6ADF40CFAF57997A08DB4F68";
                string partnerRoleId = "538EC8ADAB0B4A968F7760728B37DCE0";


                // Materialised once and shared by every role, so each role gets exactly one
                // settings record for each id in ModuleIds.All followed by XlModuleIds.All.
                List<string> moduleIds = GetAllModuleIds().ToList();
                // Both factories are reused for every role: Create builds an unsaved object, and
                // Add writes it inside t.
                RoleModuleSettingItemsFactory settingsFactory = new RoleModuleSettingItemsFactory();
                UserRoleItemsFactory rolesFactory = new UserRoleItemsFactory();
                

                // Each fixed-role block follows the same order: look the role up by id, and only
                // if it is missing build it, fill in its flags and settings, then add the role
                // followed by its settings.
                var roleId = managerRoleId;
                var role = rolesFactory.GetById(roleId, t);
                // An existing role is left untouched, so permission edits made in the database
                // after a first run are not overwritten.
                if (role == null)
                {
                    role = rolesFactory.Create();
                    role.SetId(roleId);
                    // ToDictionary forces the lazy sequence once, so the records edited below are
                    // the same objects that are saved at the end. Two equal module ids in
                    // moduleIds would make ToDictionary throw. Each string index used below must
                    // be one of those ids, or the lookup throws KeyNotFoundException and the
                    // transaction does not complete.
                    Dictionary<string, RoleModuleSetting> settings = CreateSettingsDefault(roleId, settingsFactory, moduleIds).ToDictionary((s) => s.ModuleId, (s) => s); ;
                    // The role gets Full access across all filials but none of the notification,
                    // settings or user management rights. AllModulesAccessPermitted is false, so
                    // only the per-module settings below grant access.
                    role.AllFilialsAccessLevel = CommonPermitionLevels.Full;
                    role.NotificationsManagmentPermitted = false;
                    role.AllModulesAccessPermitted = false;
                    role.SettingsManagmentPermitted = false;
                    role.UsersManagmentPermitted = false;

                    // The five contract modules get Full on every permission. Every module not
                    // named in this block stays at None from CreateSettingsDefault.
                    SetAllPermitions(settings["CurrentContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["ClosedContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["ArchiveContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["SalonContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["SaledContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["RequestsModule"], CommonPermitionLevels.Basiс);
                    SetAllPermitions(settings["TelephonyModule"], CommonPermitionLevels.Basiс);

                    // MoneyMoveModule is set field by field rather than through SetAllPermitions.
                    // Reading and adding are Full, modification and deletion are Extended, and all
                    // other permissions stay None.
                    settings["MoneyMoveModule"].DataReadingAccessLevel = CommonPermitionLevels.Full;
                    settings["MoneyMoveModule"].DataAddingAccessLevel = CommonPermitionLevels.Full;
                    settings["MoneyMoveModule"].ModuleFunctionsAccessLevel = CommonPermitionLevels.None;
                    settings["MoneyMoveModule"].DataModificationAccessLevel = CommonPermitionLevels.Extended;
                    settings["MoneyMoveModule"].DataDropAccessLevel = CommonPermitionLevels.Extended;
                    settings["MoneyMoveModule"].DataOutloadingAccessLevel = CommonPermitionLevels.None;
                    settings["MoneyMoveModule"].PersonalDataAccessLevel = CommonPermitionLevels.None;
                    settings["MoneyMoveModule"].FinancialDataAccessLevel = CommonPermitionLevels.None;
                    settings["MoneyMoveModule"].DataReportsAccessLevel = CommonPermitionLevels.None;
                    settings["MoneyMoveModule"].FlagsAccessLevel = CommonPermitionLevels.None;

                    // AccruedPaysModule, OperationsModule and ClientsModule follow the same
                    // pattern: Full for reading, adding, modification and deletion, and None for
                    // module functions, outloading, personal, financial, reports and flags.
                    settings["AccruedPaysModule"].DataReadingAccessLevel = CommonPermitionLevels.Full;
                    settings["AccruedPaysModule"].DataAddingAccessLevel = CommonPermitionLevels.Full;
                    settings["AccruedPaysModule"].ModuleFunctionsAccessLevel = CommonPermitionLevels.None;
                    settings["AccruedPaysModule"].DataModificationAccessLevel = CommonPermitionLevels.Full;
                    settings["AccruedPaysModule"].DataDropAccessLevel = CommonPermitionLevels.Full;
                    settings["AccruedPaysModule"].DataOutloadingAccessLevel = CommonPermitionLevels.None;
                    settings["AccruedPaysModule"].PersonalDataAccessLevel = CommonPermitionLevels.None;
                    settings["AccruedPaysModule"].FinancialDataAccessLevel = CommonPermitionLevels.None;
                    settings["AccruedPaysModule"].DataReportsAccessLevel = CommonPermitionLevels.None;
                    settings["AccruedPaysModule"].FlagsAccessLevel = CommonPermitionLevels.None;

                    settings["OperationsModule"].DataReadingAccessLevel = CommonPermitionLevels.Full;
                    settings["OperationsModule"].DataAddingAccessLevel = CommonPermitionLevels.Full;
                    settings["OperationsModule"].ModuleFunctionsAccessLevel = CommonPermitionLevels.None;
                    settings["OperationsModule"].DataModificationAccessLevel = CommonPermitionLevels.Full;
                    settings["OperationsModule"].DataDropAccessLevel = CommonPermitionLevels.Full;
                    settings["OperationsModule"].DataOutloadingAccessLevel = CommonPermitionLevels.None;
                    settings["OperationsModule"].PersonalDataAccessLevel = CommonPermitionLevels.None;
                    settings["OperationsModule"].FinancialDataAccessLevel = CommonPermitionLevels.None;
                    settings["OperationsModule"].DataReportsAccessLevel = CommonPermitionLevels.None;
                    settings["OperationsModule"].FlagsAccessLevel = CommonPermitionLevels.None;

                    settings["ClientsModule"].DataReadingAccessLevel = CommonPermitionLevels.Full;
                    settings["ClientsModule"].DataAddingAccessLevel = CommonPermitionLevels.Full;
                    settings["ClientsModule"].ModuleFunctionsAccessLevel = CommonPermitionLevels.None;
                    settings["ClientsModule"].DataModificationAccessLevel = CommonPermitionLevels.Full;
                    settings["ClientsModule"].DataDropAccessLevel = CommonPermitionLevels.Full;
                    settings["ClientsModule"].DataOutloadingAccessLevel = CommonPermitionLevels.None;
                    settings["ClientsModule"].PersonalDataAccessLevel = CommonPermitionLevels.None;
                    settings["ClientsModule"].FinancialDataAccessLevel = CommonPermitionLevels.None;
                    settings["ClientsModule"].DataReportsAccessLevel = CommonPermitionLevels.None;
                    settings["ClientsModule"].FlagsAccessLevel = CommonPermitionLevels.None;

                    // The description is the role name with a fixed suffix appended, and the same
                    // pattern is used for every fixed role.
                    role.RoleName = "Менеджер";
                    role.CommonDescription = role.RoleName + "(создана автоматически)";
                    // The role is added before its settings, and each settings record refers to
                    // the role through RoleId set in CreateSettingsDefault.
                    rolesFactory.Add(role, t);
                    foreach (var setting in settings.Values)
                    {
                        settingsFactory.Add(setting, t);
                    }
                }

                // This role shares the first role's contract and request levels. It differs in
                // three ways: notification management is allowed, several modules are set in whole
                // to Minimal, and AccountsOperationsControlModule and OldWebInterfaceModuleId are
                // added.
                roleId = mainMaineManagerRoleId;
                role = rolesFactory.GetById(roleId, t);
                if (role == null)
                {
                    role = rolesFactory.Create();
                    role.SetId(roleId);
                    Dictionary<string, RoleModuleSetting> settings = CreateSettingsDefault(roleId, settingsFactory, moduleIds).ToDictionary((s) => s.ModuleId, (s) => s); ;
                    role.AllFilialsAccessLevel = CommonPermitionLevels.Full;
                    role.NotificationsManagmentPermitted = true;
                    role.AllModulesAccessPermitted = false;
                    role.SettingsManagmentPermitted = false;
                    role.UsersManagmentPermitted = false;

                    SetAllPermitions(settings["CurrentContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["ClosedContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["ArchiveContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["SalonContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["SaledContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["RequestsModule"], CommonPermitionLevels.Basiс);
                    SetAllPermitions(settings["ClientsModule"], CommonPermitionLevels.Minimal);
                    SetAllPermitions(settings["TelephonyModule"], CommonPermitionLevels.Basiс);
                    SetAllPermitions(settings["OperationsModule"], CommonPermitionLevels.Minimal);
                    SetAllPermitions(settings["MoneyMoveModule"], CommonPermitionLevels.Minimal);
                    SetAllPermitions(settings["AccountsOperationsControlModule"], CommonPermitionLevels.Basiс);
                    // The key OldWebInterfaceModuleId must also be present in GetAllModuleIds,
                    // like every other key used here, or the lookup throws.
                    SetAllPermitions(settings["OldWebInterfaceModuleId"], CommonPermitionLevels.Limited);

                    role.RoleName = "Старший менеджер";
                    role.CommonDescription = role.RoleName + "(создана автоматически)";
                    rolesFactory.Add(role, t);
                    foreach (var setting in settings.Values)
                    {
                        settingsFactory.Add(setting, t);
                    }
                }

                // This is the only fixed role given settings and user management. Its filial
                // access level is Basiс rather than Full.
                roleId = adminRoleId;
                role = rolesFactory.GetById(roleId, t);
                if (role == null)
                {
                    role = rolesFactory.Create();
                    role.SetId(roleId);
                    Dictionary<string, RoleModuleSetting> settings = CreateSettingsDefault(roleId, settingsFactory, moduleIds).ToDictionary((s) => s.ModuleId, (s) => s); ;
                    role.AllFilialsAccessLevel = CommonPermitionLevels.Basiс;
                    role.NotificationsManagmentPermitted = true;
                    role.AllModulesAccessPermitted = false;
                    role.SettingsManagmentPermitted = true;
                    role.UsersManagmentPermitted = true;

                    // Every module is raised to Basiс first, so this call must stay before the two
                    // overrides below; otherwise they would be reset to Basiс.
                    SetAllPermitions(settings.Values, CommonPermitionLevels.Basiс);

                    // CollateralModule and BusinessTasksModule go back to None, so this role ends
                    // with Basiс everywhere except these two modules.
                    SetAllPermitions(settings["CollateralModule"], CommonPermitionLevels.None);
                    SetAllPermitions(settings["BusinessTasksModule"], CommonPermitionLevels.None);

                    role.RoleName = "Администратор";
                    role.CommonDescription = role.RoleName + "(создана автоматически)";
                    rolesFactory.Add(role, t);
                    foreach (var setting in settings.Values)
                    {
                        settingsFactory.Add(setting, t);
                    }
                }

                // The role gets Minimal on current contracts and Full on salon and sold contracts;
                // every other module stays None.
                roleId = techRoleId;
                role = rolesFactory.GetById(roleId, t);
                if (role == null)
                {
                    role = rolesFactory.Create();
                    role.SetId(roleId);
                    Dictionary<string, RoleModuleSetting> settings = CreateSettingsDefault(roleId, settingsFactory, moduleIds).ToDictionary((s) => s.ModuleId, (s) => s); ;
                    role.AllFilialsAccessLevel = CommonPermitionLevels.Full;
                    role.NotificationsManagmentPermitted = false;
                    role.AllModulesAccessPermitted = false;
                    role.SettingsManagmentPermitted = false;
                    role.UsersManagmentPermitted = false;

                    SetAllPermitions(settings["CurrentContractsModule"], CommonPermitionLevels.Minimal);
                    SetAllPermitions(settings["SalonContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["SaledContractsModule"], CommonPermitionLevels.Full);

                    role.RoleName = "Техник";
                    role.CommonDescription = role.RoleName + "(создана автоматически)";
                    rolesFactory.Add(role, t);
                    foreach (var setting in settings.Values)
                    {
                        settingsFactory.Add(setting, t);
                    }
                }

                // Only AccountsOperationsControlModule is raised, to Basiс; every other module
                // stays None.
                roleId = kassirRoleId;
                role = rolesFactory.GetById(roleId, t);
                if (role == null)
                {
                    role = rolesFactory.Create();
                    role.SetId(roleId);
                    Dictionary<string, RoleModuleSetting> settings = CreateSettingsDefault(roleId, settingsFactory, moduleIds).ToDictionary((s) => s.ModuleId, (s) => s); ;
                    role.AllFilialsAccessLevel = CommonPermitionLevels.Full;
                    role.NotificationsManagmentPermitted = false;
                    role.AllModulesAccessPermitted = false;
                    role.SettingsManagmentPermitted = false;
                    role.UsersManagmentPermitted = false;

                    SetAllPermitions(settings["AccountsOperationsControlModule"], CommonPermitionLevels.Basiс);

                    role.RoleName = "Кассир";
                    role.CommonDescription = role.RoleName + "(создана автоматически)";
                    rolesFactory.Add(role, t);
                    foreach (var setting in settings.Values)
                    {
                        settingsFactory.Add(setting, t);
                    }
                }

                // These settings match the earlier role built from mainMaineManagerRoleId, except
                // that OldWebInterfaceModuleId is not raised here.
                roleId = securityRoleId;
                role = rolesFactory.GetById(roleId, t);
                if (role == null)
                {
                    role = rolesFactory.Create();
                    role.SetId(roleId);
                    Dictionary<string, RoleModuleSetting> settings = CreateSettingsDefault(roleId, settingsFactory, moduleIds).ToDictionary((s) => s.ModuleId, (s) => s); ;
                    role.AllFilialsAccessLevel = CommonPermitionLevels.Full;
                    role.NotificationsManagmentPermitted = true;
                    role.AllModulesAccessPermitted = false;
                    role.SettingsManagmentPermitted = false;
                    role.UsersManagmentPermitted = false;

                    SetAllPermitions(settings["CurrentContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["ClosedContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["ArchiveContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["SalonContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["SaledContractsModule"], CommonPermitionLevels.Full);
                    SetAllPermitions(settings["RequestsModule"], CommonPermitionLevels.Basiс);
                    SetAllPermitions(settings["ClientsModule"], CommonPermitionLevels.Minimal);
                    SetAllPermitions(settings["TelephonyModule"], CommonPermitionLevels.Basiс);
                    SetAllPermitions(settings["OperationsModule"], CommonPermitionLevels.Minimal);
                    SetAllPermitions(settings["MoneyMoveModule"], CommonPermitionLevels.Minimal);
                    SetAllPermitions(settings["AccountsOperationsControlModule"], CommonPermitionLevels.Basiс);

                    role.RoleName = "Сотрудник СБ";
                    role.CommonDescription = role.RoleName + "(создана автоматически)";
                    rolesFactory.Add(role, t);
                    foreach (var setting in settings.Values)
                    {
                        settingsFactory.Add(setting, t);
                    }
                }


                // The role gets no filial access and no module permissions: every settings record
                // keeps the None default and is still saved.
                roleId = partnerRoleId;
                role = rolesFactory.GetById(roleId, t);
                if (role == null)
                {
                    role = rolesFactory.Create();
                    role.SetId(roleId);
                    Dictionary<string, RoleModuleSetting> settings = CreateSettingsDefault(roleId, settingsFactory, moduleIds).ToDictionary((s) => s.ModuleId, (s) => s); ;
                    role.AllFilialsAccessLevel = CommonPermitionLevels.None;
                    role.NotificationsManagmentPermitted = false;
                    role.AllModulesAccessPermitted = false;
                    role.SettingsManagmentPermitted = false;
                    role.UsersManagmentPermitted = false;

                    role.RoleName = "Партнер";
                    role.CommonDescription = role.RoleName + "(создана автоматически)";
                    rolesFactory.Add(role, t);
                    foreach (var setting in settings.Values)
                    {
                        settingsFactory.Add(setting, t);
                    }
                }

                // The user list is read before the dictionary roles are created and is
                // materialised with ToList, so the later updates run over a fixed snapshot.
                var users = UserExtension.GetUsersByVersion(0, t).ToList();
                // Each dictionary item becomes a pair of Code and Title. Null-conditional access
                // with a fallback to an empty list means that a missing dictionary or missing
                // items simply skip this loop.
                foreach (var oldRole in DRADELIN.Base.Dictionaries.Config.UserRolesDictionary?.Items?.Select((di) => new Tuple<string, string>(di.Code, di.Title))?.ToList() ?? new List<Tuple<string, string>>())
                {
                    // The old dictionary code is used as the new role's id, so a rerun finds the
                    // role by the same id and skips it.
                    roleId = oldRole.Item1;
                    role = rolesFactory.GetById(roleId, t);
                    if (role == null)
                    {
                        role = rolesFactory.Create();
                        role.SetId(roleId);
                        // The title is trimmed, and a null title becomes an empty name. The
                        // description built from it records the old name.
                        role.RoleName = oldRole.Item2?.Trim() ?? "";
                        role.CommonDescription = CreateOldUserRoleDescription(role.RoleName);
                        rolesFactory.Add(role, t);
                        // Settings for these roles are enumerated only once and saved straight
                        // away, so they all stay at None. Any access must be granted later.
                        foreach (var setting in CreateSettingsDefault(roleId, settingsFactory, moduleIds))
                        {
                            settingsFactory.Add(setting, t);
                        }
                    }
                }

                // Each user gets its new role ids from the aliases of its old roles. The fixed ids
                // are appended to the user's existing list.
                foreach (var user in users)
                {
                    // Copied into a List so the ids can be added to, then written back with
                    // SetUserRoleIds.
                    var userRoleIds = user.GetUserRoleIds().ToList();
                    string defaultRoleId = null;
                    // defaultRoleId takes the first role that matches an alias, in the order
                    // GetAllRoles returns roles. For example, old roles "kassa" then "manager" add
                    // kassirRoleId and managerRoleId, and the default is kassirRoleId, because the
                    // null-coalescing assignments below keep the first value.
                    foreach (var r in user.GetAllRoles(t).Values)
                    {
                        // A null role or a null alias becomes the empty string, which falls to the
                        // default branch and adds nothing.
                        string alias = r?.Alias ?? "";
                        // An alias that already appears in the user's role id list is skipped and
                        // adds no id.
                        if (!userRoleIds.Contains(alias))
                        {
                            switch (alias)
                            {
                                case "manager":
                                    userRoleIds.Add(managerRoleId);
                                    defaultRoleId = defaultRoleId ?? managerRoleId;
                                    break;
                                case "main_manager":
                                    userRoleIds.Add(mainMaineManagerRoleId);
                                    defaultRoleId = defaultRoleId ?? mainMaineManagerRoleId;
                                    break;
                                case "azmain":
                                    userRoleIds.Add(adminRoleId);
                                    defaultRoleId = defaultRoleId ?? adminRoleId;
                                    break;
                                case "kassa":
                                    userRoleIds.Add(kassirRoleId);
                                    defaultRoleId = defaultRoleId ?? kassirRoleId;
                                    break;
                                case "tx":
                                    userRoleIds.Add(techRoleId);
                                    defaultRoleId = defaultRoleId ?? techRoleId;
                                    break;
                                case "skm":
                                    userRoleIds.Add(securityRoleId);
                                    defaultRoleId = defaultRoleId ?? securityRoleId;
                                    break;
                                case "partner":
                                    userRoleIds.Add(partnerRoleId);
                                    defaultRoleId = defaultRoleId ?? partnerRoleId;
                                    break;
                                // Aliases with no case here, including the empty string, leave the
                                // user's roles unchanged.
                                default:
                                    break;
                            }
                        }
                    }
                    // All three setters run before one Update call, so the user's role list,
                    // default role and migration version are stored together.
                    user.SetUserRoleIds(userRoleIds);
                    // If no alias matched, the default falls back to the user's first role id. If
                    // the list is empty it is null.
                    user.SetDerfaultUserRoleId(defaultRoleId ?? userRoleIds.FirstOrDefault());
                    // Setting version 1 takes the user out of the version-0 set that
                    // GetUsersByVersion(0, ...) is called with at the start of the method.
                    user.SetUserMigrationVersion(1);
                    // A failed update throws, which ends the lambda with an exception instead of
                    // letting the remaining users continue.
                    if (!user.CurrentItem.Update(t))
                    {
                        throw new Exception("FAIL");
                    }

                    // These four configuration writes sit inside the user loop, so they run once
                    // for every user and not at all when the user list is empty. Each writes a
                    // one-item list containing one of the fixed role ids.
                    CommonConfig.Instance.SetAdministratorRoleIds(new List<string>() { adminRoleId }, t);
                    TelephonyConfig.Instance.SetManagerUserRoleIds(new List<string>() { managerRoleId }, t);
                    CommonConfig.Instance.SetParthnerRoleIds(new List<string>() { partnerRoleId }, t);
                    CommonConfig.Instance.SetMechanicRoleIds(new List<string>() { techRoleId }, t);
                }

                // The role cache is reloaded inside the same transaction after all roles and users
                // are written. A false result throws.
                if (!UserRolesCacheManager.Instance.ReloadCache(t))
                {
                    throw new Exception("FAIL");
                }
            }, transaction);            
        }

        /// <summary>
        /// Module ids come from ModuleIds.All followed by XlModuleIds.All. The result is lazy, and
        /// the caller materialises it once.
        /// </summary>
        private static IEnumerable<string> GetAllModuleIds()
        {
            return ModuleIds.All.Concat(XlModuleIds.All);
        }
        /// <summary>
        /// Builds one unsaved settings record that links roleId to moduleId. All ten permission
        /// fields get defaultLevel, which is None unless the caller passes another level.
        /// </summary>
        private static RoleModuleSetting CreateSettingsDefault(string roleId, RoleModuleSettingItemsFactory factory, string moduleId,
            CommonPermitionLevels defaultLevel = CommonPermitionLevels.None)
        {
            // An empty string is rejected like null, so every record has a role id and a module id
            // before it is saved.
            if(string.IsNullOrEmpty(roleId))
                throw new ArgumentNullException("roleId");
            if (string.IsNullOrEmpty(moduleId))
                throw new ArgumentNullException("moduleId");
            if (factory == null)
                throw new ArgumentNullException("factory");

            // Only the object is created here; it is written to the database only when the caller
            // passes it to factory.Add.
            var result = factory.Create();
            result.RoleId = roleId;
            result.ModuleId = moduleId;
            result.DataReadingAccessLevel = defaultLevel;
            result.DataAddingAccessLevel = defaultLevel;
            result.ModuleFunctionsAccessLevel = defaultLevel;
            result.DataModificationAccessLevel = defaultLevel;
            result.DataDropAccessLevel = defaultLevel;
            result.DataOutloadingAccessLevel = defaultLevel;
            result.PersonalDataAccessLevel = defaultLevel;
            result.FinancialDataAccessLevel = defaultLevel;
            result.DataReportsAccessLevel = defaultLevel;
            result.FlagsAccessLevel = defaultLevel;

            return result;
        }
        /// <summary>
        /// Gives every one of the ten permission fields the same level. This overwrites any level
        /// set earlier on the same record, so later calls win.
        /// </summary>
        private static void SetAllPermitions(RoleModuleSetting settings, CommonPermitionLevels level)
        {
            if(settings == null)
                throw new ArgumentNullException("settings");

            settings.DataReadingAccessLevel = level;
            settings.DataAddingAccessLevel = level;
            settings.ModuleFunctionsAccessLevel = level;
            settings.DataModificationAccessLevel = level;
            settings.DataDropAccessLevel = level;
            settings.DataOutloadingAccessLevel = level;
            settings.PersonalDataAccessLevel = level;
            settings.FinancialDataAccessLevel = level;
            settings.DataReportsAccessLevel = level;
            settings.FlagsAccessLevel = level;
        }
        /// <summary>
        /// Applies the single-record overload to each element of settings. It is used with
        /// dictionary values so that every module of a role is changed in one call.
        /// </summary>
        private static void SetAllPermitions(IEnumerable<RoleModuleSetting> settings, CommonPermitionLevels level)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            foreach (var s in settings)
            {
                SetAllPermitions(s, level);
            }
        }
        /// <summary>
        /// The moduleIds null check runs as soon as this method is called. The Select is lazy,
        /// though, so records are built and the other null checks run only during enumeration.
        /// </summary>
        private static IEnumerable<RoleModuleSetting> CreateSettingsDefault(string roleId, RoleModuleSettingItemsFactory factory, IEnumerable<string> moduleIds)
        {
            if(moduleIds == null)
                throw new ArgumentNullException("moduleIds");

            // Every enumeration creates new records. Callers that change levels must materialise
            // the sequence once, as MigrateRoles does with ToDictionary, or their changes are
            // lost.
            return moduleIds.Select((moduleId) => CreateSettingsDefault(roleId, factory, moduleId));
        }
        /// <summary>
        /// Builds the description for roles taken from the old dictionary: a fixed prefix followed
        /// by the old role name passed in.
        /// </summary>
        private static string CreateOldUserRoleDescription(string oldName)
        {
            return "Смигрированно из пользовательских ролей. Старое название " + oldName;
        }
    }
}
