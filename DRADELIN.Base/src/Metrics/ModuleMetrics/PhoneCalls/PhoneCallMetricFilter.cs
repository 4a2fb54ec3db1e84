/*
 * Builds a phone call list filter for a metric from its saved settings. Each setting is read from
 * the shared common filter data by one of the mnemonic constants and deserialized from JSON. Three
 * of the lists are cut down to their first element. Filials from the call context take precedence
 * over the saved ones. The values are then handed positionally to
 * PhoneCallsItemsFactory.GetItemsFilter, and its result is returned as is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MangoCalls.Common;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Telephony;

namespace DRADELIN.Base.Metrics.ModuleMetrics.PhoneCalls
{
    public class PhoneCallMetricFilter : BaseMyTaskFilter
    {
        /// <summary>
        /// Keys under which the saved filter values sit in the common filter data.
        /// PhoneCallModuleMetric also uses them to map each one to a module control id.
        /// </summary>
        public const string FilialsMnemonic = "Filials";
        public const string ConnectionStatusesMnemonic = "ConnectionStatuses";
        public const string CallSubjectsMnemonic = "CallSubjects";
        public const string ClientLegalStatusesMnemonic = "ClientLegalStatuses";
        public const string ClientLoyalityLevelsMnemonic = "ClientLoyalityLevels";
        public const string MaxTalkDurationMnemonic = "MaxTalkDuration";
        public const string MinTalkDurationMnemonic = "MinTalkDuration";
        public const string ProcessingStatusMnemonic = "ProcessingStatus";
        public const string CallDirectionMnemonic = "CallDirection";
        
        public override MyTaskFilter CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            // With the ?. chain, every value below is null when the common data or its entry is
            // null, so a metric with no saved filter still yields a filter.
            var commonData = CommonFilterData;

            var filials = commonData?.GetOrDefault(FilialsMnemonic)?.Deserialize<List<long>>();
            var connectionStates = commonData?.GetOrDefault(ConnectionStatusesMnemonic)?.Deserialize<List<CallConnectionStatus>>();
            var callSubjects = commonData?.GetOrDefault(CallSubjectsMnemonic)?.Deserialize<List<string>>();
            var clientLegalStatuses = commonData?.GetOrDefault(ClientLegalStatusesMnemonic)?.Deserialize<List<ClientLegalStatusTypes?>>();
            var loyaltyLevels = commonData?.GetOrDefault(ClientLoyalityLevelsMnemonic)?.Deserialize<List<ClientLoyaltyStatusTypes?>>();
            // Min and max talk duration are nullable, so either bound can be absent on its own.
            var maxTalkDuration = commonData?.GetOrDefault(MaxTalkDurationMnemonic)?.Deserialize<TimeSpan?>();
            var minTalkDuration = commonData?.GetOrDefault(MinTalkDurationMnemonic)?.Deserialize<TimeSpan?>();
            var processingStates = commonData?.GetOrDefault(ProcessingStatusMnemonic)?.Deserialize<List<CallProcessingStatus>>();
            var callDirections = commonData?.GetOrDefault(CallDirectionMnemonic)?.Deserialize<List<CallDirections>>();

            var user = callSubjects;
            // Only the first chosen connection status is used. An empty or missing list gives
            // null. For example, [Connected, Failed] becomes Connected.
            var state = connectionStates != null && 0 < connectionStates.Count ? connectionStates.First() : (CallConnectionStatus?)null;
            var callSubject = processingStates != null && 0 < processingStates.Count ? processingStates.First() : (CallProcessingStatus?)null;
            var callDirection = callDirections != null && 0 < callDirections.Count ? callDirections.First() : (CallDirections?)null;
            
            
            if (contextData != null)
                if (contextData is Dictionary<string, string> context)
                {
                    // A filials list from the context dictionary replaces the saved one only when
                    // it deserializes to a non-null list. Otherwise the saved filials stay.
                    filials = context.GetOrDefault(FilialsContextMnemonic)?.Deserialize<List<long>>() ?? filials;
                }
        
            var factory = new PhoneCallsItemsFactory();
            // The argument order must match the factory signature exactly, because most slots are
            // positional nulls. The reduced single values, the duration bounds and the user filter
            // field go into their fixed positions.
            var itemsFilter = factory.GetItemsFilter(null, null, null, callDirection, null, user, null,
                filials, state, null, callSubject, false, true, minTalkDuration, maxTalkDuration, null, null,
                clientLegalStatuses, loyaltyLevels, userIdForFiltering, userFilterField, null, null, null);
            

            return itemsFilter;
        }

    }
}
