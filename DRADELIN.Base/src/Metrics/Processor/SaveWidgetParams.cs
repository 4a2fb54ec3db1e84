/*
 * Carries the values of the "Metric.SaveWidget" form into SaveWidget. Each null nullable member
 * there becomes a default value, ExecutorType selects which of UserIds and RoleCodes is kept, and
 * the border values are used only when ValueBorderCheck is true.
 */
using System.Collections.Generic;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.Periods;
using DRADELIN.Base.Metrics.Widgets;

namespace DRADELIN.Base.Metrics.Processor
{
    /// <summary>
    /// Дто метода сохранения виджета
    /// </summary>
    public class SaveWidgetParams
    {
        public string Name { get; set; }
        public string MetricType { get; set; }
        public WidgetTypes WidgetType { get; set; }
        /// <summary>
        /// Only the values 1 (roles) and 2 (users) are acted on. Any other value clears both target
        /// lists.
        /// </summary>
        public long ExecutorType { get; set; }
        public List<long> UserIds { get; set; }
        public List<string> RoleCodes { get; set; }
        public long OwnerId { get; set; }
        public TimeSpanPeriodType? PeriodType { get; set; }
        public int? PeriodShift { get; set; }
        public AggregatorTypes AggregateType { get; set; }
        public string AggregateColumn { get; set; }
        public string Grouping { get; set; }
        public string DateTimeParam { get; set; }
        public string SqlFunction { get; set; }
        public bool CompareWithPrevious { get; set; }
        public DifferenceDetailedType? CompareGoodOrBad { get; set; }
        public DifferenceViewType? CompareDiffViewType { get; set; }
        public bool ValueBorderCheck { get; set; }
        public decimal? ValueBorderMin { get; set; }
        public decimal? ValueBorderMax { get; set; }
        public Dictionary<string, string> Filter { get; set; }
    }
}
