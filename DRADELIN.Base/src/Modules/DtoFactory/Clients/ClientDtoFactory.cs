/*
 * Builds the view objects that the client module sends to its UI from ClientInfo data.
 * GetDtoObject picks a DTO class by view type and custom view name. Several panel fields carry a
 * command that reopens one of those custom views by name, so the command names and the switch
 * cases must stay in step. Embedded tables borrow their columns and default sorting from the
 * factory of the module whose rows they list. Async blocks are first sent empty with a code, and
 * GetAsyncBlockInfo later matches that code to fill them with the client's figures.
 */
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Calculations;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Command;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Modules.DtoFactory.Geovizor;
using DRADELIN.Base.Modules.DtoFactory.Payments;
using DRADELIN.Base.Modules.DtoFactory.Requests;
using DRADELIN.Base.Modules.DtoFactory.Smses;
using DRADELIN.Base.Modules.DtoFactory.Telephony;
using DRADELIN.Base.Modules.DtoFactory.VehicleFines;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Controls;

namespace DRADELIN.Base.Modules.DtoFactory.Clients
{
    /// <summary>
    /// Фабрика DTO модуля клиентов: представления клиента, его панели (баланс, долг, скидки,
    /// анкета), блоки асинхронной подгрузки и встроенные таблицы карточки клиента. Код встроенной
    /// таблицы - "группа_модуль": колонки берутся у фабрики модуля, чьи строки в ней показаны.
    /// </summary>
    public class ClientDtoFactory : BaseDtoFactory
    {
        /// <summary>
        /// These codes are sent in empty async blocks and matched back in GetAsyncBlockInfo. The
        /// two account codes share one branch there, so both places show the same figures.
        /// </summary>
        public const string PrimaryClientMetricsCode = "PrimaryClientMetrics";
        public const string PrimaryCurrentClientAccountCode = "PrimaryCurrentClientAccount";
        public const string CurrentClientAccountCode = "CurrentClientAccount";

        public override BaseObjectViewDto GetDtoObject(DtoObjectViewType dtoViewType, string customViewName, Dictionary<string, string> filter,
            IBaseObject item, UserProfileDto userProfile)
        {
            // An item that is not a ClientInfo makes client null, and that null is passed on to
            // the DTO constructors unchanged.
            var client = item as ClientInfo;
            switch (dtoViewType)
            {
                case DtoObjectViewType.ContexView:
                    return new ContextViewClientDto(client, userProfile);
                case DtoObjectViewType.LiteView:
                    return new LiteViewClientDto(client, userProfile);
                case DtoObjectViewType.PrimaryView:
                    return new PrimaryClientDto(client, userProfile);
                case DtoObjectViewType.PrimaryEdit:
                    return new EditClientDto(client, userProfile);
                case DtoObjectViewType.CustomView:
                    // Only the account view receives the filter. An unknown custom name, like an
                    // unhandled view type, ends in null.
                    switch (customViewName)
                    {
                        case "BonusCardView":
                            return new CutomsViews.BonusCardViewDto(client, userProfile);
                        case "ClientAccountView":
                            return new CutomsViews.ClientAccountViewDto(client, userProfile, filter);
                        case "ClientAnketaView":
                            return new CutomsViews.ClientAnketaViewDto(client, userProfile);
                        case "ClientBalanceView":
                            return new CutomsViews.ClientBalanceView(client, userProfile);
                    }
                    break;
            }
            return null;
        }

        #region Встроенные таблицы

