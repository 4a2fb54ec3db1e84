using System.Collections.Generic;

namespace DRADELIN.Base.Metrics.ModuleMetrics.Requests
{
    /// <summary>
    /// Метрика "Заявки" на текущий момент: заявки, подходящие под фильтр, без периода.
    /// </summary>
    public class RequestInstantModuleMetric : RequestModuleMetric<RequestsMetricFilter>
    {
        /// <inheritdoc />
        public override string Id { get; } = "B69F07D1-98BF-49FE-BF08-E0C6E7DD9A61";

        /// <inheritdoc />
        public override string PresentationName { get; } = "Заявки";

        /// <inheritdoc />
        protected override string MetricSourceKey { get; } = NowDateKey;

        /// <inheritdoc />
        public override Dictionary<string, string> AppliableDateTimeMetricFields { get; } = new Dictionary<string, string>
        {
            { NowDateKey, "Текущий момент" },
        };
    }
}
