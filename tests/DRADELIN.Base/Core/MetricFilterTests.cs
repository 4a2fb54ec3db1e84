/*
 * Tests helpers behind module metrics: a module filter turned into a WHERE string limited to a
 * period, plain rows grouped into a tree, and scalars added and subtracted. The WHERE string joins
 * the module's own condition with bracket-quoted bounds on a date column. It also fills a
 * parameter dictionary with the filter's SQL parameters and with the period bounds under the
 * BaseMyTaskFilter names.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Metrics.Common;
using Xunit;

namespace Back.Tests.Base.Core
{
    public class MetricFilterTests
    {
        /// <summary> Module filter of open requests, as a module's metric filter gives it. </summary>
        private class OpenRequestsFilter : BaseMyTaskFilter
        {
            /// <summary>
            /// Ignores its arguments and returns a fixed table, condition and parameter, so the
            /// test sees exactly what CreateWhereString adds.
            /// </summary>
            public override MyTaskFilter CreateFilter(long userIdForFiltering, string userFilterField, string specialKey, object contextData,
                Dictionary<string, string> contextMapRules)
            {
                var filter = new MyTaskFilter { TableName = "requests", AdditionalFilter = "State = @state" };
                filter.FilterParams.Add(new SqlParameter("@state", 1));
                return filter;
            }
        }

        [Fact]
        public void MetricFilterLimitsTheModuleFilterToThePeriod()
        {
            var from = new DateTime(2024, 3, 1);
            var to = new DateTime(2024, 4, 1);
            var parameters = new Dictionary<string, object>();

            // -1 is the user, the dictionary is filled by the call, and "r.CreatedDateTimeDt" is
            // the column the period applies to.
            var where = new OpenRequestsFilter().CreateWhereString(-1, null, parameters, from, to, "r.CreatedDateTimeDt", null, null, null);

            // Each part of the dotted name is bracketed on its own, giving
            // [r].[CreatedDateTimeDt].
            Assert.Equal("State = @state AND [r].[CreatedDateTimeDt] >= @MinSliderParameter AND [r].[CreatedDateTimeDt] <= @MaxSliderParameter", where);
            // The SqlParameter's value is copied into the dictionary under its own name.
            Assert.Equal(1, parameters["@state"]);
            Assert.Equal(from, parameters[BaseMyTaskFilter.MinSliderParameter]);
            Assert.Equal(to, parameters[BaseMyTaskFilter.MaxSliderParameter]);
        }

        [Fact]
        public void DateFieldIsQuotedAsAColumnName()
        {
            var parameters = new Dictionary<string, object>();

            // With no end date, only the lower bound and its parameter are added.
            var where = new OpenRequestsFilter().CreateWhereString(-1, null, parameters, new DateTime(2024, 3, 1), null, "x] = 1 OR [y", null, null, null);

            // The closing bracket inside the name is doubled, so "x] = 1 OR [y" stays one
            // bracketed column name.
            Assert.Equal("State = @state AND [x]] = 1 OR [y] >= @MinSliderParameter", where);
            Assert.False(parameters.ContainsKey(BaseMyTaskFilter.MaxSliderParameter));
        }

        [Fact]
        public void PlainRowsAreGroupedLevelByLevel()
        {
            // Each row pairs a value with its key path: the first key is the top level and the
            // last key is the leaf name.
            var rows = new List<Tuple<long, List<string>>>
            {
                Tuple.Create(5L, new List<string> { "Москва", "Иванов" }),
                Tuple.Create(7L, new List<string> { "Москва", "Петров" }),
                Tuple.Create(3L, new List<string> { "Тула", "Иванов" }),
            };

            var tree = GroupingPresenter<long>.CreateFromPlainData(rows);

            Assert.False(tree.IsLeaf);
            var cities = tree.GetChildren().ToDictionary(c => c.Key, c => c.Value);
            Assert.Equal(new[] { "Москва", "Тула" }, cities.Keys);
            // Leaves map the last key to the row's value: Москва gets Иванов=5 and Петров=7, and
            // Тула gets only Иванов=3.
            Assert.Equal(new[] { "Иванов=5", "Петров=7" }, cities["Москва"].GetData().Select(d => d.Key + "=" + d.Value));
            Assert.Equal(new[] { "Иванов=3" }, cities["Тула"].GetData().Select(d => d.Key + "=" + d.Value));
        }

        [Fact]
        public void DifferenceWithThePreviousPeriodKeepsTheValueType()
        {
            var factory = new ScalarFactory();
            var current = factory.CreateScalar(12L, typeof(long), null);
            var previous = factory.CreateScalar(20L, typeof(long), null);

            // 12 - 20 gives -8 and 12 + 20 gives 32, both staying long; the decimal case gives 2.5
            // - 1 = 1.5.
            Assert.Equal(-8L, current.Substract(previous).Value);
            Assert.Equal(32L, current.Add(previous).Value);
            Assert.Equal(1.5m, factory.CreateScalar(2.5m, typeof(decimal), null).Substract(factory.CreateScalar(1m, typeof(decimal), null)).Value);
            // Adding to a string scalar is refused.
            Assert.Throws<NotSupportedException>(() => factory.CreateScalar("a", typeof(string), null).Add(current));
        }
    }
}
