using System;
using System.Collections.Generic;
using DRADELIN.Base.FinTech;
using Xunit;

namespace Back.Tests.Base.Domain
{
    /// <summary>
    /// Rates of a loan: PSK from the dated cash flow (the period rate that discounts the flow to zero, times 12),
    /// XIRR on a 365-day year, and VAT contained in a sum or added on top of it.
    /// </summary>
    public class RatesTests
    {
        [Fact]
        public void PskIsTheRateThatDiscountsTheFlowToZeroTimesTwelve()
        {
            // -10000 + 5500 / 1.1 + 6050 / 1.1^2 = 0, so 10% a period.
            var flow = new List<CashFlowItem>
            {
                new CashFlowItem { PaymentDate = new DateTime(2024, 1, 1), Sum = -10000 },
                new CashFlowItem { PaymentDate = new DateTime(2024, 1, 31), Sum = 5500 },
                new CashFlowItem { PaymentDate = new DateTime(2024, 3, 1), Sum = 6050 },
            };

            var psk = PSK.CalculatePSK(flow, out var i, out _, out _, out _, out _);

            Assert.Equal(10m, i);
            Assert.Equal(120m, psk);
            // A lone payment has no rate.
            Assert.Equal(0m, PSK.CalculatePSK(flow.GetRange(0, 1), out i, out _, out _, out _, out _));
        }

        [Fact]
        public void XirrOfOneYearIsTheAnnualGainAndAOneSidedFlowIsRefused()
        {
            var flow = new List<DiscountFlowItem>
            {
                new DiscountFlowItem { PaymentDate = new DateTime(2023, 1, 1), Sum = -10000 },
                new DiscountFlowItem { PaymentDate = new DateTime(2024, 1, 1), Sum = 11000 },
            };
            Assert.Equal(10, XIRR.CalculateXIRR(flow), 4);

            flow[0].Sum = 10000;
            Assert.Throws<ArgumentException>(() => XIRR.CalculateXIRR(flow));
        }

        [Fact]
        public void VatIsTakenOutOfASumOrAddedOnTop()
        {
            Assert.Equal(20, Nds.CalcNdsInSum(120));
            Assert.Equal(166.67, Nds.CalcNdsInSum(1000));
            Assert.Equal(200, Nds.CalcNdsUpper(1000));
            Assert.Equal(100, Nds.CalcNdsUpper(1000, 10));
            // No rate, no tax.
            Assert.Equal(0, Nds.CalcNdsInSum(120, 0));
            Assert.Equal(0, Nds.CalcNdsUpper(1000, 0));
        }
    }
}
