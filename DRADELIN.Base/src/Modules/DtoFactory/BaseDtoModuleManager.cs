/*
 * Holds the application's module configuration and maps module ids to DTO factories. InitModules,
 * which subclasses can override, creates ModulesConfiguration. InitTableSettings then rebuilds its
 * TableSettings from the stored list settings and appends a built-in notifications list. The
 * lookup methods search ModulesConfiguration.AllModules, so they depend on that setup having run
 * first. GetFactory turns a module id into a new factory, and GetModuleMetaData reads column and
 * default-sort metadata from that factory.
 */
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Modules.DtoFactory.AccountsReceivable;
using DRADELIN.Base.Modules.DtoFactory.BusinessTasks;
using DRADELIN.Base.Modules.DtoFactory.CallAnalysis;
using DRADELIN.Base.Modules.DtoFactory.Calculations;
using DRADELIN.Base.Modules.DtoFactory.ChatDialogs;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Collaterals;
using DRADELIN.Base.Modules.DtoFactory.CommonChecks;
using DRADELIN.Base.Modules.DtoFactory.Geovizor;
using DRADELIN.Base.Modules.DtoFactory.Operations;
using DRADELIN.Base.Modules.DtoFactory.OperationsExchanges;
using DRADELIN.Base.Modules.DtoFactory.Payments;
using DRADELIN.Base.Modules.DtoFactory.PaymentOrders;
using DRADELIN.Base.Modules.DtoFactory.PaymentRequests;
using DRADELIN.Base.Modules.DtoFactory.Requests;
using DRADELIN.Base.Modules.DtoFactory.Smses;
using DRADELIN.Base.Modules.DtoFactory.Telephony;
using DRADELIN.Base.Modules.DtoFactory.TpsEvents;
using DRADELIN.Base.Modules.DtoFactory.UserLogs;
using DRADELIN.Base.Modules.DtoFactory.VehicleFines;
using DRADELIN.Base.Modules.DtoFactory.WarehouseBalance;
using DRADELIN.Base.Modules.DtoFactory.WarehouseDocuments;
using DRADELIN.Base.Modules.ModuleListSettngs;
using DRADELIN.Base.TableViewSettings;

namespace DRADELIN.Base.Modules.DtoFactory
{
    public class BaseDtoModuleManager
    {
        /// <summary>
        /// Only InitModules assigns this, and every method here dereferences it without a null
        /// check, so InitModules must run before InitTableSettings or any lookup.
        /// </summary>
        public ModulesConfigurationDto ModulesConfiguration;
        /// <summary>
        /// Static, so all callers share one manager; nothing in this class assigns it.
        /// </summary>
        public static BaseDtoModuleManager Instance;

        /// <summary>
        /// Rebuilds TableSettings from every stored list settings record. Each column of a record
        /// whose ModuleId matches a module then takes its SortProperty from that module's column
        /// with the same Id. Records with no matching module keep their columns exactly as
        /// deserialized.
        /// </summary>
        protected void InitTableSettings()
        {
            var settings = new ModuleListSettingsFactory().GetAll();
            ModulesConfiguration.TableSettings = settings.Select(x => x.ToDto()).ToList();

            foreach (var tableSettins in ModulesConfiguration.TableSettings)
            {
                var module = ModulesConfiguration.AllModules.FirstOrDefault(x => x.Id == tableSettins.ModuleId);
                if (module != null)
                {
                    foreach (var tableColumn in tableSettins.Columns)
                    {
                        // For example, if the module column "date" has SortProperty
                        // "CreationTime", the stored column "date" gets "CreationTime". A stored
                        // column absent from the module gets "", never null.
                        var sortProperty = module.Columns.FirstOrDefault(x => x.Id == tableColumn.Id)?.SortProperty ?? "";
                        tableColumn.SortProperty = sortProperty;
                    }
                }
            }

            // настройки по умолчанию для основного списка, если он изменен в настройках, то будет другой Id
            ModuleListSettingsDto primaryTableSettins = null;
            // This list is built after the SortProperty loop, so its columns keep only what their
            // constructors set. It is added even when a stored record for the same list already
            // exists. Id -1 keeps it apart from the ids of stored records.
            primaryTableSettins = new ModuleListSettingsDto();
            primaryTableSettins.Id = -1;
            primaryTableSettins.ListId = "NotificationsPrimaryTable";
            primaryTableSettins.ModuleId = "Notifications";
            primaryTableSettins.Description = "Список всех уведомлений пользователя";
            primaryTableSettins.Columns = new List<ColumnSettings>();

            primaryTableSettins.Columns.Add(new ColumnSettings("id", "Код", 90, true, "id") { IsUsage = true });
            primaryTableSettins.Columns.Add(new ColumnSettings("typeTitle", "Тип", 120) { IsUsage = true });
            primaryTableSettins.Columns.Add(new ColumnSettings("userName", "Получатель", 120) { IsUsage = true });
            primaryTableSettins.Columns.Add(new ColumnSettings("linkedObject", "Объект", 120) { IsUsage = true });
            primaryTableSettins.Columns.Add(new ColumnSettings("creationTime", "Дата создания", 120) { IsUsage = true });
            primaryTableSettins.Columns.Add(new ColumnSettings("notificationTime", "Время уведомления", 120) { IsUsage = true });
            primaryTableSettins.Columns.Add(new ColumnSettings("deltaTime", "Интервал", 120) { IsUsage = true });
            primaryTableSettins.Columns.Add(new ColumnSettings("client", "Клиент", 250) { IsUsage = true });
            primaryTableSettins.Columns.Add(new ColumnSettings("description", "Описание", 250) { IsUsage = true });

            // Added last, so it follows every stored entry in TableSettings.
            ModulesConfiguration.TableSettings.Add(primaryTableSettins);
        }

