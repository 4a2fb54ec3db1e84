using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.PaymentRequests;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using Xunit;
using CompaniesConfig = DRADELIN.Base.Companies.Config;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// A payment request's row in the list: each column shows its own field. The company buffer is empty here
    /// and put back afterwards.
    /// </summary>
    public class PaymentRequestDtoFactoryTests : IDisposable
    {
        private readonly Dictionary<long, Company> companies = CompaniesConfig.CompaniesBuffer;

        public PaymentRequestDtoFactoryTests()
        {
            CompaniesConfig.CompaniesBuffer = new Dictionary<long, Company>();
        }

        public void Dispose()
        {
            CompaniesConfig.CompaniesBuffer = companies;
        }

        [Fact]
        public void RowShowsTheApprovalStatusInItsColumn()
        {
            // The factory is internal to its assembly.
            var factory = (BaseDtoFactory)Activator.CreateInstance(typeof(BaseDtoFactory).Assembly.GetType("DRADELIN.Base.Modules.DtoFactory.PaymentRequests.PaymentRequestDtoFactory"));
            var columns = factory.GetColumns();
            var item = new PaymentRequest { MoneyDescription = "Rent for May", AggregatedSecurityStatusString = "Approved" };

            var row = factory.RenderTableRow(null, CommonPermitionLevels.Extended, item, out _);

            Assert.Equal("Approved", row.Cells.Single(c => c.ColumnId == columns.Single(x => x.SortProperty == "AggregatedSecurityStatusCode").Id).Value);
        }
    }
}
