using System.Collections.Generic;

namespace DRADELIN.Base.Metrics.ModuleMetrics.Requests
{
    /// <summary>
    /// Метрика "Заявки" за период по времени изменения рабочего статуса заявки.
    /// </summary>
    public class RequestWorkingTimeChangedModuleMetric : RequestModuleMetric<RequestsMetricFilter>
    {
        private const string WorkingStateChangedTimeKey = "#ALIAS#:WorkingStateChangedTime";

        /// <inheritdoc />
        public override string Id { get; } = "7708CF31-AACF-41F5-8F43-849993810816";

        /// <inheritdoc />
        public override string PresentationName { get; } = "Заявки (изменение статуса)";

        /// <inheritdoc />
        protected override string MetricSourceKey { get; } = WorkingStateChangedTimeKey;

        /// <summary>
        /// The working-state change time is written in local time (DateTime.Now).
        /// </summary>
        protected override bool IsMetricSourceUtc { get; } = false;

        /// <inheritdoc />
        public override Dictionary<string, string> AppliableDateTimeMetricFields { get; } = new Dictionary<string, string>
        {
            { WorkingStateChangedTimeKey, "Изменение рабочего статуса" },
        };
    }
}
