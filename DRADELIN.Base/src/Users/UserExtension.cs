/*
 * Reads and writes user settings that are kept as alias properties on a user's Item, and combines
 * them into access decisions. Role ids, the default role id, migration version, personal flags,
 * extra filials, passport, full name, phones, e-mail and additional settings are each stored as
 * one property value: a plain value, a delimited string or JSON. Most User overloads pass
 * user.CurrentItem or user.GetItem() to an Item overload that does the storage work. Permission
 * levels come from resolving the stored role ids through UserRolesCacheManager and taking the
 * highest level, or any true flag, across those roles. Filial, company and flag visibility build
 * on that: role levels pick the filial ids, and the filial ids and role ids then filter the
 * buffered companies and the flag cache.
 */
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.Configs.Common;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Enums;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.UtilsContainer;

namespace DRADELIN.Base.Users
{
    /// <summary>
    /// Stateless holder for the extensions; every cache it reads (roles, filials, companies, flags)
    /// is owned by other config classes, so results reflect whatever those buffers hold at call
    /// time.
    /// </summary>
    public static class UserExtension
    {
        /// <summary>
        /// Alias of the property holding the user's role ids as one serialized list of strings;
        /// GetUserRoleIds reads it and SetUserRoleIds and SetUserRoles write it.
        /// </summary>
        private const string UserCustomRolesMnemonic = "UserCustomRoles";

        /// <summary>
        /// Alias of the property holding the single default role id as a plain string; an empty
        /// string is stored when a null id is saved.
        /// </summary>
        private const string UserDefalultRoleMnemonic = "UserDefalultRole";

        /// <summary>
        /// Alias of the numeric property used both to read and write a user's migration version and
        /// as the search field in GetUsersByVersion.
        /// </summary>
        private const string UserMigrationVersionMnemonic = "MigrationVersion";

        /// <summary>
        /// Separator for the "addFilials" property read by GetAdditionaFilials: a stored value of
        /// ":3:5:" splits into the pieces "3" and "5", and the empty pieces are dropped.
        /// </summary>
        public const string RedundancyDelimiter = ":";

        /// <summary>
        /// Возвращает список пользователей с определённой указанной версией
        /// </summary>
        /// <param name="version"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static IEnumerable<User> GetUsersByVersion(long version, IDbTransaction transaction = null)
        {
            // Runs inside the caller's transaction when one is given; otherwise
            // TransactionHelper.InTransaction supplies one and hands it to the lambda as t.
            return TransactionHelper.InTransaction(
                t =>
                {
                    // The query is bound to the transaction t so the search sees data from the
                    // same transaction as the caller.
                    var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 1L)
                                    {
                                        Transaction = t
                                    };
                    // Selects the items whose migration version property equals the requested
                    // version exactly; .Values takes the items out of the result collection.
                    var items = query.Condition(UserMigrationVersionMnemonic, SearchSign.Equal, version).QueryItems().Values;
                    // The projection is deferred: each User wrapper is constructed when the caller
                    // enumerates the result, not inside this lambda.
                    return items.Select(u => new User(u));
                },
                transaction);            
        }

        /// <summary>
        /// получить версию миграции для текущего пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static long GetUserMigrationVersion(this User user)
        {
            // A null user passes a null item on to the Item overload.
            return GetUserMigrationVersion(user?.CurrentItem);
        }

        /// <summary>
        /// получить версию миграции для текущего пользователя
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static long GetUserMigrationVersion(this Item item)
        {
            // A user whose property yields no value reads as version 0, so unmigrated users and
            // users at version 0 look the same to callers.
            return item.GetItemPropertyLong(UserMigrationVersionMnemonic) ?? 0;
        }

        /// <summary>
        /// установить версию миграции для текущего пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <param name="version"></param>
        public static void SetUserMigrationVersion(this User user, long version)
        {
            SetUserMigrationVersion(user?.CurrentItem, version);
        }

        /// <summary>
        /// установить версию миграции для текущего пользователя
        /// </summary>
        /// <param name="item"></param>
        /// <param name="version"></param>
        public static void SetUserMigrationVersion(this Item item, long version)
        {
            // Stores the version as-is under the migration alias; GetUsersByVersion can find the
            // user by this value.
            item.SetItemProperty(UserMigrationVersionMnemonic, version);
        }

        /// <summary>
        /// возвращает роль пользователя выбранную по умолчанию
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static IUserRole GetMainUserRole(this User user)
        {
            // The stored default id may be null or point to a role the user no longer has; the
            // lookup below handles both.
            string defaultId = GetDerfaultUserRoleId(user);
            // Roles are materialized once so both FirstOrDefault calls below work on the same list
            // without resolving the ids twice.
            List<IUserRole> userRoles = GetUserRoles(user)?.ToList() ?? new List<IUserRole>();

            // Prefers the role whose id matches the saved default and otherwise falls back to the
            // first role; with roles [A, B] and default "B" it returns B, with default "X" it
            // returns A, and with no roles it returns null.
            return
                userRoles.FirstOrDefault(r => r?.Id == defaultId)
                ?? userRoles.FirstOrDefault();
        }

