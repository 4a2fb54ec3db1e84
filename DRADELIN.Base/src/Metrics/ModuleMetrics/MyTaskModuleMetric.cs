using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Metrics.Contracts;

namespace DRADELIN.Base.Metrics.ModuleMetrics
{
    /// <summary>
    /// Метрики, за Data-сущность в которых берутся записи MyTask (таблица модуля с колонкой id)
    /// </summary>
    public abstract class MyTaskModuleMetric<TMetricFilter> : ModuleMetric<TMetricFilter, MyTaskFilter>
        where TMetricFilter : IMetricFilter<MyTaskFilter>, new()
    {
        /// <summary>
        /// MyTask tables count over their "id" column, as the task metrics do.
        /// </summary>
        protected override string ItemIdFieldString => "id";
    }
}
