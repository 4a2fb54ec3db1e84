using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Metrics.Contracts;

namespace DRADELIN.Base.Metrics.Common
{
    /// <summary>
    /// Базовый класс для объекта фильтра метрик.
    /// </summary>
    /// <typeparam name="TFilter">Тип объекта фильтра.</typeparam>
    public abstract class BaseMetricFilter<TFilter> : IMetricFilter<TFilter>
    {
        /// <inheritdoc />
        public abstract TFilter CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, object contextData, Dictionary<string, string> contextMapRules);

        /// <inheritdoc />
        public abstract TFilter CreateFilter(long userIdForFiltering, string userFilterField, DateTime? dateFrom, DateTime? dateTo, string slider, string specialKey, object contextData, Dictionary<string, string> contextMapRules);

        /// <inheritdoc />
        public abstract string CreateWhereString(TFilter filter, Dictionary<string, object> parameters);
        
        /// <summary>
        /// Explicit untyped implementations pass straight through to the typed overloads, so
        /// callers holding only IMetricFilter get the same filter.
        /// </summary>
        object IMetricFilter.CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            return CreateFilter(userIdForFiltering, userFilterField, specialKey, contextData, contextMapRules);
        }

        object IMetricFilter.CreateFilter(long userIdForFiltering, string userFilterField, DateTime? dateFrom, DateTime? dateTo, string slider, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            return CreateFilter(userIdForFiltering, userFilterField, dateFrom, dateTo, slider, specialKey, contextData, contextMapRules);
        }

        /// <summary>
        /// Quotes each dotted part of a column name on its own, so "t.col" becomes [t].[col].
        /// </summary>
        protected static string QuoteColumnName(string columnName)
        {
            var builder = new SqlCommandBuilder();
            return string.Join(".", columnName.Split('.').Select(part => builder.QuoteIdentifier(part)));
        }

        private string _filterDataString;

        /// <summary>
        /// Общее (сохраверяемое в настройках исполнителя) условие фильтрации.
        /// </summary>
        public string FilterDataString
        {
            get { return _filterDataString; }

            // Every assignment marks the parsed data as stale, so the next read of
            // CommonFilterData parses the new string again.
            set
            {
                _filterDataString = value;
                CommonFilterDataUpdated = true;
            }
        }

        /// <inheritdoc />
        public virtual string CreateWhereString(long userIdForFiltering, string userFilterField, Dictionary<string, object> parameters, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            return CreateWhereString(CreateFilter(userIdForFiltering, userFilterField, specialKey, contextData, contextMapRules), parameters);
        }

        /// <inheritdoc />
        public virtual string CreateWhereString(long userIdForFiltering, string userFilterField, Dictionary<string, object> parameters, DateTime? dateFrom, DateTime? dateTo, string slider, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            return CreateWhereString(CreateFilter(userIdForFiltering, userFilterField, dateFrom, dateTo, slider, specialKey, contextData, contextMapRules), parameters);
        }

        private Dictionary<string, string> _commonFilterData;

        /// <summary>
        /// Десериализованное общее условие фильтрации.
        /// </summary>
        protected Dictionary<string, string> CommonFilterData
        {
            // The string is parsed at most once per assignment; later reads reuse the cached
            // dictionary. A null string gives a null dictionary, so callers must use ?. on it.
            get { return CommonFilterDataUpdated ? UpdateCommonFilterData() : _commonFilterData; }
        }

        private Dictionary<string, string> UpdateCommonFilterData()
        {
            _commonFilterData = FilterDataString?.Deserialize<Dictionary<string, string>>(); 
            CommonFilterDataUpdated = false;
            return _commonFilterData;
        }

        /// <summary>
        /// Обновились ли данные из строки <see cref="FilterDataString"/>.
        /// </summary>
        /// <remarks>
        /// Флаг необходим, так необходимо при каждом обращении к <see cref="_commonFilterData"/> связывать
        /// его с <see cref="FilterDataString"/>. Это нужно для Runtime-создания фильтров, например,
        /// в случае использования прямых фильтров для связанных предствалений, где фильтр создается
        /// в конструкторе, до первого использования.
        /// </remarks>
        private bool CommonFilterDataUpdated { get; set; } = true;

        /// <summary>
        /// Значение-мнемоника контекста филиалов, который нужно использовать при фильтрации.
        /// </summary>
        public static string FilialsContextMnemonic => "ContextFilials";

        /// <inheritdoc />
        public User User { get; set; }
    }
}
