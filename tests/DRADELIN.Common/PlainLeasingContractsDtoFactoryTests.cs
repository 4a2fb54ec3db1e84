/*
 * Builds the plain leasing contracts list's filter from empty query values and no branches, and
 * checks the type of one primary field.
 */
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Common.Modules.Contracts;
using Xunit;

namespace Back.Tests.CommonXL
{
    /// <summary>
    /// The plain leasing contracts list's filter.
    /// </summary>
    public class PlainLeasingContractsDtoFactoryTests
    {
        [Fact]
        public void MonitoringChangesFromDate_IsADateField()
        {
            var filter = new PlainLeasingContractsDtoFactory().GetFilter(new Dictionary<string, string>(), new List<FilialSimpleDTO>(), null);

            // Single also fails the test if the field is missing or appears more than once.
            Assert.Equal(FilterFieldTypes.Date, filter.PrimaryFields.Single(f => f.FieldId == "dateCircleCheckFrom").FieldType);
        }
    }
}
