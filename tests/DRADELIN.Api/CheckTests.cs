using System;
using DRADELIN.Api;
using Tortalor.Aquilon2.Core;
using Xunit;

namespace Back.Tests.DradelinApi
{
    public class CheckTests
    {
        [Fact]
        public void CheckGivesNoReportWhenTheBaseCannotBeReached()
        {
            // The registration server's address and key are kept in the base (DbInfo AZ.regServer,
            // AZ.regKey); SQL Server is not on this machine and nothing listens on this port.
            BaseInfo.ConfigSettings.ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=back;Connect Timeout=1;User ID=sa;Password=x";

            Assert.ThrowsAny<Exception>(() => new Common().Check());
        }
    }
}
