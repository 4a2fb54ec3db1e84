/*
 * Registers eight module metrics with the MetricsManager singleton. Each registration is a factory
 * lambda that builds a new metric object whenever it is invoked. None of them is available from
 * the manager until RegisterMetrics has run.
 */
using DRADELIN.Base.Integration;

using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Base.Metrics.ModuleMetrics.Calculations;
using DRADELIN.Base.Metrics.ModuleMetrics.PhoneCalls;
using DRADELIN.Base.Metrics.ModuleMetrics.Pays;
using DRADELIN.Base.Metrics.ModuleMetrics.Requests;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.Metrics.Contracts;


namespace DRADELIN.Common.Metrics
{
    public static class MetricsRegistrator
    {
        public static void RegisterMetrics()
        {
            MetricsManager.Instance.RegisterMetric(() => new PhoneCallModuleMetric());
            MetricsManager.Instance.RegisterMetric(() => new PaysModuleMetric());
            MetricsManager.Instance.RegisterMetric(() => new CalculationsModuleMetric());
            MetricsManager.Instance.RegisterMetric(() => new RequestInstantModuleMetric());
            MetricsManager.Instance.RegisterMetric(() => new RequestWorkingTimeChangedModuleMetric());

            // The three XP metrics are registered after the phone call, pay, calculation and
            // request metrics.
            MetricsManager.Instance.RegisterMetric(() => new XPContractModuleMetric());
            MetricsManager.Instance.RegisterMetric(() => new XPRealisationModuleMetric());
            MetricsManager.Instance.RegisterMetric(() => new XPSoldContractsModuleMetric());
        }
    }
}