        /// <summary>
        /// возвращает ай-ли ролей пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetUserRoleIds(this User user)
        {
            return GetUserRoleIds(user?.CurrentItem);
        }

        /// <summary>
        /// возвращает ай-ли ролей пользователя
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetUserRoleIds(this Item item)
        {
            // A missing item gives an empty sequence rather than null, so callers can enumerate
            // the result directly.
            if (item == null)
            {
                return Enumerable.Empty<string>();
            }

            // Items without the custom roles property are treated as having no roles.
            if (!item.AliasProperties.ContainsKey(UserCustomRolesMnemonic))
            {
                return Enumerable.Empty<string>();
            }

            // The stored string is turned back into a list of ids by the Deserialize helper, the
            // reverse of the Serialize call in SetUserRoleIds and SetUserRoles; a null string
            // skips deserialization.
            IEnumerable<string> result =
                item.AliasProperties[UserCustomRolesMnemonic].StringValue?
                    .Deserialize<List<string>>();

            // A null string or a null deserialization result both become an empty sequence.
            return result ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// получить сохранённую роль пользователя по умолчанию
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static IUserRole GetDerfaultUserRole(this User user)
        {
            // Unlike GetMainUserRole, this has no fallback: the result is null unless the saved
            // default id matches one of the user's resolved roles.
            string defaultId = GetDerfaultUserRoleId(user);
            
            // The type pattern also acts as a null check on the role sequence before it is listed
            // and searched.
            return
                GetUserRoles(user) is
                    IEnumerable<IUserRole> roles
                ? roles.ToList().FirstOrDefault(r => r?.Id == defaultId)
                : null;
        }

        /// <summary>
        /// получить ID сохранённый роли пользователя по умолчанию
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string GetDerfaultUserRoleId(this User user)
        {
            // A null user gives a null item, which the Item overload turns into a null id.
            return GetDerfaultUserRoleId(user?.CurrentItem);
        }


        /// <summary>
        /// получить ID сохранённый роли пользователя по умолчанию
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string GetDerfaultUserRoleId(this Item item)
        {
            // A null item yields no default role id.
            if (item == null)
            {
                return null;
            }

            if (!item.AliasProperties.ContainsKey(UserCustomRolesMnemonic))
            {
                return null;
            }

            // Returns the raw string stored under the default role alias; an empty string is
            // returned as empty, not as null.
            return item.AliasProperties[UserDefalultRoleMnemonic].StringValue;
        }

        /// <summary>
        /// сохранить ID роли пользователя по умолчанию
        /// </summary>
        /// <param name="user"></param>
        /// <param name="id"></param>
        public static void SetDerfaultUserRoleId(this User user, string id)
        {
            SetDerfaultUserRoleId(user?.CurrentItem, id);
        }


        /// <summary>
        /// сохранить ID роли пользователя по умолчанию
        /// </summary>
        /// <param name="item"></param>
        /// <param name="id"></param>
        public static void SetDerfaultUserRoleId(this Item item, string id)
        {
            // Writing to a null item does nothing.
            if (item == null)
            {
                return;
            }

            if (!item.AliasProperties.ContainsKey(UserCustomRolesMnemonic))
            {
                return;
            }

            // A null id is saved as an empty string, so the stored value is never null after this
            // call.
            item.AliasProperties[UserDefalultRoleMnemonic].ObjectValue = id ?? "";
        }

        /// <summary>
        /// Сохраняет ай-ли ролей
        /// </summary>
        /// <param name="user"></param>
        /// <param name="ids"></param>
        public static void SetUserRoleIds(this User user, IEnumerable<string> ids)
        {
            SetUserRoleIds(user?.CurrentItem, ids);
        }

        /// <summary>
        /// Сохраняет ай-ли ролей
        /// </summary>
        /// <param name="item"></param>
        /// <param name="ids"></param>
        public static void SetUserRoleIds(this Item item, IEnumerable<string> ids)
        {
            // Items that lack the custom roles property are left unchanged without any error.
            if (!item.AliasProperties.ContainsKey(UserCustomRolesMnemonic))
            {
                return;
            }

            // A null id list is saved as a serialized empty list, so reading it back with
            // GetUserRoleIds gives an empty sequence.
            item.AliasProperties[UserCustomRolesMnemonic].ObjectValue = (ids ?? Enumerable.Empty<string>()).Serialize();
        }

        /// <summary>
        /// Получить роли пользователей
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static IEnumerable<IUserRole> GetUserRoles(this User user)
        {
            // Role resolution lives in the Item overload; this only takes the user's current item,
            // or null for a null user.
            return GetUserRoles(user?.CurrentItem);
        }

        /// <summary>
        /// Этот пользователь авторизован через личный кабинет?
        /// </summary>
        /// <param name="user"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static bool IsParthner(this User user, IDbTransaction transaction = null)
        {
            // A missing partner role list in CommonConfig is treated as empty, which makes the
            // result false.
            List<string> parthners = CommonConfig.Instance.ParthnerRoleIds?.ToList() ?? new List<string>();
            // The user counts as a partner when any one resolved role id is in the configured
            // partner list; with no roles the result is false.
            return GetUserRoles(user)?.Any(r => parthners.Contains(r.Id)) ?? false;
        }

        /// <summary>
        /// Получить роли пользователей
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static IEnumerable<IUserRole> GetUserRoles(this Item item)
        {
            // The ids are copied to a list first so the count check and the lookups below read the
            // same snapshot.
            List<string> roleIds = GetUserRoleIds(item).ToList();
            // With no stored ids the cache is not consulted at all.
            if (0 >= roleIds.Count)
            {
                return Enumerable.Empty<IUserRole>();
            }

            // Each id is looked up in UserRolesCacheManager and the results pass through NotNull;
            // the Select is lazy, so the lookups run again on each enumeration of the returned
            // sequence.
            return roleIds.Select(id => UserRolesCacheManager.Instance.GetById(id)).NotNull();
        }

        /// <summary>
        /// Записать роли пользователей
        /// </summary>
        /// <param name="user"></param>
        /// <param name="value"></param>
        public static void SetUserRoles(this User user, IEnumerable<IUserRole> value)
        {
            SetUserRoles(user?.CurrentItem, value);
        }

        /// <summary>
        /// Записать роли пользователей
        /// </summary>
        /// <param name="item"></param>
        /// <param name="value"></param>
        public static void SetUserRoles(this Item item, IEnumerable<IUserRole> value)
        {
            // A null item is left alone.
            if (item == null)
            {
                return;
            }

            // Items without the custom roles property are not written to.
            if (!item.AliasProperties.ContainsKey(UserCustomRolesMnemonic))
            {
                return;
            }

            // The same property that SetUserRoleIds writes, so both setters overwrite each other's
            // value.
            Property ps = item.AliasProperties[UserCustomRolesMnemonic];
            // Only role ids are stored, serialized as a list; a null role sequence stores an empty
            // string instead of a serialized empty list, e.g. SetUserRoles(item, null) writes ""
            // while SetUserRoleIds(item, null) writes an empty list.
            ps.ObjectValue = value?.Select(ur => ur.Id)?.ToList()?.Serialize() ?? "";
        }

        /// <summary>
        /// Получить уровень доступа пользователя по определённым критериям
        /// </summary>
        /// <param name="user"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetAccessLevel(this User user, Func<IUserRole, CommonPermitionLevels> selector)
        {
            // The user's level is the highest value the selector gives across all resolved roles,
            // using the enum's ordering, and CommonPermitionLevels.None when the user has no
            // roles; a user with one role at None and one at Full gets Full.
            CommonPermitionLevels result =
                GetUserRoles(user)
                    .MaxOrDefault(
                        userRole => selector.Invoke(userRole),
                        CommonPermitionLevels.None);

            return result;
        }

        /// <summary>
        /// Получить уровень доступа для чтения информации модуля
        /// </summary>
        /// <param name="user"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetDataReadingAccessLevel(this User user, string module)
        {
            // One role granting reading access in the module is enough, because GetAccessLevel
            // takes the maximum across roles.
            return user.GetAccessLevel(role => role.GetDataReadingAccessLevel(module));
        }

        /// <summary>
        /// Получить уровень доступа для добавления информации в модуль
        /// </summary>
        /// <param name="user"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetDataAddingAccessLevel(this User user, string module)
        {
            // Adding access for the module, taken as the maximum across the user's roles.
            return user.GetAccessLevel(role => role.GetDataAddingAccessLevel(module));
        }

        /// <summary>
        /// Получить уровень доступа для функционала модуля
        /// </summary>
        /// <param name="user"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetModuleFunctionsAccessLevel(this User user, string module)
        {
            // Access to the module's functions, taken as the maximum across the user's roles.
            return user.GetAccessLevel(role => role.GetModuleFunctionsAccessLevel(module));
        }

        /// <summary>
        /// Получить уровень доступа для изменения информации модуля
        /// </summary>
        /// <param name="user"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetDataModificationAccessLevel(this User user, string module)
        {
            // Modification access for the module, taken as the maximum across the user's roles.
            return user.GetAccessLevel(role => role.GetDataModificationAccessLevel(module));
        }

        /// <summary>
        /// Получить уровень доступа для удаления информации модуля
        /// </summary>
        /// <param name="user"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetDataDropAccessLevel(this User user, string module)
        {
            // Deletion access for the module, taken as the maximum across the user's roles.
            return user.GetAccessLevel(role => role.GetDataDropAccessLevel(module));
        }

        /// <summary>
        /// Получить уровень доступа для выгрузки информации модуля
        /// </summary>
        /// <param name="user"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetDataOutloadingAccessLevel(this User user, string module)
        {
            // Export access for the module, taken as the maximum across the user's roles.
            return user.GetAccessLevel(role => role.GetDataOutloadingAccessLevel(module));
        }

        /// <summary>
        /// Получить уровень доступа для личных данных
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        internal static CommonPermitionLevels GetPersonalDataAccessLevel(this User user)
        {
            // Personal data access is not tied to a module: it reads one level per role and takes
            // the maximum.
            return user.GetAccessLevel(role => role.PersonalDataAccessLevel);
        }

        /// <summary>
        /// Получить уровень доступа для финансовых данных
        /// </summary>
        /// <param name="user"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetFinancialDataAccessLevel(this User user, string module)
        {
            // Financial data access for the module, taken as the maximum across the user's roles.
            return user.GetAccessLevel(role => role.GetFinancialDataAccessLevel(module));
        }

        /// <summary>
        /// Получить уровень доступа для данных отчётов
        /// </summary>
        /// <param name="user"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetDataReportsAccessLevel(this User user, string module)
        {
            // Report data access for the module, taken as the maximum across the user's roles.
            return user.GetAccessLevel(role => role.GetDataReportsAccessLevel(module));
        }

        /// <summary>
        /// Получить уровень доступа для меток модуля
        /// </summary>
        /// <param name="user"></param>
        /// <param name="module"></param>
        /// <returns></returns>
        public static CommonPermitionLevels GetFlagsAccessLevel(this User user, string module)
        {
            // The flag access level decides in GetUserFlags whether flags are shown at all (above
            // None) and whether private flags are included (Full or higher).
            return user.GetAccessLevel(role => role.GetFlagsAccessLevel(module));
        }

        /// <summary>
        /// Получить что-то по определённым критериям
        /// </summary>
        /// <param name="user"></param>
        /// <param name="selector"></param>
        /// <returns></returns>
        public static bool GetGlobalPermition(this User user, Func<IUserRole, bool> selector)
        {
            // True as soon as one role passes the selector; a user with no resolved roles is never
            // granted a global permission.
            return GetUserRoles(user).Any(userRole => selector.Invoke(userRole));
        }

        /// <summary>
        /// Может ли пользователь управлять настройками программы
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool SettingsManagmentPermitted(this User user)
        {
            // Granted when any one of the user's roles allows settings management.
            return user.GetGlobalPermition(userRole => userRole.SettingsManagmentPermitted);
        }

        /// <summary>
        /// Может ли пользователь управлять пользователями
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool UsersManagmentPermitted(this User user)
        {
            // Granted when any one of the user's roles allows user management.
            return user.GetGlobalPermition(userRole => userRole.UsersManagmentPermitted);
        }

        /// <summary>
        /// Может ли пользователь управлять ролями пользоватей
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool RolesManagmentPermitted(this User user)
        {
            // Granted when any one of the user's roles allows role management.
            return user.GetGlobalPermition(userRole => userRole.RolesManagmentPermitted);
        }

        /// <summary>
        /// Получить уровень доступа для управления пользователями
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static CommonPermitionLevels UsersManagmentAccessLevel(this User user)
        {
            // Same maximum-over-roles rule as GetAccessLevel, with None for a user without roles.
            CommonPermitionLevels result =
                 GetUserRoles(user)
                    .MaxOrDefault(
                        userRole => userRole.UsersManagmentAccessLevel,
                        CommonPermitionLevels.None);

            return result;
        }

        /// <summary>
        /// Получить уровень доступа для просмотра всех филиалов
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static CommonPermitionLevels AllFilialsAccessLevel(this User user)
        {
            // GetAviableFilialsIds compares this level with Full to decide between every buffered
            // filial and the user's own plus additional filials.
            CommonPermitionLevels result =
                 GetUserRoles(user)
                    .MaxOrDefault(
                        userRole => userRole.AllFilialsAccessLevel,
                        CommonPermitionLevels.None);

            return result;
        }

        public static UserDto ToDto(this User user)
        {
            // Copies only identity and name fields; roles, filials and other stored settings are
            // not carried over to the DTO.
            var userDto = new UserDto()
            {
                Id = user.ID,
                FirstName = user.FistName,
                LastName = user.LastName,
                FIO = user.FIO
            };

            return userDto;
        }

        /// <summary>
        /// Получить список филиалов доступных пользователю
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static List<Filial> GetAviableFilialsIncludingHidden(this User user)
        {
            // A null user gets an empty list rather than null.
            var filials = new List<Filial>();

            if (user == null)
            {
                return filials;
            }

            // Ids come from the same rules as GetAviableFilialsIds, so all-filials access returns
            // every buffered filial.
            var filialsIds = user.GetAviableFilialsIds();
            foreach (var id in filialsIds)
            {
                // Filials are matched by ID in the buffer; ids that are not present are skipped,
                // and filials hidden from lists are kept here, unlike in GetUserAviableFilials.
                Filial filial = Filials.Config.FilialsBuffer.Values.FirstOrDefault(x => x.ID == id);

                if (filial != null)
                {
                    filials.Add(filial);
                }
            }

            return filials;
        }

        /// <summary>
        /// Получить ids всех доступных филиалов для пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static List<long> GetAviableFilialsIds(this User user)
        {
            // A null user has no available filials.
            if (user == null)
            {
                return new List<long>();
            }

            List<long> filialsIds = new List<long>();

            // если есть доступ к просмотру всех филиалов
            if (user.AllFilialsAccessLevel() >= CommonPermitionLevels.Full)
            {
                // Users with Full or higher all-filials access get the ID of every filial in the
                // buffer, and additional filials and the user's own filial are not consulted.
                filialsIds = Filials.Config.FilialsBuffer.Values.Select(x => x.ID).ToList();
            }
            else
            {
                // Otherwise the list starts with the extra filial ids stored on the user.
                filialsIds = user.GetAdditionaFilials();

                // если филиал пользователя не доступен для него, делаем его доступным
                Filial currentFilial = new Filial(user.GetUserFilial());
                // The user's own filial is added only if missing, placed first; with additional
                // ids [5, 7] and own filial 3 the result is [3, 5, 7], and with [3, 5] it stays
                // [3, 5].
                if (filialsIds.Count(x => x == currentFilial.ID) == 0)
                {
                    // For an empty list Add and Insert(0) give the same single-element result.
                    if (filialsIds.Count == 0)
                    {
                        filialsIds.Add(currentFilial.ID);
                    }
                    else
                    {
                        filialsIds.Insert(0, currentFilial.ID);
                    }
                }
            }

            return filialsIds;
        }


        /// <summary>
        /// Проверям, есть ли у пользователя доступ к каждому модулю
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static bool AllModulesAccessPermitted(this User user)
        {
            // True when any role grants access to all modules.
            return user.GetGlobalPermition(userRole => userRole.AllModulesAccessPermitted);
        }

        public static bool NotificationsManagmentPermitted(this User user)
        {
            // True when any role allows managing notifications.
            return user.GetGlobalPermition(ur => ur.NotificationsManagmentPermitted);
        }

        /// <summary>
        /// Получить список филиалов доступных для пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static List<Filial> GetUserAviableFilials(this User user)
        {
            // A null user gets an empty list rather than null.
            if (user == null)
            {
                return new List<Filial>();
            }

            // Uses the same id rules as GetAviableFilialsIds, including the user's own filial.
            List<long> filialIds = user.GetAviableFilialsIds();

            List<Filial> filials = new List<Filial>();
            foreach (long filialId in filialIds)
            {
                // Only filials not marked NotViewFilialInLists are kept, so this list can be
                // shorter than the id list even when every id is in the buffer.
                Filial filial = DRADELIN.Base.Filials.Config.FilialsBuffer.Values.FirstOrDefault(x => !x.AdditionalSettings.NotViewFilialInLists && x.ID == filialId);
                if (filial != null)
                {
                    filials.Add(filial);
                }
            }

            return filials;
        }

        /// <summary>
        /// Получить список доступных филиалу компаний для просмотра пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static List<Company> GetUserAviableCompanies(this User user)
        {
            // A null user produces an empty id list here, so no companies are collected.
            List<long> filialIds = user.GetAviableFilialsIds();
            // Role ids are collected once for the role check on each company at the end.
            List<string> roleIds = user?.GetUserRoles()?.ToList()?.Select(ur => ur.Id)?.ToList() ?? new List<string>();
            List<Company> companies = new List<Company>();

            if (filialIds != null || filialIds?.Count > 0)
            {
                foreach (var filialID in filialIds)
                {
                    // Ids that are no longer in the filial buffer are skipped.
                    if (Filials.Config.FilialsBuffer.ContainsKey(filialID))
                    {
                        var filial = Filials.Config.FilialsBuffer[filialID];

                        // Есть доступ ко всем компаниям
                        if (filial.AdditionalSettings.AviableAllCompanies)
                        {
                            // One filial allowing all companies replaces everything collected so
                            // far with every buffered company and stops the loop; the role check
                            // below still applies.
                            companies = Companies.Config.CompaniesBuffer.Values.ToList();
                            break;
                        }
                        
                        // списоки компаний и их ролей доступных только у фирмы
                        foreach (var comId in filial.AdditionalSettings.AviableCompaniesIds)
                        {                           
                            // Company ids come from the filial's settings and are matched against
                            // each company's ItemID; unknown ids are ignored.
                            var company = Companies.Config.CompaniesBuffer.Values.FirstOrDefault(x => x.ItemID == comId);

                            // Companies shared by several filials are added only once, checked by
                            // ItemID.
                            if (company != null && !companies.Any(x => x.ItemID == company.ItemID))
                            {                                
                                companies.Add(company);
                            }                                                     
                        }                        
                    }
                }

                // проверяем на доступ телько к определённым ролям
                companies.RemoveAll(company => !company.IsRoleEnable(roleIds));
            }
            
            return companies;
        }

        /// <summary>
        /// Взять филиал пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static Group GetUserFilial(this User user)
        {
            // Stays null for a null user.
            Group filial = null;
            if (user != null)
            {
                filial = user.CurrentItem.GetUserFilial();
            }

            return filial;
        }

        /// <summary>
        /// Взять филиал пользователя
        /// </summary>
        /// <param name="userItem"></param>
        /// <returns></returns>
        public static Group GetUserFilial(this Item userItem)
        {
            Group usersFilial = null;

            // A null item has no filial.
            if (userItem != null)
            {
                // An item whose group is a key in FilialsParentList takes the filial group
                // recorded for it.
                if (Filials.Config.FilialsParentList.ContainsKey(userItem.GroupId))
                {
                    usersFilial = Filials.Config.FilialsParentList[userItem.GroupId].FilialGroup;
                }
                else if (userItem.Group != null &&
                    userItem.Group.ParentGroup != null)
                {

                    // Otherwise the parent of the item's own group is used as the filial; an item
                    // with no group or no parent group gets null.
                    usersFilial = userItem.Group.ParentGroup;
                }
            }

            return usersFilial;
        }

        /// <summary>
        /// Получить значение первого вложенного филиала
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static long GetDefaultFilial(this User user)
        {
            // -1 is returned when the user has no filial.
            long filialId = -1;

            Group firstFilial = user.GetUserFilial();
            if (firstFilial != null)
            {
                filialId = firstFilial.ID;
            }

            return filialId;
        }

        /// <summary>
        /// Получить спиок персональных меток пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>

        public static List<FlagTemplate> GetUserFlags(this User user)
        {
            List<FlagTemplate> userFlags = new List<FlagTemplate>();

            // The "userFlags" property holds flag ids separated by commas, with empty pieces
            // dropped; "12,abc,0,7," gives the pieces "12", "abc", "0" and "7".
            var userFlagsIds = user.GetItem().AliasProperties["userFlags"].StringValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var flagIdStr in userFlagsIds)
            {
                long flagId = 0;
                // Pieces that do not parse leave flagId at 0.
                long.TryParse(flagIdStr, out flagId);

                // Zero and negative ids are skipped, so in the example above only 12 and 7 go on
                // to the cache check.
                if (flagId > 0)
                {
                    // Ids not present in the flag cache are silently left out of the result.
                    if (Flags.Config.FlagsCache.ContainsKey(flagId))
                    {
                        userFlags.Add(Flags.Config.FlagsCache[flagId]);
                    }
                }
            }

            return userFlags;
        }

