/*
 * Defines a metric over request records: it lists the grouping keys and scalar columns a user may
 * pick, turns raw grouping values into display text, and builds an SQL expression for processing
 * time. MapScalarKeyToColumn writes named parameters into the caller's dictionary and returns SQL
 * that refers to them by name, so the names must match. Keys it does not handle go to the base
 * class. MapGroupPresentation converts each group value to long before looking it up, and falls
 * back to "name = id" text or an empty string when no title is found.
 */
using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using OBBELOR.Libs;
using SystemDataLink = System.Data;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Contracts;
using DRADELIN.Base.Requests;

namespace DRADELIN.Base.Metrics.ModuleMetrics.Requests
{
    /// <summary>
    /// Метрика "Заявки"
    /// </summary>
    public abstract class RequestModuleMetric<TFilter> : CoreModuleMetric<TFilter> where TFilter: RequestsMetricFilter, new ()
    {
        /// <summary>
        /// Grouping keys must match both the AppliableGroupings entries and the switch cases in
        /// MapGroupPresentation; SecurityStateKey has no case there, so the base class presents it.
        /// </summary>
        private const string FilialKey = "#NUMBER#:12";
        private const string StatusKey = "#NUMBER#:34";
        private const string DealTypeKey = "#ALIAS#:dealTypeId";
        private const string SourceKey = "#NUMBER#:15";
        private const string SecurityStateKey = "#ALIAS#:AggregatedSecurityStatusString";
        /// <summary>
        /// Группировка по юр. статусу клиента
        /// </summary>
        public const string ClientLegalStatusKey = "#ALIAS#:ClientLegalStatus";
        /// <summary>
        /// Группировка по уровню лояльности клиента
        /// </summary>
        public const string ClientLoyalityLevelKey = "#ALIAS#:ClientLoyaltyStatus";
        private const string UserKey = "#NUMBER#:10";

        /// <summary>
        /// Only WorkingTime is built here; DealSum falls through to the base mapping.
        /// </summary>
        private const string DealSumColumnScalarKey = "#ALIAS#:DealSum";
        private const string WorkingTimeColumnScalarKey = "WorkingTime";

        private const string ParameterNowMnemonic = "@parameterNow";
        private static DateTime ParameterNowValue => DateTime.Now;
        private static readonly DateTime ParameterMinDateValue = DateTime2.MinSystemDate;
        private const string ParameterMinDateMnemonic = "@parameterMinDate";
        private const string ParameterStateProcessMnemonic = "@parameterStateProcess";
        private const long ParameterStateProcessValue = 1;
        private const string ParameterStateClosedMnemonic = "@parameterStateClosed";
        private const long ParameterStateClosedValue = 2;

        /// <inheritdoc />
        public override string AppliableModuleId { get; } = "RequestsModule";

        /// <inheritdoc />
        protected override string TableNameString { get; } = new RequestItemsFactory().TableName;

        /// <inheritdoc />
        public override string ModuleListId { get; } = "RequestsModuleList";

        /// <inheritdoc />
        public override Dictionary<string, string> AppliableGroupings { get; } = new Dictionary<string, string>
        {
            { FilialKey, "Филиал" },
            { StatusKey, "Статус заявки" },
            { DealTypeKey, "Услуга" },
            { SourceKey, "Источник" },
            { SecurityStateKey, "Статус одобрения" },
            { ClientLegalStatusKey, "Юридический статус клиента" },
            { ClientLoyalityLevelKey, "Уровень лояльности" },
            { UserKey, "Сотрудник" }
        };

        /// <inheritdoc />
        public override Dictionary<string, Tuple<string, Type, IPresenter>> AppliableColumnScalars { get; } = new Dictionary<string, Tuple<string, Type, IPresenter>>
        {
            { DealSumColumnScalarKey, new Tuple<string, Type, IPresenter>("Сумма сделки", typeof( decimal ), DelegatePresentersFactory.CreatePresenter<decimal>()) },
            { WorkingTimeColumnScalarKey, new Tuple<string, Type, IPresenter>("Время обработки (сек)", typeof(long), DelegatePresentersFactory.CreatePresenter<long>()) }
        };

