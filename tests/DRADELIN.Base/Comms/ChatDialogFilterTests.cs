using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Chat;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using Xunit;

namespace Back.Tests.Base.Comms
{
    /// <summary>
    /// The dialog list's saved filter becomes the query filter: the start-date range takes its lower bound from
    /// "от" and its upper bound, up to the end of that day, from "до".
    /// </summary>
    public class ChatDialogFilterTests
    {
        [Fact]
        public void DialogStartRangeEndsAfterTheChosenEndDay()
        {
            var values = new Dictionary<string, string> { { "dateDialogBeginFrom", "01.03.2020" }, { "dateDialogBeginTo", "05.03.2020" } };

            var filter = (TaskFilter)new ChatDialogsFactory().RestoreCollectionFilter("", new List<long>(), 0, new List<long>(), 0, new List<string>(), values, null, null, null, SortModes.DESC);

            Assert.Equal(" CreationTime > @beginDateFrom AND CreationTime < @beginDateTo", filter.AdditionalFilter);
            Assert.Equal(new DateTime(2020, 3, 1), filter.FilterParams.Single(p => p.ParameterName == "@beginDateFrom").Value);
            Assert.Equal(new DateTime(2020, 3, 6), filter.FilterParams.Single(p => p.ParameterName == "@beginDateTo").Value);
        }
    }
}
