using System.Collections.Generic;
using DRADELIN.Base.Companies;
using Item = Tortalor.Aquilon2.Core.Item;
using Xunit;

namespace Back.Tests.Base.Companies
{
    /// <summary>
    /// A company is saved as XML in its core item's Description and read back from it.
    /// </summary>
    public class CompanyXmlTests
    {
        [Fact]
        public void NameWithAnAmpersandSurvivesSaveAndReload()
        {
            var saved = new Company { CompanyName = "Рога & Копыта", CompanyShortName = "Р&К", LK_CheckedAgreements = new List<string>() };

            var loaded = new Company(new Item { ID = 3, Description = saved.GetXml() });

            Assert.Equal("Рога & Копыта", loaded.CompanyName);
            Assert.Equal("Р&К", loaded.CompanyShortName);
        }
    }
}
