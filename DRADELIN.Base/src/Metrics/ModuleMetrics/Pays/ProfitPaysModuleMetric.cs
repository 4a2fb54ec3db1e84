/*
 * Describes the profit metric over a2_tasks in the money-move module. It uses the same signed sum
 * as PaysModuleMetric, captioned as profit. It can group only by filial, category, client legal
 * status, loyalty level and owner, and filter only by owner. ProfitMetricFilter supplies the task
 * filter, which fixes the profit types to Profit and Expense. The base TaskModuleMetric calls
 * MapScalarKeyToColumn for the scalar SQL and MapGroupPresentation for group captions.
 */
namespace DRADELIN.Base.Metrics.ModuleMetrics.Pays
{
    using OBBELOR.Libs;
    using System;
    using System.Collections.Generic;
    using DRADELIN.Base.Common.Utils.Enumerable;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Filials;
    using DRADELIN.Base.Metrics.Common;
    using DRADELIN.Base.Metrics.Contracts;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.PaymentCategories;
    using DRADELIN.Base.Sources;
    using DRADELIN.Base.Users;

    public class ProfitPaysModuleMetric : TaskModuleMetric<ProfitMetricFilter>
    {
        #region Константы
        /// <summary>
        /// Филиал
        /// </summary>
        private const string FilialKey = "filialId";

        /// <summary>
        /// Категория оплаты (прим. платеж, расход)
        /// </summary>
        private const string CategoryKey = "objectid_1";

        /// <summary>
        /// Юридический статус клиента
        /// </summary>
        public const string ClientLegalStatusKey = "ClientLegalStatus";

        /// <summary>
        /// Уровень лояльности
        /// </summary>
        public const string ClientLoyalityLevelKey = "ClientLoyaltyStatus";

        /// <summary>
        /// Пользователь
        /// </summary>
        private const string UserKey = "ownerid";

        /// <summary>
        /// Учетная дата оплаты
        /// </summary>
        private const string AccountingDateKey = "factCreationDate";

        /// <summary>
        /// Сумма с учетом направления
        /// </summary>
        private const string FloatSumColumnScalarKey = "floatSumm";

        // Параметры
        private const string ParameterInDirectionMnemonic = "@parameterInDirection";

        /// <summary>
        /// A payDirection of 1 counts as incoming and 2 as outgoing in the signed sum.
        /// </summary>
        private const int ParameterInDirectionValue = 1;

        private const string ParameterOutDirectionMnemonic = "@parameterOutDirection";

        private const int ParameterOutDirectionValue = 2;

        #endregion // Константы

        #region Переопределения
        /// <summary>
        /// The accounting-date column is treated as local time rather than UTC.
        /// </summary>
        protected override bool IsMetricSourceUtc { get; } = false;

        /// <summary>
        /// Produces the same SQL as PaysModuleMetric but writes the payDirection column name
        /// literally. For payDirection 1, 2 and 3 with floatSumm 200, a row contributes 200, -200
        /// and 0.
        /// </summary>
        protected override string MapScalarKeyToColumn(string key, Dictionary<string, object> parameters)
        {
            if (key == FloatSumColumnScalarKey)
            {
                // The parameters dictionary must not already contain these names, since
                // Dictionary.Add throws on a duplicate key.
                parameters.Add(ParameterInDirectionMnemonic, ParameterInDirectionValue);
                parameters.Add(ParameterOutDirectionMnemonic, ParameterOutDirectionValue);

                return $"CASE payDirection WHEN {ParameterInDirectionMnemonic} THEN {FloatSumColumnScalarKey} WHEN {ParameterOutDirectionMnemonic} THEN (-1)*{FloatSumColumnScalarKey} ELSE 0 END";
            }

            return base.MapScalarKeyToColumn(key, parameters);
        }

