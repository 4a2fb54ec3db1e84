using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Money;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using Xunit;
using MoneyConfig = DRADELIN.Base.Money.Config;

namespace Back.Tests.Base.Domain
{
    /// <summary>
    /// A charge in a bonus category earns the client's bonus percent of its sum when its sum is set; the charge
    /// list's saved filter gives the query its accounting-date range. Settings are put back afterwards.
    /// </summary>
    public class ChargeTests : IDisposable
    {
        private readonly string[] saved = { MoneyConfig.EnableClientBonusesValue, MoneyConfig.CalculatedBonusesCategoriesIdsValue, MoneyConfig.RoundMoneyBonuses };

        public ChargeTests()
        {
            MoneyConfig.EnableClientBonusesValue = "1";
            MoneyConfig.CalculatedBonusesCategoriesIdsValue = "7";
            MoneyConfig.RoundMoneyBonuses = "0";
        }

        public void Dispose()
        {
            MoneyConfig.EnableClientBonusesValue = saved[0];
            MoneyConfig.CalculatedBonusesCategoriesIdsValue = saved[1];
            MoneyConfig.RoundMoneyBonuses = saved[2];
        }

        [Fact]
        public void ChargeThatNoLongerEarnsBonusesKeepsNoneOnANewSum()
        {
            // Object1 holds the category id as a loaded charge has it.
            var charge = new CalculationInfo { Direction = MoneyDirection.In, Object1 = 7, ClientBonusPercentForCalculation = 3 };
            charge.SetCalculationSum(1000, -1, "", 0);
            Assert.Equal(30, charge.CalculatedBonuses);

            charge.ClientBonusPercentForCalculation = 0;
            charge.SetCalculationSum(1200, -1, "", 0);

            Assert.Equal(0, charge.CalculatedBonuses);
        }

        [Fact]
        public void SavedChargeListFilterEndsAfterTheChosenEndDay()
        {
            var values = new Dictionary<string, string> { { "dateMoneyMoveEnd", "05.03.2020" } };

            var filter = (TaskFilter)new CalculationItemsFactory().RestoreCollectionFilter("", new List<long>(), 0, new List<long>(), 0, new List<string>(), values, null, null, null, SortModes.DESC);

            Assert.Contains(" and factCreationDate < @dateEnd", filter.AdditionalFilter);
            Assert.Equal(new DateTime(2020, 3, 6), filter.FilterParams.Single(p => p.ParameterName == "@dateEnd").Value);
        }
    }
}
