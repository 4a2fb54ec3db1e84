/*
 * Builds the module configuration and picks the DTO factory for a module. GetFactory resolves in
 * two stages: when no id is given, it derives one from the object, sending contracts by their
 * state to a contract module and other types through the base class's id lookup; it then maps the
 * contract-family ids to local factories and hands everything else to base.GetFactory. InitModules
 * builds a fresh ModulesConfiguration in one pass. It fills system-wide settings and maps keyed by
 * enum numbers, then adds module groups in a fixed order, each table module taking its columns and
 * default sort from GetModuleMetaData under its own id. Modules switched off by configuration stay
 * out of the groups but still land in AllModules, which is complete before InitTableSettings runs.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using static RennoLio.Dogovor; 
using DRADELIN.Base; 
using DRADELIN.Base.Common.BaseObjects; 
using static DRADELIN.Base.Config; 
using DRADELIN.Base.Dictionaries; 
using DRADELIN.Base.Dictionaries.VirtualDictionaries; 
using DRADELIN.Base.Dogovors; 
using DRADELIN.Base.Folders; 
using DRADELIN.Base.Integration; 
using DRADELIN.Base.Modules.Configs.CallAnalysis; 
using DRADELIN.Base.Modules.Configs.Telephony; 
using DRADELIN.Base.Modules.DtoFactory; 
using DRADELIN.Base.Modules.DtoFactory.Classes; 
using DRADELIN.Base.Modules.DtoFactory.Classes.Kanban; 
using DRADELIN.Base.Money; 
using DRADELIN.Base.Utils; 
using DRADELIN.Common.Modules.ContractHistory; 
using DRADELIN.Common.Modules.Contracts; 
using DRADELIN.Controls;
using DRADELIN.Controls.Colors;

namespace DRADELIN.Common.Modules
{
    /// <summary>
    /// Overrides both hooks of BaseDtoModuleManager: only contract-related ids get local factories
    /// here, and InitModules declares the whole module list itself without calling
    /// base.InitModules.
    /// </summary>
    public class XLDtoModuleManager : BaseDtoModuleManager
    {
        /// <summary>
        /// A non-empty moduleId always wins; the base object is then not used to choose the id and
        /// is only passed along to base.GetFactory. A null baseObject with an empty id skips
        /// derivation entirely, so the empty id reaches the switch and falls to the base fallback.
        /// </summary>
        public override BaseDtoFactory GetFactory(string moduleId, DRADELIN.Base.Common.BaseObjects.Contracts.IBaseObject baseObject)
        {
            BaseDtoFactory dtoFactory = null;
            // The object is consulted only when no id was given; its BaseObjectType decides
            // between the contract state chain and the generic type lookup.
            if (String.IsNullOrEmpty(moduleId) && baseObject != null)
            {
                var type = baseObject.BaseObjectType;
                switch (type)
                {
                    case BaseObjectTypes.Contract:
                        // A Contract-typed object is read as DogovorInfo so that its State can
                        // drive the choice of module.
                        var doc = baseObject as DogovorInfo;
                        // The chain relies on the numeric order of DogovorState: every state below
                        // Opened goes to the archive; Opened, Extended and ExtendedOpened count as
                        // current; Closed, Realisation and Sold each get their own module; any
                        // other state falls to AllContractsModule. For example, a contract in
                        // state Sold with an empty moduleId becomes SaledContractsModule, which
                        // the second switch maps to SaledContractsDtoFactory. The plain-leasing
                        // and contract-history ids are never produced here and are reached only
                        // when passed in explicitly.
                        if (doc.State < DogovorState.Opened)
                            moduleId = "ArchiveContractsModule";
                        else
                        if (doc.State == DogovorState.Opened ||
                                 doc.State == DogovorState.Extended ||
                                 doc.State == DogovorState.ExtendedOpened
                                 )
                            moduleId = "CurrentContractsModule";
                        else
                            if (doc.State == DogovorState.Closed)
                                moduleId = "ClosedContractsModule";
                        else
                                if (doc.State == DogovorState.Realisation)
                                moduleId = "SalonContractsModule";
                        else
                            if (doc.State == DogovorState.Sold)
                                moduleId = "SaledContractsModule";
                        else
                                moduleId = "AllContractsModule";
                        break;
                    default:
                        // Non-contract objects take their module id from the base lookup by object
                        // type; that id still passes through the switch below, so a
                        // contract-family id returned there would get the local factory.
                        moduleId = GetModuleIdByBaseObjectType(baseObject.BaseObjectType);
                        break;
                }
            }

            // Each case string must equal a module Id set in InitModules; the comparison is exact
            // and case-sensitive, so renaming only one side sends the id to the base fallback.
            switch (moduleId)
            {
                case "CurrentContractsModule":
                    dtoFactory = new CurrentContractsDtoFactory();
                    break;
                case "ArchiveContractsModule":
                    dtoFactory = new ArchiveContractsDtoFactory();
                    break;
                case "ContractHistoryModule":
                    dtoFactory = new ContractHistoryDtoFactory();
                    break;
                case "ClosedContractsModule":
                    dtoFactory = new ClosedContractsDtoFactory();
                    break;
                case "PlainLeasingContractsModule":
                    dtoFactory = new PlainLeasingContractsDtoFactory();
                    break;
                case "SaledContractsModule":
                    dtoFactory = new SaledContractsDtoFactory();
                    break;
                case "SalonContractsModule":
                    dtoFactory = new SalonContractsDtoFactory();
                    break;
                case "AllContractsModule":
                    dtoFactory = new AllContractsDtoFactory();
                    break;
                default:
                    // Ids not listed above, such as ClientsModule, RequestsModule or
                    // CollateralModule, as well as a null or empty id, are resolved by the base
                    // manager; a C# switch on a null string takes the default branch without
                    // throwing.
                    dtoFactory = base.GetFactory(moduleId, baseObject);
                    break;
            }
            return dtoFactory;
        }

        /// <summary>
        /// Replaces the configuration on every call. Groups are appended in the order desktop,
        /// contracts, realisation, security, clients, CRM, finances, stock and business processes,
        /// and that order carries over into AllModules.
        /// </summary>
        public override void InitModules()
        {
            // Reused for every table module and left holding the last fetched metadata, so each
            // table module must fetch its own before copying sort and columns; otherwise it would
            // silently inherit the previous module's columns.
            ModuleMetaDataDto moduleMetaData = null;

            
            // A new DTO is assigned on each call, so code still holding the previous
            // ModulesConfiguration keeps the old instance, while later readers see only this one.
            this.ModulesConfiguration = new ModulesConfigurationDto();
            // These values are copied from DRADELIN.Base.Config as they stand at call time; later
            // changes to those settings reach the DTO only when InitModules runs again.
            ModulesConfiguration.RegKey = DRADELIN.Base.Config.RegKey;
            ModulesConfiguration.DocServerUrl = DRADELIN.Base.Config.DocServerUrl;
            ModulesConfiguration.SystemType = DRADELIN.Base.Config.CurrentProjectType;
            ModulesConfiguration.SystemColors = new Dictionary<string, string>();

            // Maps every DataValueTypes member to its default colour as hex, keyed by the member's
            // numeric value in decimal text; a member with value 3 is stored under "3".
            // Dictionary.Add throws on a repeated key, so two members sharing one numeric value
            // would stop initialisation here.
            foreach (DataValueTypes systemColor in Enum.GetValues(typeof(DataValueTypes)).Cast<DataValueTypes>())
            {
                var color = DefaultColors.GetColorByDataType(systemColor).ConvertColorToHex();
                ModulesConfiguration.SystemColors.Add(((long)systemColor).ToString(), color);
            }

            // Every loaded dictionary is converted to its DTO form, in the enumeration order of
            // Config.Dicts.Values.
            ModulesConfiguration.Dictionaries = DRADELIN.Base.Dictionaries.Config.Dicts.Values.Select(x=>x.ToDto()).ToList();
            // Only one virtual dictionary is published, under the literal key "OksmList", filled
            // from the factory list of the matching AvailableLists member.
            ModulesConfiguration.VirtualDictionaries = new Dictionary<string, List<VirtualDictItem>>()
            {
                {"OksmList", VirtualDictItemListFactory.GetListByType(VirtualDictItemListFactory.AvailableLists.OksmList)}
            };
            // CardType is published as numeric value to member name; a member with value 2 becomes
            // key 2 with its name as the value. ToDictionary, like Add, throws if two members
            // share a value.
            ModulesConfiguration.EnumDictionaries = new Dictionary<String, Dictionary<long, String>>()
            {
                {"CardType", Enum.GetValues(typeof(CardType)).Cast<CardType>().ToDictionary(e=> (long) e, e=>e.ToString())}
            };
            // These collections start empty. The loop below and the group regions fill them, and
            // switched-off modules enter AllModules before the grouped ones are appended.
            ModulesConfiguration.ModuleGroups = new List<ModuleGroupsDto>();
            ModulesConfiguration.AllModules = new List<ModuleDto>();
            ModulesConfiguration.BaseObjectsColors = new Dictionary<string, string>();
            ModulesConfiguration.BaseObjectsTypes = new Dictionary<string, string>();
            ModulesConfiguration.BaseObjectsTypeAliases = new Dictionary<string, string>();
            ModulesConfiguration.FileFolders = new Dictionary<string, List<FolderTemplateDto>>();
            // One pass over BaseObjectTypes fills four maps under the same key, the type's numeric
            // value as text, so a type's display name, enum name, folder templates and colour are
            // all found under one key.
            foreach (BaseObjectTypes baseObjectType in Enum.GetValues(typeof(BaseObjectTypes)).Cast<BaseObjectTypes>())
            {
                ModulesConfiguration.BaseObjectsTypes.Add(((long)baseObjectType).ToString(), baseObjectType.ToBaseViewRepresentation());
                ModulesConfiguration.BaseObjectsTypeAliases.Add(((long)baseObjectType).ToString(), baseObjectType.ToString());
                // Folder templates are picked from FoldersCache by matching BaseObjectType; a type
                // with no templates still gets an entry holding an empty list rather than a
                // missing key.
                var folders =
                    DRADELIN.Base.Folders.Config.FoldersCache.Values.Where(t => t.BaseObjectType == baseObjectType)
                        .Select(x => x.ToDto())
                        .ToList();
                ModulesConfiguration.FileFolders.Add(((long)baseObjectType).ToString(), folders);
                // Black is the default. Only Client, Contract and Request get their own colour,
                // and these equal the PrimaryColor of ClientsModule, CurrentContractsModule and
                // RequestsModule below, so a colour change needs making in both places to keep
                // them matching.
                var color = "#000000";
                switch (baseObjectType)
                {
                    case BaseObjectTypes.Client:
                        color = "#1A8FF2";
                        break;
                    case BaseObjectTypes.Contract:
                        color = "#66AA61";
                        break;
                    case BaseObjectTypes.Request:
                        color = "#B86FE4";
                        break;
                }
                // Each of the four maps gains exactly one entry per enum member in this loop.
                ModulesConfiguration.BaseObjectsColors.Add(((long)baseObjectType).ToString(), color);
            }

            // Both variables are reused for each entry. Every block starts with new instances
            // before setting fields; without that, it would overwrite the previous entry already
            // added to a list.
            ModuleDto module = null;
            ModuleGroupsDto grp = null;

            #region Desktop

            grp = new ModuleGroupsDto();
            grp.Title = "Рабочий стол";
            grp.Id = "desktop";
            grp.Modules = new List<ModuleDto>();
            // The desktop entries are not table modules, set IgnoreAccessRights and fetch no
            // metadata, so they carry no columns or default sort; their colours are empty strings,
            // whereas most later modules leave colours unset.
            module = new ModuleDto();
            module.Title = "Рабочий стол";
            module.SecondaryColor = "";
            module.PrimaryColor = "";
            module.Id = "MetricsModuleId";
            module.IsTableModule = false;
            module.IgnoreAccessRights = true;
            grp.Modules.Add(module);

            module = new ModuleDto();
            module.Title = "Мои уведомления";
            module.SecondaryColor = "";
            module.PrimaryColor = "";
            module.Id = "Notifications";
            module.IsTableModule = false;
            module.IgnoreAccessRights = true;
            grp.Modules.Add(module);

            module = new ModuleDto();
            module.Title = "Мои задачи";
            module.SecondaryColor = "";
            module.PrimaryColor = "";
            module.Id = "KanbanTasks";
            module.IsTableModule = false;
            module.IgnoreAccessRights = true;
            module.KanbanViews = new List<KanbanViewDto>();
            // The task board gets a single view, built by a fresh KanbanProcessor from the
            // template with this id.
            module.KanbanViews.Add(new KanbanProcessor().GetViewTemplateById("Kanban.Tasks.GroupByStateAndTime"));
            grp.Modules.Add(module);

            // This is the table-module pattern used throughout: set Id and BaseObjectType, call
            // GetModuleMetaData with the same id string, then copy its default sort column, sort
            // direction and columns onto the module.
            module = new ModuleDto();
            module.Title = "Все задачи";
            module.Id = "BusinessTasksModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.BusinessTask;
            moduleMetaData = GetModuleMetaData("BusinessTasksModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            ModulesConfiguration.ModuleGroups.Add(grp);
            #endregion


            #region Contracts
            // The order of additions here fixes the order within the contract group: current,
            // optional plain leasing, closed, archive, register, history, collateral.
            grp = new ModuleGroupsDto();
            grp.Title = "Договоры";
            grp.Id = "contracts";
            grp.Modules = new List<ModuleDto>();
            module = new ModuleDto();
            module.Title = "Текущие договоры";
            module.SecondaryColor = "#EBFAE5";
            module.PrimaryColor = "#66AA61";
            module.Id = "CurrentContractsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Contract;
            // CurrentContractsModule is the only contract module marked UseAsBaseTypeModule true;
            // the other contract modules set it false or leave it at its default.
            module.UseAsBaseTypeModule = true;
            moduleMetaData = GetModuleMetaData("CurrentContractsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);
            // Plain leasing is listed only when the setting is exactly the string "1". Unlike the
            // toggles in CRM and finances, a disabled plain-leasing module is not added to
            // AllModules at all, yet GetFactory still maps its id to a factory.
            if (RennoLio.Config.EnablePlainLeasing == "1")
            {
                module = new ModuleDto();
                module.Title = "Прямой лизинг";
                module.Id = "PlainLeasingContractsModule";
                module.IsTableModule = true;
                module.BaseObjectType = BaseObjectTypes.Contract;
                module.UseAsBaseTypeModule = false;
                moduleMetaData = GetModuleMetaData("PlainLeasingContractsModule");
                module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
                module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
                module.Columns = moduleMetaData.Columns;
                grp.Modules.Add(module);
            }
            module = new ModuleDto();
            module.Title = "Закрытые договоры";
            module.SecondaryColor = "#FAECFF";
            module.PrimaryColor = "#B86FE4";
            module.Id = "ClosedContractsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Contract;
            module.UseAsBaseTypeModule = false;
            moduleMetaData = GetModuleMetaData("ClosedContractsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            module = new ModuleDto();
            module.Title = "Архив";
            module.Id = "ArchiveContractsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Contract;
            module.UseAsBaseTypeModule = false;
            moduleMetaData = GetModuleMetaData("ArchiveContractsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            // AllContractsModule is also where GetFactory sends contract states that the state
            // chain does not match.
            module = new ModuleDto();
            module.Title = "Реестр договоров";
            module.Id = "AllContractsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Contract;
            module.UseAsBaseTypeModule = false;
            moduleMetaData = GetModuleMetaData("AllContractsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            // This module lists ContractHistoryItem objects rather than contracts, though it sits
            // in the contract group and has its own factory case in GetFactory.
            module = new ModuleDto();
            module.Title = "История портфеля";
            module.Id = "ContractHistoryModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.ContractHistoryItem;
            moduleMetaData = GetModuleMetaData("ContractHistoryModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);


            // Collateral has no case in GetFactory, so its factory comes from the base manager.
            module = new ModuleDto();
            module.Title = "Предметы залога";
            module.Id = "CollateralModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Collateral;
            moduleMetaData = GetModuleMetaData("CollateralModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);
            ModulesConfiguration.ModuleGroups.Add(grp);
            #endregion

            #region Realisation
            // The realisation group holds the two modules GetFactory selects for contracts in
            // Realisation and Sold states.
            grp = new ModuleGroupsDto();
            grp.Title = "Реализация";
            grp.Id = "realisation";
            grp.Modules = new List<ModuleDto>();
            module = new ModuleDto();
            // The salon title comes from the interface settings when that value is non-null and
            // non-empty; otherwise the fixed default title is used.
            module.Title = !string.IsNullOrEmpty(RennoLio.Config.InterafaceSettings.SalonTabName)
                        ? RennoLio.Config.InterafaceSettings.SalonTabName
                        : "Автосалон";
            module.SecondaryColor = "#FFF4EF";
            module.PrimaryColor = "#D53536";
            module.Id = "SalonContractsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Contract;
            moduleMetaData = GetModuleMetaData("SalonContractsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            // This module shares the salon module's colours; neither module sets
            // UseAsBaseTypeModule.
            module = new ModuleDto();
            module.Title = "Продано";
            module.SecondaryColor = "#FFF4EF";
            module.PrimaryColor = "#D53536";
            module.Id = "SaledContractsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Contract;
            moduleMetaData = GetModuleMetaData("SaledContractsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);
            ModulesConfiguration.ModuleGroups.Add(grp);
            #endregion
            
            #region Security

            // None of the security modules set colours; all three are table modules that fetch
            // metadata under their own ids and fall to the base factory in GetFactory.
            grp = new ModuleGroupsDto();
            grp.Title = "Безопасность";
            grp.Id = "security";
            grp.Modules = new List<ModuleDto>();
            module = new ModuleDto();
            module.Title = "Комплексные проверки";
            module.Id = "CommonCheckModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.CommonCheck;
            moduleMetaData = GetModuleMetaData("CommonCheckModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);
            
            module = new ModuleDto();
            module.Title = "TPS EVENTS";
            module.Id = "TpsEventsModuleId";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.TpsEvent;
            moduleMetaData = GetModuleMetaData("TpsEventsModuleId");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            module = new ModuleDto();
            module.Title = "Журнал Событий";
            module.Id = "UserLogModuleId";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.UserLog;
            moduleMetaData = GetModuleMetaData("UserLogModuleId");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);
            ModulesConfiguration.ModuleGroups.Add(grp);
            #endregion

            #region Clients

            grp = new ModuleGroupsDto();
            grp.Title = "Клиенты";
            grp.Id = "clients";
            grp.Modules = new List<ModuleDto>();
            module = new ModuleDto();
            module.Title = "Клиенты";
            module.SecondaryColor = "#E1F2FF";
            module.PrimaryColor = "#1A8FF2";
            module.Id = "ClientsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Client;
            moduleMetaData = GetModuleMetaData("ClientsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);
            ModulesConfiguration.ModuleGroups.Add(grp);

            #endregion
           
            #region CRM

            // The CRM group always holds requests and SMS; the three modules in between join it or
            // are left out depending on the telephony, call-analysis and chat settings.
            grp = new ModuleGroupsDto();
            grp.Title = "CRM";
            grp.Id = "crm";
            grp.Modules = new List<ModuleDto>();

            module = new ModuleDto();
            module.Title = "Заявки";
            module.SecondaryColor = "#FAECFF";
            module.PrimaryColor = "#B86FE4";
            module.Id = "RequestsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Request;
            moduleMetaData = GetModuleMetaData("RequestsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            
            module = new ModuleDto();
            module.Title = "Телефония";
            module.Id = "TelephonyModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Call;
            moduleMetaData = GetModuleMetaData("TelephonyModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            // Toggled modules are always built, metadata included. When the feature is off, the
            // module goes straight into AllModules instead of the group, so it stays defined
            // without appearing in any group. The later AddRange appends only grouped modules, so
            // each module appears once in AllModules.
            if (TelephonyConfig.Instance.Enabled)
            {
                grp.Modules.Add(module);
            }
            else
            {
                ModulesConfiguration.AllModules.Add(module);
            }

            module = new ModuleDto();
            module.Title = "Анализ звонков";
            module.Id = "CallAnalysisModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.CallAnalysis;
            moduleMetaData = GetModuleMetaData("CallAnalysisModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            // Call analysis follows the same placement rule, driven by its own config instance's
            // Enabled flag.
            if (CallAnalysisConfig.Instance.Enabled)
            {
                grp.Modules.Add(module);
            }
            else
            {
                ModulesConfiguration.AllModules.Add(module);
            }
            
            module = new ModuleDto();
            module.Title = "Диалоги";
            module.Id = "ChatDialogsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.ChatDialog;
            moduleMetaData = GetModuleMetaData("ChatDialogsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            // The chat-dialog module follows the same rule, keyed on an integration setting that
            // must be exactly the string "1".
            if (DRADELIN.Base.Integration.Config.Wazzap24_Enabled == "1")
            {
                grp.Modules.Add(module);
            }
            else
            {
                ModulesConfiguration.AllModules.Add(module);
            }
            
            module = new ModuleDto();
            module.Title = "СМС-рассылки";
            module.Id = "SMSModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.SMS;
            moduleMetaData = GetModuleMetaData("SMSModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            // SMS has no toggle and is always in the group.
            grp.Modules.Add(module);
            ModulesConfiguration.ModuleGroups.Add(grp);
            #endregion


            #region Финансы
            grp = new ModuleGroupsDto();
            grp.Title = "Финансы";
            grp.Id = "finances";
            grp.Modules = new List<ModuleDto>();
            #region Подпункты
            // The cash module is not a table module and fetches no metadata, so moduleMetaData is
            // left untouched here. It is grouped unless DisableCashPoint is true, the reverse
            // sense of the Enabled flags above.
            module = new ModuleDto();
            module.Title = "Касса";
            module.Id = "AccountsOperationsControlModule";
            module.IsTableModule = false;
            module.BaseObjectType = BaseObjectTypes.Operation;
            if (!DRADELIN.Base.Money.Config.DisableCashPoint)
            {
                grp.Modules.Add(module);
            }
            else
            {
                ModulesConfiguration.AllModules.Add(module);
            }

            module = new ModuleDto();
            module.Title = "Заявки на оплату";
            module.Id = "PaymentRequestsModuleId";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.PaymentRequest;
            moduleMetaData = GetModuleMetaData("PaymentRequestsModuleId");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            module = new ModuleDto();
            module.Title = "Платежки";
            module.Id = "PaymentOrdersModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.PaymentOrder;
            moduleMetaData = GetModuleMetaData("PaymentOrdersModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            module = new ModuleDto();
            module.Title = "Кассовая книга";
            module.Id = "MoneyMoveModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Payment;
            moduleMetaData = GetModuleMetaData("MoneyMoveModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            // AccruedPaysModule and OperationsModule both show Calculation objects but fetch
            // metadata under separate ids, so their columns and sort can differ.
            module = new ModuleDto();
            module.Title = "Начисления";
            module.Id = "AccruedPaysModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Calculation;
            moduleMetaData = GetModuleMetaData("AccruedPaysModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);
            
            module = new ModuleDto();
            module.Title = "Операции";
            module.Id = "OperationsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.Calculation;
            moduleMetaData = GetModuleMetaData("OperationsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            module = new ModuleDto();
            module.Title = "Смены";
            module.Id = "OperationsExchangesModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.OperationsExchange;
            moduleMetaData = GetModuleMetaData("OperationsExchangesModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);
            #endregion Подпункты

            ModulesConfiguration.ModuleGroups.Add(grp);
            #endregion

            #region Склад
            // Stock modules are plain table modules with no toggle.
            grp = new ModuleGroupsDto();
            grp.Title = "Склад";
            grp.Id = "stock";
            grp.Modules = new List<ModuleDto>();

            module = new ModuleDto();
            module.Title = "Остатки";
            module.Id = "WarehouseBalanceModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.WarehouseBalance;
            moduleMetaData = GetModuleMetaData("WarehouseBalanceModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            module = new ModuleDto();
            module.Title = "Документы склада";
            // This id string and the one passed to GetModuleMetaData must stay identical, letter
            // for letter, since lookup is by the exact string.
            module.Id = "WarehouseDocuemntsModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.WarehouseDocument;
            moduleMetaData = GetModuleMetaData("WarehouseDocuemntsModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);

            ModulesConfiguration.ModuleGroups.Add(grp);

            #endregion


            #region Делопроизводства
            grp = new ModuleGroupsDto();
            grp.Title = "Делопроизводства";
            grp.Id = "businessProcess";
            grp.Modules = new List<ModuleDto>();
            module = new ModuleDto();
            module.Title = "Делопроизводства";
            module.Id = "AccountsReceivableModule";
            module.IsTableModule = true;
            module.BaseObjectType = BaseObjectTypes.AccountsReceivable;
            moduleMetaData = GetModuleMetaData("AccountsReceivableModule");
            module.DefaultSortColumn = moduleMetaData.DefaultSortedColumn;
            module.DefaultSortDirection = moduleMetaData.DefaultSortedDirection;
            module.Columns = moduleMetaData.Columns;
            grp.Modules.Add(module);
          
            // This is the last group. Right after it, AllModules receives every grouped module,
            // appended after any switched-off modules added earlier.
            ModulesConfiguration.ModuleGroups.Add(grp);
            #endregion
            //Дополнительные модули
            ModulesConfiguration.AllModules.AddRange(
                ModulesConfiguration.ModuleGroups.SelectMany(x => x.Modules).ToList());

            // Runs only after all groups and AllModules are complete, and before the default
            // module list is assigned.
            InitTableSettings();
            // A fixed set of ids, each defined above. It includes TelephonyModule whether or not
            // telephony is enabled, since that module always exists in AllModules.
            ModulesConfiguration.DefaultUserModules = new List<string>()
            {
                "CurrentContractsModule",
                "SalonContractsModule",
                "ClientsModule",
                "RequestsModule",
                "TelephonyModule",
                "AccruedPaysModule",
                "MoneyMoveModule"
            };
        }
    }
}
