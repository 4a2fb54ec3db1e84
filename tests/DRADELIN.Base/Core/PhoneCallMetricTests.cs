/*
 * Tests the SQL that PhoneCallModuleMetric produces, through a subclass whose Execute records each
 * query and its parameters and returns the default value instead of running anything. Calculate,
 * CalculateGroups and CalculateList each build the aggregate and the WHERE clause from the metric
 * settings, its module filter, the user and the period, and hand every query to Execute. The cases
 * cover a grouped sum over a period, an instant count with no period, unknown groupings and
 * columns, and splitting a period into steps.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Metrics.Common;
using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Base.Metrics.ModuleMetrics.PhoneCalls;
using Xunit;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// The telephony metric builds its SQL (aggregate, groupings, module filter, period) and hands it to Execute;
    /// the queries are caught there instead of going to the server.
    /// </summary>
    public class PhoneCallMetricTests
    {
        /// <summary>
        /// Every query reaches this override, so Queries holds them in call order.
        /// </summary>
        private class CapturedMetric : PhoneCallModuleMetric
        {
            public readonly List<Tuple<string, Dictionary<string, object>>> Queries = new List<Tuple<string, Dictionary<string, object>>>();

            protected override T Execute<T>(string sql, Dictionary<string, object> parameters, Func<SqlCommand, T> read)
            {
                Queries.Add(Tuple.Create(sql, parameters));
                // Every calculated value therefore comes from a default result, and the first step
                // reads back as 0.
                return default(T);
            }
        }

        private static readonly DateTime From = new DateTime(2026, 1, 15, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime To = new DateTime(2026, 3, 20, 0, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void GroupedSumForAPeriodIsLimitedToFilialUserAndPeriod()
        {
            // Only the talk-duration grouping is known; the other name is dropped, as the single
            // g0 column shows.
            var metric = new CapturedMetric
            {
                Groupings = new List<string> { PhoneCallModuleMetric.TalkDurationGroupingKey, "no such grouping" },
                ScalarExtractor = new ScalarData { AggregatorType = AggregatorTypes.Sum, AggregationKey = "TalkDuration" }
            };
            // The filial list is a JSON array written inside a string; its 3 becomes @filial0 as a
            // long.
            metric.SetFilter("{\"Filials\":\"[3]\"}", null);

            // User 7 adds a UserCode condition; -1 in the other tests adds none.
            metric.CalculateGroups(7, From, To);

            var sql = metric.Queries.Single().Item1;
            var parameters = metric.Queries.Single().Item2;
            Assert.StartsWith("SELECT SUM(CASE WHEN DisconnectedDateTimeDt <= @parameterMinimumTimeScalar THEN 0 ", sql);
            // The grouping CASE serves both as the g0 column and as the GROUP BY expression, and
            // the period bounds apply to CreatedDateTimeDt.
            Assert.Contains(" ELSE '2' END AS g0 FROM PhoneCall WHERE  ((FilialCode = @filial0)) AND ((CallStateSh <> @preCreated)) AND ((UserCode = @userForFiltering))"
                            + " AND [CreatedDateTimeDt] >= @MinSliderParameter AND [CreatedDateTimeDt] <= @MaxSliderParameter GROUP BY CASE WHEN DisconnectedDateTimeDt <= @parameterMinimumTime THEN '-1'", sql);
            Assert.EndsWith("ELSE '2' END", sql);
            Assert.Equal(3L, parameters["@filial0"]);
            Assert.Equal(7L, parameters["@userForFiltering"]);
            Assert.Equal(From, parameters[BaseMyTaskFilter.MinSliderParameter]);
            Assert.Equal(To, parameters[BaseMyTaskFilter.MaxSliderParameter]);
            Assert.True(parameters.ContainsKey("@parameterMinimumTime") && parameters.ContainsKey("@parameterMinimumTimeScalar"));
        }

        [Fact]
        public void InstantMetricCountsWithoutPeriodAndUnknownColumnOrGroupingsAreRefused()
        {
            // The now-date key makes the metric instant, so no period condition is added even
            // though dates are passed.
            var metric = new CapturedMetric { MetricDateTimeField = ModuleMetric.NowDateKey };

            metric.Calculate(-1, From, To);

            Assert.Equal(MetricTypes.Instant, metric.MetricType);
            Assert.Equal("SELECT COUNT(id) FROM PhoneCall WHERE  ((CallStateSh <> @preCreated))", metric.Queries.Single().Item1);
            Assert.False(metric.Queries.Single().Item2.ContainsKey(BaseMyTaskFilter.MinSliderParameter));

            metric.Groupings = new List<string> { "no such grouping" };
            // With only unknown groupings, nothing is queried and the result is empty.
            Assert.Empty(metric.CalculateGroups(-1));
            Assert.Single(metric.Queries);

            metric.ScalarExtractor = new ScalarData { AggregatorType = AggregatorTypes.Max, AggregationKey = "UserCode" };
            // A Max over UserCode is refused rather than queried.
            Assert.Throws<InvalidOperationException>(() => metric.Calculate(-1));
        }

        [Fact]
        public void PeriodIsSplitIntoStepsAndTheLastIsCutAtItsEnd()
        {
            var metric = new CapturedMetric();

            // Monthly steps of 1 from 15 Jan give starts on 15 Jan, 15 Feb and 15 Mar.
            var values = metric.CalculateList(-1, From, To, DateTimeSqlRoundUnits.Month, 1, TimeSpan.Zero);

            Assert.Equal(new[] { From, From.AddMonths(1), From.AddMonths(2) }, values.Keys);
            var bounds = metric.Queries.Select(q => Tuple.Create(q.Item2[BaseMyTaskFilter.MinSliderParameter], q.Item2[BaseMyTaskFilter.MaxSliderParameter])).ToList();
            Assert.Equal(Tuple.Create<object, object>(From.AddMonths(1), From.AddMonths(2)), bounds[1]);
            // The last step runs from 15 Mar to To, which is 20 Mar, not a full month.
            Assert.Equal(Tuple.Create<object, object>(From.AddMonths(2), To), bounds[2]);
            Assert.Equal(0L, values[From].Value);
            // A step count of 0 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => metric.CalculateList(-1, From, To, DateTimeSqlRoundUnits.Day, 0, TimeSpan.Zero));
        }
    }
}
