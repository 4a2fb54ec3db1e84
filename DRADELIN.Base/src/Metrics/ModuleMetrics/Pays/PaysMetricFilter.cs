/*
 * Turns the shared filter data of the pays metric into a task filter for payments. CreateFilter
 * reads each selection from CommonFilterData as JSON under the mnemonic constants. A filial list
 * in the context dictionary replaces the shared one. Directions, object types and subcategories
 * are cut down to their first entry, and everything goes to PaymentItemsFactory.GetPaysFilter. A
 * chosen contract document type is then appended to the result's AdditionalFilter as an SQL
 * condition. PaysModuleMetric reuses these mnemonics to map metric filter keys onto module
 * controls.
 */
namespace DRADELIN.Base.Metrics.ModuleMetrics.Pays
{
    using OBBELOR.Libs;
    using OBBELOR.Libs.Services.Tasks;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DRADELIN.Base.Common.BaseObjects;
    using DRADELIN.Base.Common.Utils.Enumerable;
    using DRADELIN.Base.Common.Utils.Json;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Metrics.Common;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Payments;

    public class PaysMetricFilter : BaseTaskFilter
    {
        #region Константы
        public const string ProfitSpecialKey = "ProfitSpecialKey";

        /// <summary>
        /// Each mnemonic is a key in CommonFilterData whose value is a JSON string; the same keys
        /// are mapped to controls in PaysModuleMetric.MapMetricFilterToModuleFilter.
        /// </summary>
        public const string FilialsMnemonic = "Filials";

        public const string CompaniesMnemonic = "Companies";

        public const string CategoriesMnemonic = "Categories";

        public const string SubCategoriesMnemonic = "SubCategories";

        public const string AdditionalFilterMnemonic = "AdditionalFilter";

        public const string SourcesMnemonic = "SourceCodes";

        public const string DirectionsMnemonic = "Directions";

        public const string ProfitTypesMnemonic = "ProfitTypes";

        public const string ObjectTypesMnemonic = "ObjectTypes";

        public const string ClientLegalStatusesMnemonic = "ClientLegalStatus";

        public const string ClientLoyalityLevelsMnemonic = "ClientLoyalityLevel";

        public const string ContractDocumentTypeMnemonic = "ContractDocumentType";
        #endregion // Константы

        #region Переопределения
        /// <summary>
        /// userIdForFiltering and userFilterField are passed straight to GetPaysFilter; specialKey
        /// and contextMapRules are not read here.
        /// </summary>
        public override TaskFilter CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            // Every read below uses ?. on this value, so a null CommonFilterData or a missing key
            // leaves that selection null instead of throwing.
            var filter = CommonFilterData;

            #region Извлечение из общих данных
            var FilialIds = filter?.GetOrDefault(FilialsMnemonic, null)?.Deserialize<List<long>>();
            var CompanyIds = filter?.GetOrDefault(CompaniesMnemonic, null)?.Deserialize<List<long>>();
            var CategoryIds = filter?.GetOrDefault(CategoriesMnemonic, null)?.Deserialize<List<long>>();
            var SubCategoryTitles = filter?.GetOrDefault(SubCategoriesMnemonic, null)?.Deserialize<List<string>>();
            var Directions = filter?.GetOrDefault(DirectionsMnemonic, null)?.Deserialize<List<MoneyDirection>>();
            var ProfitTypes = filter?.GetOrDefault(ProfitTypesMnemonic, null)?.Deserialize<List<ProfitTypes?>>();
            var ObjectTypes = filter?.GetOrDefault(ObjectTypesMnemonic, null)?.Deserialize<List<BaseObjectTypes>>();
            var StatusLegalTypes = filter?.GetOrDefault(ClientLegalStatusesMnemonic, null)?.Deserialize<List<ClientLegalStatusTypes?>>();
            var ClientLoyalityLevels = filter?.GetOrDefault(ClientLoyalityLevelsMnemonic, null)?.Deserialize<List<ClientLoyaltyStatusTypes?>>();
            var SourceCodes = filter?.GetOrDefault(SourcesMnemonic, null)?.Deserialize<List<long>>();
            // AdditionalFilter and the contract document type are stored as JSON strings, so they
            // are deserialized to string rather than used raw.
            var AdditionalFilter = filter?.GetOrDefault(AdditionalFilterMnemonic, null)?.Deserialize<string>();
            var ContractDocumentType = filter?.GetOrDefault(ContractDocumentTypeMnemonic, null)?.Deserialize<string>();
            // Only one direction reaches the filter: a missing or empty list gives
            // MoneyDirection.Undefined, and a list of two directions filters by the first one
            // only.
            var direction = (Directions == null || 0 >= Directions.Count) ? MoneyDirection.Undefined : Directions.First();
            // Object types follow the same rule: nothing selected gives BaseObjectTypes.None,
            // otherwise only the first entry is used.
            var pt = (ObjectTypes == null || 0 >= ObjectTypes.Count) ? BaseObjectTypes.None : ObjectTypes.First();
            // A context filial list replaces the shared-data list outright, even when it is empty;
            // only a missing or null entry keeps the shared value.
            if( contextData is Dictionary<string, string> cd)
            {
                var cdFilialIds = cd.GetOrDefault(FilialsContextMnemonic, null)?.Deserialize<List<long>>();
                if(cdFilialIds != null)
                {
                    FilialIds = cdFilialIds;
                }
            }
            // Only the first subcategory title is used, and an empty string stands in when none is
            // selected.
            var subCategory = SubCategoryTitles != null && 0 < SubCategoryTitles.Count ? SubCategoryTitles[0] : "";
            #endregion // Извлечение из общих данных

            // Both dates are MinSystemDate and the state is Undefined, with -1 and null filling
            // the other positional arguments. The subcategory always arrives as a one-element
            // list, holding "" when nothing was chosen.
            var result = new PaymentItemsFactory().GetPaysFilter(direction, DateTime2.MinSystemDate, DateTime2.MinSystemDate, TaskStates.Undefined, SourceCodes,
                pt, -1, CategoryIds, new List<string>() { subCategory }, FilialIds, CompanyIds, null, null, null, null, -1, -1, null, StatusLegalTypes, ClientLoyalityLevels, ProfitTypes, AdditionalFilter,
                userIdForFiltering, userFilterField);

            // For document type X with N the integer of BaseObjectTypes.Contract, the appended
            // text is " and ((docPackTypeCode = 'X' and baseObjectType = N) or
            // (SecondaryObjectDescriptor2 = 'X' and SecondaryObjectType = N)) ". The leading "and"
            // joins it to whatever GetPaysFilter already put in AdditionalFilter.
            if (!string.IsNullOrEmpty(ContractDocumentType))
            {
                // Single quotes are doubled so the value stays inside the quoted SQL literal,
                // turning ab'c into ab''c.
                var safeContractDocumentType = ContractDocumentType.Replace("'", "''");
                result.AdditionalFilter +=
                    " and ("
                        + String.Format("(docPackTypeCode = '{0}' and baseObjectType = {1}) or ", safeContractDocumentType, (int)BaseObjectTypes.Contract)
                        + String.Format("(SecondaryObjectDescriptor2 = '{0}' and SecondaryObjectType = {1})", safeContractDocumentType, (int)BaseObjectTypes.Contract)
                    + ") ";
            }

            return result;
        }
        #endregion // Переопределения
    }
}
