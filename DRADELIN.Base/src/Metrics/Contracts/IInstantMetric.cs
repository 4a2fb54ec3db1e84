/*
 * Computes a metric for one user id in three shapes: a single scalar, a sequence of data items, or
 * groups each pairing a scalar with a list of strings.
 */
using System.Collections.Generic;
using DRADELIN.Base.Metrics.Common;

namespace DRADELIN.Base.Metrics.Contracts
{
    /// <summary>Моментальная метрика</summary>
    public interface IInstantMetric
    {
        /// <summary>Посчитать</summary>       
        IScalar Calculate(long userIdForFiltering);
        IEnumerable<SingleMetricDataItem> CalculateItems(long userIdForFiltering);
        List<System.Tuple<IScalar, List<string>>> CalculateGroups(long userIdForFiltering);
    }
}