        /// <inheritdoc />
        protected override string MapScalarKeyToColumn(string key, Dictionary<string, object> parameters)
        {
            if (key == WorkingTimeColumnScalarKey)
            {
                // Dictionary.Add throws if a name is already present, so the dictionary passed in
                // must not hold these four mnemonics yet.
                parameters.Add(ParameterNowMnemonic, ParameterNowValue);
                parameters.Add(ParameterMinDateMnemonic, ParameterMinDateValue);
                parameters.Add(ParameterStateProcessMnemonic, ParameterStateProcessValue);
                parameters.Add(ParameterStateClosedMnemonic, ParameterStateClosedValue);

                // Example: in state 1, with first activity at 10:00:00 and now at 10:05:00, the
                // result is 300. In state 2, with close time 10:02:00, it is 120. A close time not
                // after the minimum date or not after first activity gives 0, and so does any
                // other state.
                return $"CASE {StateColumnName} WHEN @parameterStateProcess THEN DATEDIFF(SECOND, {FirstManagerActivityTimeColumnName}, @parameterNow) WHEN @parameterStateClosed THEN CASE WHEN {CloseRequestTimeColumnName} > @parameterMinDate AND {CloseRequestTimeColumnName} > {FirstManagerActivityTimeColumnName} THEN DATEDIFF(SECOND, {FirstManagerActivityTimeColumnName}, {CloseRequestTimeColumnName}) ELSE 0 END ELSE 0 END";
            }
            // Every other key, including DealSum, is resolved by the base class.
            return base.MapScalarKeyToColumn(key, parameters);
        }

        /// <inheritdoc />
        protected override string MapGroupPresentation(string key, object group)
        {
            // The group value arrives untyped from the query. Convert.ToInt64 turns null into 0
            // and throws on values it cannot convert.
            switch (key)
            {
                case FilialKey:
                    {
                        var filialId = Convert.ToInt64(group);
                        // An unknown filial shows as "filialId = 7" instead of failing.
                        return FilialsFactory.GetFilialTitleFromBuffer(filialId) ?? $"{nameof(filialId)} = {filialId}";
                    }
                // The stored number is cast to RequestState, and a missing representation becomes
                // an empty string.
                case StatusKey: return RequestUtils.ToBaseViewRepresentation((RequestState)Convert.ToInt64(group)) ?? "";
                case DealTypeKey:
                    {
                        var dealTypeId = Convert.ToInt64(group);
                        var dealType = Base.Requests.Config.DealTypesBuffer?.GetOrDefault( dealTypeId );
                        string dealRepresentation = dealType != null ? dealType.Title : "неизвестно";

                        return dealRepresentation ?? "";
                    }
                // Enum casts have no fallback text, so an undefined value depends on
                // ToBaseViewRepresentation.
                case ClientLegalStatusKey: return ((Contacts.ClientLegalStatusTypes) Convert.ToInt64(group)).ToBaseViewRepresentation();
                case ClientLoyalityLevelKey: return ((Contacts.ClientLoyaltyStatusTypes) Convert.ToInt64(group)).ToBaseViewRepresentation();
                case UserKey:
                    {
                        var userId = Convert.ToInt64(group);
                        // An unknown user shows as "userId = 42".
                        return Users.UserItemsFactory.Instance.GetUser(userId)?.FIO ?? $"{nameof(userId)} = {userId}";
                    }
                default: return base.MapGroupPresentation(key, group);
            }
        }

        /// <inheritdoc />
        protected override long TableId { get; } = 14L;

        /// <inheritdoc />
        public override Func<IBaseObject, IBaseObject> ToDtoExtractor =>
            obj => WebHelpers.IntegrationApi.JsonRpc.V100.Requests.RequestModuleHelper.ToModuleDto((Request) obj);

        /// <summary>
        /// The state column is looked up by property number 34 alone, the same number as in
        /// StatusKey. The other two columns use TableId plus a property name. All three are
        /// recomputed on each access.
        /// </summary>
        private string StateColumnName => CoreValues.GetPropertyColumnName(34L);
        private string FirstManagerActivityTimeColumnName => CoreValues.GetPropertyColumnName(TableId, "FirstManagerActivityTime");
        private string CloseRequestTimeColumnName => CoreValues.GetPropertyColumnName(TableId, "closeRequestTime");
    }
}
