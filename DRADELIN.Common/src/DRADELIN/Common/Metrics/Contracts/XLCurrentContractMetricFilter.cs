/*
 * Turns the saved metric filter settings into a Query over contract records for the current
 * contracts module. CreateFilter reads each setting from CommonFilterData by its mnemonic key; a
 * missing key leaves that value null. It builds one query on 16, the same number
 * XPContractModuleMetric uses as TableId. That query gets the contract state condition, an
 * optional opening-date range and optional overdue limits. Finally it passes the user's filial and
 * company access plus the loyalty, legal status and flag lists to Dogovor.AddConditionsToQuery.
 * CreateFilter's own parameters are not read in its body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using RennoLio;
using OBBELOR.Libs;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using DRADELIN.Base.Users;
using static DRADELIN.Base.Utils.CommonTools;

namespace DRADELIN.Common.Metrics.Contracts
{
    /// <summary>
    /// метрика-фильтр текущих договоров (модуль - "CurrentContractsModule")
    /// </summary>
    public class XLCurrentContractMetricFilter : BaseCoreFilter
    {
        #region Mnemonic

        /// <summary>
        /// Keys under which the values sit in CommonFilterData. XPContractModuleMetric maps these
        /// same constants to module control names, so renaming one affects both sides.
        /// </summary>
        public const string FlagsMnemonic = "Flags";

        public const string ExcludedFlagsMnemonic = "ExcludedFlags";

        public const string ContractOpenedDateBeginMnemonic = "ContractOpenedDateBegin";

        public const string ContractOpenedDateEndMnemonic = "ContractOpenedDateEnd";

        public const string ClientLegalStatusesMnemonic = "ClientLegalStatuses";

        public const string ClientLoyalityLevelsMnemonic = "ClientLoyalityLevels";

        public const string IsOverdueBalanceMnemonic = "IsOverdueBalance";

        public const string ViewOnlyUserFilialsMnemonic = "ViewOnlyUserFilials";

        public const string OverdueBalanceDaysMinMnemonic = "OverdueBalanceDaysMin";

        public const string OverdueBalanceDaysMaxMnemonic = "OverdueBalanceDaysMax";

        #endregion Mnemonic

        public override Query CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, 
            object contextData, Dictionary<string, string> contextMapRules)
        {
            // CommonFilterData may be null. Every read below uses null-conditional access, so in
            // that case all settings end up null and both dates stay at MinSystemDate.
            var commonFilterData = CommonFilterData;

            // флаги
            List<string> flags = commonFilterData?.GetOrDefault(FlagsMnemonic)?.Deserialize<List<string>>();

            // исключенные флаги
            List<string> excludedFlags =
                commonFilterData?.GetOrDefault(ExcludedFlagsMnemonic)?.Deserialize<List<string>>();

            // юридический статус клиента
            List<ClientLegalStatusTypes?> clientLegalStatuses = 
                commonFilterData?.GetOrDefault(ClientLegalStatusesMnemonic)?.Deserialize<List<ClientLegalStatusTypes?>>();

            var loyalityLevels = 
                commonFilterData?.GetOrDefault(ClientLoyalityLevelsMnemonic)?.Deserialize<List<ClientLoyaltyStatusTypes?>>();

            // признак того что только просроченные
            bool? isOverdueBalance =
                commonFilterData?.GetOrDefault(IsOverdueBalanceMnemonic)?.Deserialize<bool>();

            bool? viewOnlyUserFilials =
                commonFilterData?.GetOrDefault(ViewOnlyUserFilialsMnemonic)?.Deserialize<bool>();

            // The two overdue limits are read only when isOverdueBalance is true, and a value of
            // zero or less adds no limit.
            int? overdueBalanceDaysFrom =
                commonFilterData?.GetOrDefault(OverdueBalanceDaysMinMnemonic)?.Deserialize<int>();

            int? overdueBalanceDaysTo =
                commonFilterData?.GetOrDefault(OverdueBalanceDaysMaxMnemonic)?.Deserialize<int>();

            // диапазон дат открытия договоров
            DateTime dateBegin = DateTime2.MinSystemDate;
            // A present begin date replaces the MinSystemDate default. A date still equal to
            // MinSystemDate is treated below as not set.
            if ((commonFilterData != null) && (commonFilterData.GetOrDefault(ContractOpenedDateBeginMnemonic) != null))
                dateBegin = DRADELIN.Base.Utils.CommonTools.GetDate(commonFilterData != null ? commonFilterData.GetOrDefault(ContractOpenedDateBeginMnemonic) : null);
            DateTime dateEnd = DateTime2.MinSystemDate;
            if ((commonFilterData != null) && (commonFilterData.GetOrDefault(ContractOpenedDateEndMnemonic) != null))
                dateEnd = DRADELIN.Base.Utils.CommonTools.GetDate(commonFilterData != null ? commonFilterData.GetOrDefault(ContractOpenedDateEndMnemonic) : null);

            // пишем запрос
            var query = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 16);

            // только рабочие договора
            query.And(new Query().Or()
                .Condition((long)WellKnownContractTableFields.DogovorType, (long)DogovorState.Opened)
                .Condition((long)WellKnownContractTableFields.DogovorType, (long)DogovorState.Extended)
                .Condition((long)WellKnownContractTableFields.DogovorType, (long)DogovorState.ExtendedOpened));

            // задан диапазон дат открытия договора
            if (dateBegin > DateTime2.MinSystemDate || dateEnd > DateTime2.MinSystemDate)
            {
                // A separate subquery, so that both date bounds are joined to the main query by
                // And as one group.
                var conditionDates = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 16);
                if (dateBegin > DateTime2.MinSystemDate)
                    conditionDates.Condition(DbItemField.CreationDate, SearchSign.GreaterOrEqual, dateBegin.Date);
                // The end bound is exclusive at the next midnight, so an end date of day D keeps
                // records created at any time on D. For example, D 23:59 passes and D+1 00:00 does
                // not.
                if(dateEnd > DateTime2.MinSystemDate)
                    conditionDates.Condition(DbItemField.CreationDate, SearchSign.Lower, dateEnd.Date.AddDays(1));
                query.And(conditionDates);
            }

            // только просроченные
            if (isOverdueBalance == true)
            {
                // A negative DaysToPaymentSt is the overdue condition, and the optional limits
                // below narrow that range.
                query.Condition("DaysToPaymentSt", SearchSign.Lower, 0);

                // минимальное кол-во дней просрочки
                long daysMin = overdueBalanceDaysFrom.HasValue ? overdueBalanceDaysFrom.Value : 0;
                // Worked example: from 5 and to 30 give DaysToPaymentSt < 0, <= -5 and >= -30,
                // which keeps values -30 through -5.
                if(daysMin > 0)
                    query.Condition("DaysToPaymentSt", SearchSign.LowerOrEqual, -1 * daysMin);

                // максимальное кол-во дней просрочки
                daysMin = overdueBalanceDaysTo.HasValue ? overdueBalanceDaysTo.Value : 0;
                if(daysMin > 0)
                    query.Condition("DaysToPaymentSt", SearchSign.GreaterOrEqual, -1 * daysMin);
            }
            
            // An empty list is passed unless the setting asks for the user's own filials only and
            // the user lacks Full access to all filials.
            List<long> filialIds = new List<long>();
            if (viewOnlyUserFilials == true && User.AllFilialsAccessLevel() < CommonPermitionLevels.Full)
                filialIds = User.GetAviableFilialsIds();

            // Company ids always come from the user's available companies, whatever the filter
            // settings say.
            List<long> companyIds =
                User.GetUserAviableCompanies().Select(x => x.ItemID).ToList();

            // Full permission, the empty strings, null and -1 are passed as fixed values. The
            // returned query replaces the local one.
            query = Dogovor.AddConditionsToQuery(query, CommonPermitionLevels.Full,
                filialIds, companyIds,
                "", "", null, -1, loyalityLevels, clientLegalStatuses, flags, excludedFlags);

            return query;
        }
    }
}
