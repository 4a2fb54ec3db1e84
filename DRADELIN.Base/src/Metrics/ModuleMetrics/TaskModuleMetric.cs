using OBBELOR.Libs.Services.Tasks;
using DRADELIN.Base.Metrics.Contracts;


namespace DRADELIN.Base.Metrics.ModuleMetrics
{
    /// <summary>
    /// Кора метрики, за Data-сущность в которых берутся задачи
    /// </summary>
    /// <typeparam name="TMetricFilter"></typeparam>
    public abstract class TaskModuleMetric<TMetricFilter> : ModuleMetric<TMetricFilter, TaskFilter>
        where TMetricFilter : IMetricFilter<TaskFilter>, new()
    {
        #region Основные методы

        /// <summary>
        /// Task metrics count over the literal "id" field of the task filter.
        /// </summary>
        protected override string ItemIdFieldString => "id";

        #endregion
    }
}
