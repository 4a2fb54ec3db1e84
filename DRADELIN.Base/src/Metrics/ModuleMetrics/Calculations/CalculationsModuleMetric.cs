/*
 * Defines a metric over the a2_tasks table together with its filter. CalculationsMetricFilter
 * reads the saved common filter data and an optional filial context, then builds a TaskFilter
 * through CalculationItemsFactory. CalculationsModuleMetric supplies the SQL for its two sum
 * scalars, the display text for each grouping key, and the mapping of filter entries to module
 * filter names. It also lists the groupings, scalars and date fields the metric offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils.Data;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Contracts;
using DRADELIN.Base.Money;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Metrics.ModuleMetrics.Calculations
{

    /// <summary>
    /// Its conditions come only from the saved common filter data and the context; the specialKey
    /// and contextMapRules arguments are not used.
    /// </summary>
    public class CalculationsMetricFilter : BaseTaskFilter
    {
        /// <summary>
        /// Keys into the saved common filter data; each value is itself a serialized list.
        /// </summary>
        public const string FilialsMnemonic = "Filials";
        public const string CompaniesMnemonic = "Companies";
        public const string CategoriesMnemonic = "Categories";
        public const string DirectionsMnemonic = "Directions";
        public const string PaymentTypesMnemonic = "PaymentTypes";
        public const string ObjectTypesMnemonic = "ObjectTypes";
        public const string ClientLegalStatusesMnemonic = "ClientLegalStatus";
        public const string ClientLoyalityLevelsMnemonic = "ClientLoyalityLevel";

        public override TaskFilter CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            // When CommonFilterData is null the whole chain yields null, so that list stays null.
            var filialIds = CommonFilterData?.GetOrDefault(FilialsMnemonic)?.Deserialize<List<long>>();
            var companyIds = CommonFilterData?.GetOrDefault(CompaniesMnemonic)?.Deserialize<List<long>>();
            var categoryIds = CommonFilterData?.GetOrDefault(CategoriesMnemonic)?.Deserialize<List<long>>();
            var directions = CommonFilterData?.GetOrDefault(DirectionsMnemonic)?.Deserialize<List<MoneyDirection>>();
            var paymentTypes = CommonFilterData?.GetOrDefault(PaymentTypesMnemonic)?.Deserialize<List<PaymentResultStates>>();
            var objectTypes = CommonFilterData?.GetOrDefault(ObjectTypesMnemonic)?.Deserialize<List<BaseObjectTypes>>();
            var clientStatuses = CommonFilterData?.GetOrDefault(ClientLegalStatusesMnemonic)?.Deserialize<List<ClientLegalStatusTypes?>>();
            var clientLevels = CommonFilterData?.GetOrDefault(ClientLoyalityLevelsMnemonic)?.Deserialize<List<ClientLoyaltyStatusTypes?>>();

            // Only the first saved direction and object type are used. A missing or empty list
            // falls back to Undefined and None.
            var direction = directions == null || 0 >= directions.Count ? MoneyDirection.Undefined : directions.First();
            var objectType = objectTypes == null || 0 >= objectTypes.Count ? BaseObjectTypes.None : objectTypes.First();
            // Filial IDs from the context replace the saved filial list rather than narrowing it.
            // This happens only when the key is present and deserializes to a non-null list.
            if (contextData is Dictionary<string, string> contexts)
            {
                List<long> filials;
                if ((filials = contexts.GetOrDefault(FilialsContextMnemonic)?.Deserialize<List<long>>()) != null) filialIds = filials;
            }

            // The arguments are positional, so adding or moving one shifts every later value. The
            // user filter id and field are passed last.
            return (new CalculationItemsFactory()).GetCalculationsFilter(
                direction,
                null,
                DateTime2.MinSystemDate,
                DateTime2.MinSystemDate,
                DateTime2.MinSystemDate,
                DateTime2.MinSystemDate,
                objectType,
                -1,
                categoryIds,
                null,
                filialIds,
                companyIds,
                null,
                null,
                null,
                null,
                paymentTypes,
                clientStatuses,
                clientLevels,
                null,
                userIdForFiltering,
                userFilterField
            );
        }
    }

    public class CalculationsModuleMetric : TaskModuleMetric<CalculationsMetricFilter>
    {
        // Имена ключей.
        private const string FilialKey = "filialId";
        private const string CategoryKey = "objectid_1";
        private const string DirectionKey = "payDirection";
        private const string PaymentStatusKey = "calculationState";
        public const string ClientLegalStatusKey = "ClientLegalStatus";
        public const string ClientLoyalityLevelKey = "ClientLoyaltyStatus";
        private const string UserKey = "ownerid";
        private const string AccountingDateKey = "factCreationDate";

        /// <summary>
        /// Keys of the two column scalars; MapScalarKeyToColumn turns each one into a SQL
        /// expression.
        /// </summary>
        private const string FloatSumColumnScalarKey = "floatSumm";
        private const string ToPaymentSumColumnScalarKey = "toPaymentSumm";

        /// <summary>
        /// Parameter names and values for direction codes 1 and 2, used by the floatSumm
        /// expression.
        /// </summary>
        private const string ParameterInDirectionMnemonic = "@parameterInDirection";
        private const int ParameterInDirectionValue = 1;

        private const string ParameterOutDirectionMnemonic = "@parameterOutDirection";
        private const int ParameterOutDirectionValue = 2;

        /// <summary>
        /// It has no initializer or setter, so it always reads false.
        /// </summary>
        protected override bool IsMetricSourceUtc { get; }

        /// <summary>
        /// Returns a SQL expression for a scalar key; any other key goes to the base mapping.
        /// </summary>
        protected override string MapScalarKeyToColumn(string key, Dictionary<string, object> parameters)
        {
            switch (key)
            {
                case FloatSumColumnScalarKey:
                    // Add throws if either name is already present, so this case expects a
                    // parameters dictionary that holds neither direction name.
                    parameters.Add(ParameterInDirectionMnemonic, ParameterInDirectionValue);
                    parameters.Add(ParameterOutDirectionMnemonic, ParameterOutDirectionValue);
                    // Signs the sum by direction: payDirection 1 keeps floatSumm, 2 negates it,
                    // and any other value gives 0. For example, direction 2 with floatSumm 100
                    // yields -100.
                    return "CASE payDirection WHEN @parameterInDirection THEN floatSumm WHEN @parameterOutDirection THEN (-1)*floatSumm ELSE 0 END";

                case ToPaymentSumColumnScalarKey:
                    // The direction codes are written inline, so this case adds no parameters.
                    // Rows with notNeedPay = 1 give 0; other rows give the signed sum minus
                    // paydSum. For example, direction 1, floatSumm 500 and paydSum 200 give 300.
                    return "case notNeedPay when 1 then 0 else ((CASE payDirection WHEN 1 THEN floatSumm WHEN 2 THEN (-1)*floatSumm ELSE 0 END) - paydSum) end";

                default:
                    return base.MapScalarKeyToColumn(key, parameters);
            }
        }

        /// <summary>
        /// Turns a grouping value into display text. The group value is read as a number through
        /// Convert.ToInt64, which accepts any boxed numeric type.
        /// </summary>
        protected override string MapGroupPresentation(string key, object group)
        {
            switch (key)
            {
                case FilialKey:
                    long filialId = Convert.ToInt64(group);
                    // Falls back to the raw ID text, such as "filialId = 7", when the buffered
                    // lookup gives no title.
                    return FilialsFactory.GetFilialTitleFromBuffer(filialId) ?? $"filialId = {filialId}";

                case CategoryKey:
                    // A category that is not found shows as an empty string rather than as its ID.
                    return CategoriesFactory.GetCategoryByIdFromBuffer(Convert.ToInt64(group))?.Title ?? "";

                case DirectionKey:
                    // The value goes through long and then int before the enum cast.
                    return ((MoneyDirection) (int) Convert.ToInt64(group)).ToBaseViewRepresentation();

                case PaymentStatusKey:
                    return ((PaymentResultStates) (int) Convert.ToInt64(group)).PaymentResultToBaseViewRepresentation(false);

                case ClientLegalStatusKey:
                    return ((ClientLegalStatusTypes)(int)Convert.ToInt64(group)).ToBaseViewRepresentation();

                case ClientLoyalityLevelKey:
                    return ((ClientLoyaltyStatusTypes)(int)Convert.ToInt64(group)).ToBaseViewRepresentation();

                case UserKey:
                    long userId = Convert.ToInt64(group);
                    var user = UserItemsFactory.Instance.GetUser(userId);
                    // A user who is not found shows as "userId = N".
                    return user?.FIO ?? $"userId = {userId}";

                default:
                    return base.MapGroupPresentation(key, group);
            }
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new dictionary mapping filter data keys to the
        /// module's filter names.
        /// </summary>
        public override Dictionary<string, string> MapMetricFilterToModuleFilter => new Dictionary<string, string>
        {
            { CalculationsMetricFilter.FilialsMnemonic, "ddlMoneyMoveFilials" },
            { CalculationsMetricFilter.CompaniesMnemonic, "ddlMoneyMoveCompany" },
            { CalculationsMetricFilter.CategoriesMnemonic, "ddlCategories" },
            { CalculationsMetricFilter.DirectionsMnemonic, "ddlPayDirection" },
            { CalculationsMetricFilter.ObjectTypesMnemonic, "ddlObjectType" },
            { CalculationsMetricFilter.PaymentTypesMnemonic, "ddlPaymentResultStates" },
            { CalculationsMetricFilter.ClientLegalStatusesMnemonic, "ddlClientLegalType" },
            { CalculationsMetricFilter.ClientLoyalityLevelsMnemonic, "ddlContractsCountType" },
        };

        public override string Id { get; } = "A279901F-14BA-4740-B9E4-8D5EBD642E0F";
        public override string PresentationName { get; } = "Начисления";
        public override string AppliableModuleId { get; } = "AccruedPaysModule";
        protected override string TableNameString { get; } = "a2_tasks";
        /// <summary>
        /// Uses the factCreationDate key, which is also listed in AppliableDateTimeMetricFields.
        /// </summary>
        protected override string MetricSourceKey { get; } = AccountingDateKey;
        public override string ModuleListId { get; } = "AccruedPaysModuleList";

        public override Dictionary<string, string> AppliableGroupings { get; } = new Dictionary<string, string>
            {
                { FilialKey, "Филиал" },
                { CategoryKey, "Категория оплаты" },
                { DirectionKey, "Направление" },
                { PaymentStatusKey, "Статус оплаты" },
                { ClientLegalStatusKey, "Юридический статус клиента" },
                { ClientLoyalityLevelKey, "Уровень лояльности" },
                { UserKey, "Сотрудник" },
            }; 
        /// <summary>
        /// The only user filter field is the ownerid key, the same key used for the employee
        /// grouping.
        /// </summary>
        public override Dictionary<string, string> UserFilterFields { get; } = new Dictionary<string, string>
        {
            { UserKey, "Сотрудник" },
        };

        /// <summary>
        /// Each tuple holds a display name, a value type and a presenter. Both scalars are double
        /// with the currency presenter, and CreatePresenter&lt;double&gt; succeeds because double
        /// is a supported type.
        /// </summary>
        public override Dictionary<string, Tuple<string, Type, IPresenter>> AppliableColumnScalars { get; } =
            new Dictionary<string, Tuple<string, Type, IPresenter>>
            {
                { FloatSumColumnScalarKey, new Tuple<string, Type, IPresenter>("Сумма", typeof(double), DelegatePresentersFactory.CreatePresenter<double>()) },
                { ToPaymentSumColumnScalarKey, new Tuple<string, Type, IPresenter>("Осталось оплатить", typeof(double), DelegatePresentersFactory.CreatePresenter<double>()) },
            };

        /// <summary>
        /// Offers the factCreationDate key and a NOW_DATE_KEY entry as the selectable date fields.
        /// </summary>
        public override Dictionary<string, string> AppliableDateTimeMetricFields { get; } = new Dictionary<string, string>
        {
            { AccountingDateKey, "Учетная дата" },
            { "NOW_DATE_KEY", "Текущий момент" },
        };
    }
}