        /// <summary>
        /// Фабрика модуля, строки которого показывает встроенная таблица (по части кода после "_").
        /// </summary>
        private static BaseDtoFactory GetTableModuleFactory(string tableId, out string moduleId)
        {
            // Everything after the first underscore is the module part, so
            // "clientAccountTablesPays_MoneyMoveModule" gives "MoneyMoveModule". A null id or an
            // id without an underscore yields an empty module part. Every call creates a new
            // factory instance.
            moduleId = tableId == null || tableId.IndexOf('_') < 0 ? "" : tableId.Substring(tableId.IndexOf('_') + 1);
            switch (moduleId)
            {
                case ModuleIds.CalculationModuleId: return new CalculationDtoFactory();
                case ModuleIds.PaysModuleId: return new PaymentDtoFactory();
                case ModuleIds.RequestsModuleId: return new RequestModuleDtoFactory();
                case ModuleIds.TelephonysModuleId: return new TelephonyDtoFactory();
                case ModuleIds.SMSModuleId: return new SmsDtoFactory();
                // These two module parts differ from the module ids, so moduleId is rewritten. For
                // example, "clientTables_ClientVehicleFines" returns a VehicleFineDtoFactory with
                // moduleId set to ModuleIds.VehicleFinesModuleId.
                case "ClientVehicleFines":
                    moduleId = ModuleIds.VehicleFinesModuleId;
                    return new VehicleFineDtoFactory();
                case "ClientGeovisorViolation":
                    moduleId = ModuleIds.GeoVisorModuleId;
                    return new GeovizorDtoFactory();
            }
            return null;
        }

        /// <summary>
        /// Titles keyed by full table id. An id must appear here and also resolve to a factory, or
        /// no table is served. Several ids share a module part, such as the three account tables
        /// that all list MoneyMoveModule rows under different titles.
        /// </summary>
        private static readonly Dictionary<string, string> TableTitles = new Dictionary<string, string>
        {
            { "clientTables_AccruedPaysModule", "Начисления" },
            { "clientTables_MoneyMoveModule", "Движение денег" },
            { "clientTables_RequestsModule", "Заявки" },
            { "clientTables_TelephonyModule", "Звонки" },
            { "clientTables_SMSModule", "СМС" },
            { "clientTables_ClientVehicleFines", "Штрафы" },
            { "clientTables_ClientGeovisorViolation", "Нарушения" },
            { "clientAccountTablesPays_MoneyMoveModule", "Платежи" },
            { "clientAccountTablesBonuses_MoneyMoveModule", "Бонусы" },
            { "clientAccountTablesImprest_MoneyMoveModule", "Авансы" }
        };

        /// <summary>
        /// Встроенная таблица карточки клиента: колонки модуля, чьи строки в ней показаны (только
        /// используемые), сортировка - по умолчанию этого модуля. Неизвестный код - null.
        /// </summary>
        public override ModuleTableDto GetModuleTableDtoForTableId(string tableId)
        {
            string moduleId;
            var moduleFactory = GetTableModuleFactory(tableId, out moduleId);
            // Checking the factory first also keeps a null id away from ContainsKey, which throws
            // on a null key. A null id never yields a factory.
            if (moduleFactory == null || !TableTitles.ContainsKey(tableId))
            {
                return null;
            }

            // Positions follow the module's column order with unused columns skipped. If
            // GetColumns gives A (used), B (unused) and C (used), A gets position 0 and C gets
            // position 1.
            var position = 0;
            var result = new ModuleTableDto
            {
                Id = ModuleIds.ClientsModuleId,
                ViewId = tableId,
                TabName = TableTitles[tableId],
                SortedColumn = moduleFactory.DefaultSortColumn,
                SortedDirection = (long)moduleFactory.DefaultSortDirection,
                CurrentColumns = new List<ColumnDto>()
            };
            foreach (var column in moduleFactory.GetColumns().Where(x => x.IsUsage))
            {
                var dto = column.ToDto();
                dto.Position = position++;
                result.CurrentColumns.Add(dto);
            }
            return result;
        }

