/*
 * Keeps module registration data in a thread-safe dictionary keyed by module code and resolves
 * access levels for an object type through that type's module code. RegisterModule stores the data
 * and then calls Register on it. Lookups, snapshots and id lists all read the same dictionary.
 * Each access-level method maps the object type to a module code with the abstract
 * GetModuleIdForBaseObjectType, then passes a user and that code to a selector. The overloads
 * without a user parameter take the user from the protected _user field.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Reflection;
using DRADELIN.Base.Modules.Configs.Common;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.Modules.ModuleContracts;
using DRADELIN.Base.ModuleViewSettings;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.Modules
{
    /// <summary>
    /// Registry of module registration data keyed by module code, plus access checks that map an
    /// object type to its module code.
    /// </summary>
    public abstract class BaseModuleManager<TData> : IModuleManager<TData>
        where TData : class, IModuleRegistrationData
    {
        /// <summary>
        /// Keys are module codes exactly as passed to RegisterModule; the default string comparer
        /// is ordinal, so codes differing only in case are separate entries.
        /// </summary>
        public readonly ConcurrentDictionary<string, TData> BaseModuleRegistrationDatas =
            new ConcurrentDictionary<string, TData>();

        /// <summary>
        /// The access-level overloads without a user read this field; it is never set in this
        /// class.
        /// </summary>
        protected User _user;

        public TData GetSettings(string id)
        {
            // An unknown code gives null rather than an exception; a null id throws
            // ArgumentNullException from TryGetValue.
            return BaseModuleRegistrationDatas.TryGetValue(id, out var es) ? es : null;
        }

        /// <summary>
        /// Subclasses supply this mapping; GetAccessLevel hands its result to the selector
        /// unchanged, so whatever it returns for an unmapped type reaches the user's checks as is.
        /// </summary>
        public abstract string GetModuleIdForBaseObjectType(BaseObjectTypes objectType);

        /// <summary>
        /// Returns a snapshot list, so callers can enumerate while other threads register modules.
        /// </summary>
        public IEnumerable<KeyValuePair<string, TData>> BaseModulesSettings =>
            BaseModuleRegistrationDatas.ToList();

        public void RegisterModule(string id, TData value)
        {
            // An empty id is rejected the same way as null, both with ArgumentNullException.
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // TryAdd makes duplicate codes fail atomically across threads, and Register runs only
            // for the data that was stored.
            if (!BaseModuleRegistrationDatas.TryAdd(id, value))
            {
                throw new ArgumentException($"модуль с кодом {id} уже зарегистрирован");
            }

            // Register runs after the entry is already visible, so GetSettings on another thread
            // can return the data before Register finishes; if Register throws, the entry stays
            // stored.
            value.Register();
        }

        public IEnumerable<BaseObjectTypes> GetImplementedModulesTypes()
        {
            // Distinct because several base-type modules may share one object type.
            return BaseModuleRegistrationDatas.Values.Where(m => m.UseAsBaseTypeModule)
                .Select(m => m.BaseObjectType).Distinct();
        }

        /// <summary>
        /// The selector decides the level; this method only resolves the module code, so a null
        /// user is passed through to the selector untouched.
        /// </summary>
        public CommonPermitionLevels GetAccessLevel(User user, BaseObjectTypes type,
            Func<User, string, CommonPermitionLevels> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            var moduleId = GetModuleIdForBaseObjectType(type);

            return selector(user, moduleId);
        }

        public CommonPermitionLevels GetAccessLevel(BaseObjectTypes type,
            Func<User, string, CommonPermitionLevels> selector)
        {
            // Uses _user, so with no user set the selectors are called with null.
            return GetAccessLevel(_user, type, selector);
        }

        /// <summary>
        /// This and the following methods differ only in which User method the lambda calls; with
        /// _user null, the lambda throws NullReferenceException.
        /// </summary>
        public CommonPermitionLevels GetDataReadingAccessLevel(BaseObjectTypes type)
        {
            return GetAccessLevel(type, (u, m) => u.GetDataReadingAccessLevel(m));
        }

        public CommonPermitionLevels GetDataAddingAccessLevel(BaseObjectTypes type)
        {
            return GetAccessLevel(type, (u, m) => u.GetDataAddingAccessLevel(m));
        }

        public CommonPermitionLevels GetModuleFunctionsAccessLevel(BaseObjectTypes type)
        {
            return GetAccessLevel(type, (u, m) => u.GetModuleFunctionsAccessLevel(m));
        }

        public CommonPermitionLevels GetDataModificationAccessLevel(BaseObjectTypes type)
        {
            return GetAccessLevel(type, (u, m) => u.GetDataModificationAccessLevel(m));
        }

        public CommonPermitionLevels GetDataDropAccessLevel(BaseObjectTypes type)
        {
            return GetAccessLevel(type, (u, m) => u.GetDataDropAccessLevel(m));
        }

        public CommonPermitionLevels GetDataOutloadingAccessLevel(BaseObjectTypes type)
        {
            return GetAccessLevel(type, (u, m) => u.GetDataOutloadingAccessLevel(m));
        }

        public CommonPermitionLevels GetFinancialDataAccessLevel(BaseObjectTypes type)
        {
            return GetAccessLevel(type, (u, m) => u.GetFinancialDataAccessLevel(m));
        }

        public CommonPermitionLevels GetDataReportsAccessLevel(BaseObjectTypes type)
        {
            return GetAccessLevel(type, (u, m) => u.GetDataReportsAccessLevel(m));
        }

        public CommonPermitionLevels GetFlagsAccessLevel(BaseObjectTypes type)
        {
            return GetAccessLevel(type, (u, m) => u.GetFlagsAccessLevel(m));
        }

        public IEnumerable<string> GetAllBaseModuleIds(bool onlyMainForTypes = false)
        {
            // Filters a list copied at call time, so modules registered later are not in the
            // returned sequence. For example, with A marked as a base-type module and B not, true
            // yields only A and false yields A and B.
            var result = BaseModulesSettings;
            if (onlyMainForTypes)
            {
                result = result.Where(p => p.Value.UseAsBaseTypeModule);
            }

            return result.Select(p => p.Key);
        }
    }
}
