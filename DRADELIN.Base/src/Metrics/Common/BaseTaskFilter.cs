/*
 * Builds task filters for metrics and turns them into a SQL condition plus bound parameters.
 * CreateFilter first delegates to the five-argument CreateFilter overload. When a slider column is
 * given, it then appends date-range conditions on that column to AdditionalFilter and registers
 * the matching SqlParameter objects in FilterParams. CreateWhereString copies every FilterParams
 * entry into the caller's dictionary and returns RealOutFilterQuery. It therefore has to run after
 * CreateFilter for the slider parameters to reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using OBBELOR.Libs.Services.Tasks;

namespace DRADELIN.Base.Metrics.Common
{
    /// <summary>
    /// Базовый класс фильтра для метрик, использующих данные задач
    /// </summary>
    public abstract class BaseTaskFilter : BaseMetricFilter<TaskFilter>
    {
        /// <summary>
        /// One constant serves both as the placeholder in the SQL text and as the SqlParameter
        /// name, so the two always match.
        /// </summary>
        public const string MinSliderParameter = "@MinSliderParameter";
        public const string MaxSliderParameter = "@MaxSliderParameter";
        public override string CreateWhereString(TaskFilter filter, Dictionary<string, object> parameters)
        {
            if (null == filter)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            if (null == parameters)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            foreach (var p in filter.FilterParams)
            {
                // Dictionary.Add throws ArgumentException on a duplicate name, for example when
                // the dictionary already holds @MinSliderParameter from an earlier call.
                parameters.Add(p.ParameterName, p.Value);
            }

            return filter.RealOutFilterQuery;
        }

        public override TaskFilter CreateFilter(long userIdForFiltering, string userFilterField, DateTime? dateFrom, DateTime? dateTo, string slider, string specialKey, object contextData, Dictionary<string, string> contextMapRules)
        {
            var filter = CreateFilter(userIdForFiltering, userFilterField, specialKey, contextData, contextMapRules);

            // With no slider, or the NOW_DATE_KEY marker, dateFrom and dateTo are ignored and no
            // range condition is added.
            if (string.IsNullOrEmpty(slider) || slider == "NOW_DATE_KEY")
            {
                return filter;
            }

            var additionalFilter = new StringBuilder(filter.AdditionalFilter ?? string.Empty);
            // Only the column name is spliced into the text; the dates always travel as
            // parameters.
            string quotedSlider = QuoteColumnName(slider);
            if (dateFrom.HasValue)
            {
                // An existing "A = 1" with both dates set becomes "A = 1 AND X >=
                // @MinSliderParameter AND X <= @MaxSliderParameter", where X is the quoted slider
                // column.
                if (0 < additionalFilter.Length)
                {
                    additionalFilter.Append(" AND ");
                }

                additionalFilter.Append(quotedSlider + " >= " + MinSliderParameter);
                filter.FilterParams.Add(new SqlParameter(MinSliderParameter, dateFrom.Value));
            }
            if (dateTo.HasValue)
            {
                if (0 < additionalFilter.Length)
                {
                    additionalFilter.Append(" AND ");
                }

                additionalFilter.Append(quotedSlider + " <= " + MaxSliderParameter);
                filter.FilterParams.Add(new SqlParameter(MaxSliderParameter, dateTo.Value));
            }

            filter.AdditionalFilter = additionalFilter.ToString();
            return filter;
        }
    }
}
