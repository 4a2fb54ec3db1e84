/*
 * Fills a table-module DTO for one user with its columns, saved filters, paging, sort order and
 * the module's group actions. SetModuleSettings takes columns from a saved view or from the
 * default module. It then runs InitFiltersForModule with the DTO factory registered for module.Id,
 * and after that applies either the saved state or default paging and sort.
 * CheckUserContainsRequestsRoleIds is a separate role check against the configured requests role
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Logging;
using DRADELIN.Base.Common.Utils.Reflection;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;
using DRADELIN.Base.ModuleFilter;
using DRADELIN.Base.Modules.Configs.Common;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.GroupAction;
using DRADELIN.Base.Modules.ModuleContracts;
using DRADELIN.Base.ModuleViewSettings;
using DRADELIN.Base.TableViewSettings;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using DRADELIN.Validator.Validation;
using DRADELIN.Controls;


namespace DRADELIN.Base.Modules
{
    public class ModuleHelper
    {
        /// <summary>
        /// Loads the user's saved filters for module.FullViewId and builds the id-to-name list used
        /// for selection. When every saved filter has a name, an entry with key -1 and the default
        /// label goes in first, so a default filter can still be chosen; unnamed filters take that
        /// same label. Filter values are converted only when a factory is given. When two filters
        /// share an Id, the first one's name is kept.
        /// </summary>
        public static void InitFiltersForModule(long userId, ModuleTableDto module, List<FilialSimpleDTO> userAviableFilials,
            List<CompanySimpleDTO> userAviableCompanies, BaseDtoFactory dtoFactory, IDbTransaction transaction)
        {
            module.ModuleFilters =
                new ModuleFilterFactory().GetModuleFilters(userId, module.FullViewId, transaction)
                    .Select(x => x.ToDto()).ToList();

            module.ModuleFilterCollection = new Dictionary<long, string>();
            if (module.ModuleFilters.Count(x => String.IsNullOrEmpty(x.FilterName)) == 0)
            {
                module.ModuleFilterCollection.Add(-1, "По умолчанию");
            }

            foreach (var filter in module.ModuleFilters)
            {
                if (string.IsNullOrEmpty(filter.FilterName))
                    filter.FilterName = "По умолчанию";
                dtoFactory?.FixFilterIndexesToValues(filter.FilterValues, userAviableFilials, userAviableCompanies);
                if (!module.ModuleFilterCollection.ContainsKey(filter.Id))
                {
                    module.ModuleFilterCollection.Add(filter.Id, filter.FilterName);
                }
            }
        }

        public static void SetModuleSettings(long userId, string userFio, ModuleDto defaultModule, ModuleTableDto module,
            ModuleViewSettings.ModuleViewSettings moduleViewSetting, ModuleStateInfo moduleState, List<FilialSimpleDTO> userAviableFilials,
            List<CompanySimpleDTO> userAviableCompanies)
        {
            #region Инициализация видов

            module.CurrentColumns = new List<ColumnDto>();

            // A saved view is used only for a positive ViewId; otherwise the default module's
            // columns apply.
            if (moduleViewSetting != null && moduleViewSetting.ViewId > 0)
            {
                var viewSettings = new TableViewSettingsFactory().GetById(moduleViewSetting.ViewId);
                if (viewSettings == null)
                {
                    // Fails with the serialized view setting in the message rather than falling
                    // back to default columns.
                    throw new Exception($@"Не удалось получить настройку вида, ID: {moduleViewSetting.ViewId}, {
                        JsonConvert.SerializeObject(moduleViewSetting)}");
                }

                // The view key is the part of the settings' ModuleId between the first and second
                // underscore: 'ClientsModule_7' gives '7', 'A_B_C' gives 'B'. An id with no
                // underscore, or one ending in an underscore, leaves ViewId unchanged.
                if (viewSettings.ModuleId.Contains("_") && !viewSettings.ModuleId.EndsWith("_"))
                {
                    module.ViewId = viewSettings.ModuleId.Split('_')[1];
                }

                // Only columns marked IsUsage are kept, in the order GetSettings returns them.
                var viewSettingsColumnSettingses = viewSettings.GetSettings().Where(x => x.IsUsage);
                module.CurrentColumns = viewSettingsColumnSettingses.Select(x => x.ToDto()).ToList();
            }
            else
            {
                //иначе берутся колонки вида по умолчанию
                if (defaultModule.Columns != null)
                {
                    // Default columns get fresh positions 0, 1, 2 in their listed order, so
                    // skipped unused columns leave no gaps; if Columns is null, CurrentColumns
                    // stays empty.
                    int position = 0;
                    foreach (var def in defaultModule.Columns.Where(x => x.IsUsage))
                    {
                        var col = new ColumnDto
                        {
                            Id = def.Id,
                            Title = def.Title,
                            Width = def.Width,
                            Position = position++,
                            IsColorForAllRow = false
                        };

                        module.CurrentColumns.Add(col);
                    }
                }
            }

            #endregion Инициализация видов

            var fullModuleViewId = module.Id;

            if (!string.IsNullOrEmpty(module.ViewId))
            {
                fullModuleViewId = fullModuleViewId + "_" + module.ViewId;
            }
            
            // Later uses of the factory are null-conditional, so a missing factory only skips
            // filter setup and value conversion.
            var factory = BaseDtoModuleManager.Instance.GetFactory(module.Id);
            InitFiltersForModule(userId, module, userAviableFilials, userAviableCompanies, factory, null);

            // Without saved state the current filter is -1, the key of the default entry added by
            // InitFiltersForModule, and the filter values start empty.
            var currentFilterId = -1L;
            var currentData = new Dictionary<string, string>();
            if (moduleState != null)
            {
                currentData = moduleState.FilterState.CurrentFilterData ?? new Dictionary<string, string>();
                currentFilterId = moduleState.FilterState.CurrentFilterId;

                // Page size comes from the saved state, but the page always restarts at 1.
                module.PageSize = moduleState.FilterState.DataPerPageCount;
                module.PageNumber = 1;

                // A saved sort is used only when its column index falls inside CurrentColumns and
                // a direction is set. Direction -1 maps to SortedDirection 1 and any other nonzero
                // value maps to 0, so a saved 1 gives 0.
                if (moduleState.OrderColumnIndex >= 0 && moduleState.OrderColumnIndex < module.CurrentColumns.Count &&
                    moduleState.OrderDirection != 0)
                {
                    module.SortedColumn = module.CurrentColumns[moduleState.OrderColumnIndex].Id;
                    module.SortedDirection = moduleState.OrderDirection == -1 ? 1 : 0;
                }
                else if (defaultModule.Columns != null)
                {
                    // Fallback sort uses the first default column that has a SortProperty, with
                    // that column's own direction; if no column has one, the sort fields are left
                    // as they were.
                    var sc = defaultModule.Columns.FirstOrDefault(x => !string.IsNullOrEmpty(x.SortProperty));
                    if (sc != null)
                    {
                        module.SortedColumn = sc.Id;
                        module.SortedDirection = sc.SortedDirection;
                    }
                }
            }
            else
            {
                // With no saved state, 50 rows per page and the default column sort are used.
                module.PageSize = 50;
                module.PageNumber = 1;
                if (defaultModule.Columns != null)
                {
                    var sc = defaultModule.Columns.FirstOrDefault(x => !string.IsNullOrEmpty(x.SortProperty));
                    if (sc != null)
                    {
                        module.SortedColumn = sc.Id;
                        module.SortedDirection = sc.SortedDirection;
                    }
                }
            }
            
            // The filter is built from the user's filials and companies, the current filter is
            // then selected by id, and the saved values are converted with the same two lists.
            module.Filter = factory?.GetFilter(null, userAviableFilials, userAviableCompanies);
            factory?.SetCurrentFilterForModule(module, currentFilterId);
            if (currentData != null)
            {
                factory?.FixFilterIndexesToValues(currentData, userAviableFilials, userAviableCompanies);
            }
            module.CurrentFilterValues = currentData;
            // Group actions depend on the module identifier; modules not matched here keep
            // whatever AvailableGroupActions they already had.
            if (defaultModule.Id == ModuleIds.VehicleFinesModuleId)
            {
                // The first fines action has no Operation and returns a link. The next three ask
                // for code confirmation and return a table, and the last returns a file.
                module.AvailableGroupActions = new List<GroupActionInfo>
                {
                    new GroupActionInfo
                    {
                        Title = "Выгрузить данные",
                        Icon = "download_data",
                        ActionResultType = GroupActionResultTypes.Link
                    },
                    new GroupActionInfo
                    {
                        Title = "Удалить созданные начисления",
                        Icon = "remove_data",
                            Operation = "VehicleFinesApi.GroupAction.DeleteCalculations",
                        IsCodeConfirmation = true,
                        ActionResultType = GroupActionResultTypes.Table
                    },
                    new GroupActionInfo
                    {
                        Title = "Пересоздать начисления",
                        Icon = "reCreate_data",
                        Operation = "VehicleFinesApi.GroupAction.ReCreateCalculations",
                        IsCodeConfirmation = true,
                        ActionResultType =GroupActionResultTypes.Table
                    },
                    new GroupActionInfo
                    {
                        Title = "Отправить платежные поручения",
                        Icon = "send_data",
                        Operation = "PaymentOrdersApi.GroupAction.AddPaymentOrder",
                        IsCodeConfirmation = true,
                        ActionResultType = GroupActionResultTypes.Table
                    },
                    new GroupActionInfo
                    {
                        Title = "Выгрузить платежные поручения в 1С",
                        Icon = "download_data",
                        Operation = "VehicleFinesApi.GroupAction.Generate1CPaymentOrder",
                        ActionResultType =GroupActionResultTypes.File
                    }
                };
            }
            else if (defaultModule.Id == ModuleIds.PaymentRequestsModuleId)
            {
                // Deleting unpaid requests is marked red and needs code confirmation; the three
                // test actions return Bool and Link results, and the last is also marked red.
                module.AvailableGroupActions = new List<GroupActionInfo>
                {
                    new GroupActionInfo
                    {
                        Title = "Удалить неоплаченные заявки",
                        Icon = "remove_data",
                        SystemColor = DataValueTypes.Red,
                        Operation = "PaymentRequestsApi.GroupAction.DeleteUnpaid",
                        IsCodeConfirmation = true,
                        ActionResultType = GroupActionResultTypes.Table
                    },
                    new GroupActionInfo
                    {
                        Title = "Тестовый bool",
                        Operation = "PaymentRequestsApi.GroupAction.TestBool",
                        ActionResultType = GroupActionResultTypes.Bool
                    },
                    new GroupActionInfo
                    {
                        Title = "Тестовый link",
                        Operation = "PaymentRequestsApi.GroupAction.TestLink",
                        ActionResultType = GroupActionResultTypes.Link
                    },
                    new GroupActionInfo
                    {
                        Title = "Тестовая ошибка",
                        Icon = "danger",
                        SystemColor = DataValueTypes.Red,
                        Operation = "PaymentRequestsApi.GroupAction.TestException",
                        ActionResultType = GroupActionResultTypes.Link
                    }
                };
            }
            else if (defaultModule.Id == ModuleIds.RequestsModuleId)
            {
                // The requests module gets a context view, and no group actions are set for it
                // here.
                module.AvailableContextView = true;
            }
        }

        /// <summary>
        /// Returns true only when the user has at least one role id that also appears in
        /// CommonConfig's RequestsRoleIds; a null user or an unset list gives false.
        /// </summary>
        public static bool CheckUserContainsRequestsRoleIds(User user)
        {
            var containsRoles = false;
            if (user != null)
            {
                var roleIds = CommonConfig.Instance.RequestsRoleIds;
                if (roleIds != null)
                    containsRoles = user.GetUserRoleIds().Intersect(roleIds).Any();
            }
            return containsRoles;
        }
    }
}
