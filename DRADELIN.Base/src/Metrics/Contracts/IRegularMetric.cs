using System;
using System.Collections.Generic;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.ModuleMetrics;

namespace DRADELIN.Base.Metrics.Contracts
{
    /// <summary>Регулярная метрика</summary>
    public interface IRegularMetric
    {
        /// <summary>Посчитать</summary>
        /// <param name="userIdForFiltering">Id пользователя, для которого считать</param> 
        IScalar Calculate(long userIdForFiltering, DateTime from, DateTime to);
        
        /// <summary>Посчитать список значений метрики с определенным размером шага и сдвигом начала измерения</summary>
        /// <param name="userIdForFiltering">Id пользователя, для которого считать</param> 
        /// <param name="from">Начало временного текущего диапазона</param>
        /// <param name="to">Конец временного текущего диапазона</param>
        /// <param name="unit">Единица размера шага</param>
        /// <param name="value">Размер шага</param>
        /// <param name="startDateShift">Сдвиг начала временного диапазона</param>
        Dictionary<DateTime, IScalar> CalculateList(long userIdForFiltering, DateTime from, DateTime to, DateTimeSqlRoundUnits unit, long value, TimeSpan startDateShift);

        /// <summary>
        /// Returns the item-level data for the from-to range.
        /// </summary>
        IEnumerable<SingleMetricDataItem> CalculateItems(long userIdForFiltering, DateTime from, DateTime to);
        /// <summary>
        /// Returns values grouped within the range, each with its group keys.
        /// </summary>
        List<Tuple<IScalar, List<string>>> CalculateGroups(long userIdForFiltering, DateTime from, DateTime to);
        /// <summary>
        /// The grouped form of CalculateList, keyed by the start of each step.
        /// </summary>
        Dictionary<DateTime, List<Tuple<IScalar, List<string>>>> CalculateListGroups(long userIdForFiltering, DateTime @from, DateTime to, DateTimeSqlRoundUnits unit, long value, TimeSpan startDateShift);
    }
}