        /// <summary>
        /// Returns the first module whose Id matches exactly, or null when none does.
        /// </summary>
        public ModuleDto GetModuleById(string moduleId)
        {
            return ModulesConfiguration.AllModules.FirstOrDefault(x => x.Id == moduleId);
        }

        /// <summary>
        /// An unknown id and a module whose type is None both give None, so callers cannot tell the
        /// two apart.
        /// </summary>
        public BaseObjectTypes GetObjectTypeByModuleId(string moduleId)
        {
            var module = ModulesConfiguration.AllModules.FirstOrDefault(x => x.Id == moduleId);
            return module?.BaseObjectType ?? BaseObjectTypes.None;
        }

        public virtual void InitModules()
        {
            ModulesConfiguration = new ModulesConfigurationDto();
        }


        /// <summary>
        /// Возвращает ID модуля по его типу
        /// </summary>
        /// <param name="objectType">Тип объекта</param>
        public string GetModuleIdByBaseObjectType(BaseObjectTypes objectType)
        {
            // Only modules flagged UseAsBaseTypeModule count. If several share the type, the first
            // in AllModules wins, and null comes back when none match.
            return ModulesConfiguration.AllModules.FirstOrDefault(m => m.UseAsBaseTypeModule && m.BaseObjectType == objectType)?.Id;
        }

        /// <summary>
        /// Builds a new factory on every call and returns null for any id not listed. Matching is
        /// exact and case-sensitive, so callers must pass ids character for character as they
        /// appear in the case labels. The baseObject argument is not read in this implementation.
        /// </summary>
        public virtual BaseDtoFactory GetFactory(string moduleId, IBaseObject baseObject = null)
        {
            BaseDtoFactory result = null;

            switch (moduleId)
            {
                case "RequestsModule":
                    result = new RequestModuleDtoFactory();
                    break;
                case "ClientsModule":
                    result = new Clients.ClientDtoFactory();
                    break;
                case "SMSModule":
                    result = new SmsDtoFactory();
                    break;
                case "AccruedPaysModule":
                    result = new CalculationDtoFactory();
                    break;
                case "OperationsModule":
                    result = new OperationDtoFactory();
                    break;
                case "ChatDialogsModule":
                    result = new ChatDialogDtoFactory();
                    break;
                case "BusinessTasksModule":
                    result = new BusinessTaskDtoFactory();
                    break;
                case "CollateralModule":
                    result = new CollateralDtoFactory();
                    break;
                case "AccountsReceivableModule":
                    result = new AccountsReceivableDtoFactory();
                    break;
                case "CommonCheckModule":
                    result = new CommonCheckDtoFactory();
                    break;
                case "OperationsExchangesModule":
                    result = new OperationsExchangeDtoFactory();
                    break;
                case "PaymentRequestsModuleId":
                    result = new PaymentRequestDtoFactory();
                    break;
                case "TelephonyModule":
                    result = new TelephonyDtoFactory();
                    break;
                case "CallAnalysisModule":
                    result = new CallAnalysisDtoFactory();
                    break;
                case "TpsEventsModuleId":
                    result = new TpsEventDtoFactory();
                    break;
                case "UserLogModuleId":
                    result = new UserLogDtoFactory();
                    break; 
                case "VehicleFinesModule":
                    result = new VehicleFineDtoFactory();
                    break;
                case "WarehouseDocuemntsModule":
                    result = new WarehouseDocumentDtoFactory();
                    break;
                case "WarehouseBalanceModule":
                    result = new WarehouseBalanceDtoFactory();
                    break;
                case "MoneyMoveModule":
                    result = new PaymentDtoFactory();
                    break;
                case "PaymentOrdersModule":
                    result = new PaymentOrderDtoFactory();
                    break;
                case "GeoVisorModule":
                    result = new GeovizorDtoFactory();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Passes a null object to GetFactory and returns null for unknown ids. Otherwise the
        /// metadata reflects the factory's columns and its default sort column and direction.
        /// </summary>
        public ModuleMetaDataDto GetModuleMetaData(string moduleId)
        {
            var dtoFactory = GetFactory(moduleId, null);

            if (dtoFactory != null)
            {
                return new ModuleMetaDataDto()
                {
                    Columns = dtoFactory.GetColumns(),
                    DefaultSortedColumn = dtoFactory.DefaultSortColumn,
                    DefaultSortedDirection = dtoFactory.DefaultSortDirection
                };
            }

            return null;
        }
    }
}