        /// <summary>
        /// Таблицы активности клиента (заявки, звонки, СМС), привязанные к объекту карточки
        /// (клиенту или заявке).
        /// </summary>
        public List<ModuleTableDto> GetTablesForClientActivities(IBaseObject item)
        {
            var result = new List<ModuleTableDto>();
            // These three ids must stay resolvable by GetModuleTableDtoForTableId, because the
            // table it returns is used without a null check.
            foreach (var tableId in new[] { "clientTables_RequestsModule", "clientTables_TelephonyModule", "clientTables_SMSModule" })
            {
                var table = GetModuleTableDtoForTableId(tableId);
                // With no item, the tables link to the client object type with context id -1.
                table.LinkedObjectsType = item?.BaseObjectType ?? BaseObjectTypes.Client;
                table.ContextObjectId = item?.BaseObjectId ?? -1;
                result.Add(table);
            }
            return result;
        }

        /// <summary>
        /// Фильтр строк встроенной таблицы клиента baseObjectId. Пока выбираются начисления клиента;
        /// для таблиц, у фабрик которых нет выборки по клиенту, - null.
        /// </summary>
        public override object GetFilterForTableId(string tableId, long baseObjectId, List<long> aviableUserFilials, long currentUserFilial,
            List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles, Dictionary<string, string> filter,
            out IBaseObjectFactory getItemsfactory)
        {
            // Only the accrued pays table gets a filter and the items factory that reads it; for
            // every other id, both come back null. Of the arguments, only the client id reaches
            // the filter call; the other values passed are fixed.
            getItemsfactory = null;
            if (tableId == "clientTables_AccruedPaysModule")
            {
                var factory = new CalculationItemsFactory();
                getItemsfactory = factory;
                return factory.GetCalculationsFilerForClient(baseObjectId, null, null, DateTime2.MinSystemDate, DateTime2.MinSystemDate, false);
            }
            return null;
        }

        #endregion

        #region Панели и группы

        /// <summary>
        /// Общий баланс клиента (лицевой счет плюс остатки договоров); отрицательный - красным.
        /// Открывает окно баланса.
        /// </summary>
        public FieldViewDto GetCurrentBalancePanel(ClientInfo item)
        {
            // A null client shows a zero balance and a command with object id -1. The colour turns
            // red only below zero, so -150 is red and 0 is not.
            var balance = item?.TotalBalanceSumSt ?? 0m;
            return new FieldViewDto
            {
                Code = "clientBalance",
                Title = "Баланс",
                Value = balance.FormatSumm(),
                SystemColor = balance < 0 ? DataValueTypes.Red : DataValueTypes.Default,
                Command = new FieldViewCommand
                {
                    CommandType = CommandTypes.OpenCustomView,
                    Title = "Баланс клиента",
                    DtoViewType = DtoObjectViewType.CustomView,
                    CustomView = "ClientBalanceView",
                    BaseObjectId = item?.ID ?? -1,
                    BaseObjectType = BaseObjectTypes.Client,
                    ModuleId = ModuleIds.ClientsModuleId
                }
            };
        }

        /// <summary>
        /// Задолженность клиента ("долг N"); без долга значение пустое.
        /// </summary>
        public FieldViewDto GetDebitPanel(ClientInfo item)
        {
            // Any non-empty debt text is shown in red. A null client or an empty text keeps the
            // default colour.
            var debit = item?.DebitorString ?? "";
            return new FieldViewDto
            {
                Code = "clientDebet",
                Title = "Задолженность",
                Value = debit,
                SystemColor = string.IsNullOrEmpty(debit) ? DataValueTypes.Default : DataValueTypes.Red
            };
        }

        /// <summary>
        /// Скидка, процент бонусов и остаток бонусов клиента.
        /// </summary>
        public GroupViewDto GetDiscountGroup(ClientInfo item)
        {
            var group = new GroupViewDto
            {
                Code = "clientDiscount",
                Title = "Скидки и бонусы",
                GroupType = GroupViewTypes.PanelList
            };
            // A null client shows zeros in every field. GetExtendedDiscountGroup relies on these
            // three fields being added first and appends the card after them.
            group.Fields.Add(new FieldViewDto { Code = "discount", Title = "Скидка, %", Value = item?.Discount ?? 0, SystemColor = DataValueTypes.Default });
            group.Fields.Add(new FieldViewDto { Code = "bonusPercent", Title = "Бонус, %", Value = item?.BonusPercent ?? 0, SystemColor = DataValueTypes.Default });
            group.Fields.Add(new FieldViewDto { Code = "bonusBalance", Title = "Бонусы", Value = (item?.ClientBonusesBalanceSumSt ?? 0m).FormatSumm(), SystemColor = DataValueTypes.Default });
            return group;
        }

