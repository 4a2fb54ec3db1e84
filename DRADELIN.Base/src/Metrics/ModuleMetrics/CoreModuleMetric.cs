using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Contracts;

namespace DRADELIN.Base.Metrics.ModuleMetrics
{
    /// <summary>
    /// Metrics over core table items, where metric keys are resolved to the column names of table
    /// TableId.
    /// </summary>
    public abstract class CoreModuleMetric<TMetricFilter> : ModuleMetric<TMetricFilter, Query>
        where TMetricFilter : IMetricFilter<Query>, new()
    {
        #region Основные свойства и методы

        /// <summary>
        /// Id таблицы
        /// </summary>
        protected abstract long TableId { get; }

        /// <summary>
        /// Строковое представление поля для count(...)
        /// </summary>
        protected override string ItemIdFieldString => CoreValues.GetPropertyColumnName(DbItemField.ID);

        /// <summary>
        /// Сопоставить ключ метрики и колонку таблицы
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected override string MapGroupByKey(string key, Dictionary<string, object> parameters)
        {
            return MapColumnKey(key);
        }

        /// <summary>
        /// Сопоставить ключ метрики и колонку таблицы
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected override string MapScalarKeyToColumn(string key, Dictionary<string, object> parameters)
        {
            return MapColumnKey(key);
        }

        /// <summary>
        /// Строковое преставление наименования поля, по которому берется дата/время какого либо события
        /// </summary>
        protected override string MetricDateTimeFieldString => MapColumnKey(MetricDateTimeField);

        protected override string MapFieldByKey(string key)
        {
            return MapColumnKey(key);
        }

        /// <summary>
        /// A null ParseField result means the key is not a built-in field, so it is resolved as a
        /// named field of TableId; true maps by child number and false by the standard field.
        /// </summary>
        protected virtual string MapColumnKey(string key)
        {
            var isMainTableColumn = BaseCoreFilter.ParseField(key, out var childNumber, out var field, out var fieldName);

            if (isMainTableColumn != null)
            {
                return isMainTableColumn.Value
                    ? CoreValues.GetPropertyColumnName(childNumber)
                    : CoreValues.GetPropertyColumnName(field);
            }

            return CoreValues.GetPropertyColumnName(TableId, fieldName);
        }
        #endregion
    }
}
