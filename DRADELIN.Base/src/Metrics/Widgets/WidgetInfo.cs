/*
 * Holds the settings of one metric widget, written to JSON under fixed property names, and derives
 * from them the time range the widget shows data for. The range comes from PeriodType,
 * PeriodDirectionType and PeriodShiftSize, which PeriodsHelper turns into a start and a length.
 * FixedDates, which is not serialized, overrides that range in ActualDates and ActualPeriodInfo.
 * GetWidgetPrevPeriod clones the widget and moves the clone's period one step back, for comparison
 * with the previous period.
 */
#region using

using Newtonsoft.Json;
using System;
using DRADELIN.Base.Common.Utils.Cloning;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Metrics.Periods;

#endregion using

namespace DRADELIN.Base.Metrics.Widgets
{
    public class WidgetInfo : ICloneable<WidgetInfo>, ICloneable
    {
        #region Метаданные виджета

        /// <summary>
        /// WidgetsGroup stores its widget lists as JSON of this class, so these PropertyName
        /// strings are the stored keys. Changing one stops older stored values from loading into
        /// that property.
        /// </summary>
        [JsonProperty(PropertyName = "WidgetId")]
        public string WidgetId { get; set; }

        [JsonProperty(PropertyName = "MetricId")]
        public string MetricId { get; set; }

        [JsonProperty(PropertyName = "MetricDataId")]
        public long MetricDataId { get; set; }

        [JsonProperty(PropertyName = "WidgedType")]
        public WidgetTypes WidgedType { get; set; }

        [JsonProperty(PropertyName = "WidgedName")]
        public string WidgedName { get; set; }

        [JsonProperty(PropertyName = "CompareWithPrevPeriod")]
        public bool CompareWithPrevPeriod { get; set; }

        /// <summary>
        /// Тип периода (новый вариант)
        /// </summary>
        [JsonProperty(PropertyName = "PeriodType")]
        public TimeSpanPeriodType PeriodType { get; set; }

        /// <summary>
        /// Смещение периода (новый вариант)
        /// </summary>
        [JsonProperty(PropertyName = "PeriodShiftSize")]
        public int PeriodShiftSize { get; set; }

        /// <summary>
        /// Тип смещения периода (новый вариант)
        /// </summary>
        [JsonProperty(PropertyName = "PeriodDirectionType")]
        public TimeSpanShiftDirection PeriodDirectionType { get; set; }

        /// <summary>
        /// Размер для размещения (вариант для JSON)
        /// </summary>
        [JsonProperty(PropertyName = "WidgetSizesString")]
        public string WidgetSizesString { get; set; }

        [JsonProperty(PropertyName = "CompareDetailedSettings")]
        public DifferenceDetailedType CompareDetailedSettings { get; set; }

        [JsonProperty(PropertyName = "DifferenceViewType")]
        public DifferenceViewType DifferenceViewType { get; set; }

        [JsonProperty(PropertyName = "MinMediumBorder")]
        public decimal MinMediumBorder { get; set; }

        [JsonProperty(PropertyName = "MaxMediumBorder")]
        public decimal MaxMediumBorder { get; set; }


        #endregion

        /// <summary>
        /// Клон
        /// </summary>
        [JsonIgnore]
        public WidgetInfo Clone => ((ICloneable)this).Clone() as WidgetInfo;

        /// <summary>
        /// The clone is a serialize-then-deserialize round trip through JsonExtension, so the copy
        /// holds only what that round trip writes and reads back.
        /// </summary>
        object ICloneable.Clone() => JsonExtension.Deserialize<WidgetInfo>(JsonExtension.Serialize(this));

        #region Данные для работы

        /// <summary>
        /// Периуд, за который отображаются данные
        /// </summary>
        [JsonIgnore]
        public Tuple<DateTime, TimeSpan> Period => PeriodsHelper.GetTimePeriod(PeriodType, PeriodDirectionType, PeriodShiftSize);

        /// <summary>
        /// Актуальные даты, за которые вытаскиваются данные
        /// </summary>
        [JsonIgnore]
        public Tuple<DateTime, DateTime> ActualDates => (FixedDates ?? new Tuple<DateTime, DateTime>(Period.Item1, Period.Item1 + Period.Item2));

        /// <summary>
        /// Размер текущего периода в итерациях (объединение двух полей - TimeSpanShiftDirection и Size)
        /// </summary>
        [JsonIgnore]
        public int PeriodShiftSizeUnion
        {
            get
            {
                // Folds direction and size into one signed number: Present gives 0, Last with size
                // 2 gives -(2+1) = -3, and Future with size 0 gives +1. The size is ignored while
                // the direction is Present.
                if (PeriodDirectionType != TimeSpanShiftDirection.Present) 
                    return (PeriodShiftSize + 1) * (PeriodDirectionType == TimeSpanShiftDirection.Last ? -1 : 1);

                return 0;
            }
            set
            {
                // This undoes the getter: -3 gives size 2 with Last, 1 gives size 0 with Future,
                // and 0 gives size 0 with Present.
                PeriodShiftSize = Math.Abs(value) - (value == 0 ? 0 : 1);
                PeriodDirectionType = value < 0 ? TimeSpanShiftDirection.Last : value > 0 ? TimeSpanShiftDirection.Future : TimeSpanShiftDirection.Present;
            }
        }


        /// <summary>
        /// Получить аналогичный виджет, с другим периодом
        /// </summary>
        /// <returns></returns>
        public WidgetInfo GetWidgetPrevPeriod()
        {
            var copy = Clone;

            // In PeriodShiftSizeUnion terms every case subtracts one. Present (0) becomes Last
            // size 0 (-1), Last size 0 (-1) becomes size 1 (-2), Future size 0 (1) becomes Present
            // (0), and Future size 3 (4) becomes size 2 (3).
            switch (copy.PeriodDirectionType)
            {
                case TimeSpanShiftDirection.Present:
                    copy.PeriodDirectionType = TimeSpanShiftDirection.Last;
                    copy.PeriodShiftSize = 0;
                    break;

                case TimeSpanShiftDirection.Last:
                    copy.PeriodShiftSize += 1;
                    break;

                case TimeSpanShiftDirection.Future:
                    // At size 0, stepping back from Future reaches Present rather than a negative
                    // size. The size stays 0, which matches Present's union value.
                    if (copy.PeriodShiftSize == 0)
                        copy.PeriodDirectionType = TimeSpanShiftDirection.Present;
                    else
                        copy.PeriodShiftSize -= 1;
                    break;
            }

            return copy;
        }

        #endregion


        /// <summary>
        /// Инфо о ренжде
        /// </summary>
        [JsonIgnore]
        public string ActualPeriodInfo
        {
            get
            {
                // Both labels are in local time and end one millisecond before the range end, so
                // the shown end date is the last instant inside the range.
                return FixedDates?.GetTimePeriodLabel() ?? Period.GetTimePeriodLabel();
            }
        }

        [JsonIgnore]
        public Tuple<DateTime, DateTime> FixedDates { get; set; }
    }
}
