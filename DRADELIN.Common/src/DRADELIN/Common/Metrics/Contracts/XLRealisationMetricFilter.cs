/*
 * Builds the query that picks contracts whose type field equals the Realisation state, for use as
 * a metric filter. CreateFilter reads optional settings from CommonFilterData, each stored as
 * serialized text under one of the mnemonic keys below. It deserializes them and hands them, with
 * a filial list, to AddConditionsToQuery from the base class. When no filter data is set, every
 * setting comes out null and filialIds stays empty.
 */
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using DRADELIN.Base.Common.BaseObjects.Contracts;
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
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;
using Math = System.Math;

// ReSharper disable EmptyNamespace
// ReSharper disable CheckNamespace
namespace DRADELIN.Common.Metrics.Contracts
// ReSharper restore CheckNamespace
{
    public class XLRealisationMetricFilter : BaseCoreFilter
    {
        /// <summary>
        /// Keys under which CommonFilterData holds each setting; a missing key simply yields null
        /// for that setting.
        /// </summary>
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
            // The null-conditional chain makes this a nullable bool that is null when the data or
            // the key is absent; the check below treats null the same as false.
            var viewOnlyUserFilials = filterData?.GetOrDefault(ViewOnlyUserFilialsMnemonic, null)?.Deserialize<bool>(false);

            var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 16L);
            query.Condition((long)WellKnownContractTableFields.DogovorType, (long)DogovorState.Realisation);

            var filialIds = new List<long>();
            // Filials are narrowed only when the setting is on and the user lacks Full access to
            // all filials; otherwise an empty list is passed on.
            if (viewOnlyUserFilials == true && User.AllFilialsAccessLevel() < CommonPermitionLevels.Full)
                filialIds = User.GetAviableFilialsIds();

            var companyIds = User.GetUserAviableCompanies().Select(x => x.ItemID).ToList();

            // Arguments are positional: the Full level, the filial list, fixed blank and sentinel
            // values, then the four deserialized lists, any of which may be null.
            query = AddConditionsToQuery(query, CommonPermitionLevels.Full, filialIds, null, "", "", null, -1, clientLoyalityLevels, clientLegalStatuses, flags, excludedFlags);

            return query;
        }
    }
}
