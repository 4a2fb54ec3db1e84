/*
 * Describes the payments metric over the a2_tasks table. It lists the columns it can group by, the
 * user columns it can filter by, and the signed-sum scalar. It also names the accounting-date
 * column used as its date source and maps metric filter keys onto controls of the money-move
 * module list. The base TaskModuleMetric calls MapScalarKeyToColumn to turn the scalar key into
 * SQL and MapGroupPresentation to turn raw group values into captions. PaysMetricFilter supplies
 * the task filter, and captions are resolved through in-memory buffers of filials, sources,
 * categories and users.
 */
namespace DRADELIN.Base.Metrics.ModuleMetrics.Pays
{
    using OBBELOR.Libs;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using DRADELIN.Base.Common.Utils.Enumerable;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Filials;
    using DRADELIN.Base.Metrics.Common;
    using DRADELIN.Base.Metrics.Contracts;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.PaymentCategories;
    using DRADELIN.Base.Sources;
    using DRADELIN.Base.Users;

    public class PaysModuleMetric : TaskModuleMetric<PaysMetricFilter>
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
        /// Направление оплаты (прим. внесение платежа, выплата расхода)
        /// </summary>
        private const string DirectionKey = "payDirection";

        /// <summary>
        /// Тип оплаты (прим. обычный, по доверенности)
        /// </summary>
        private const string ProfitTypeKey = "profitType";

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
        /// KPI-менеджер первичный
        /// </summary>
        private const string ContractRequestManagerKey = "RequestCreatorManagerId";
        /// <summary>
        /// KPI-менеджер создание договора
        /// </summary>
        private const string ContractCreateManagerKey = "openedContractManagerId";
        /// <summary>
        /// KPI-менеджер подписание договора
        /// </summary>
        private const string SignContractManagerKey = "SignContractManagerId";
        /// <summary>
        /// KPI-менеджер первая оплата
        /// </summary>
        private const string FirstPaymentManagerKey = "FirstPaymentManagerId";
        /// <summary>
        /// KPI-менеджер
        /// </summary>
        private const string KPIManagerKey = "kpiManagerId";

        /// <summary>
        /// The second and third KPI manager columns hold user ids like the other manager keys, and
        /// they are rendered as user names.
        /// </summary>
        private const string KPIManagerKey_2 = "kpiManagerId_2";

        private const string KPIManagerKey_3 = "kpiManagerId_3";

        /// <summary>
        /// Подкатегория оплаты
        /// </summary>
        private const string SubCategoryKey = "subCategory";

        /// <summary>
        /// Источник оплаты
        /// </summary>
        private const string PaymentSourceKey = "objectId_3";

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
        /// These values are bound to the two SQL parameters. A payDirection of 1 counts as incoming
        /// and 2 as outgoing in the signed sum, and any other value contributes zero.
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

        protected override string MapScalarKeyToColumn(string key, Dictionary<string, object> parameters)
        {
            if(key == FloatSumColumnScalarKey)
            {
                // Dictionary.Add throws on a duplicate key, so the parameters dictionary must not
                // already hold these names, for example from an earlier floatSumm mapping into the
                // same dictionary.
                parameters.Add(ParameterInDirectionMnemonic, ParameterInDirectionValue);
                parameters.Add(ParameterOutDirectionMnemonic, ParameterOutDirectionValue);

                // In the format slots, {0} is the direction column, {1} the sum column, and {2}
                // and {3} the parameter names, so the direction numbers stay as bound parameters.
                return string.Format("CASE {0} WHEN {2} THEN {1} WHEN {3} THEN (-1)*{1} ELSE 0 END", DirectionKey, FloatSumColumnScalarKey, ParameterInDirectionMnemonic, ParameterOutDirectionMnemonic);
            }

            return base.MapScalarKeyToColumn(key, parameters);
        }

        /// <summary>
        /// Turns a raw group value into a caption. Every handled key converts the value with
        /// Convert.ToInt64, which gives 0 for a null group and throws on non-numeric text. Unlisted
        /// keys, subCategory among them, fall back to the base presentation.
        /// </summary>
        protected override string MapGroupPresentation(string key, object group)
        {
            switch(key)
            {
                case FilialKey:
                    {
                        var filialId = Convert.ToInt64(group);

                        // An unknown filial id is shown as "filialId = 42" instead of null.
                        return FilialsFactory.GetFilialTitleFromBuffer(filialId) ?? string.Format("filialId = {0}", filialId);
                    }
                case PaymentSourceKey:
                    {
                        var sourceId = Convert.ToInt64(group);

                        // Checking ContainsKey before the indexer avoids a KeyNotFoundException; a
                        // missing source is shown with a fixed "unknown" caption.
                        if (SourcesManager.SourcesBuffer.ContainsKey(sourceId))
                        {
                            return SourcesManager.SourcesBuffer[sourceId].Title;
                        }
                        return "неизвестно";
                    }
                case CategoryKey:
                    {
                        var category = CategoriesFactory.GetCategoryByIdFromBuffer(Convert.ToInt64(group));

                        // A category missing from the buffer is shown as an empty caption, not as
                        // its id.
                        return category?.Title ?? "";
                    }
                case DirectionKey:
                    {
                        // The integer is cast straight to the enum, so a number with no matching
                        // member still reaches ToBaseViewRepresentation.
                        MoneyDirection direction = (MoneyDirection)Convert.ToInt64(group);

                        return direction.ToBaseViewRepresentation();
                    }
                case ProfitTypeKey:
                    {
                        ProfitTypes profitType = (ProfitTypes)Convert.ToInt64(group);

                        return profitType.ToBaseViewRepresentation();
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

                        // Employee groups show the user's FIO, or "userId = 7" when GetUser finds
                        // nobody.
                        return UserItemsFactory.Instance.GetUser(userId)?.FIO ?? string.Format("userId = {0}", userId);
                    }
                // All manager columns hold user ids and share the same name lookup and fallback as
                // ownerid.
                case KPIManagerKey:
                case KPIManagerKey_2:
                case KPIManagerKey_3:
                case ContractCreateManagerKey:
                case ContractRequestManagerKey:
                case SignContractManagerKey:
                case FirstPaymentManagerKey:
                    {
                        var userId = Convert.ToInt64(group);

                        return UserItemsFactory.Instance.GetUser(userId)?.FIO ?? $"userId = {userId}";
                    }
                default:
                    return base.MapGroupPresentation(key, group);
            }
        }
        #endregion // Переопределения

