/*
 * Checks that registering the metrics fills the MetricsManager singleton with eight templates, and
 * that CreateNewMetric hands out a new object of the template's type while throwing on an unknown
 * id.
 */
using System;
using System.Linq;
using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Common.Metrics;
using DRADELIN.Common.Metrics.Contracts;
using Xunit;

namespace Back.Tests.CommonMetrics
{
    public class MetricsRegistratorTests
    {
        [Fact]
        public void TheDashboardsMetricsAreRegisteredAndEachNewOneIsFresh()
        {
            // The registry is the program's singleton, filled once at the start.
            if (!MetricsManager.Instance.MetricTemplates.Any())
                MetricsRegistrator.RegisterMetrics();

            // Eight dashboard metrics are expected once registration has run.
            Assert.Equal(8, MetricsManager.Instance.MetricTemplates.Count());
            var template = MetricsManager.Instance.GetModuleMetric("94f65539-7efc-4ed6-a4bc-851e05e489b9");
            Assert.IsType<XPContractModuleMetric>(template);
            Assert.Equal("CurrentContractsModule", template.AppliableModuleId);

            var created = MetricsManager.Instance.CreateNewMetric(template.Id, null);
            Assert.IsType<XPContractModuleMetric>(created);
            // A created metric is a separate object from its template, so it is not shared with
            // the registry.
            Assert.NotSame(template, created);
            // An unknown id raises a plain Exception, since Assert.Throws matches the exact type
            // and not a subtype.
            Assert.Throws<Exception>(() => MetricsManager.Instance.CreateNewMetric("no such metric", null));
        }
    }
}
