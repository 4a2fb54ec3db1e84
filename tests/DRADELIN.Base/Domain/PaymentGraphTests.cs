using System;
using System.Linq;
using DRADELIN.Base.FinTech.PaymentGraph;
using Xunit;

namespace Back.Tests.Base.Domain
{
    /// <summary>
    /// A loan's payment graph built from its settings: payment dates stepped by the interval type, the days of each
    /// period counted with both ends, percent on the saldo at the day rate (a month rate over 30 days).
    /// </summary>
    public class PaymentGraphTests
    {
        private static PaymentGraphSettings Loan(PaymentGraphTypes type, decimal sum, decimal monthPercent, int periods) =>
            new PaymentGraphSettings
            {
                GraphType = type, Summ = sum, PeriodPercent = monthPercent, CountPeriods = periods, PeriodType = PayPeriodType.Month,
                PaymentIntervalType = PaymentIntervalTypes.FixedDateInMonth,
                OpenedDate = new DateTime(2024, 1, 15), FirstPaymentDate = new DateTime(2024, 2, 15)
            };

        [Fact]
        public void DifferentiatedGraphPaysEqualBaseSumsAndPercentOnTheSaldoForTheDays()
        {
            var graph = PaymentGraphInfo.CreateGraph(Loan(PaymentGraphTypes.Differ, 30000, 3, 3), null, false, false, 0, 0, out var error);

            Assert.Equal("", error);
            Assert.Equal(new[] { new DateTime(2024, 2, 15), new DateTime(2024, 3, 15), new DateTime(2024, 4, 15) }, graph.Items.Select(x => x.PaymentDate));
            Assert.Equal(new[] { 32, 29, 31 }, graph.Items.Select(x => x.CountDays));
            // 0.1% a day: 30000 * 3.2%, 20000 * 2.9%, 10000 * 3.1%.
            Assert.Equal(new[] { 960m, 580m, 310m }, graph.Items.Select(x => x.PercentSumm));
            Assert.Equal(new[] { 10000m, 10000m, 10000m }, graph.Items.Select(x => x.BaseSumm));
            Assert.Equal(new[] { 20000m, 10000m, 0m }, graph.Items.Select(x => x.Saldo));
            Assert.Equal(31850m, graph.BeginTotalSumm);
            // Without the central bank rule PSK is the period rate times 365 / 30.
            Assert.Equal(36.5m, graph.PSK);
        }

        [Fact]
        public void AGraphIsFullyPaidOnlyWhenEveryItemHasItsOperation()
        {
            var graph = PaymentGraphInfo.CreateGraph(Loan(PaymentGraphTypes.Differ, 30000, 3, 3), null, false, false, 0, 0, out var error);

            // A new graph's items carry no operation (id 0): nothing is paid yet.
            Assert.False(graph.FullPayment);
            graph.Items.ForEach(x => x.OperationId = 7);
            Assert.True(graph.FullPayment);
        }

        [Fact]
        public void SinglePaymentChargesThirtyDaysAMonth()
        {
            var graph = PaymentGraphInfo.CreateGraph(Loan(PaymentGraphTypes.SinglePay, 30000, 5, 1), null, false, false, 0, 0, out var error);

            var item = graph.Items.Single();
            Assert.Equal(30, item.CountDays);
            Assert.Equal(1500m, item.PercentSumm);
            Assert.Equal(31500m, item.TotalSumm);
            Assert.Equal(0m, item.Saldo);
        }

        [Fact]
        public void APartPaymentBeforeAGraphIsSetPaysPercentsThenBodyWithVatOnTop()
        {
            var payment = new KassaPaymentInfo
            {
                PaymentType = FactPaymentTypes.ByGraph, AccountingType = PaymentAccountingTypes.PercentsPenyBase,
                CurrentSum = 600, CompanyNds = 20, NeedCalcNds = true
            };
            payment.PaymentItems.Add(new PaymentGraphItem { BaseSumm = 1000, PercentSumm = 100 });

            payment.RecalcCurrentSum();

            // 600 of 1100 due: percents 100, body 500, and 20% VAT on the 600.
            Assert.Equal(FactPaymentTypes.PartPay, payment.CurrentPaymentType);
            Assert.Equal(100m, payment.PartPercentSumm);
            Assert.Equal(500m, payment.PartBaseSumm);
            Assert.Equal(120m, payment.Nds);
        }

        [Fact]
        public void FlatGraphWithMoreFixedPaymentsThanDatesIsRefused()
        {
            // 30000 / 5000 = 6 fixed payments, but only 3 dates.
            var graph = PaymentGraphInfo.CreateGraph(Loan(PaymentGraphTypes.Flat, 30000, 3, 3), null, false, false, 500, 5000, out var error);

            Assert.Null(graph);
            Assert.Equal("не удается расчитать кол-во периодов оплаты", error);
        }
    }
}
