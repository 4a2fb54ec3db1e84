/*
 * Builds a per-user session snapshot from a User: identity, filial and company lists, roles,
 * notification group placeholders, visible module tabs, favorites, chat templates, flags, access
 * levels and allowed creation operations. The constructor runs in a fixed order because later
 * steps read earlier results: AviableFilials and AviableCompanies feed module settings and flags,
 * RoleIds feeds flags and the NotificationManager, and AvailableModules decides which default
 * favorites are added. Every configured module is registered in a ModuleManager, then filtered by
 * visibility and access, then expanded into tabs from custom view settings and role module
 * settings. If default favorites are added, the user item is saved in a transaction and the user
 * is re-registered in the cache.
 */
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Chat.ChatTemplates;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Flags;
using DRADELIN.Base.ModuleViewSettings;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.ModuleContracts;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Notifications.View;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.WebHelpers;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Notifications;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using DRADELIN.Base.Common.Utils.Logging;
namespace DRADELIN.Base.Users.Dto
{
    public class UserProfileDto
    {
        public long CurrentUserId { get; set; }
        public string CurrentUserLogin { get; set; }
        public string CurrentUserToken { get; set; }
        /// <summary>
        /// Get-only, so it is assigned only in the user constructor; the parameterless constructor
        /// leaves it null.
        /// </summary>
        public string CurrentUserName { get; }
        /// <summary>
        /// -1 stays when there is no positive user id, because the organization property is read
        /// only in that case.
        /// </summary>
        public long OrganizationId { get; set; } = -1;
        public long CurrentFilial { get; set; }
        public string CurrentFilialTitle { get; set; }
        public string PartnerCode { get; set; } = "";

        public CommonPermitionLevels PersonalDataAccessLevel { get; set; }
        public CommonPermitionLevels ClientsDataReadingAcessLevel { get; set; }
        public CommonPermitionLevels ContractsDataReadingAcessLevel { get; set; }
        public CommonPermitionLevels ContractsFinancialDataAccessLevel { get; set; }

        public List<string> RoleIds { get; set; }
        public List<long> AviableFilialsIds { get; set; }
        public UserAdditionalSettings AdditionalSettings { get; set; } = new UserAdditionalSettings();
        /// <summary>
        /// Manager objects are excluded from JSON output; the plain lists beside them are what gets
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public ModuleManager UserModuleManager { get; set; }
        public List<ModuleTableDto> AvailableModules { get; set; }
        public List<CreationOperationDto> AvailableCreationOperations { get; set; }
        [JsonIgnore]
        public NotificationManager NotificationManager { get; set; }
        [JsonIgnore]
        public List<NotificationGroupCountDto> NotificationsGroups { get; set; } = new List<NotificationGroupCountDto>();
        [JsonIgnore]
        public NotificationGroupCountDto UserAviableTasksGroup { get; set; } = new NotificationGroupCountDto();
        /// <summary>
        /// Read from the current HTTP request on every access rather than stored, so it is null
        /// when there is no current HttpContext.
        /// </summary>
        public string IpAddress { get { return HttpContext.Current?.Request.UserHostAddress; } }
        public List<FilialSimpleDTO> AviableFilials { get; set; } = new List<FilialSimpleDTO>();
        public List<CompanySimpleDTO> AviableCompanies { get; set; } = new List<CompanySimpleDTO>();
        public UserProfileInfo UserProfile { get; set; } = new UserProfileInfo();
        /// <summary>
        /// Keyed by the numeric value of a BaseObjectTypes member, filled in the constructor.
        /// </summary>
        public Dictionary<long, List<FlagDto>> UserFlags { get; set; } = new Dictionary<long, List<FlagDto>>();

        public List<BaseObjectProxy> ChatTemplates { get; set; } = new List<BaseObjectProxy>();

        public UserProfileDto()
        {
        }

