/*
 * Checks that the realisation metric presents the group key "#DBITEM#:-3" with a null group as
 * "неизвестно".
 */
using DRADELIN.Common.Metrics.Contracts;
using Xunit;

namespace Back.Tests.CommonMetrics
{
    public class XPRealisationModuleMetricTests
    {
        /// <summary>
        /// The subclass exposes MapGroupPresentation through a public method, so the test can call
        /// it directly.
        /// </summary>
        private class Metric : XPRealisationModuleMetric
        {
            public string Presentation(string key, object group) => MapGroupPresentation(key, group);
        }

        [Fact]
        public void ContractsWithoutADocumentPackAreShownAsUnknown()
        {
            Assert.Equal("неизвестно", new Metric().Presentation("#DBITEM#:-3", null));
        }
    }
}
