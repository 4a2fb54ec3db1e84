/*
 * Describes the telephony module to the metrics framework. It declares the PhoneCall table, its
 * UTC creation-time source column, the allowed groupings, the user filter field and the column
 * scalars, and maps each filter mnemonic to a module control id. Three overrides plug in
 * module-specific SQL and text. The scalar and grouping overrides return CASE expressions for talk
 * duration and register a minimum-date parameter that those expressions reference. The
 * presentation override turns raw group values back into readable titles.
 */
using System;
using System.Collections.Generic;
using OBBELOR.Libs;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Contracts;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.Metrics.ModuleMetrics.PhoneCalls
{
    public class PhoneCallModuleMetric : MyTaskModuleMetric<PhoneCallMetricFilter>
    {

        /// <summary>
        /// Timestamps at or before this system minimum date count as "not set" in the SQL CASE
        /// expressions below.
        /// </summary>
        private static readonly DateTime ParameterMinimumTimeValue = DateTime2.MinSystemDate;
        
        private const string FilialKey = "FilialCode";
        private const string CallSubjectKey = "CallSubjectStr";
        public const string ClientLegalStatusKey = "ClientLegalStatusInt";
        public const string ClientLoyalityLevelKey = "ClientLoyaltyStatusInt";
        private const string UserKey = "UserCode";

        /// <summary>
        /// The grouping key and both scalar keys share the string "TalkDuration". The comparisons
        /// in the three overrides therefore all react to the same incoming key.
        /// </summary>
        public const string TalkDurationGroupingKey = "TalkDuration";
        
        private const string TalkDurationColumnScalarKey = "TalkDuration";
        private const string TalkDurationCustomScalarKey = "TalkDuration";

        /// <summary>
        /// The scalar and the grouping use separate parameter names. That lets both appear in one
        /// query without reusing a parameter name.
        /// </summary>
        private const string ParameterMinimumTimeMnemonic = "@parameterMinimumTime";
        private const string ParameterMinimumTimeScalarMnemonic = "@parameterMinimumTimeScalar";

        protected override string MapScalarKeyToColumn(string key, Dictionary<string, object> parameters)
        {
            if (key == TalkDurationColumnScalarKey)
            {
                // Dictionary.Add throws if the key is already present, so this parameter may be
                // added only once per parameters dictionary.
                parameters.Add(ParameterMinimumTimeScalarMnemonic, ParameterMinimumTimeValue);
                // Returns 0 seconds when either timestamp is unset. Otherwise it returns the
                // elapsed seconds. For example, connected 10:00:00 and disconnected 10:02:30 give
                // 150.
                return "CASE WHEN DisconnectedDateTimeDt <= @parameterMinimumTimeScalar THEN 0 WHEN ConnectedDateTimeDt <= @parameterMinimumTimeScalar THEN 0 " +
                       "ELSE DATEDIFF(SECOND, ConnectedDateTimeDt, DisconnectedDateTimeDt) END";
            }
            
            return base.MapScalarKeyToColumn(key, parameters);
        }

        protected override string MapGroupByKey(string key, Dictionary<string, object> parameters)
        {
            if (key == TalkDurationGroupingKey)
            {
                parameters.Add(ParameterMinimumTimeMnemonic, ParameterMinimumTimeValue);
                // Assigns each call a bucket code. '-1' means not disconnected, '0' means not
                // connected or zero length, and '-2' means a negative length. Up to 180 seconds
                // gives '1' and longer gives '2'. A 150-second call falls in '1', and a 200-second
                // call falls in '2'.
                return "CASE WHEN DisconnectedDateTimeDt <= @parameterMinimumTime THEN '-1' WHEN ConnectedDateTimeDt <= @parameterMinimumTime THEN '0' " +
                    "WHEN DATEDIFF(SECOND, ConnectedDateTimeDt, DisconnectedDateTimeDt) < 0 THEN '-2' WHEN DATEDIFF(SECOND, ConnectedDateTimeDt, DisconnectedDateTimeDt) = 0 THEN '0' " +
                    "WHEN DATEDIFF(SECOND, ConnectedDateTimeDt, DisconnectedDateTimeDt) <= 180 THEN '1' ELSE '2' END";
            }
            
            return base.MapGroupByKey(key, parameters);
        }
        
        /// <summary>
        /// Turns a raw grouping value into display text. Unknown keys fall through to the base
        /// implementation.
        /// </summary>
        protected override string MapGroupPresentation(string key, object group)
        {
            switch (key)
            {
                case FilialKey:
                {
                    var filialId = Convert.ToInt64(group);
                    // When the buffered title lookup gives null, text containing the raw id is
                    // shown instead.
                    return FilialsFactory.GetFilialTitleFromBuffer(filialId) ?? $"filialId = {filialId}";
                }
                case ClientLegalStatusKey:
                {
                    // The stored integer is cast back to its enum so the enum's view
                    // representation can be used.
                    var id = (ClientLegalStatusTypes)Convert.ToInt64(group);
                    return id.ToBaseViewRepresentation();
                }                
                case ClientLoyalityLevelKey:
                {
                    var id = (ClientLoyaltyStatusTypes)Convert.ToInt64(group);
                    return id.ToBaseViewRepresentation();
                }                
                case UserKey:
                {
                    var id = Convert.ToInt64(group);
                    var user = UserItemsFactory.Instance.GetUser(id);
                    // Falls back to text with the raw user id when the user or the user's FIO is
                    // null.
                    return user?.FIO ?? $"userId = {id}";
                }                
                case TalkDurationGroupingKey:
                {
                    // Matches the bucket codes produced by MapGroupByKey. '0' is Missed, '1' is
                    // Short and '2' is Long.
                    var id = group.ToString();
                    switch (id)
                    {
                        case "0":
                            return "Пропущенный";
                        case "1":
                            return "Короткий";
                        case "2":
                            return "Длинный";
                        // Codes '-1' and '-2', and any other value, are all shown as Erroneous.
                        default:
                            return "Ошибочный";
                    }
                }                
                default:
                    return base.MapGroupPresentation(key, group);
            }
        }

        /// <summary>
        /// A fixed identifier for this metric.
        /// </summary>
        public override string Id { get; } = "7A6440F2-3BCD-412C-BD7F-2E258E5EC62F";
        public override string PresentationName { get; } = "Телефония";
        public override string AppliableModuleId { get; } = "TelephonyModule";
        protected override string TableNameString { get; } = "PhoneCall";
        protected override string MetricSourceKey { get; } = "CreatedDateTimeDt";
        /// <summary>
        /// Marks CreatedDateTimeDt as stored in UTC.
        /// </summary>
        protected override bool IsMetricSourceUtc => true;
        public override string ModuleListId { get; } = "TelephonyModuleList";
        /// <summary>
        /// The keys must match the column names or the special keys handled in MapGroupByKey and
        /// MapGroupPresentation.
        /// </summary>
        public override Dictionary<string, string> AppliableGroupings { get; } = new Dictionary<string, string>
        {
            {FilialKey, "Филиал"},
            {CallSubjectKey, "Предмет разговора"},
            {ClientLegalStatusKey, "Юридический статус клиента"},
            {ClientLoyalityLevelKey, "Уровень лояльности"},
            {UserKey, "Сотрудник"},
            {TalkDurationGroupingKey, "Продолжительность разговора"},
        };
        public override Dictionary<string, string> UserFilterFields { get; } = new Dictionary<string, string>
        {
            {UserKey, "Сотрудник"},
        };
        /// <summary>
        /// An expression-bodied property, so a new dictionary is built on every access. The min and
        /// max talk duration entries map to an empty control id.
        /// </summary>
        public override Dictionary<string, string> MapMetricFilterToModuleFilter => new Dictionary<string, string>
        {
            {PhoneCallMetricFilter.FilialsMnemonic, "ddlFilial"},
            {PhoneCallMetricFilter.CallDirectionMnemonic, "ddlCallsDirection"},
            {PhoneCallMetricFilter.ConnectionStatusesMnemonic, "ddlConnectionStatus"},
            {PhoneCallMetricFilter.ProcessingStatusMnemonic, "dllProcessingStatus"},
            {PhoneCallMetricFilter.CallSubjectsMnemonic, "callSubjectCombo"},
            {PhoneCallMetricFilter.ClientLegalStatusesMnemonic, "ddlClientLegalType"},
            {PhoneCallMetricFilter.ClientLoyalityLevelsMnemonic, "ddlClientLoyaltyStatus"},
            {PhoneCallMetricFilter.MinTalkDurationMnemonic, ""},
            {PhoneCallMetricFilter.MaxTalkDurationMnemonic, ""},
        };
        
        /// <summary>
        /// Its key matches TalkDurationColumnScalarKey, so choosing this scalar leads to the CASE
        /// expression in MapScalarKeyToColumn. The values are presented as long seconds.
        /// </summary>
        public override Dictionary<string, Tuple<string, Type, IPresenter>> AppliableColumnScalars { get; } = new Dictionary<string, Tuple<string, Type, IPresenter>>
        {
            {TalkDurationCustomScalarKey, new Tuple<string, Type, IPresenter>("Продолжительность разговора(сек)(для теста)", typeof(long), DelegatePresentersFactory.CreatePresenter<long>())},
        };
        
        public override Dictionary<string, string> AppliableDateTimeMetricFields { get; } = new Dictionary<string, string>
        {
            {"CreatedDateTimeDt", "Время создания"},
        }; 
    }
}