        public UserProfileDto(User user)
        {
            // -1 marks a missing user or missing ID, and it also disables the property reads
            // below.
            CurrentUserId = user?.ID ?? -1;
            CurrentUserLogin = user?.Login ?? "";

            if (CurrentUserId > 0)
            {
                // Only users with a positive id get their organization, token and partner code
                // read from the stored item.
                OrganizationId = (user?.GetItem().AliasProperties["OrganizationId"] as IntegerProperty).TypedValue;
                // A null GUID value becomes Guid.Empty, so the token is always a GUID string when
                // this runs.
                CurrentUserToken = ((user?.GetItem().Properties[10] as UIDProperty).TypedValue ?? Guid.Empty).ToString();
                PartnerCode = (user?.GetItem().AliasProperties["PartnerCode"] as StringProperty).TypedValue;
            }


            var filial = new Filial(user?.GetUserFilial());
            CurrentFilial = user == null ? -1 : filial.ID;
            CurrentFilialTitle = user == null ? "" : filial.Title;

            // When the stored profile JSON is null or empty, UserProfile keeps its default
            // instance from the initializer.
            var userProfileInfo = user?.GetItem().AliasProperties["UserProfileInfo"].StringValue;
            if (!String.IsNullOrEmpty(userProfileInfo))
            {
                try
                {
                    // Malformed JSON is swallowed and replaced with an empty profile, so a bad
                    // stored value never stops profile construction.
                    UserProfile = JsonConvert.DeserializeObject(userProfileInfo, typeof(UserProfileInfo), Config.JsonDateFormatSettings) as UserProfileInfo;
                }
                catch
                {
                    UserProfile = new UserProfileInfo();
                }
            }

            var aviableFilials = user.GetUserAviableFilials();
            AviableFilials = aviableFilials.Select(x => x.ToSimpleDTO()).ToList();
            // The ids are taken from the DTO list, so AviableFilialsIds always matches
            // AviableFilials entry for entry.
            AviableFilialsIds = AviableFilials.Select(x => x.ID).ToList();

            // Any null along the chain yields an empty list, so RoleIds is never null for the flag
            // and notification steps below.
            RoleIds = user?.GetUserRoles()?.ToList()?.Select(ur => ur.Id)?.ToList() ?? new List<string>();

            var companies = user.GetUserAviableCompanies();
            AviableCompanies = companies.Select(x => x.ToSimpleDTO()).ToList();


            // Only the group type and title are set here; the counts are left at their defaults.
            UserAviableTasksGroup = new NotificationGroupCountDto();
            UserAviableTasksGroup.GroupType = NotificationGroupTypes.TasksForUser;
            UserAviableTasksGroup.GroupTitle = NotificationsHelper.ToBaseViewRepresentation(NotificationGroupTypes.TasksForUser);

            // Five placeholder groups are created in a fixed order, each titled by
            // NotificationsHelper.
            NotificationsGroups = new List<NotificationGroupCountDto>();
            NotificationsGroups.Add(new NotificationGroupCountDto { GroupType = NotificationGroupTypes.MissedCall, GroupTitle = NotificationsHelper.ToBaseViewRepresentation(NotificationGroupTypes.MissedCall) });
            NotificationsGroups.Add(new NotificationGroupCountDto { GroupType = NotificationGroupTypes.NewItem, GroupTitle = NotificationsHelper.ToBaseViewRepresentation(NotificationGroupTypes.NewItem) });
            NotificationsGroups.Add(new NotificationGroupCountDto { GroupType = NotificationGroupTypes.FeedBack, GroupTitle = NotificationsHelper.ToBaseViewRepresentation(NotificationGroupTypes.FeedBack) });
            NotificationsGroups.Add(new NotificationGroupCountDto { GroupType = NotificationGroupTypes.Monitoring, GroupTitle = NotificationsHelper.ToBaseViewRepresentation(NotificationGroupTypes.Monitoring) });
            NotificationsGroups.Add(new NotificationGroupCountDto { GroupType = NotificationGroupTypes.OtherEvets, GroupTitle = NotificationsHelper.ToBaseViewRepresentation(NotificationGroupTypes.OtherEvets) });

            CurrentUserName = user?.FIO ?? "";
            // Replaces the initializer value with the user's stored settings; favorites may be
            // added to it below.
            AdditionalSettings = user.GetAdditionalSetting();
            AvailableModules = new List<ModuleTableDto>();

            UserModuleManager = new ModuleManager(user);
            var moduleManager = UserModuleManager;
            // p hands out PageOrder in the order of AllModules, so sorting by PageOrder below
            // keeps that configuration order for the tabs.
            var p = 0;

            foreach (var module in BaseDtoModuleManager.Instance.ModulesConfiguration.AllModules)
            {
                var funcId = module.UseAsBaseTypeModule;
                moduleManager.RegisterModule(module.Id,
                    new BaseModuleRegistrationData
                    {
                        BaseObjectType = module.BaseObjectType,
                        TabName = module.Title,
                        PageOrder = p++,
                        UseAsBaseTypeModule = module.UseAsBaseTypeModule,
                        Module = new UserModuleDto(user)
                        {
                            BaseObjectType = module.BaseObjectType,
                            Id = module.Id, Columns = module.Columns,
                            IgnoreAccessRights = module.IgnoreAccessRights
                        }
                    });
            }

            // Modules flagged IsInvisible are dropped before any access or tab processing.
            var basemodules =
                moduleManager.BaseModulesSettings.Select(bms => bms.Value)
                    .Where(rd => !rd.IsInvisible)
                    .OrderBy(s => s.PageOrder)
                    .ToList();

            // RoleModuleSetting - Роли Модулей !== Роли пользователей
            var roleSetting = new List<RoleModuleSetting>();
            // Settings from all of the user's roles are collected, so one module can end up with
            // several role settings.
            foreach (var role in user.GetUserRoleIds())
            {
                roleSetting.AddRange((new RoleModuleSettingItemsFactory()).GetByRole(role));
            }

            // Grouping by ModuleId lets each base module look up all of its role settings at once.
            var individualRoleModuleSettings = roleSetting.GroupBy(s => s.ModuleId)
                .ToDictionary(g => g.Key, g => g.ToList());

            ModuleViewSettingsFactory mvsFactory = new ModuleViewSettingsFactory();
            var customModules = mvsFactory.GetCustomModulesByBase(user.ID, null).ToList();

            foreach (var data in basemodules)
            {
                // With IgnoreAccessRights the access check is skipped; otherwise a module whose
                // resolver gives None or lower is skipped entirely, role tabs included. Modules
                // that are not IAccessResolver pass.
                if (!((data.Module as UserModuleDto).IgnoreAccessRights))
                {
                    if ((data.Module as IAccessResolver) is IAccessResolver accessFuncResolver &&
                        accessFuncResolver.GetModuleFunctionsAccessLevel() <= CommonPermitionLevels.None)
                        continue;
                }

                // A single role setting with DisableBaseModule is enough to hide the base tab and
                // its custom views.
                var baseModuleDenied = individualRoleModuleSettings.ContainsKey(data.Module.ModuleId) &&
                                       individualRoleModuleSettings[data.Module.ModuleId].Count(s => s.DisableBaseModule) > 0;

                ModuleViewSettings.ModuleViewSettings moduleSettings = null;
                ModuleStateInfo moduleState = null;
                ModuleTableDto moduleDto = null;

                // Equivalent to not baseModuleDenied, since that flag is already false when the
                // module has no role settings.
                if (!individualRoleModuleSettings.ContainsKey(data.Module.ModuleId) || !baseModuleDenied)
                {
                    moduleSettings = customModules.FirstOrDefault(s => s.ModuleId == data.Module.ModuleId);
                    moduleState = moduleManager.GetStateForModule(data.Module.ModuleId);
                    // The base tab has an empty TabName; the custom and role tabs below carry
                    // TabPageName.
                    moduleDto = new ModuleTableDto() { Id = data.Module.ModuleId, TabName = "" };
                    ModuleHelper.SetModuleSettings(user.ID, user.FIO, data.Module as ModuleDto, moduleDto, moduleSettings, moduleState, AviableFilials, AviableCompanies);
                    AvailableModules.Add(moduleDto);

                    // Custom views require a resolver with access above None, so a module shown
                    // only through IgnoreAccessRights, or one without a resolver, gets its base
                    // tab but no custom views.
                    if ((data.Module as IAccessResolver) is IAccessResolver accessFuncResolver &&
                        accessFuncResolver.GetModuleFunctionsAccessLevel() > CommonPermitionLevels.None)
                    {
                        foreach (var vSetting in customModules?.Where(m => m.BaseModuleId == data.Module.ModuleId) ?? Enumerable.Empty<ModuleViewSettings.ModuleViewSettings>())
                        {
                            moduleSettings = vSetting;
                            moduleState = moduleManager.GetStateForModule(moduleSettings.ModuleId);
                            // Id stays the base module id while the state comes from the custom
                            // module id, so several AvailableModules entries can share one Id.
                            moduleDto = new ModuleTableDto() { Id = data.Module.ModuleId, TabName = moduleSettings.TabPageName };
                            ModuleHelper.SetModuleSettings(user.ID, user.FIO, data.Module as ModuleDto, moduleDto, moduleSettings, moduleState,AviableFilials, AviableCompanies);
                            AvailableModules.Add(moduleDto);
                        }
                    }
                }

                // Role tabs are added even when the base tab was denied above.
                if (individualRoleModuleSettings.ContainsKey(data.Module.ModuleId))
                {
                    foreach (var moduleContext in individualRoleModuleSettings[data.Module.ModuleId])
                    {
                        if (moduleContext != null && moduleContext.ModulesTabsIds.Any())
                        {
                            foreach (var tv in moduleContext.GetModuleTabs(null))
                            {
                                moduleSettings = tv;
                                moduleState = moduleManager.GetStateForModule(tv.ModuleId);
                                moduleDto = new ModuleTableDto() { Id = data.Module.ModuleId, TabName = moduleSettings.TabPageName };
                                ModuleHelper.SetModuleSettings(user.ID, user.FIO, data.Module as ModuleDto, moduleDto, moduleSettings, moduleState, AviableFilials, AviableCompanies);
                                AvailableModules.Add(moduleDto);
                            }
                        }
                    }
                }
            }

            if (AdditionalSettings.FavoritesModulesNew == null)
                AdditionalSettings.FavoritesModulesNew = new List<FavoriteModule>();
            // Favorites are filled from DefaultUserModules up to six. For example, with four
            // favorites and defaults A, B and C all available and not yet favorite, A and B are
            // added and C is skipped once the count reaches six.
            if (AdditionalSettings.FavoritesModulesNew.Count < 6)
            {
                var needToSave = false;
                foreach (var moduleId in BaseDtoModuleManager.Instance.ModulesConfiguration.DefaultUserModules)
                {
                    // A default is added only if at least one available tab has its id and it is
                    // not already a favorite.
                    if (AvailableModules.Count(x => x.Id == moduleId) > 0 &&
                        AdditionalSettings.FavoritesModulesNew.Count(x => x.FullViewId == moduleId) == 0 &&
                        AdditionalSettings.FavoritesModulesNew.Count < 6)
                    {
                        AdditionalSettings.FavoritesModulesNew.Add(new FavoriteModule { FullViewId = moduleId });
                        needToSave = true;
                    }
                }

                // The profile is saved only when a favorite was actually added.
                if (needToSave)
                {
                    user.SetAdditionalSettings(AdditionalSettings);
                    var holder = user.GetItem();
                    // A failed update throws inside the transaction, which aborts the whole
                    // constructor; the cache is refreshed only after a successful update.
                    TransactionHelper.InTransaction(t =>
                    {
                        if (!holder.Update(t as SqlTransaction))
                        {
                            throw new Exception("не удалось обновить профиль пользователя");
                        }
                    });
                    new UserItemsFactory().RegisterUserInCache(user);
                }
            }

            // Шаблоны для модуля социальных взаимодействий
            ChatTemplates = new List<BaseObjectProxy>();
            // Each cached chat template becomes a proxy holding only its id and name.
            foreach (var template in new ChatTemplateItemFactory().GetAllFromCache())
            {
                ChatTemplates.Add(new BaseObjectProxy { BaseObjectId = template.ItemID, BaseObjectName = template.Name });
            }

            // Флаги
            UserFlags = new Dictionary<long, List<FlagDto>>();
            // Flags are keyed by the numeric value of each BaseObjectTypes member except
            // None. Dictionary.Add throws if two enum names share one value.
            foreach (BaseObjectTypes type in Enum.GetValues(typeof(BaseObjectTypes)))
            {
                // None is skipped; every other type gets a list, possibly empty, filtered by the
                // user's roles and filials.
                if (type == BaseObjectTypes.None) continue;

                var aviableFlags = user.GetUserFlags(RoleIds, AviableFilials, type);
                UserFlags.Add((int)type, aviableFlags.Select(x => x.GetFlagInfo().ConvertToDto()).ToList());
            }


            // Права
            PersonalDataAccessLevel = user.GetPersonalDataAccessLevel();

            #region Доступ

            // The login is compared case-insensitively, and for "support" the user's own personal
            // data level is overridden.
            if (CurrentUserLogin.ToLower() == "support")
            {
                PersonalDataAccessLevel = CommonPermitionLevels.Basiс;
            }

            var notifyManager = ExceptionsEater.CallDefault(() => user?.NotificationsManagmentPermitted(), true);
            // RoleIds.ToList() hands the manager its own copy of the role id list.
            NotificationManager = new NotificationManager(user.ID, CurrentUserName, notifyManager.Value, RoleIds.ToList(), AviableFilialsIds);

            #endregion

            #region Операция создания

            AvailableCreationOperations = new List<CreationOperationDto>();

            // Each of the four object types maps to a button title and an icon key.
            var operations = new Dictionary<BaseObjectTypes, Tuple<string, string>>();
            operations.Add(BaseObjectTypes.Client, Tuple.Create("Создать клиента", "add_client"));
            operations.Add(BaseObjectTypes.Request, Tuple.Create("Создать заявку", "add_request"));
            operations.Add(BaseObjectTypes.Payment, Tuple.Create("Создать платеж", "add_payment"));
            operations.Add(BaseObjectTypes.Contract, Tuple.Create("Создать договор", "add_contract"));

            foreach(var oper in operations)
            {
                string err;

                // Each type is checked against the current time; the error text is not used, and a
                // type that fails is simply left out.
                if (AccessFactory.ReadyToAdd(UserModuleManager, oper.Key, user, DateTime.Now, out err))
                {
                    AvailableCreationOperations.Add(
                        new CreationOperationDto()
                        {
                            Title = oper.Value.Item1,
                            Icon = oper.Value.Item2,
                            ModuleId = BaseDtoModuleManager.Instance.GetModuleIdByBaseObjectType(oper.Key),
                            ObjectType = oper.Key
                        });
                }
            }

            #endregion
        }
    }
}
