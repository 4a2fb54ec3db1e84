/*
 * Builds a contract card from a bare Item whose properties are found by alias, sets the showroom
 * sale profit settings and runs the realisation totals. It then checks how the sale profit is
 * split between the loan and the showroom. The static Config values are set just before the call
 * and emptied in a finally block, so they are blanked even if the calculation throws.
 */
using System;
using System.Collections.Generic;
using RennoLio;
using Tortalor.Aquilon2.Core;
using Xunit;

namespace Back.Tests.CommonXL
{
    /// <summary>
    /// The sale results a contract in realisation stores.
    /// </summary>
    public class DogovorInfoTests
    {
        [Fact]
        public void RealisationProfit_TypeTwo_GivesTheLoanThePercentOfTheRemainingDebt()
        {
            var item = new Item { Properties = new Dictionary<long, Property>() };
            // Extra properties take keys from 1000 up, counted from the dictionary's size: the
            // first one after 107 gets 1001, so no key clashes with 107.
            void Add(Property p) => item.Properties.Add(item.Properties.Count + 1000, p);
            item.Properties.Add(107, new IntegerProperty { ID = 107, ObjectValue = 5L });
            Add(new TextProperty { Alias = "Alias_tarifa", StringValue = "zalog" });
            Add(new TextProperty { Alias = "paymentGraph", StringValue = "{\"BeginTotalPercentSumm\":1000}" });
            Add(new DateProperty { Alias = "saled_auto_date", ObjectValue = new DateTime(2024, 3, 1) });
            Add(new DoubleProperty { Alias = "sale_summ", ObjectValue = 500000.0 });
            Add(new DecimalProperty { Alias = "InSalonSumSt", ObjectValue = 420000m });
            foreach (var alias in new[] { "SaleProfitSt", "SaleProfitLoanSt", "SaleProfitSalonSt" })
                Add(new DecimalProperty { Alias = alias });
            Add(new IntegerProperty { Alias = "FactSaleProfitSt" });
            Add(new DateProperty { Alias = "SaledDateSt" });
            Add(new DoubleProperty { Alias = "SaleSummSt" });
            var contract = new Dogovor.DogovorInfo(item);
            Config.SalonSaledZalogProfitType = "1";
            Config.SalonSaledZalogProfitSummType = "2";
            Config.SalonSaledZalogProfitSummValue = "5";
            try
            {
                contract.CalculateRealisationTotalParams(0);
            }
            finally
            {
                Config.SalonSaledZalogProfitType = Config.SalonSaledZalogProfitSummType = Config.SalonSaledZalogProfitSummValue = "";
            }

            // Type 2 with value 5 gives the loan 5% of the graph's 1000, which is 50. The sale
            // brings 500000 − 420000 = 80000, and less those 50 that leaves 79950 for the
            // showroom.
            Assert.Equal(50m, contract.SaleProfitLoanSt);
            Assert.Equal(79950m, contract.SaleProfitSalonSt);
        }
    }
}
