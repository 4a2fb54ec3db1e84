/*
 * Builds the edit form for a metric widget's settings as a set of FilterFieldDto fields. The main
 * constructor fills each field's option list and default value. It takes the current value from
 * the widget and the metric's data only when the widget is already bound to this metric. It then
 * overrides some fields for instant metrics and appends the module's data filter. Option keys
 * produced by the two static switch helpers match the FieldId of sub-items on other fields
 * ("shift", "func", "sql"), which ties a chosen option to the sub-field it belongs with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Base.Metrics.Periods;
using DRADELIN.Base.Metrics.Widgets;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.Metrics
{ 
    public class EditMetricSettingsDto
	{
	    /// <summary>
	    /// Leaves every field property null; only the four-argument constructor fills them.
	    /// </summary>
	    public EditMetricSettingsDto()
	    {
	        
	    }

	    public EditMetricSettingsDto(ModuleMetric metricModule, WidgetInfo widgetInfo, DRADELIN.Base.Metrics.Dal.MetricData metricData, UserProfileDto profile)
	    {
	        // A null widgetInfo makes the lifted comparison false, so every field falls back to
	        // its default value rather than reading the widget.
	        var isAssigned = metricModule.Id == widgetInfo?.MetricId;
			
	        PeriodType = new FilterFieldDto
	        {
	            FieldId = "ddlPeriodType",
	            FieldTitle = "Период выборки",
	            FieldType = FilterFieldTypes.Combobox,
	            DefaultValue = "10",
	            Values = DtoUtils.GetFilterValuesFromEnum<TimeSpanPeriodType>(PeriodsHelper.ToBaseViewRepresentation, new[] { TimeSpanPeriodType.Hour }),
	            SubItems = new List<FilterFieldDto>()
	        };

	        // The stored period is written as its integer enum value, matching the numeric option
	        // values built from the enum.
	        PeriodType.CurrentValue = isAssigned ? ((int)widgetInfo.PeriodType).ToString() : PeriodType.DefaultValue;

	        // Each option value is parsed back to a long, narrowed to int and cast to the enum, so
	        // the Key can mark which periods relate to the "shift" sub-item of PeriodShift.
	        foreach (var valueField in PeriodType.Values)
	        {
                var period = (TimeSpanPeriodType)(int)CommonTools.GetLong(valueField.Value);

	            valueField.Key = GetPeriodKeyTypeChanged(period);
	        }

	        PeriodShift = new FilterFieldDto()
	        {
				FieldId = "ctrlPeriodShiftSize",
				FieldTitle = "Сдвиг",
				FieldType = FilterFieldTypes.Text,
				DefaultValue = "0",
	            SubItems = new List<FilterFieldDto>()
	            {
	                new FilterFieldDto()
	                {
	                    FieldId = "shift",
	                }
	            }
	        };

	        PeriodShift.CurrentValue = isAssigned ? widgetInfo.PeriodShiftSizeUnion.ToString() : PeriodShift.DefaultValue;

	        AggregateType = new FilterFieldDto()
	        {
	            FieldId = "ddlAggType",
	            FieldTitle = "Функция",
	            FieldType = FilterFieldTypes.Combobox,
	            DefaultValue = "0",
	            Values = DtoUtils.GetFilterValuesFromEnum<AggregatorTypes>(AggregatorTypesHelper.ToBaseViewRepresentation),
	            SubItems = new List<FilterFieldDto>()
	        };

	        // The aggregate settings live in ScalarData, so a bound widget whose metric has no
	        // ScalarData still shows the default here and in the two fields below.
	        AggregateType.CurrentValue = isAssigned && metricData.ScalarData != null ? ((int)metricData.ScalarData.AggregatorType).ToString() : AggregateType.DefaultValue;

	        foreach (var valueField in AggregateType.Values)
	        {
	            var aggregateType = (AggregatorTypes)(int)CommonTools.GetLong(valueField.Value);

	            valueField.Key = GetAggregateTypeKeyTypeChanged(aggregateType);
	        }

	        // Option values are the dictionary keys, and titles come from Item1 of each tuple
	        // value.
	        var aggregateColumnValues =
	            metricModule.AppliableColumnScalars.Select(x => new FilterFieldValueDto
                {
                    Value = x.Key,
                    Title = x.Value.Item1,
	            }).ToList();

	        // The column options sit on the "func" sub-item rather than on the field itself,
	        // matching the "func" key given to Sum, Avg, Min and Max. With no appliable columns
	        // the default is null.
	        AggregateColumn = new FilterFieldDto()
	        {
	            FieldId = "ddlAggColumn",
	            FieldTitle = "Столбец выборки",
	            FieldType = FilterFieldTypes.Combobox,
	            DefaultValue = aggregateColumnValues.FirstOrDefault()?.Value,
	            SubItems = new List<FilterFieldDto>()
	            {
	                new FilterFieldDto()
	                {
	                    FieldId = "func",
	                    Values = aggregateColumnValues
	                }
	            }
	        };

	        AggregateColumn.CurrentValue = isAssigned && metricData.ScalarData != null ? metricData.ScalarData.AggregationKey : AggregateColumn.DefaultValue;

	        SqlFunction = new FilterFieldDto()
	        {
	            FieldId = "txtSqlFunction",
	            FieldTitle = "Вычисляемое выражение",
	            FieldType = FilterFieldTypes.Text,
	            DefaultValue = "",
	            SubItems = new List<FilterFieldDto>()
	            {
	                new FilterFieldDto()
	                {
	                    FieldId = "sql"
	                }
	            }
	        };

	        SqlFunction.CurrentValue = isAssigned && metricData.ScalarData != null ? metricData.ScalarData.SqlFunction : SqlFunction.DefaultValue;

	        Grouping = new FilterFieldDto()
	        {
	            FieldId = "ddlGroupings",
	            FieldTitle = "Группировка",
	            FieldType = FilterFieldTypes.Combobox,
	            Values = metricModule.AppliableGroupings.Select(x => new FilterFieldValueDto
                {
                    Value = x.Key,
                    Title = x.Value,
                }).ToList(),
	            SubItems = new List<FilterFieldDto>()
	        };
	        // The empty "Без группировки" option is inserted at index 0, so Values is never empty
	        // and the default below is always the empty string.
	        Grouping.Values.Insert(0, new FilterFieldValueDto
	        {
	            Value = "",
	            Title = "Без группировки",
	        });

	        Grouping.DefaultValue = Grouping.Values.FirstOrDefault()?.Value;

	        // Only the first stored grouping is shown. An empty GroupingData yields null rather
	        // than the default.
	        Grouping.CurrentValue = isAssigned && metricData.GroupingData != null ? metricData.GroupingData.FirstOrDefault() : Grouping.DefaultValue;

	        DateTimeParam = new FilterFieldDto()
	        {
	            FieldId = "ddlDateTimeParam",
	            FieldTitle = "Шкала времени",
	            FieldType = FilterFieldTypes.Combobox,
	            Values = metricModule.AppliableDateTimeMetricFields.Select(x => new FilterFieldValueDto
	            {
	                Value = x.Key,
	                Title = x.Value,
	            }).ToList(),
	            SubItems = new List<FilterFieldDto>()
	        };

	        DateTimeParam.DefaultValue = DateTimeParam.Values.FirstOrDefault()?.Value;
	        // With no date-time fields the combobox is disabled, and its default is null because
	        // FirstOrDefault finds nothing.
	        DateTimeParam.Disabled = !DateTimeParam.Values.Any();
	        DateTimeParam.CurrentValue = isAssigned ? metricData.DateTimeFieldString : DateTimeParam.DefaultValue;

	        CompareWithPrevious = new FilterFieldDto()
	        {
	            FieldId = "chbCompareWithPreviousPeriod",
	            FieldTitle = "Сравнить с предыдущим периодом",
	            FieldType = FilterFieldTypes.CheckBox,
	            DefaultValue = "0"
	        };

	        // The nested ternary maps the stored flag to "1"/"0" only for a bound widget;
	        // otherwise it uses the default "0".
	        CompareWithPrevious.CurrentValue = isAssigned ? widgetInfo.CompareWithPrevPeriod ? "1" : "0" : CompareWithPrevious.DefaultValue;

	        CompareGoodOrBad = new FilterFieldDto()
	        {
	            FieldId = "ddlCompareSettings",
	            FieldTitle = "Детализация сравнения",
	            FieldType = FilterFieldTypes.Combobox,
	            DefaultValue = "0",
	            Values = DtoUtils.GetFilterValuesFromEnum<DifferenceDetailedType>(WidgetsViewHelper.ToBaseViewRepresentation),
	            SubItems = new List<FilterFieldDto>()
	        };

	        CompareGoodOrBad.CurrentValue = isAssigned ? ((int)widgetInfo.CompareDetailedSettings).ToString() : CompareGoodOrBad.DefaultValue;

	        CompareDiffViewType = new FilterFieldDto()
	        {
	            FieldId = "ddlCompareView",
	            FieldTitle = "Представление сравнения",
	            FieldType = FilterFieldTypes.Combobox,
	            DefaultValue = "1",
	            Values = DtoUtils.GetFilterValuesFromEnum<DifferenceViewType>(WidgetsViewHelper.ToBaseViewRepresentation),
	            SubItems = new List<FilterFieldDto>()
	        };

	        CompareDiffViewType.CurrentValue = isAssigned ? ((int)widgetInfo.DifferenceViewType).ToString() : CompareDiffViewType.DefaultValue;

	        ValueBorderCheck = new FilterFieldDto()
	        {
	            FieldId = "chbBorders",
	            FieldTitle = "Границы нормального значения метрики",
	            FieldType = FilterFieldTypes.CheckBox,
	            DefaultValue = "0",
	        };

	        // The checkbox is ticked when an upper border is set, i.e. MaxMediumBorder differs
	        // from decimal.MaxValue, which stands for no upper border; the lower border is not
	        // consulted.
	        ValueBorderCheck.CurrentValue = isAssigned
	            ? widgetInfo.MaxMediumBorder != decimal.MaxValue ? "1" : "0"
	            : ValueBorderCheck.DefaultValue;

	        ValueBorderMin = new FilterFieldDto()
	        {
	            FieldId = "ctrlMinMediumValue",
	            FieldTitle = "Нижняя граница",
	            FieldType = FilterFieldTypes.Text,
	            DefaultValue = ""
	        };

	        // decimal.MinValue means no lower border and yields an empty text box. For example, a
	        // stored -5 shows as "-5".
	        ValueBorderMin.CurrentValue = isAssigned && widgetInfo.MinMediumBorder != decimal.MinValue
	            ? widgetInfo.MinMediumBorder.ToString()
	            : ValueBorderMin.DefaultValue;

	        ValueBorderMax = new FilterFieldDto()
	        {
	            FieldId = "ctrlMaxMediumValue",
	            FieldTitle = "Верхняя граница",
	            FieldType = FilterFieldTypes.Text,
	            DefaultValue = ""
	        };

	        ValueBorderMax.CurrentValue = isAssigned && widgetInfo.MaxMediumBorder != decimal.MaxValue
	            ? widgetInfo.MaxMediumBorder.ToString()
	            : ValueBorderMax.DefaultValue;

	        // The overrides run after all current values are set, so for instant metrics they
	        // replace even a bound widget's stored period, time scale and difference view with
	        // fixed, disabled defaults.
	        if (metricModule.MetricType == MetricTypes.Instant)
	        {
	            PeriodType.Disabled = true;
	            PeriodType.DefaultValue = "100";
	            PeriodType.CurrentValue = PeriodType.DefaultValue;

	            DateTimeParam.Disabled = true;
	            DateTimeParam.DefaultValue = "";
	            DateTimeParam.CurrentValue = DateTimeParam.DefaultValue;

	            CompareDiffViewType.Disabled = true;
	            CompareDiffViewType.DefaultValue = "0";
	            CompareDiffViewType.CurrentValue = CompareDiffViewType.DefaultValue;
	        }

	        // The filter comes from the factory of the module the metric applies to, limited to
	        // the branches and companies available in the user's profile.
	        var dataFactory = BaseDtoModuleManager.Instance.GetFactory(metricModule.AppliableModuleId);

	        Filter = dataFactory.GetFilter(null, profile.AviableFilials, profile.AviableCompanies);

            // The extra free-text "AdditionalFilter" field is appended to that filter's secondary
            // fields, so it appears after the module's own fields.
            Filter.SecondaryFields.Add( 
                new FilterFieldDto()
                {
                    FieldId = "AdditionalFilter",
                    FieldTitle = "Дополнительный фильтр",
                    FieldType = FilterFieldTypes.Text,
                    DefaultValue = "",
                });
        }

	    /// <summary>
	    /// Renames filter keys through mapMetricToModule, keeping the original key when there is no
	    /// map or no entry, and decodes each JSON-encoded value. A null filterData gives an empty
	    /// result.
	    /// </summary>
	    private Dictionary<string, string> TransformFilterData(Dictionary<string, string> filterData, 
            Dictionary<string, string> mapMetricToModule)
	    {
            var result = new Dictionary<string, string>();

            foreach (var filter in filterData ?? new Dictionary<string, string>())
            {
                string newKey;

                if (mapMetricToModule == null || !mapMetricToModule.TryGetValue(filter.Key, out newKey))
                {
                    newKey = filter.Key;
                }

                var value = filter.Value;

                if (value != null)
                {
                    // A bracketed value is read as a JSON string list and joined with ","; for
                    // example "[\"1\",\"2\"]" becomes "1,2". Anything else is read as a single
                    // JSON string, where a JSON null becomes "".
                    if (value.StartsWith("[") && value.EndsWith("]"))
                    {
                        value = JsonExtension.Deserialize<List<string>>(value).JoinSeparator(",");
                    }
                    else
                    {
                        value = JsonExtension.Deserialize<string>(value) ?? "";
                    }
                }

                // If two source keys map to the same new key, Dictionary.Add throws an
                // ArgumentException. A null value is kept as null.
                result.Add(newKey, value);
            }

	        return result;
	    }

        /// <summary>
        /// Period combobox; its option keys say which periods relate to the "shift" sub-item of
        /// PeriodShift.
        /// </summary>
        public FilterFieldDto PeriodType { get; set; }

        /// <summary>
        /// Shift size text field; its "shift" sub-item is the target of the period option keys.
        /// </summary>
        public FilterFieldDto PeriodShift { get; set; }

        /// <summary>
        /// Aggregation function combobox; its option keys point to the "func" or "sql" sub-items of
        /// the next two fields.
        /// </summary>
        public FilterFieldDto AggregateType { get; set; }

        public FilterFieldDto AggregateColumn { get; set; }

        public FilterFieldDto SqlFunction { get; set; }

        public FilterFieldDto Grouping { get; set; }

        public FilterFieldDto DateTimeParam { get; set; }
        
        public FilterFieldDto CompareWithPrevious { get; set; }

        public FilterFieldDto CompareGoodOrBad { get; set; }

        public FilterFieldDto CompareDiffViewType { get; set; }

        public FilterFieldDto ValueBorderCheck { get; set; }

        public FilterFieldDto ValueBorderMin { get; set; }

        public FilterFieldDto ValueBorderMax { get; set; }

        /// <summary>
        /// Module data filter built by the module's factory, with the additional text field
        /// appended.
        /// </summary>
        public FilterDto Filter { get; set; }
        
        /// <summary>
        /// Maps a period to the sub-item key it relates to. Day and every longer period give
        /// "shift", matching PeriodShift's sub-item; other periods give "none".
        /// </summary>
        private static string GetPeriodKeyTypeChanged(TimeSpanPeriodType period)
	    {
	        switch (period)
	        {
	            case TimeSpanPeriodType.Day:
	            case TimeSpanPeriodType.Week:
	            case TimeSpanPeriodType.SmoothWeek:
	            case TimeSpanPeriodType.Month:
	            case TimeSpanPeriodType.SmoothMonth:
                case TimeSpanPeriodType.Quarter:
	            case TimeSpanPeriodType.HalfYear:
	            case TimeSpanPeriodType.Year:
	                return "shift";
	            default:
	                return "none";
	        }
	    }

		/// <summary>
		/// Maps a function to a sub-item key. Count gives "count". Sum, Avg, Min and Max give
		/// "func", the key of the column list sub-item. SQL gives "sql", the expression sub-item.
		/// Any other value gives an empty string.
		/// </summary>
		private static string GetAggregateTypeKeyTypeChanged(AggregatorTypes aggregateType)
		{
		    switch (aggregateType)
		    {
		        case AggregatorTypes.Count:
		            return "count";
		        case AggregatorTypes.Sum:
		        case AggregatorTypes.Avg:
		        case AggregatorTypes.Min:
		        case AggregatorTypes.Max:
		            return "func";
		        case AggregatorTypes.SQL:
		            return "sql";
		        default:
		            return "";
		    }
		}
	}
}
