/*
 * Builds Query-based metric filters and adds an optional inclusive date range on a field chosen by
 * a slider string. The date-aware CreateFilter first gets the base query from the subclass's
 * abstract overload. When a slider is given, ParseField decodes it into a field number, a
 * DbItemField or an alias, and the bounds are added on that field. CreateWhereString passes the
 * finished query and the caller's parameter dictionary to the query's GetFilterString.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Core;

namespace DRADELIN.Base.Metrics.Common
{
    /// <summary>
    /// Базовый класс для объекта фильтра для Core-сервиса.
    /// </summary>
    public abstract class BaseCoreFilter : BaseMetricFilter<Query>
    {
        /// <summary>
        /// Левая часть для строки со значением номера сервиса.
        /// </summary>
        public const string NumberLeft = "#NUMBER#";

        /// <summary>
        /// Левая часть для строки со значением псевдонима.
        /// </summary>
        public const string AliasLeft = "#ALIAS#";

        /// <summary>
        /// левая часть для строки со значением идентификатора БД.
        /// </summary>
        public const string DbItemLeft = "#DBITEM#";

        /// <summary>
        /// Разделитель для левой части и значения слайдера.
        /// </summary>
        public const string NumberSliderDelimiter = ":";

        /// <inheritdoc />
        public override string CreateWhereString(Query filter, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            return filter.GetFilterString(parameters);
        }

        /// <inheritdoc />
        public override Query CreateFilter(long userIdForFiltering, string userFilterField, System.Nullable<System.DateTime> dateFrom, System.Nullable<System.DateTime> dateTo,
            string slider, string specialKey, object contextData, System.Collections.Generic.Dictionary<string, string> contextMapRules)
        {
            // Compared with ParseField's result: true selects the number branch, and false selects
            // the DbItemField branch.
            var sliderByNumber = true;
            var filter = CreateFilter(userIdForFiltering, userFilterField, specialKey, contextData, contextMapRules);
            // A null or empty slider means no date field is chosen, so the base filter is returned
            // even when dates are given.
            if (string.IsNullOrEmpty(slider))
            {
                return filter;
            }

            long fieldNumber;
            DbItemField fieldId;
            string alias;

            // ParseField throws InvalidOperationException for a malformed slider, so a bad value
            // fails here before any bound is added.
            var sliderType = ParseField(slider, out fieldNumber, out fieldId, out alias);
            // A null result means the alias form, and only then does alias hold a value.
            if (sliderType.HasValue)
            {
                var numberOrDbItem = sliderType.Value;
                if (numberOrDbItem == sliderByNumber)                    
                { 
                    if (dateFrom.HasValue)
                    {
                        // Both bounds are inclusive (GreaterOrEqual, LowerOrEqual), as in the
                        // task metrics.
                        filter = filter.And().Condition(fieldNumber, SearchSign.GreaterOrEqual, dateFrom.Value);
                    }

                    if (dateTo.HasValue)
                    {
                        filter = filter.And().Condition(fieldNumber, SearchSign.LowerOrEqual, dateTo.Value);
                    }         
                }
                else
                {
                    // DbItem form: the same inclusive bounds, keyed by the DbItemField enum value.
                    if (dateFrom.HasValue)
                    {
                        filter = filter.And().Condition(fieldId, SearchSign.GreaterOrEqual, dateFrom.Value);
                    }

                    if (dateTo.HasValue)
                    {
                        filter = filter.And().Condition(fieldId, SearchSign.LowerOrEqual, dateTo.Value);
                    }
                } 
            }
            else 
            {
                // Alias form: the condition is keyed by the text that follows the delimiter.
                if (dateFrom.HasValue)
                {
                    filter = filter.And().Condition(alias, SearchSign.GreaterOrEqual, dateFrom.Value);
                }

                if (dateTo.HasValue)
                {
                    filter = filter.And().Condition(alias, SearchSign.LowerOrEqual, dateTo.Value);
                }
            }
    
            return filter;
        }

        /// <summary>
        /// Splits a slider of the form prefix:value and fills only the matching out value. It
        /// returns true for #NUMBER#, false for #DBITEM# and null for #ALIAS#. For example,
        /// "#NUMBER#:15" sets id to 15 and returns true, and "#ALIAS#:created" sets alias to
        /// "created" and returns null.
        /// </summary>
        public static bool? ParseField(string slider, out long id, out DbItemField fieldId, out string alias) 
        {
            // Empty pieces are dropped, so "#NUMBER#::5" still gives two parts, while "a:b:c"
            // gives three and is rejected.
            var numberSlider = slider.Split(new [] { NumberSliderDelimiter }, System.StringSplitOptions.RemoveEmptyEntries);
            
            id = -1;
            fieldId = (DbItemField)int.MinValue;
            alias = null;

            if (numberSlider.Length == 2)
            {           
                switch (numberSlider[0])
                {
                    case NumberLeft:
                        // Non-numeric text makes long.Parse throw FormatException.
                        id = long.Parse(numberSlider[1]);
                        return true;

                    case DbItemLeft:
                        fieldId = (DbItemField)long.Parse(numberSlider[1]);
                        return false;
                       
                    case AliasLeft:
                        alias = numberSlider[1];
                        return null;                   
                }
            }

            // Reached for any part count other than two, or for an unknown prefix.
            throw new System.InvalidOperationException();
        }
    }
}
