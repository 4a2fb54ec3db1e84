/*
 * Builds the task filter for the profit metric from fewer shared selections than PaysMetricFilter.
 * Only filials, companies, client legal statuses and loyalty levels come from CommonFilterData,
 * and a filial list in the context dictionary replaces the shared one. Profit types are fixed to
 * Profit and Expense. Categories, directions, object types, sources and subcategories are always
 * left unset, so the direction is always Undefined and the object type always None. No extra SQL
 * condition is added.
 */
namespace DRADELIN.Base.Metrics.ModuleMetrics.Pays
{
    using OBBELOR.Libs;
    using OBBELOR.Libs.Services.Tasks;
    using Tortalor.Aquilon2.Core;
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

    public class ProfitMetricFilter : BaseTaskFilter
    {
        #region Константы
        public const string FilialsMnemonic = "Filials";

        public const string CompaniesMnemonic = "Companies";

        public const string CategoriesMnemonic = "Categories";

        public const string ObjectTypesMnemonic = "ObjectTypes";

        public const string ClientLegalStatusesMnemonic = "ClientLegalStatus";

        public const string ClientLoyalityLevelsMnemonic = "ClientLoyalityLevel";
        #endregion // Константы

        #region Переопределения
        /// <summary>
        /// specialKey and contextMapRules are not used; the two user arguments are forwarded to
        /// GetPaysFilter.
        /// </summary>
        public override TaskFilter CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            var filter = CommonFilterData;

            #region Извлечение из общих данных
            var FilialIds = filter?.GetOrDefault(FilialsMnemonic, null)?.Deserialize<List<long>>();
            var CompanyIds = filter?.GetOrDefault(CompaniesMnemonic, null)?.Deserialize<List<long>>();
            List<long> CategoryIds = null;
            #region Направленя
            List<MoneyDirection> Directions = null;
            #endregion // Направленя
            #region Тип дохода
            // Every profit filter is limited to these two profit types whatever the shared data
            // holds, and no mnemonic can change them.
            var ProfitTypes = new List<ProfitTypes?>()
            {
                DRADELIN.Base.Money.ProfitTypes.Profit,
                DRADELIN.Base.Money.ProfitTypes.Expense
            };
            #endregion // Тип дохода
            #region Тип объекта
            List<BaseObjectTypes> ObjectTypes = null;
            #endregion // Тип объекта
            var StatusLegalTypes = filter?.GetOrDefault(ClientLegalStatusesMnemonic, null)?.Deserialize<List<ClientLegalStatusTypes?>>();
            var ClientLoyalityLevels = filter?.GetOrDefault(ClientLoyalityLevelsMnemonic, null)?.Deserialize<List<ClientLoyaltyStatusTypes?>>();
            // Both lists above are null, so these always take the default branch and yield
            // Undefined and None.
            var direction = (Directions == null || 0 >= Directions.Count) ? MoneyDirection.Undefined : Directions.First();
            var pt = (ObjectTypes == null || 0 >= ObjectTypes.Count) ? BaseObjectTypes.None : ObjectTypes.First();
            // As in PaysMetricFilter, any non-null context filial list wins, even an empty one.
            if (contextData is Dictionary<string, string> cd)
            {
                var cdFilialIds = cd.GetOrDefault(FilialsContextMnemonic, null)?.Deserialize<List<long>>();
                if (cdFilialIds != null)
                {
                    FilialIds = cdFilialIds;
                }
            }
            #endregion // Извлечение из общих данных

            // Unlike PaysMetricFilter, source codes and subcategories are passed as null and
            // AdditionalFilter as an empty string.
            return new PaymentItemsFactory().GetPaysFilter(direction, DateTime2.MinSystemDate, DateTime2.MinSystemDate, TaskStates.Undefined,
                null, pt, -1, CategoryIds, null, FilialIds, CompanyIds, null, null, null, null, -1, -1, null, StatusLegalTypes, ClientLoyalityLevels, ProfitTypes, "", userIdForFiltering, userFilterField);
        }

        #endregion // Переопределения
    }
} 
