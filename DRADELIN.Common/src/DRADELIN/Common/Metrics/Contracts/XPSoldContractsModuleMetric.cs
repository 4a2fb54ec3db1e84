/*
 * Defines the sold-cars metric over the contracts module and the filter that limits it to sold
 * contracts. XPSoldContractsModuleMetric tells its CoreModuleMetric base which columns can be
 * summed, grouped, narrowed by user and ranged by date, all keyed by the column-key constants. It
 * also turns raw group values into display text in MapGroupPresentation. The base is parameterised
 * with XLSoldContractsMetricFilter, whose CreateFilter builds the row query from CommonFilterData.
 * MapMetricFilterToModuleFilter ties those same setting names to the module's filter controls. The
 * filter query and TableId both use table number 16.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Dogovors;
using static DRADELIN.Base.Filials.Config;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Contracts;
using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using Math = System.Math;

// ReSharper disable EmptyNamespace
// ReSharper disable CheckNamespace
namespace DRADELIN.Common.Metrics.Contracts
// ReSharper restore CheckNamespace
{
	public class XPSoldContractsModuleMetric : CoreModuleMetric<XLSoldContractsMetricFilter>
    {
        /// <summary>
        /// Tells the base that values of the source date column are not in UTC.
        /// </summary>
        protected override bool IsMetricSourceUtc => false;

        /// <summary>
        /// The only date field offered is the sale date column, the same key used as
        /// MetricSourceKey.
        /// </summary>
        public override Dictionary<string, string> AppliableDateTimeMetricFields => new Dictionary<string, string>
        {
            {SoldDateTimeKey, "Дата продажи" },
        };

        /// <summary>
        /// Turns a raw group value into display text; every key in AppliableGroupings has its own
        /// case here, and any other key falls through to the base class.
        /// </summary>
        protected override string MapGroupPresentation(string key, object group)
        {
            switch (key)
            {
                // Convert.ToInt64 turns a null group into 0. A filial id missing from
                // FilialsBuffer shows as the raw value, so group 5 with no entry gives "5", while
                // null gives an empty string.
                case FilialKey:
                    return FilialsBuffer.ContainsKey(Convert.ToInt64(group))
                        ? FilialsBuffer[Convert.ToInt64(group)].Title
                        : group?.ToString() ?? "";

                // The stored number is cast straight to the enum, so a value with no named member
                // is still passed to ToBaseViewRepresentation.
                case ClientLegalStatusKey:
                    return ((ClientLegalStatusTypes) Convert.ToInt64(group)).ToBaseViewRepresentation();

                case ClientLoyalityLevelKey:
                    return ((ClientLoyaltyStatusTypes) Convert.ToInt64(group)).ToBaseViewRepresentation();

                // All seven manager columns hold a user id; when the factory returns no user, the
                // text falls back to the id, for example "userId = 42".
                case ContractRequestManagerKey:
                case ContractCreateManagerKey:
                case ContractWriteManagerKey:
                case FirstPaymentManagerKey:
                case ContractKPIManagerKey:
                case ContractKPIManagerKey_2:
                case ContractKPIManagerKey_3:
                    long userId = Convert.ToInt64(group);
                    return UserItemsFactory.Instance.GetUser(userId, true)?.FIO ?? $"userId = {userId}";

                // Null is checked before the lookup so that GetPackByAlias is never called with a
                // null alias.
                case DocumentPackKey:
                    // A missing pack value or an unknown pack alias shows as
                    // "неизвестно".
                    return (group == null ? null : DocumentsFactory.GetPackByAlias(group.ToString()))?.Title ?? "неизвестно";

                default:
                    return base.MapGroupPresentation(key, group);
            }
        }

        /// <summary>
        /// The cast assumes each object passed in is a DogovorInfo; any other type raises
        /// InvalidCastException.
        /// </summary>
        public override Func<IBaseObject, IBaseObject> ToDtoExtractor
        {
            get
            {
                return obj => ((DogovorInfo) obj).ToModuleDto();
            }
        }

        /// <summary>
        /// Maps each setting name read by XLSoldContractsMetricFilter to the id of the matching
        /// module filter control; ViewOnlyUserFilials is listed with an empty control id.
        /// </summary>
        public override Dictionary<string, string> MapMetricFilterToModuleFilter => new Dictionary<string, string>
        {
            {XLSoldContractsMetricFilter.ClientLegalStatusesMnemonic, "ddlClientLegalType"},
            {XLSoldContractsMetricFilter.ClientLoyalityLevelsMnemonic, "ddlClientLoyaltyStatus"},

            {XLSoldContractsMetricFilter.FlagsMnemonic, "ddlFlags"},
            {XLSoldContractsMetricFilter.ExcludedFlagsMnemonic, "ctrlExcludingFlags"},
            {XLSoldContractsMetricFilter.ViewOnlyUserFilialsMnemonic, ""},
        };

        #region Константы для идентификации колонок

        /// <summary>
        /// Column keys used by the dictionaries below and matched in MapGroupPresentation. A key
        /// added to AppliableGroupings without its own case there falls back to the base
        /// presentation.
        /// </summary>
        private const string ContractCreateManagerKey = "#NUMBER#:49";
        private const string ContractWriteManagerKey = "#NUMBER#:76";
        private const string FilialKey = "#NUMBER#:52";
        private const string ContractRequestManagerKey = "#ALIAS#:RequestCreatorManagerId";
        private const string FirstPaymentManagerKey = "#ALIAS#:FirstPaymentManagerId";
        private const string ContractKPIManagerKey = "#ALIAS#:KPIManagerId";
        private const string ContractKPIManagerKey_2 = "#ALIAS#:KPIManagerId_2";
        private const string ContractKPIManagerKey_3 = "#ALIAS#:KPIManagerId_3";
        private const string DocumentPackKey = "#DBITEM#:-3";

        public const string ClientLegalStatusKey = "#ALIAS#:ClientLegalStatus";
        public const string ClientLoyalityLevelKey = "#ALIAS#:ClientLoyaltyStatus";
        public const string BalanceBaseSumStKey = "#ALIAS#:BalanceBaseSumSt";
        public const string InSalonSumStKey = "#ALIAS#:InSalonSumSt";
        public const string CollateralAssessedCostKey = "#ALIAS#:CollateralAssessedCost";
        public const string PreSaleSummStKey = "#ALIAS#:PreSaleSummSt";
        public const string SaleSummStKey = "#ALIAS#:SaleSummSt";
        public const string SaleIncomeStKey = "#ALIAS#:FactSaleProfitSt";
        public const string AutoExpensesStKey = "#ALIAS#:AutoExpensesSt";
        public const string OtherExpensesStKey = "#ALIAS#:OtherExpensesSt";
        public const string SaleProfitStKey = "#ALIAS#:SaleProfitSt";
        public const string TotalProfitStKey = "#ALIAS#:TotalProfitSt";
       private const string SoldDateTimeKey = "#ALIAS#:SaledDateSt";

        #endregion

        public override string Id => "b586f851-0cf5-4604-997e-dc213b6ad9d6";

        public override string PresentationName  => "Проданные авто";

        protected override string MetricSourceKey => SoldDateTimeKey;

        public override string AppliableModuleId => "SaledContractsModule";

        /// <summary>
        /// The table name is read from a new XLContractItemsFactory once, when the metric object is
        /// constructed.
        /// </summary>
        protected override string TableNameString { get; } = new XLContractItemsFactory().TableName;

        public override string ModuleListId => "SearchContracts";

        /// <summary>
        /// Each tuple holds the display title, the value type and the presenter, in that order;
        /// every summable column here is a long with a long presenter.
        /// </summary>
        public override Dictionary<string, Tuple<string, Type, IPresenter>> AppliableColumnScalars { get; } = new Dictionary<string, Tuple<string, Type, IPresenter>>
        {
            {BalanceBaseSumStKey, new Tuple<string, Type, IPresenter>("Сальдо", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
            {InSalonSumStKey, new Tuple<string, Type, IPresenter>("Вход", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
            {CollateralAssessedCostKey, new Tuple<string, Type, IPresenter>("Оценка залога", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
            {PreSaleSummStKey, new Tuple<string, Type, IPresenter>("Оценка продажи", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
            {SaleSummStKey, new Tuple<string, Type, IPresenter>("Продано", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
            {SaleIncomeStKey, new Tuple<string, Type, IPresenter>("Доход", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
            {AutoExpensesStKey, new Tuple<string, Type, IPresenter>("Расходы.Р", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
            {OtherExpensesStKey, new Tuple<string, Type, IPresenter>("Расходы.Д", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
            {SaleProfitStKey, new Tuple<string, Type, IPresenter>("Прибыль.Р", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
            {TotalProfitStKey, new Tuple<string, Type, IPresenter>("Прибыль.Д", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
        };

        /// <summary>
        /// Manager columns by which a metric can be narrowed to a single user; the same keys and
        /// titles recur in AppliableGroupings.
        /// </summary>
        public override Dictionary<string, string> UserFilterFields { get; } = new Dictionary<string, string>
        {
            {ContractRequestManagerKey,  "Заявку создал"},
            {ContractCreateManagerKey,  "Договор создал"},
            {ContractWriteManagerKey,  "Договор оформил"},
            {FirstPaymentManagerKey,  "Первая оплата"},
            {ContractKPIManagerKey,  "KPI-менеджер"},
            {ContractKPIManagerKey_2,  "KPI-менеджер 2"},
            {ContractKPIManagerKey_3,  "KPI-менеджер 3"}
        };

        /// <summary>
        /// Group keys offered to the user. Each one is matched by a case in MapGroupPresentation,
        /// so group values get readable titles rather than raw ids.
        /// </summary>
        public override Dictionary<string, string> AppliableGroupings { get; } = new Dictionary<string, string>
        {
            { ClientLegalStatusKey, "Юридический статус клиента" },
            { FilialKey, "Филиал" },
            { ClientLoyalityLevelKey, "Уровень лояльности" },
            { ContractRequestManagerKey,  "Заявку создал"},
            { ContractCreateManagerKey,  "Договор создал"},
            { ContractWriteManagerKey,  "Договор оформил"},
            { FirstPaymentManagerKey,  "Первая оплата"},
            { ContractKPIManagerKey,  "KPI-менеджер"},
            { ContractKPIManagerKey_2,  "KPI-менеджер 2"},
            { ContractKPIManagerKey_3,  "KPI-менеджер 3"},
            { DocumentPackKey, "Пакет документов" },
        };

        public override Dictionary<Tuple<string, string>, Dictionary<string, string>> AppliableContextFilterMapRules { get; } =
            new Dictionary<Tuple<string, string>, Dictionary<string, string>>();

        /// <summary>
        /// Matches the table number 16 that XLSoldContractsMetricFilter passes to its Query.
        /// </summary>
        protected override long TableId => 16;
    }

    /// <summary>
    /// Reads the same settings as XLRealisationMetricFilter but selects the Sold contract state,
    /// and it passes the user's company ids to AddConditionsToQuery.
    /// </summary>
    public class XLSoldContractsMetricFilter : BaseCoreFilter
    {
        public const string FlagsMnemonic = "Flags";
        public const string ExcludedFlagsMnemonic = "ExcludedFlags";
        public const string ClientLegalStatusesMnemonic = "ClientLegalStatuses";
        public const string ClientLoyalityLevelsMnemonic = "ClientLoyalityLevels";
        public const string ViewOnlyUserFilialsMnemonic = "ViewOnlyUserFilials";

        public override Query CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            var filterData = CommonFilterData;
            var flags   = filterData?.GetOrDefault(FlagsMnemonic, null)?.Deserialize<List<string>>();
            var excludedFlags   = filterData?.GetOrDefault(ExcludedFlagsMnemonic, null)?.Deserialize<List<string>>();
            var clientLegalStatuses   = filterData?.GetOrDefault(ClientLegalStatusesMnemonic, null)?.Deserialize<List<ClientLegalStatusTypes?>>();
            var clientLoyalityLevels   = filterData?.GetOrDefault(ClientLoyalityLevelsMnemonic, null)?.Deserialize<List<ClientLoyaltyStatusTypes?>>();
            // The null-conditional chain yields a nullable bool that is null when the data or the
            // key is absent; the comparison below treats null as false.
            var viewOnlyUserFilials = filterData?.GetOrDefault(ViewOnlyUserFilialsMnemonic, null)?.Deserialize<bool>(false);

            var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 16L);
            query.Condition((long)WellKnownContractTableFields.DogovorType, (long)DogovorState.Sold);

            var filialIds = new List<long>();
            // Filials are narrowed only when the setting is on and the user's access to all
            // filials is below Full; otherwise the empty list is passed.
            if (viewOnlyUserFilials == true && User.AllFilialsAccessLevel() < CommonPermitionLevels.Full)
                filialIds = User.GetAviableFilialsIds();

            // Ids of every company returned for the user, passed below as the company list.
            var companyIds = User.GetUserAviableCompanies().Select(x => x.ItemID).ToList();

            // Arguments are positional: the Full level, the filial and company lists, fixed blank
            // and sentinel values, then the four deserialized lists, any of which may be null.
            query = AddConditionsToQuery(query, CommonPermitionLevels.Full, filialIds, companyIds, "", "", null, -1, clientLoyalityLevels, clientLegalStatuses, flags, excludedFlags);

            return query;
        }
    }
}