        /// <summary>
        /// Группа скидок с бонусной картой клиента; карта открывает окно бонусной карты.
        /// </summary>
        public GroupViewDto GetExtendedDiscountGroup(ClientInfo item)
        {
            var group = GetDiscountGroup(item);
            group.Fields.Add(new FieldViewDto
            {
                Code = "bonusCard",
                Title = "Бонусная карта",
                Value = item?.BonusCard?.StringNumber ?? "",
                SystemColor = DataValueTypes.Default,
                Command = new FieldViewCommand
                {
                    CommandType = CommandTypes.OpenCustomView,
                    Title = "Бонусная карта",
                    DtoViewType = DtoObjectViewType.CustomView,
                    CustomView = "BonusCardView",
                    BaseObjectId = item?.ID ?? -1,
                    BaseObjectType = BaseObjectTypes.Client,
                    ModuleId = ModuleIds.ClientsModuleId
                }
            });
            return group;
        }

        /// <summary>
        /// Состояние анкеты клиента (у нового клиента - не заполнена); открывает окно анкеты.
        /// </summary>
        public FieldViewDto GetAnketaField(ClientInfo item)
        {
            // A client with no anketa counts as not filled. Any state other than Filled or
            // PartiallyFilled falls to the red default.
            var state = item?.Anketa?.State ?? ClientAnketaStates.NotFilled;
            string value;
            DataValueTypes color;
            switch (state)
            {
                case ClientAnketaStates.Filled:
                    value = "Заполнена";
                    color = DataValueTypes.Success;
                    break;
                case ClientAnketaStates.PartiallyFilled:
                    value = "Заполнена частично";
                    color = DataValueTypes.Warning;
                    break;
                default:
                    value = "Не заполнена";
                    color = DataValueTypes.Red;
                    break;
            }

            return new FieldViewDto
            {
                Code = "clientAnketa",
                Title = "Анкета клиента",
                Value = value,
                SystemColor = color,
                Command = new FieldViewCommand
                {
                    CommandType = CommandTypes.OpenCustomView,
                    Title = "Анкета клиента",
                    DtoViewType = DtoObjectViewType.CustomView,
                    CustomView = "ClientAnketaView",
                    BaseObjectId = item?.ID ?? -1,
                    BaseObjectType = BaseObjectTypes.Client,
                    ModuleId = ModuleIds.ClientsModuleId
                }
            };
        }

        #endregion

        #region Блоки асинхронной подгрузки

        private static AsyncBlockDto GetBlock(string code, string title, long clientId)
        {
            // DataLoaded false marks the block as an empty shell to be filled later. The client id
            // travels with it so the fill request can name the client.
            return new AsyncBlockDto
            {
                Code = code,
                Title = title,
                DataLoaded = false,
                LinkedObjectId = clientId,
                LinkedObjectType = BaseObjectTypes.Client
            };
        }

        /// <summary>
        /// Сводка по клиенту (договоры, заявки, баланс); данные подгружаются GetAsyncBlockInfo.
        /// </summary>
        public AsyncBlockDto GetPrimaryClientAsyncBlockInfo(long clientId)
        {
            return GetBlock(PrimaryClientMetricsCode, "Сводка по клиенту", clientId);
        }

        /// <summary>
        /// Лицевой счет клиента в карточке клиента; данные подгружаются GetAsyncBlockInfo.
        /// </summary>
        public AsyncBlockDto GetPrimaryCurrentClientAccountAsyncBlockInfo(long clientId)
        {
            return GetBlock(PrimaryCurrentClientAccountCode, "Лицевой счет", clientId);
        }

