/*
 * Describes the current contracts metric for the CurrentContractsModule module. It sets which keys
 * can be grouped by, which user fields can be filtered on, which column can be summed, and how
 * saved filter fields map onto the module's controls. Filtering itself comes from
 * XLCurrentContractMetricFilter, the generic argument. Most members are fixed values. The logic
 * lies in MapGroupPresentation, which turns a raw group value into display text, and in
 * ToDtoExtractor, which converts each record into its module DTO.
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
    /// Метрика для сущности "Текущие договоры"
    /// </summary>
    public class XPContractModuleMetric : CoreModuleMetric<XLCurrentContractMetricFilter>
    {
        /// <summary>
        /// These key strings are used as they stand. Each of the eleven grouping keys in
        /// AppliableGroupings has its own branch in MapGroupPresentation.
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
        /// Public, unlike the keys above. BalanceBaseSumStKey is the only summable column, listed
        /// in AppliableColumnScalars.
        /// </summary>
        public const string ClientLegalStatusKey = "#ALIAS#:ClientLegalStatus";
        public const string ClientLoyalityLevelKey = "#ALIAS#:ClientLoyaltyStatus";
        public const string BalanceBaseSumStKey = "#ALIAS#:BalanceBaseSumSt"; 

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
                    // Convert.ToInt64(null) gives 0, so a null group is looked up as id 0. An id
                    // not in FilialsBuffer falls back to the raw value, or to an empty string for
                    // null.
                    if (FilialsBuffer.ContainsKey(Convert.ToInt64(group)))
                    {
                        return FilialsBuffer[Convert.ToInt64(group)].Title;
                    }
                    return group?.ToString() ?? "";
                case ClientLegalStatusKey:
                    // The number is cast straight to the enum, so a value with no named member is
                    // still passed to ToBaseViewRepresentation.
                    return ((ClientLegalStatusTypes)Convert.ToInt64(group)).ToBaseViewRepresentation();
                case ClientLoyalityLevelKey:
                    return ((ClientLoyaltyStatusTypes)Convert.ToInt64(group)).ToBaseViewRepresentation();
                case ContractRequestManagerKey:
                case ContractCreateManagerKey:
                case ContractWriteManagerKey:
                case FirstPaymentManagerKey:
                case ContractKPIManagerKey:
                case ContractKPIManagerKey_2:
                case ContractKPIManagerKey_3:
                    // All seven manager keys share this path. The value is read as a user id and
                    // shown as the user's FIO, or as "userId = N" when GetUser returns null; a
                    // null group becomes id 0.
                    var userId = Convert.ToInt64(group);
                    var user = UserItemsFactory.Instance.GetUser(userId);
                    return user?.FIO ?? $"userId = {userId}";
                case DocumentPackKey:
                    // A missing pack value is shown as the unknown placeholder.
                    var pack = group == null ? null : DocumentsFactory.GetPackByAlias(group.ToString());
                    return pack?.Title ?? "неизвестно";
                default:
                    // Keys without a branch here use the base class mapping.
                    return base.MapGroupPresentation(key, group);
            }
        }

        public override Func<IBaseObject, IBaseObject> ToDtoExtractor
        {
            get
            {
                // Precondition: every object passed in must be a DogovorInfo, otherwise the cast
                // throws InvalidCastException.
                return (IBaseObject obj) => XLContractModuleHelper.ToModuleDto((DogovorInfo)obj);
            }
        }

        public override Dictionary<string, string> MapMetricFilterToModuleFilter
        {
            get
            {
                // A new dictionary is built on each read. Keys are the filter mnemonics and values
                // are module control names; ViewOnlyUserFilials maps to an empty name.
                return new Dictionary<string, string>
                {
                    { XLCurrentContractMetricFilter.ClientLegalStatusesMnemonic, "ddlClientLegalType" },
                    { XLCurrentContractMetricFilter.ClientLoyalityLevelsMnemonic, "ddlClientLoyaltyStatus" },
                    { XLCurrentContractMetricFilter.ContractOpenedDateBeginMnemonic, "dateOpenBegin" },
                    { XLCurrentContractMetricFilter.ContractOpenedDateEndMnemonic, "dateOpenEnd" },
                    { XLCurrentContractMetricFilter.FlagsMnemonic, "ddlFlags" },
                    { XLCurrentContractMetricFilter.ExcludedFlagsMnemonic, "ctrlExcludingFlags" },
                    { XLCurrentContractMetricFilter.IsOverdueBalanceMnemonic, "chbIsOverdueContracts" },
                    { XLCurrentContractMetricFilter.OverdueBalanceDaysMinMnemonic, "txtOverdueDaysFrom" },
                    { XLCurrentContractMetricFilter.OverdueBalanceDaysMaxMnemonic, "txtOverdueDaysTo" },
                    { XLCurrentContractMetricFilter.ViewOnlyUserFilialsMnemonic, "" }
                };
            }
        }

        #endregion Implementation of AbstractCoreModuleMetric

        #region Implementation of ModuleMetric

        /// <summary>
        /// Fixed id of this metric, different from the one the realisation metric uses.
        /// </summary>
        public override string Id { get; } = "94f65539-7efc-4ed6-a4bc-851e05e489b9";

        public override string PresentationName { get; } = "Текущие договоры";

        protected override string MetricSourceKey { get; } = "";

        public override string AppliableModuleId { get; } = "CurrentContractsModule";

        /// <summary>
        /// Set once per instance when the metric is constructed, by creating an
        /// XLContractItemsFactory.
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
                }
            };

        /// <summary>
        /// The same seven manager keys, with the same captions, appear in AppliableGroupings, and
        /// each has a branch in MapGroupPresentation.
        /// </summary>
        public override Dictionary<string, string> UserFilterFields { get; } = new Dictionary<string, string>
        {
            { ContractRequestManagerKey, "Заявку создал" },
            { ContractCreateManagerKey, "Договор создал" },
            { ContractWriteManagerKey, "Договор оформил" },
            { FirstPaymentManagerKey, "Первая оплата" },
            { ContractKPIManagerKey, "KPI-менеджер" },
            { ContractKPIManagerKey_2, "KPI-менеджер 2" },
            { ContractKPIManagerKey_3, "KPI-менеджер 3" }
        };

        /// <summary>
        /// Every key here has a matching branch in MapGroupPresentation, so group values are shown
        /// as names or titles rather than raw numbers.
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
            { DocumentPackKey, "Пакет документов" }
        };

        /// <summary>
        /// Empty here: this metric offers no date-time fields and no context filter rules.
        /// </summary>
        public override Dictionary<string, string> AppliableDateTimeMetricFields { get; } = new Dictionary<string, string>();

        public override Dictionary<Tuple<string, string>, Dictionary<string, string>> AppliableContextFilterMapRules { get; }
            = new Dictionary<Tuple<string, string>, Dictionary<string, string>>();

        #endregion Implementation of ModuleMetric

        #region Implementation of BaseCoreSimpleModuleMetric<XLCurrentContractMetricFilter>

        /// <summary>
        /// The same table number 16 that XLCurrentContractMetricFilter uses for its query.
        /// </summary>
        protected override long TableId { get; } = 16L;

        #endregion Implementation of BaseCoreSimpleModuleMetric<XLCurrentContractMetricFilter>
    }
}
