using System;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Money;
using Xunit;
using MoneyConfig = DRADELIN.Base.Money.Config;

namespace Back.Tests.Base.Domain13
{
    /// <summary>
    /// A charge in a bonus category earns the client's bonus percent of its sum when its sum is set. Settings are
    /// put back afterwards.
    /// </summary>
    public class ChargeBonusTests : IDisposable
    {
        private readonly string[] saved = { MoneyConfig.EnableClientBonusesValue, MoneyConfig.CalculatedBonusesCategoriesIdsValue, MoneyConfig.RoundMoneyBonuses };

        public ChargeBonusTests()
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
    }
}