        /// <summary>
        /// Лицевой счет клиента в окне лицевого счета; данные подгружаются GetAsyncBlockInfo
        /// (значение "companyId" фильтра - юр. лицо счета).
        /// </summary>
        public AsyncBlockDto GetCurrentClientAccountAsyncBlockInfo(long clientId)
        {
            return GetBlock(CurrentClientAccountCode, "Лицевой счет", clientId);
        }

        /// <summary>
        /// Заполненный блок клиента по коду. Лицевой счет по юр. лицу "companyId" фильтра
        /// считается по платежам, без юр. лица - сохраненный остаток.
        /// </summary>
        public override AsyncBlockDto GetAsyncBlockInfo(IBaseObject primaryObject, string blockCode, UserProfileDto userProfile,
            Dictionary<string, string> filter = null)
        {
            var client = primaryObject as ClientInfo;
            if (client == null)
            {
                return null;
            }

            AsyncBlockDto result;
            GroupViewDto group;
            switch (blockCode)
            {
                case PrimaryClientMetricsCode:
                    // Reuses the public empty-block builder so the code and title match what was
                    // first sent. As on the balance panel, the total balance goes red below zero.
                    result = GetPrimaryClientAsyncBlockInfo(client.ID);
                    group = new GroupViewDto { Code = "clientMetrics", Title = "Сводка по клиенту", GroupType = GroupViewTypes.NumbersGroup };
                    group.Fields.Add(new FieldViewDto { Code = "countContracts", Title = "Договоры", Value = client.CountContracts, SystemColor = DataValueTypes.Default });
                    group.Fields.Add(new FieldViewDto { Code = "countRequests", Title = "Заявки", Value = client.CountRequest, SystemColor = DataValueTypes.Default });
                    group.Fields.Add(new FieldViewDto { Code = "operationBalance", Title = "Остаток по договорам", Value = client.OperationBalanceSumSt.FormatSumm(), SystemColor = DataValueTypes.Default });
                    group.Fields.Add(new FieldViewDto { Code = "totalBalance", Title = "Баланс", Value = client.TotalBalanceSumSt.FormatSumm(), SystemColor = client.TotalBalanceSumSt < 0 ? DataValueTypes.Red : DataValueTypes.Default });
                    break;
                case PrimaryCurrentClientAccountCode:
                case CurrentClientAccountCode:
                    result = GetBlock(blockCode, "Лицевой счет", client.ID);
                    // companyId stays -1 when the filter or its key is missing. Text that
                    // long.TryParse rejects would leave 0, so it is set back to -1. With
                    // "companyId" = "12", the balance is computed for company 12; with "abc" or
                    // "0", the stored account balance is shown, because only ids above zero select
                    // the per-company figure.
                    long companyId = -1;
                    string companyValue;
                    if (filter != null && filter.TryGetValue("companyId", out companyValue) && !long.TryParse(companyValue, out companyId))
                    {
                        companyId = -1;
                    }
                    var accountBalance = companyId > 0 ? client.GetClientAccountCurrentBalance(companyId) : client.ClientAccountBalanceSumSt;
                    group = new GroupViewDto { Code = "clientAccount", Title = "Лицевой счет", GroupType = GroupViewTypes.PanelList };
                    group.Fields.Add(new FieldViewDto { Code = "accountBalance", Title = "Остаток", Value = accountBalance.FormatSumm(), SystemColor = accountBalance < 0 ? DataValueTypes.Red : DataValueTypes.Default });
                    group.Fields.Add(new FieldViewDto { Code = "bonusesBalance", Title = "Бонусы", Value = client.ClientBonusesBalanceSumSt.FormatSumm(), SystemColor = DataValueTypes.Default });
                    break;
                default:
                    // Unknown codes give null, as non-client objects do above.
                    return null;
            }

            // The filter goes back with the block as its meta info, the built group is added, and
            // DataLoaded true marks the block as filled.
            result.MetaInfo = filter;
            result.Groups.Add(group);
            result.DataLoaded = true;
            return result;
        }

        #endregion
    }
}
