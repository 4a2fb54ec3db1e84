/*
 * Builds a request query for a metric from its saved settings. Each value is deserialized from
 * JSON in the common filter data, found by its mnemonic key. The security state choice is turned
 * into either an include list or an exclude list. Filials from the call context override the saved
 * ones. Everything is then passed positionally to RequestItemsFactory.GetRequestFilter.
 */
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Requests;

namespace DRADELIN.Base.Metrics.ModuleMetrics.Requests
{
    public class RequestsMetricFilter: BaseCoreFilter
    {
        /// <summary>
        /// Keys of the saved filter values in the common filter data.
        /// </summary>
        public const string FilialsMnemonic = "Filials";
        public const string StatesMnemonic = "States";
        public const string DealTypeIdsMnemonic = "DealTypeIds";
        public const string SourcesMnemonic = "Sources";
        public const string SecurityStateStringMnemonic = "SecurityStateString";
        public const string ClientLegalStatusesMnemonic = "ClientLegalStatuses";
        public const string ClientLoyalityLevelsMnemonic = "ClientLoyalityLevels";
        
        
        public override Tortalor.Aquilon2.Core.Query CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            var commonData = CommonFilterData;

            var filials = commonData?.GetOrDefault(FilialsMnemonic)?.Deserialize<List<long>>();
            var requestStates = commonData?.GetOrDefault(StatesMnemonic)?.Deserialize<List<RequestState>>();
            var dealTypeIds = commonData?.GetOrDefault(DealTypeIdsMnemonic)?.Deserialize<List<long>>();
            var sources = commonData?.GetOrDefault(SourcesMnemonic)?.Deserialize<List<string>>();

            // The security state is stored as one string, not a list. It selects a branch in the
            // switch below.
            var securityString = commonData?.GetOrDefault(SecurityStateStringMnemonic)?.Deserialize<string>();
            var legalStatuses = commonData?.GetOrDefault(ClientLegalStatusesMnemonic)?.Deserialize<List<ClientLegalStatusTypes?>>();
            var loyalityLevels = commonData?.GetOrDefault(ClientLoyalityLevelsMnemonic)?.Deserialize<List<ClientLoyaltyStatusTypes?>>();
            
            // Only the first deal type id is used. A missing or empty list gives null.
            long? dealTypeId = dealTypeIds != null && 0 < dealTypeIds.Count ? dealTypeIds.First() : (long?)null;


            // At most one of these two lists gets set, depending on the security choice. When the
            // choice is null or "Doesn't matter", both stay null.
            List<string> securityStates = null;
            List<string> allStatesExceptRequested = null;

            var factory = new RequestItemsFactory();
            switch (securityString)
            {
                case null:
                case "Неважно":
                    break;
                case "Одобрено":
                    // "Approved" becomes a list of every other non-empty available state plus the
                    // empty string. For example, states {"", Approved, Rejected} give [Rejected,
                    // ""].
                    allStatesExceptRequested =
                        new List<string>(factory.AvaliableSecurityStates.Where((s) => !string.IsNullOrEmpty(s) && s != "Одобрено").Concat(new[] { string.Empty }));
                    break;
                case "Неизвестно":
                    // "Unknown" also matches requests whose security state is empty.
                    securityStates = new List<string> { securityString, string.Empty };
                    break;
                default:
                    // Any other value is used as the only state to include.
                    securityStates = new List<string> {securityString};
                    break;
            }

            if (contextData != null)
                if (contextData is Dictionary<string, string> context)
                {
                    // The context filials win only when they deserialize to a non-null list.
                    filials = context.GetOrDefault(FilialsContextMnemonic)?.Deserialize<List<long>>() ?? filials;
                }
                

            // Positional call. The argument order must match the GetRequestFilter signature, with
            // the two security lists in adjacent slots.
            return factory.GetRequestFilter(dealTypeId, sources, null, null, requestStates, securityStates, allStatesExceptRequested,
                false, null, null, null, null, filials,
                null, null, null, legalStatuses, loyalityLevels, null, null, null, null,
                userIdForFiltering, userFilterField);
        }
    }
}