        /// <summary>
        /// Добавить персональную метку пользователю 
        /// </summary>
        /// <param name="user"></param>
        /// <param name="flagId"></param>
        /// <returns></returns>
        public static bool AppendUserFlag(this User user, long flagId)
        {
            // Stays false when the flag is already assigned or is not in the cache.
            bool result = false;

            FlagTemplate flag = null;
            // The duplicate check runs against resolved flags only, so an id stored in the string
            // but missing from the cache is not seen as assigned.
            List<FlagTemplate> userFlags = user.GetUserFlags();
            foreach (var userFlag in userFlags)
            {
                if (flagId == userFlag.ItemID)
                {
                    flag = userFlag;
                    break;
                }
            }

            // A flag is appended only when it is not already assigned and the cache knows it.
            if (flag == null && Flags.Config.FlagsCache.ContainsKey(flagId))
            {
                flag = Flags.Config.FlagsCache[flagId];

                Property flags = user.GetItem().AliasProperties["userFlags"];
                // Each id is written followed by a comma, so "12," becomes "12,7," when flag 7 is
                // added.
                flags.StringValue = string.Concat(flags.StringValue, flag.ItemID, ",");
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Удалить персональную метку пользователя 
        /// </summary>
        /// <param name="user"></param>
        /// <param name="flagId"></param>
        /// <returns></returns>
        public static bool DeleteUserFlag(this User user, long flagId)
        {
            // Stays false when the flag is not among the user's resolved flags, in which case the
            // stored string is not touched.
            bool result = false;

            foreach (var userFlag in user.GetUserFlags())
            {
                if (flagId == userFlag.ItemID)
                {
                    // The string is rebuilt without tokens that parse to flagId, keeping other
                    // tokens and writing each with a trailing comma; removing 7 from "12,7,abc,"
                    // gives "12,abc,".
                    user.GetItem().AliasProperties["userFlags"].StringValue = string.Concat(user.GetItem().AliasProperties["userFlags"].StringValue.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Where(s => !(long.TryParse(s, out long id) && id == flagId)).Select(s => s + ","));
                    result = true;
                    break;
                }
            }

            return result;
        }

        public static void SetLinkedClient(this Item item, ClientInfo client)
        {
            // A null item is left unchanged.
            if (item == null)
            {
                return;
            }

            // A null client clears the link: the id is stored as 0 and the name below as an empty
            // string.
            item.AliasProperties["LinkedClientId"].ObjectValue = client?.ID ?? 0;
            item.AliasProperties["LinkedClientName"].StringValue = client?.DisplayName ?? "";
        }

        public static long GetLinkedClientId(this User user)
        {
            // The stored object is cast straight to long, so the value must be present and held as
            // a long.
            return (long)user.CurrentItem.AliasProperties["LinkedClientId"].ObjectValue;
        }

        public static string GetLinkedClientName(this User user)
        {
            // Returns the name saved by SetLinkedClient, or an empty string after the link was
            // cleared.
            return user.CurrentItem.AliasProperties["LinkedClientName"].StringValue;
        }

        public static List<long> GetAdditionaFilials(this User user)
        {
            // A null user has no additional filials.
            if (user == null)
            {
                return new List<long>();
            }

            // "addFilials" is split on RedundancyDelimiter and each piece is converted with
            // CommonTools.GetLong; ":3:5:" gives the pieces "3" and "5".
            return
                user.GetItem()
                    .AliasProperties["addFilials"]
                        .StringValue
                        .Split(RedundancyDelimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                        .Select(cstr => CommonTools.GetLong(cstr))
                        .ToList()
                ?? new List<long>();
        }


        public static PassportFull GetPassport(this Item item)
        {
            // The passport is stored as JSON under the "Seriya" alias.
            var tempStr = item.AliasProperties["Seriya"].StringValue;

            // An empty value yields a blank PassportFull; otherwise the JSON is read with the
            // shared date format settings, and a result that is not a PassportFull becomes null
            // through the as cast.
            return
                !string.IsNullOrEmpty(tempStr)
                ? JsonConvert.DeserializeObject(tempStr, typeof(PassportFull), Config.JsonDateFormatSettings) as PassportFull
                : new PassportFull();
        }

        public static PassportFull GetPassport(this User user)
        {
            // Reads from the user's current item.
            return user.CurrentItem.GetPassport();
        }

        public static void SetPassport(this User user, PassportFull passport)
        {
            // Writes to the user's current item.
            user.CurrentItem.SetPassport(passport);
        }

        public static void SetPassport(this Item item, PassportFull passport)
        {
            // Stores the passport's own Json text, which GetPassport parses back.
            item.AliasProperties["Seriya"].StringValue = passport.Json;
        }
        
        public static Fio GetFio(this Item item)
        {
            // The full name is stored as JSON under the "FIO_imenitelnyj" alias.
            var tempStr = item.AliasProperties["FIO_imenitelnyj"].StringValue;

            // Both an empty stored value and a JSON null yield a new Fio, so this overload never
            // returns null.
            return
                !string.IsNullOrEmpty(tempStr)
                ? JsonConvert.DeserializeObject<Fio>(tempStr) ?? new Fio()
                : new Fio();
        }

        public static Fio GetFio(this User user)
        {
            // Reads from the user's current item.
            return user.CurrentItem.GetFio();
        }

        public static void SetFio(this User user, Fio fio)
        {
            // Writes to the user's current item.
            user.CurrentItem.SetFio(fio);
        }

        public static void SetFio(this Item item, Fio fio)
        {
            // Stores the Fio's own Json text, which GetFio parses back.
            item.AliasProperties["FIO_imenitelnyj"].ObjectValue = fio.Json;
        }

        public static Phones GetPhones(this User user)
        {
            // Returns null for a null user, whereas the Item overload always returns a Phones
            // object.
            return user != null ? (user.GetItem() as Item).GetPhones() : null;
        }

        public static Phones GetPhones(this Item user)
        {
            // Starts as an empty Phones, which is what is returned if the lambda below does not
            // assign a value.
            Phones result = new Phones();

            // The property read and the deserialization run through ExceptionsEater.CallDefault.
            ExceptionsEater.CallDefault(() =>
            {
                var tempStr = user.AliasProperties["Phones"].StringValue;
                // A JSON null becomes an empty Phones object.
                result = JsonConvert.DeserializeObject<Phones>(tempStr) ?? new Phones();
            });

            return result;
        }

        public static void SetPhones(this Item item, Phones phones)
        {
            // A null value is stored as an empty string, which GetPhones turns back into an empty
            // Phones.
            item.AliasProperties["Phones"].StringValue = phones == null ? "" : JsonConvert.SerializeObject(phones);
        }


        public static void SetEmail(this Item item, string email = "")
        {
            // Null and empty addresses are both stored as an empty string.
            item.AliasProperties["Email"].StringValue = string.IsNullOrEmpty(email) ? "" : email;
        }

        public static UserAdditionalSettings GetAdditionalSetting(this User user)
        {
            // The default settings object is returned for a null user, a missing property or an
            // empty value.
            UserAdditionalSettings result = new UserAdditionalSettings();
            if (user != null)
            {
                // Settings are read only when the item has the "UserAdditionalSettings" alias
                // property.
                if ((user.GetItem() as Item).AliasProperties.ContainsKey("UserAdditionalSettings"))
                {
                    string settings = (user.GetItem() as Item).AliasProperties["UserAdditionalSettings"].StringValue;

                    if (!string.IsNullOrEmpty(settings))
                    {
                        // Uses the same date format settings as SetAdditionalSettings, so stored
                        // dates are read back in the format they were written; a result that is
                        // not a UserAdditionalSettings becomes null through the as cast.
                        result = JsonConvert.DeserializeObject(settings, typeof(UserAdditionalSettings), Config.JsonDateFormatSettings) as UserAdditionalSettings;
                    }
                }
            }

            return result;
        }

        public static void SetAdditionalSettings(this Item item, UserAdditionalSettings settings)
        {
            // A null argument is replaced by defaults, so a stored value is always serialized
            // JSON.
            if (settings == null)
            {
                settings = new UserAdditionalSettings();
            }
            
            if (item != null)
            {
                // Items without the property are not written to, matching the read side in
                // GetAdditionalSetting.
                if (item.AliasProperties.ContainsKey("UserAdditionalSettings"))
                {
                    // Serialized with the shared date format settings that GetAdditionalSetting
                    // also uses.
                    item.AliasProperties["UserAdditionalSettings"].ObjectValue = JsonConvert.SerializeObject(settings, Config.JsonDateFormatSettings);
                }
            }
        }

        public static void SetAdditionalSettings(this User user, UserAdditionalSettings settings)
        {
            (user.GetItem() as Item).SetAdditionalSettings(settings);
        }

        /// <summary>
        /// Фильтрует метки в зависимости от доступа у пользователя
        /// </summary>
        /// <param name="user"></param>
        /// <param name="moduleId"></param>
        /// <param name="currentFlags"></param>
        /// <returns></returns>
        
        public static IEnumerable<FlagInfo> FilterUserFlags(this User user, string moduleId, IEnumerable<FlagInfo> currentFlags)
        {
            // A null input gives null, not an empty sequence.
            if (currentFlags == null)
            {
                return null;
            }

            // The filter is lazy: CanUserSee runs for each flag only when the caller enumerates
            // the result.
            return currentFlags.Where(x => x.CanUserSee(moduleId, user));
        }
       
        /// <summary>
        /// Получить список доступных пользователю для просмотра меток
        /// </summary>
        /// <param name="user"></param>
        /// <param name="userRoles"></param>
        /// <param name="aviableFilials"></param>
        /// <param name="baseObjectType"></param>
        /// <returns></returns>
        public static IEnumerable<FlagTemplate> GetUserFlags(this User user, List<string> userRoles, List<FilialSimpleDTO> aviableFilials, BaseObjectTypes baseObjectType)
        {
            // An empty list is returned when the module is unknown or the user has no flag access.
            var userFlags = new List<FlagTemplate>();

            // Flag access is checked per module, so the object type is first mapped to its module
            // id.
            string moduleId = BaseDtoModuleManager.Instance.GetModuleIdByBaseObjectType(baseObjectType);
            if (string.IsNullOrEmpty(moduleId))
            {
                return userFlags;
            }

            // The highest flag level among the user's roles for that module.
            var flagPermition = user.GetFlagsAccessLevel(moduleId);

            // Any level above None lets flags be shown at all.
            var showAnyway = flagPermition > CommonPermitionLevels.None;

            // Private flags need Full or higher; with a level between None and Full only
            // non-private flags remain.
            var privateFlagsAllowed = flagPermition >= CommonPermitionLevels.Full;

            if (showAnyway)
            {
                // Keeps flags of the requested object type that are in use, with private ones only
                // when allowed.
                IEnumerable<FlagTemplate> tmpFlags =
                    Flags.Config.FlagsCache.Values
                        .Where(
                            f => 
                                (!f.IsPrivate || privateFlagsAllowed)
                                && f.BaseObjectType == baseObjectType
                                && !f.NotUsing);

                foreach (var flag in tmpFlags.ToList())
                {
                    // A flag limited to roles is kept only when one of the passed role ids is
                    // among them; flags with a null or empty role list are kept for everyone.
                    if (flag.EnabledForRoles != null && flag.EnabledForRoles.Count > 0)
                    {
                        if (userRoles.Intersect(flag.EnabledForRoles).Count() > 0)
                        {
                            userFlags.Add(flag);
                        }
                    }
                    else
                    {
                        userFlags.Add(flag);
                    }
                }

                // The filial ids come from the passed list, so this list must be non-null whenever
                // access is above None.
                var filialIds = aviableFilials.Select(m => m.ID);
                // A flag limited to filials is kept only when it shares at least one id with the
                // available filials; flags with no filial limit are kept for all.
                userFlags = userFlags.Where(x => x.AdditionalFilials.Intersect(filialIds).Count() > 0 || x.AdditionalFilials.Count == 0).ToList();

                // сортируем метки в зависимости от настроек конфига
                if (Flags.Config.OrderFlagsByAlphabet == "1")
                {
                    // Sorting by title happens only when the config value is exactly "1";
                    // otherwise the cache order is kept.
                    userFlags = userFlags.OrderBy(x => x.Title).ToList();
                }
            }            

            return userFlags;
        }
    }
}
