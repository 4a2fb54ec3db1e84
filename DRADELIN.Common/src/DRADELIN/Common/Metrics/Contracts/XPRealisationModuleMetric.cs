/*
 * Describes the realisation metric for the SalonContractsModule module, with
 * XLRealisationMetricFilter as its filter. It shares TableNameString, TableId 16, ModuleListId and
 * the grouping and user keys with XPContractModuleMetric. It differs in offering four summable
 * columns instead of one, and a shorter filter-to-control map written with string literals.
 * MapGroupPresentation and ToDtoExtractor work the same way as in the current contracts metric:
 * raw group values become display text, and each DogovorInfo record becomes its module DTO.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Metrics.Contracts;
using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using DRADELIN.Base.Documents;
using static RennoLio.Dogovor;
using static DRADELIN.Base.Filials.Config;

namespace DRADELIN.Common.Metrics.Contracts
{
    /// <summary>
    /// Метрика для сущности "Реализация залогового имущества"
    /// </summary>
    public class XPRealisationModuleMetric : CoreModuleMetric<XLRealisationMetricFilter>
    {
        /// <summary>
        /// These key strings are used as they stand. All eleven grouping keys in AppliableGroupings
        /// have a branch in MapGroupPresentation below.
        /// </summary>
        private const string ContractCreateManagerKey = "#NUMBER#:49";

        /// <summary>
        /// Ключ для фильтра по юзерам
        /// </summary>
        private const string ContractWriteManagerKey = "#NUMBER#:76";

        /// <summary>
        /// Ключ для группировки по филиалам
        /// </summary>
        private const string FilialKey = "#NUMBER#:52";

        /// <summary>
        /// Заявка создана 
        /// </summary>
        private const string ContractRequestManagerKey = "#ALIAS#:RequestCreatorManagerId";

        /// <summary>
        /// Ответственный за первую оплату
        /// </summary>
        private const string FirstPaymentManagerKey = "#ALIAS#:FirstPaymentManagerId";

        /// <summary>
        /// Ответственный за KPI
        /// </summary>
        private const string ContractKPIManagerKey = "#ALIAS#:KPIManagerId";
        private const string ContractKPIManagerKey_2 = "#ALIAS#:KPIManagerId_2";
        private const string ContractKPIManagerKey_3 = "#ALIAS#:KPIManagerId_3";

        private const string DocumentPackKey = "#DBITEM#:-3";

        /// <summary>
        /// The last four keys are the columns summed in AppliableColumnScalars, each presented as a
        /// long.
        /// </summary>
        public const string ClientLegalStatusKey = "#ALIAS#:ClientLegalStatus";
        public const string ClientLoyalityLevelKey = "#ALIAS#:ClientLoyaltyStatus";
        public const string BalanceBaseSumStKey = "#ALIAS#:BalanceBaseSumSt";
        public const string InSalonSumStKey = "#ALIAS#:InSalonSumSt";
        public const string CollateralAssessedCostKey = "#ALIAS#:CollateralAssessedCost";
        public const string PreSaleSummStKey = "#ALIAS#:PreSaleSummSt";
        #region Implementation of AbstractCoreModuleMetric

        /// <summary>
        /// Values from the metric source are not treated as UTC.
        /// </summary>
        protected override bool IsMetricSourceUtc { get; } = false;

        protected override string MapGroupPresentation(string key, object group)
        {
            switch (key)
            {
                case FilialKey:
                    // A null group converts to 0. Ids not in FilialsBuffer show the raw value, or
                    // an empty string for null.
                    if (FilialsBuffer.ContainsKey(Convert.ToInt64(group)))
                    {
                        return FilialsBuffer[Convert.ToInt64(group)].Title;
                    }
                    return group?.ToString() ?? "";
                case ClientLegalStatusKey:
                    return ((ClientLegalStatusTypes)Convert.ToInt64(group)).ToBaseViewRepresentation();
                case ClientLoyalityLevelKey:
                    // The enum casts accept any number, including one with no named member.
                    return ((ClientLoyaltyStatusTypes)Convert.ToInt64(group)).ToBaseViewRepresentation();
                case ContractRequestManagerKey:
                case ContractCreateManagerKey:
                case ContractWriteManagerKey:
                case FirstPaymentManagerKey:
                case ContractKPIManagerKey:
                case ContractKPIManagerKey_2:
                case ContractKPIManagerKey_3:
                    // Seven manager keys share this path. A null group becomes user id 0, and a
                    // user that GetUser returns as null is shown as "userId = N".
                    var userId = Convert.ToInt64(group);
                    var user = UserItemsFactory.Instance.GetUser(userId);
                    return user?.FIO ?? $"userId = {userId}";
                case DocumentPackKey:
                    // A missing pack value is shown as the unknown placeholder.
                    var pack = group == null ? null : DocumentsFactory.GetPackByAlias(group.ToString());
                    return pack?.Title ?? "неизвестно";
                default:
                    // Any other key goes to the base class mapping.
                    return base.MapGroupPresentation(key, group);
            }
        }

        public override Func<IBaseObject, IBaseObject> ToDtoExtractor
        {
            get
            {
                // Precondition: each object must be a DogovorInfo, otherwise the cast throws
                // InvalidCastException.
                return (IBaseObject obj) => XLContractModuleHelper.ToModuleDto((DogovorInfo)obj);
            }
        }

        public override Dictionary<string, string> MapMetricFilterToModuleFilter
        {
            get
            {
                // Rebuilt on every read. The keys are literals equal to the mnemonic values in
                // XLCurrentContractMetricFilter. ExcludedFlags and ViewOnlyUserFilials map to
                // empty control names, and the date and overdue settings have no entry at all.
                return new Dictionary<string, string>
                {
                    { "ClientLegalStatuses", "ddlClientLegalType" },
                    { "ClientLoyalityLevels", "ddlClientLoyaltyStatus" },
                    { "Flags", "ddlFlags" },
                    { "ExcludedFlags", "" },
                    { "ViewOnlyUserFilials", "" }
                };
            }
        }

        #endregion Implementation of AbstractCoreModuleMetric

        #region Implementation of ModuleMetric

        /// <summary>
        /// Fixed id, distinct from the current contracts metric's id.
        /// </summary>
        public override string Id { get; } = "5b85ab38-94ec-4092-9fe2-b61e6b49e9f7";

        public override string PresentationName { get; } = "Реализация";

        protected override string MetricSourceKey { get; } = "";

        /// <summary>
        /// Binds the metric to SalonContractsModule, while ModuleListId stays SearchContracts, as
        /// in the current contracts metric.
        /// </summary>
        public override string AppliableModuleId { get; } = "SalonContractsModule";

        /// <summary>
        /// Set once per instance at construction, by creating an XLContractItemsFactory.
        /// </summary>
        protected override string TableNameString { get; } = new XLContractItemsFactory().TableName;

        /// <summary>
        /// кодовое значение списка для старта модуля, к которому будмут применяться метрика
        /// </summary>
        public override string ModuleListId { get; } = "SearchContracts";

        /// <summary>
        /// колонки фильтра вида "сумма по колонке" 
        /// </summary>
        public override Dictionary<string, Tuple<string, Type, IPresenter>> AppliableColumnScalars { get; } =
            new Dictionary<string, Tuple<string, Type, IPresenter>>
            {
                {
                    BalanceBaseSumStKey,
                    new Tuple<string, Type, IPresenter>("Сальдо", typeof(long),
                        DelegatePresentersFactory.CreatePresenter<long>())
                },
                {
                    InSalonSumStKey,
                    new Tuple<string, Type, IPresenter>("Вход", typeof(long),
                        DelegatePresentersFactory.CreatePresenter<long>())
                },
                {
                    CollateralAssessedCostKey,
                    new Tuple<string, Type, IPresenter>("Оценка залога", typeof(long),
                        DelegatePresentersFactory.CreatePresenter<long>())
                },
                {
                    PreSaleSummStKey,
                    new Tuple<string, Type, IPresenter>("Оценка продажи", typeof(long),
                        DelegatePresentersFactory.CreatePresenter<long>())
                }
            };

        /// <summary>
        /// Данный набор полей же будет являться фильтром на модуле пользователя
        /// </summary>
        public override Dictionary<string, string> UserFilterFields { get; } =
            new Dictionary<string, string> {
                { ContractRequestManagerKey, "Заявку создал" },
                { ContractCreateManagerKey, "Договор создал" },
                { ContractWriteManagerKey, "Договор оформил" },
                { FirstPaymentManagerKey, "Первая оплата" },
                { ContractKPIManagerKey, "KPI-менеджер" },
                { ContractKPIManagerKey_2, "KPI-менеджер 2" },
                { ContractKPIManagerKey_3, "KPI-менеджер 3" }
            };

        /// <summary>
        /// The same eleven grouping keys and captions as in the current contracts metric.
        /// </summary>
        public override Dictionary<string, string> AppliableGroupings { get; } = new Dictionary<string, string>
        {
            { ClientLegalStatusKey, "Юридический статус клиента" },
            { FilialKey, "Филиал" },
            { ClientLoyalityLevelKey, "Уровень лояльности" },
            { ContractRequestManagerKey, "Заявку создал" },
            { ContractCreateManagerKey, "Договор создал" },
            { ContractWriteManagerKey, "Договор оформил" },
            { FirstPaymentManagerKey, "Первая оплата" },
            { ContractKPIManagerKey, "KPI-менеджер" },
            { ContractKPIManagerKey_2, "KPI-менеджер 2" },
            { ContractKPIManagerKey_3, "KPI-менеджер 3" },
            { DocumentPackKey, "Пакет документов" },
        };

        /// <summary>
        /// This metric offers no date-time fields and no context filter rules.
        /// </summary>
        public override Dictionary<string, string> AppliableDateTimeMetricFields { get; } = new Dictionary<string, string>();

        public override Dictionary<Tuple<string, string>, Dictionary<string, string>> AppliableContextFilterMapRules { get; }
            = new Dictionary<Tuple<string, string>, Dictionary<string, string>>();

        #endregion Implementation of ModuleMetric

        #region Implementation of BaseCoreSimpleModuleMetric<XLRealisationMetricFilter>

        /// <summary>
        /// Table number 16, the same as in XPContractModuleMetric.
        /// </summary>
        protected override long TableId { get; } = 16L;

        #endregion Implementation of BaseCoreSimpleModuleMetric<XLRealisationMetricFilter>
    }
}