        #region Реализация IModuleMetric
        public override string Id { get; } = "4BF6A432-DC2E-4861-AE06-C254119FC6F2";

        public override string PresentationName { get; } = "Оплаты";

        public override string AppliableModuleId { get; } = "MoneyMoveModule";

        /// <summary>
        /// All queries of this metric read a2_tasks, the same table ProfitPaysModuleMetric uses.
        /// </summary>
        protected override string TableNameString { get; } = "a2_tasks";

        /// <summary>
        /// The accounting date is the metric's date source and also its only date-time field.
        /// </summary>
        protected override string MetricSourceKey { get; } = AccountingDateKey;

        public override string ModuleListId { get; } = "MoneyMoveModuleList";

        /// <summary>
        /// The keys are the constants MapGroupPresentation switches on, and the values are the
        /// captions offered for each grouping. subCategory has no case there, so the base mapping
        /// renders it.
        /// </summary>
        public override Dictionary<string, string> AppliableGroupings { get; } = new Dictionary<string, string>()
        {
            { FilialKey, "Филиал"},
            { CategoryKey, "Категория оплаты" },
            { DirectionKey, "Направление" },
            { ProfitTypeKey, "Тип дохода" },
            { ClientLegalStatusKey, "Юридический статус клиента" },
            { ClientLoyalityLevelKey, "Уровень лояльности" },
            { UserKey, "Сотрудник" },
            { ContractCreateManagerKey, "Договор создал" },
            { SignContractManagerKey, "Договор оформил" },
            { ContractRequestManagerKey, "Заявку создал" },
            { FirstPaymentManagerKey, "Первая оплата" },
            { KPIManagerKey, "KPI-менеджер" },
            { KPIManagerKey_2, "KPI-менеджер 2" },
            { KPIManagerKey_3, "KPI-менеджер 3" },
            { SubCategoryKey, "Подкатегория оплаты" },
            { PaymentSourceKey, "Источник оплаты" },
        };

        /// <summary>
        /// Every user filter field is also a grouping, so filtering and grouping by the same
        /// employee column resolve names the same way.
        /// </summary>
        public override Dictionary<string, string> UserFilterFields { get; } = new Dictionary<string, string>()
        {
            { UserKey, "Сотрудник" },
            { ContractCreateManagerKey, "Договор создал" },
            { SignContractManagerKey, "Договор оформил" },
            { ContractRequestManagerKey, "Заявку создал" },
            { FirstPaymentManagerKey, "Первая оплата" },
            { KPIManagerKey, "KPI-менеджер" },
            { KPIManagerKey_2,  "KPI-менеджер 2" },
            { KPIManagerKey_3,  "KPI-менеджер 3" }
        };

        /// <summary>
        /// The only scalar is the signed sum, typed double and shown through a double presenter;
        /// its SQL comes from MapScalarKeyToColumn.
        /// </summary>
        public override Dictionary<string, Tuple<string, Type, IPresenter>> AppliableColumnScalars { get; } = new Dictionary<string, Tuple<string, Type, IPresenter>>()
        {
            {FloatSumColumnScalarKey, new Tuple<string, Type, IPresenter>("Сумма", typeof(double), DelegatePresentersFactory.CreatePresenter<double>())}
        };

        public override Dictionary<string, string> AppliableDateTimeMetricFields { get; } = new Dictionary<string, string>()
        {
            {AccountingDateKey, "Учетная дата"}
        };

        /// <summary>
        /// A fresh dictionary is built on each read. Keys are PaysMetricFilter mnemonics and values
        /// are control ids in the module list, for example Filials maps to ddlMoneyMoveFilials.
        /// AdditionalFilter has no control entry here.
        /// </summary>
        public override Dictionary<string, string> MapMetricFilterToModuleFilter
        {
            get
            {
                return new Dictionary<string, string>()
                {
                    {PaysMetricFilter.FilialsMnemonic, "ddlMoneyMoveFilials"},
                    {PaysMetricFilter.CompaniesMnemonic, "ddlMoneyMoveCompany"},
                    {PaysMetricFilter.CategoriesMnemonic, "ddlCategories"},
                    {PaysMetricFilter.SubCategoriesMnemonic, "ctrlSubCat"},
                    {PaysMetricFilter.DirectionsMnemonic, "ddlPayDirection"},
                    {PaysMetricFilter.ObjectTypesMnemonic, "ddlObjectType"},
                    {PaysMetricFilter.ProfitTypesMnemonic, "ddlProfitTypeNew"},
                    {PaysMetricFilter.ClientLegalStatusesMnemonic, "ddlClientLegalType"},
                    {PaysMetricFilter.ClientLoyalityLevelsMnemonic, "ddlContractsCountType" },
                    { PaysMetricFilter.SourcesMnemonic, "ddlSources"  },
                    { PaysMetricFilter.ContractDocumentTypeMnemonic, "ddlContractsType" }
                };
            }
        }
        #endregion // Реализация IModuleMetric
    }
}
