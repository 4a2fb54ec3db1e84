/*
 * Adds an inclusive date range on a named column to a MyTaskFilter, and turns such a filter into
 * SQL text plus parameters. CreateFilter takes the subclass's base filter, appends conditions on
 * the quoted slider column to its AdditionalFilter text, and registers the matching SqlParameters
 * on the same object. CreateWhereString later copies those parameters into the caller's dictionary
 * and returns the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.MyTasks;
using System.Data.SqlClient;

namespace DRADELIN.Base.Metrics.Common
{
    /// <summary>
    /// Базовый класс для фильтров метрик, для создания условия фильтрации которых используются
    /// уже готовые инструменты фильтрации модуля "Мои задания". Фильтр метрик участвует в отображении,
    /// в основном, предстваления "Мои задания".
    /// </summary>
    public abstract class BaseMyTaskFilter : BaseMetricFilter<MyTaskFilter>
    {
        public const string MinSliderParameter = "@MinSliderParameter";
        public const string MaxSliderParameter = "@MaxSliderParameter";

        public override string CreateWhereString(MyTaskFilter filter, Dictionary<string, object> parameters)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Dictionary.Add throws on a name that is already a key, so the parameters dictionary
            // must not already hold any of the filter's parameter names.
            foreach (var parameter in filter.FilterParams)
            {
                parameters.Add(parameter.ParameterName, parameter.Value);
            }

            return filter.AdditionalFilter;
        }

        public override MyTaskFilter CreateFilter(long userIdForFiltering, string userFilterField, DateTime? dateFrom, DateTime? dateTo, string slider, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            var filter = CreateFilter(userIdForFiltering, userFilterField, specialKey, contextData, contextMapRules);
            // Without a column name no range is added, whatever the dates are.
            if (string.IsNullOrEmpty(slider))
            {
                return filter;
            }

            var filterString = new StringBuilder(filter.AdditionalFilter ?? "");
            // Here the slider is a plain column name, not the prefixed form that BaseCoreFilter
            // parses.
            var sliderColumn = QuoteColumnName(slider);

            if (dateFrom != null)
            {
                // AND goes in only after existing text. For example, AdditionalFilter "x = 1" with
                // slider d and dateFrom set becomes "x = 1 AND [d] >= @MinSliderParameter".
                if (filterString.Length > 0)
                {
                    filterString = filterString.Append(" AND ");
                }

                filterString = filterString.Append(sliderColumn + " >= " + MinSliderParameter);
                filter.FilterParams.Add(new SqlParameter(MinSliderParameter, dateFrom.Value));
            }

            if (dateTo != null)
            {
                if (filterString.Length > 0)
                {
                    filterString = filterString.Append(" AND ");
                }

                filterString = filterString.Append(sliderColumn + " <= " + MaxSliderParameter);
                filter.FilterParams.Add(new SqlParameter(MaxSliderParameter, dateTo.Value));
            }

            filter.AdditionalFilter = filterString.ToString();
            return filter;
        }
    }
}
