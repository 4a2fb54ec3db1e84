/*
 * Carries widget groups for display: MetricGroupDto holds a group's Id, name, edit flag and its
 * MetricWidgetDto list. Each widget holds its current and previous values, group details, and the
 * diff view and grouping options.
 */
using System.Collections.Generic;
using DRADELIN.Base.Metrics.Widgets;
using DRADELIN.Base.Modules.DtoFactory.Classes;

namespace DRADELIN.Base.Modules.DtoFactory.Metrics
{
    public class MetricWidgetDto
    {
        /// <summary>
        /// All list and dictionary properties stay null until assigned.
        /// </summary>
        public MetricWidgetDto() {}

        //Данные загружены
        public bool DataLoaded { get; set; }

        //Идентификатор виджета
        public string WidgetGuid { get; set; }

        //Наименование
        public string Name { get; set; }
        // Идентификатор метрики
        public long MetricId { get; set; }

        //Текущее значение
        public FieldViewDto CurrentValue { get; set; }

        public FieldViewDto PreviousValue { get; set; }

        public List<FieldViewDto> GroupDetails { get; set; }

        public DifferenceViewType DiffViewType { get; set; }

        public string GroupField { get; set; }

        public Dictionary<int, string> AppliableDiffViewType { get; set; }

        public Dictionary<string, string> AppliableGrouping { get; set; }

        public WidgetInfo WidgetInfoFull { get; set; }
    }

    public class MetricGroupDto
    {
        public MetricGroupDto() {}

        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Null until assigned; the constructor creates no list.
        /// </summary>
        public List<MetricWidgetDto> Widgets { get; set; }

        public bool AllowEdit { get; set; }
    }
}