        /// <summary>
        /// Handles a subset of the pays captions. Each case parses the group with Convert.ToInt64,
        /// which gives 0 for null and throws on non-numeric text, and unlisted keys go to the base
        /// mapping.
        /// </summary>
        protected override string MapGroupPresentation(string key, object group)
        {
            switch (key)
            {
                case FilialKey:
                    {
                        var filialId = Convert.ToInt64(group);

                        // An unknown filial id falls back to "filialId = 42".
                        return FilialsFactory.GetFilialTitleFromBuffer(filialId) ?? $"filialId = {filialId}";
                    }

                case CategoryKey:
                    {
                        var category = CategoriesFactory.GetCategoryByIdFromBuffer(Convert.ToInt64(group));

                        // A category missing from the buffer is shown as an empty caption.
                        return category?.Title ?? "";
                    }

                case ClientLegalStatusKey:
                    {
                        ClientLegalStatusTypes ClientLegalStatus = (ClientLegalStatusTypes)Convert.ToInt64(group);

                        return ClientLegalStatus.ToBaseViewRepresentation();

                    }
                case ClientLoyalityLevelKey:
                    {
                        ClientLoyaltyStatusTypes ClientLoyality = (ClientLoyaltyStatusTypes)Convert.ToInt64(group);

                        return ClientLoyality.ToBaseViewRepresentation();

                    }
                case UserKey:
                    {
                        var userId = Convert.ToInt64(group);

                        // Owners show the user's FIO, or "userId = 7" when no user is found.
                        return UserItemsFactory.Instance.GetUser(userId)?.FIO ?? $"userId = {userId}";
                    }

                default:
                    return base.MapGroupPresentation(key, group);
            }
        }

        #endregion // Переопределения

        #region Реализация IModuleMetric
        /// <summary>
        /// This Id differs from the pays metric's, even though both use the same module, list and
        /// table.
        /// </summary>
        public override string Id { get; } = "86F3334A-3E46-433E-A31D-FDAC63C68726";

        public override string PresentationName { get; } = "Прибыль";

        public override string AppliableModuleId { get; } = "MoneyMoveModule";

        protected override string TableNameString { get; } = "a2_tasks";

        protected override string MetricSourceKey { get; } = AccountingDateKey;

        public override string ModuleListId { get; } = "MoneyMoveModuleList";

        /// <summary>
        /// Every key here has a case in MapGroupPresentation, so no grouping falls through to the
        /// base mapping.
        /// </summary>
        public override Dictionary<string, string> AppliableGroupings { get; } = new Dictionary<string, string>()
        {
            { FilialKey, "Филиал" },
            { CategoryKey, "Категория оплаты" },
            { ClientLegalStatusKey, "Юридический статус клиента" },
            { ClientLoyalityLevelKey, "Уровень лояльности" },
            { UserKey, "Сотрудник" },
        };

        /// <summary>
        /// Owner is the only user column this metric can filter by.
        /// </summary>
        public override Dictionary<string, string> UserFilterFields { get; } = new Dictionary<string, string>()
        {
            { UserKey, "Сотрудник" },
        };

        /// <summary>
        /// Uses the same floatSumm key as the pays metric, captioned as profit; its SQL comes from
        /// MapScalarKeyToColumn.
        /// </summary>
        public override Dictionary<string, Tuple<string, Type, IPresenter>> AppliableColumnScalars { get; } = new Dictionary<string, Tuple<string, Type, IPresenter>>()
        {
            {FloatSumColumnScalarKey, new Tuple<string, Type, IPresenter>("Прибыль", typeof(double), DelegatePresentersFactory.CreatePresenter<double>())}
        };

        /// <summary>
        /// The accounting date is the only date-time field and matches MetricSourceKey.
        /// </summary>
        public override Dictionary<string, string> AppliableDateTimeMetricFields { get; } = new Dictionary<string, string>()
        {
            {AccountingDateKey, "Учетная дата"}
        };
        #endregion // Реализация IModuleMetric
    }
}
