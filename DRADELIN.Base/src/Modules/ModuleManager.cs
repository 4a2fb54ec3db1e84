/*
 * Caches, for the current user, the filters, table views, disabled controls, module states and
 * list settings that the module screens read, and creates or removes derived modules built on
 * registered base modules. One shared instance is built from the session user, and its constructor
 * fills every cache at once. Filter and view caches merge the user's own records with those
 * referenced by the tabs of the user's roles, and are rebuilt either fully or for one module id.
 * Each cached filter or view list starts with a null entry that stands for the default. Custom
 * module creation can refresh those caches before raising its event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.ModuleFilter;
using DRADELIN.Base.Modules.ModuleContracts;
using DRADELIN.Base.Modules.ModuleListSettngs;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.Modules
{
    public class ModuleManager : BaseModuleManager<BaseModuleRegistrationData>
    {
        #region singleton

        /// <summary>
        /// Lock object for the double-checked creation below, so that concurrent first reads build
        /// only one manager.
        /// </summary>
        private static readonly object InstanceLock = new object();

        private static ModuleManager _instance;

        /// <summary>
        /// The instance is created on first read and bound to the user of ClientSession.Instance at
        /// that moment; later user changes do not rebuild it.
        /// </summary>
        public static ModuleManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (InstanceLock)
                    {
                        if (_instance == null)
                            _instance = new ModuleManager(ClientSession.Instance.User);
                    }
                }

                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// The manager is bound to this user for all later cache refreshes.
        /// </summary>
        public ModuleManager(Tortalor.Aquilon2.Core.User user)
        {
            _user = user;
            InitManager();
        }

        /// <summary>
        /// Each dictionary must be created before its refresh call, because the refresh methods
        /// call Clear or Remove on it and would throw on null.
        /// </summary>
        protected void InitManager()
        {
            AllFilters = new Dictionary<string, List<ModuleFilter.ModuleFilter>>();
            AllDisabledControls = new Dictionary<string, Dictionary<long, List<string>>>();
            UpdateModuleFiltersCachedCollection(null);

            AllViews = new Dictionary<string, List<TableViewSettings.TableViewSettings>>();
            UpdateModuleViewsCachedCollection(null);

            AllStates = new Dictionary<string, ModuleStateInfo>();
            // A user may have several states for the same ModuleId; only the first returned one is
            // kept.
            foreach (var state in new ModuleStateInfoFactory().GetAllModuleStatesForUser(_user.ID))
            {
                if (!AllStates.ContainsKey(state.ModuleId))
                    AllStates.Add(state.ModuleId, state);
            }

            // Keyed by ListId; if two stored settings share a ListId, ToDictionary throws and the
            // manager cannot be built.
            AllListSettings = new ModuleListSettingsFactory().GetAll().ToDictionary(s => s.ListId, s => s);
        }
        
        /// <summary>
        /// Collects the tab settings of every role the user has; null or empty moduleId takes the
        /// tabs of all modules for each role, otherwise only that module's item per role. Tabs
        /// present in several roles are kept once per role.
        /// </summary>
        private List<ModuleViewSettings.ModuleViewSettings> GetRoleTabs(string moduleId)
        {
            var tabs = new List<ModuleViewSettings.ModuleViewSettings>();
            foreach (var roleId in _user.GetUserRoleIds())
            {
                if (string.IsNullOrEmpty(moduleId))
                {
                    // A role with no settings contributes nothing instead of failing the AddRange.
                    tabs.AddRange(new RoleModuleSettingItemsFactory().GetByRole(roleId)?
                        .SelectMany(s => s.GetModuleTabs(null)) ?? new List<ModuleViewSettings.ModuleViewSettings>());
                }
                else
                {
                    tabs.AddRange(new RoleModuleSettingItemsFactory()
                        .GetByRoleAndModule(roleId, moduleId)?.GetModuleTabs(null) ?? 
                                  new List<ModuleViewSettings.ModuleViewSettings>());
                }
            }

            // Null tabs are dropped so callers can read FilterId and ViewId without checks.
            return tabs.Where(s => s != null).ToList();
        }

        /// <summary>
        /// Null or empty moduleId rebuilds every module's filters and disabled controls; otherwise
        /// only that module's entries are replaced and the rest stay as they are.
        /// </summary>
        public void UpdateModuleFiltersCachedCollection(string moduleId, bool isRoleModule = false)
        {
            if (string.IsNullOrEmpty(moduleId))
            {
                AllFilters.Clear();
                AllDisabledControls.Clear();
            }
            else
            {
                AllFilters.Remove(moduleId);
                AllDisabledControls.Remove(moduleId);
            }

            var filterFactory = new ModuleFilterFactory();
            var commonFilters = new List<ModuleFilter.ModuleFilter>();

            // The user's own filters are added first, so they win the Id deduplication below over
            // copies referenced by role tabs.
            commonFilters.AddRange(filterFactory.GetModuleFilters(_user.ID, moduleId));

            // Role tab filters are merged for role modules and for the full rebuild only.
            if (isRoleModule || string.IsNullOrEmpty(moduleId))
            {
                // A derived id takes its base module from the text before the first underscore:
                // "Orders_12" gives "Orders". Without an underscore the value is null, so tabs of
                // all modules are read and the later ModuleId match keeps the relevant ones.
                var baseModuleId = !string.IsNullOrEmpty(moduleId) && moduleId.Contains("_")
                    ? moduleId.Substring(0, moduleId.IndexOf("_"))
                    : null;

                commonFilters.AddRange(
                    GetRoleTabs(baseModuleId).Select(s => filterFactory.GetById(s.FilterId)));
            }

            // GetById may yield null for tabs that reference no existing filter; those are removed
            // here.
            commonFilters = commonFilters.Where(v => v != null).ToList();
            // Keeps one filter per Id, the first seen. For example user filter 3 and role filters
            // 3 and 7 leave [3, 7].
            commonFilters = commonFilters
                .GroupBy(x => x.Id).Select(x => x.First()).ToList();

            // During a single-module refresh, filters belonging to other modules are skipped so
            // the other cached entries are not duplicated.
            foreach (var filter in commonFilters.Where(f => string.IsNullOrEmpty(moduleId) || f.ModuleId == moduleId))
            { 
                if (!AllFilters.ContainsKey(filter.ModuleId))
                    AllFilters.Add(filter.ModuleId, new List<ModuleFilter.ModuleFilter>());
                AllFilters[filter.ModuleId].Add(filter);

                if (!AllDisabledControls.ContainsKey(filter.ModuleId))
                    AllDisabledControls.Add(filter.ModuleId, new Dictionary<long, List<string>>());
                // Disabled controls are stored per module and filter Id; a second filter with the
                // same Id does not overwrite the first entry.
                if (!AllDisabledControls[filter.ModuleId].ContainsKey(filter.Id))
                    AllDisabledControls[filter.ModuleId].Add(filter.Id, filter.DisabledControls);
            }

            //В начало каждой коллекции добавляем фильтр по умолчанию
            foreach (var moduleFilters in AllFilters.Values)
            {
                // The null default is inserted only where no null or unnamed filter exists, so
                // repeated refreshes never stack several defaults. With [3, 7] the list becomes
                // [null, 3, 7]. Every module's list is checked, not only the refreshed one.
                if (moduleFilters.Count(f => f == null || string.IsNullOrEmpty(f.FilterName)) == 0)
                    moduleFilters.Insert(0, null);
            }
        }

        /// <summary>
        /// Same rebuild rules as the filter refresh, applied to table views: null or empty moduleId
        /// clears and reloads all modules, otherwise only that module is replaced.
        /// </summary>
        public void UpdateModuleViewsCachedCollection(string moduleId, bool isRoleModule = false)
        {
            if (string.IsNullOrEmpty(moduleId))
            {
                AllViews.Clear();
            }
            else
            {
                AllViews.Remove(moduleId);
            }

            var viewFactory = new TableViewSettingsFactory();
            var commonViews = new List<TableViewSettings.TableViewSettings> { };

            // The user's own views come before views referenced by role tabs.
            commonViews.AddRange(viewFactory.GetModuleSettings(_user.ID, moduleId));

            // The base module id is derived the same way as for filters: the prefix before the
            // first underscore, or null.
            if (isRoleModule || string.IsNullOrEmpty(moduleId))
            {
                var baseModuleId = !string.IsNullOrEmpty(moduleId) && moduleId.Contains("_")
                    ? moduleId.Substring(0, moduleId.IndexOf("_"))
                    : null;

                commonViews.AddRange(
                    GetRoleTabs(baseModuleId).Select(s => viewFactory.GetById(s.ViewId)));
            }

            // Unlike the filter path there is no grouping by Id here, so every non-null view
            // returned is kept.
            commonViews = commonViews.Where(v => v != null).ToList();

            foreach (var view in commonViews.Where(v => string.IsNullOrEmpty(moduleId) || v.ModuleId == moduleId))
            {
                if (!AllViews.ContainsKey(view.ModuleId))
                    AllViews.Add(view.ModuleId, new List<TableViewSettings.TableViewSettings>());
                AllViews[view.ModuleId].Add(view);
            }

            //В начало каждой коллекции добавляем представление по умолчанию
            foreach (var moduleViews in AllViews.Values)
            {
                // A module gets a null default view at the head only if it has no null or unnamed
                // view yet.
                if (!moduleViews.Any(f => f == null || string.IsNullOrEmpty(f.SettingsName)))
                    moduleViews.Insert(0, null);
            }
        }

        /// <summary>
        /// Module id to its filters, headed by a null entry standing for the default filter.
        /// </summary>
        public Dictionary<string, List<DRADELIN.Base.ModuleFilter.ModuleFilter>> AllFilters { get; set; }

        /// <summary>
        /// Module id to its table views, headed by a null entry standing for the default view.
        /// </summary>
        public Dictionary<string, List<DRADELIN.Base.TableViewSettings.TableViewSettings>> AllViews { get; set; }

        /// <summary>
        /// Module id, then filter Id, to the control names that filter disables.
        /// </summary>
        public Dictionary<string, Dictionary<long, List<string>>> AllDisabledControls { get; set; }

        /// <summary>
        /// Module id to the current user's saved state for that module.
        /// </summary>
        public Dictionary<string, ModuleStateInfo> AllStates { get; set; }

        /// <summary>
        /// Keyed by ListId, not by module id.
        /// </summary>
        public Dictionary<string, ModuleListSettings> AllListSettings { get; set; }

        public override string GetModuleIdForBaseObjectType(BaseObjectTypes objectType)
        {
            // Null when no registration is marked as the base module for this object type.
            return GetModuleForBaseObjectType(objectType)?.BaseModuleId;
        }

        /// <summary>
        /// Among registrations flagged UseAsBaseTypeModule for this type, the one with the lowest
        /// PageOrder wins.
        /// </summary>
        public IBaseModule GetModuleForBaseObjectType(BaseObjectTypes objectType)
        {
            return
                    BaseModuleRegistrationDatas.Values.OrderBy(x => x.PageOrder).FirstOrDefault(
                            m => m.UseAsBaseTypeModule && m.BaseObjectType == objectType)?
                            .Module;
        }

        /// <summary>
        /// Unregistered ids map to BaseObjectTypes.None instead of failing.
        /// </summary>
        public BaseObjectTypes GetModuleBaseObjectType(string moduleId)
        {
            BaseModuleRegistrationData baseModuleRegData;
            return BaseModuleRegistrationDatas.TryGetValue(moduleId, out baseModuleRegData)
                    ? baseModuleRegData.BaseObjectType
                    : BaseObjectTypes.None;
        }

        /// <summary>
        /// Distinct non-None object types of all registrations; the query is deferred, so each
        /// enumeration reads the registrations as they are at that time.
        /// </summary>
        public IEnumerable<BaseObjectTypes> RegisteredObjectTypes
        {
            get
            {
                return
                        BaseModuleRegistrationDatas.Values
                                .Select(data => data.BaseObjectType)
                                .Where(t => t != BaseObjectTypes.None)
                                .Distinct();
            }
        }

        public IBaseModule GetBaseModule(string moduleId)
        {
            BaseModuleRegistrationData baseModuleRegData;
            return BaseModuleRegistrationDatas.TryGetValue(moduleId, out baseModuleRegData)
                ? baseModuleRegData.Module
                : null;
        }

        /// <summary>
        /// Resolves registered base modules and derived modules alike.
        /// </summary>
        public IBaseModule GetAnyModule(string moduleId)
        {
            IBaseModule module = GetBaseModule(moduleId);
            // An underscore after the first character marks a derived id. The base lookup result
            // is then replaced: "Orders_12" is searched among all modules of "Orders", giving null
            // if those settings or that module do not exist. A leading underscore is not treated
            // as derived.
            if (moduleId.IndexOf("_") > 0)
            {
                module = GetSettings(moduleId.Substring(0, moduleId.IndexOf("_")))
                    ?.AllModules.FirstOrDefault(m => m.ModuleId == moduleId);
            }

            return module;
        }

        #region Custom view

        public event Action<IBaseModule> CustomModuleDeleted;

        public event Action<IBaseModule, ModuleViewSettings.ModuleViewSettings, bool, bool> CustomModuleCreated;

        /// <summary>
        /// Builds a derived module of the same runtime type as the base module named by
        /// settings.BaseModuleId and gives it the new ModuleId. Missing settings, a missing base
        /// module or a failed creation each throw InvalidOperationException.
        /// </summary>
        public void CreateCustomModule(ModuleViewSettings.ModuleViewSettings settings, bool disableChangeView, bool isRoleModule, bool needUpdateFilterCollections = false)
        {
            if (settings == null)
                throw new ArgumentNullException(nameof(settings));

            var baseModuleSettings = GetSettings(settings.BaseModuleId);
            if (baseModuleSettings == null)
                throw new InvalidOperationException();

            var baseModule = baseModuleSettings.Module;
            if (baseModule == null)
                throw new InvalidOperationException();

            // Activator.CreateInstance needs a public parameterless constructor on the base
            // module's type.
            var module = Activator.CreateInstance(baseModule.GetType()) as IBaseModule;
            if (module == null)
                throw new InvalidOperationException();

            module.ModuleId = settings.ModuleId;
            module.IsRoleModule = isRoleModule;
            // The derived module becomes reachable through GetAnyModule from this point on.
            baseModuleSettings.AddDerivedModule(module);

            // The caches are refreshed before the event, so subscribers already see filters and
            // views for the new module id.
            if (needUpdateFilterCollections)
            {
                UpdateModuleFiltersCachedCollection(settings.ModuleId, isRoleModule);
                UpdateModuleViewsCachedCollection(settings.ModuleId, isRoleModule);
            }

            // Subscribers receive the new module along with the settings and both flags passed in.
            CustomModuleCreated.SafeInvoke(module, settings, disableChangeView, isRoleModule);
        }

        /// <summary>
        /// Looks up the base module settings through the module's own BaseModuleId and throws
        /// InvalidOperationException if none exist.
        /// </summary>
        public void DeleteCustomModule(IBaseModule module)
        {
            if (module == null)
                throw new ArgumentNullException(nameof(module));

            var baseModuleSettings = GetSettings(module.BaseModuleId);
            if (baseModuleSettings == null)
                throw new InvalidOperationException();

            // Only the derived registration is removed; cached filters, views and states for the
            // module id stay in place.
            baseModuleSettings.RemoveDerivedModule(module);

            CustomModuleDeleted.SafeInvoke(module);
        }
        #endregion

        #region methods for quick access

        /// <summary>
        /// Returns a sorted copy in which a null or unnamed filter sorts as an empty name, so the
        /// default stays first. An unknown module gets a list holding only the null default.
        /// </summary>
        public List<ModuleFilter.ModuleFilter> GetFiltersForModule(string moduleId)
        {
            return AllFilters.ContainsKey(moduleId) 
                ? AllFilters[moduleId].OrderBy(f => f?.FilterName ?? "").ToList()
                : new List<ModuleFilter.ModuleFilter> { null };
        }

        /// <summary>
        /// The cached dictionary itself is returned, so changes made by callers alter the cache; an
        /// unknown module gets a new empty dictionary.
        /// </summary>
        public Dictionary<long, List<string>> GetDisabledControlsForModule(string moduleId)
        {
            return AllDisabledControls.ContainsKey(moduleId)
                ? AllDisabledControls[moduleId]
                : new Dictionary<long, List<string>>();
        }

        /// <summary>
        /// Same as the filter lookup: a sorted copy with the null default first, or just the null
        /// default for an unknown module.
        /// </summary>
        public List<TableViewSettings.TableViewSettings> GetViewsForModule(string moduleId)
        {
            return AllViews.ContainsKey(moduleId)
                ? AllViews[moduleId].OrderBy(f => f?.SettingsName ?? "").ToList()
                : new List<TableViewSettings.TableViewSettings> { null };
        }


        /// <summary>
        /// Null when the user has no saved state for this module.
        /// </summary>
        public ModuleStateInfo GetStateForModule(string moduleId)
        {
            ModuleStateInfo moduleState;

            return AllStates.TryGetValue(moduleId, out moduleState)
                ? moduleState
                : null;
        }

        /// <summary>
        /// The argument is matched against the ListId key; null is returned when no settings exist
        /// for it.
        /// </summary>
        public ModuleListSettings GetListSettingsForListId(string moduleId)
        {
            ModuleListSettings moduleListSettings;

            return AllListSettings.TryGetValue(moduleId, out moduleListSettings)
                ? moduleListSettings
                : null;
        }

        #endregion
    }
}
