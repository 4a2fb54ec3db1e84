/*
 * Loads MetricData rows from the table named by MetricData.TableName through the inherited filter
 * machinery. GetByIds turns a set of ids into an equality condition on the metricDataId column and
 * runs it in the caller's transaction, if one is given.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.Metrics.Dal
{
    public class MetricDataItemsFactory : DefaultMyVerySmartTaskItemsFactory<MetricData, long>
    {
        protected override string TableName => MetricData.TableName;

        /// <summary>
        /// Metrics with the given ids; each id is asked once, and no ids give an empty list.
        /// </summary>
        public IEnumerable<MetricData> GetByIds(IEnumerable<long> ids, IDbTransaction transaction = null)
        {
            var list = (ids ?? Enumerable.Empty<long>()).Distinct().ToList();
            if (list.Count == 0)
                return new List<MetricData>();

            var filter = NewFilter;
            var builder = new StringBuilder();
            AppendFilter(filter, builder, list, Conditions.Equal, "metricDataId", nameof(MetricData.Id));
            // The id condition is appended to AdditionalFilter, so any text NewFilter already
            // carries is kept.
            filter.AdditionalFilter += builder;
            return GetByFilter(filter, transaction);
        }
    }
}
