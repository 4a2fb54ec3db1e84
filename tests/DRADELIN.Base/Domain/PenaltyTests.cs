using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Money;
using DRADELIN.Base.Money.Peny;
using Xunit;
using MoneyConfig = DRADELIN.Base.Money.Config;

namespace Back.Tests.Base.Domain
{
    /// <summary>
    /// Penalty on an incoming charge still owed: a day rate on the sum owed for each day late, the first rate from
    /// the first interval's day, the second rate once the second interval is reached (for all days, or only for its
    /// own days when the intervals are summed). Settings are put back afterwards.
    /// </summary>
    public class PenaltyTests : IDisposable
    {
        private readonly string[] saved = { MoneyConfig.CalculatedPenyPercent1Value, MoneyConfig.CalculatedPenyPercent2Value,
            MoneyConfig.StartDayAccrualPeny1Value, MoneyConfig.StartDayAccrualPeny2Value, MoneyConfig.PenyCalculationMethodValue };

        private static readonly DateTime Due = new DateTime(2024, 3, 1);

        public PenaltyTests()
        {
            MoneyConfig.CalculatedPenyPercent1Value = "0.1";
            MoneyConfig.CalculatedPenyPercent2Value = "0.2";
            MoneyConfig.StartDayAccrualPeny1Value = "1";
            MoneyConfig.StartDayAccrualPeny2Value = "31";
            Method("0");
        }

        public void Dispose()
        {
            MoneyConfig.CalculatedPenyPercent1Value = saved[0];
            MoneyConfig.CalculatedPenyPercent2Value = saved[1];
            MoneyConfig.StartDayAccrualPeny1Value = saved[2];
            MoneyConfig.StartDayAccrualPeny2Value = saved[3];
            Method(saved[4]);
        }

        // The method is read once and kept, so the kept value is dropped when the setting changes.
        private static void Method(string value)
        {
            MoneyConfig.PenyCalculationMethodValue = value;
            typeof(MoneyConfig).GetField("_penyCalculationMethod", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, CalculationMethodPeny.Undefined);
        }

        private static CalculationInfo Charge(double directionSum) => new CalculationInfo { AccountingDate = Due, DirectionSum = directionSum };

        private static double Penalty(DateTime paymentDate, params CalculationInfo[] charges) =>
            CalculationPeny.Execute(paymentDate, charges.ToList(), new List<long> { 0 }).Sum(x => x.PenySum);

        [Fact]
        public void OwedChargeGetsTheDayRateAndPastTheSecondIntervalTheSecondRateForAllDays()
        {
            var charge = Charge(1000);
            var peny = CalculationPeny.Execute(Due.AddDays(10), new List<CalculationInfo> { charge, Charge(-1000) }, new List<long> { 0 }).Single();

            // 10 days * 0.1% of 1000; the outgoing charge gets none.
            Assert.Equal(10, peny.DelayDays);
            Assert.Equal(10, peny.PenySum, 6);
            Assert.Equal(1000, peny.ToPaymentSum);
            // 40 days reach the second interval: 40 * 0.2% of 1000.
            Assert.Equal(80, Penalty(Due.AddDays(40), charge), 6);
            // A penalty already charged up to a date counts from that date; none before it.
            charge.LastAccrualPenyDate = Due.AddDays(5);
            Assert.Equal(5, Penalty(Due.AddDays(10), charge), 6);
            Assert.Empty(CalculationPeny.Execute(Due.AddDays(5), new List<CalculationInfo> { charge }, new List<long> { 0 }));
        }

        [Fact]
        public void SummedIntervalsChargeEachRateForItsOwnDays()
        {
            Method("1");

            // 30 days at 0.1% and 10 days at 0.2% of 1000.
            Assert.Equal(50, Penalty(Due.AddDays(40), Charge(1000)), 6);
        }

        [Fact]
        public void OverlappingIntervalsAreRefused()
        {
            MoneyConfig.StartDayAccrualPeny2Value = "1";

            var e = Assert.Throws<Exception>(() => Penalty(Due.AddDays(10), Charge(1000)));
            Assert.Equal("Второй интервал начисления пени должен быть больше первого", e.Message);
        }
    }
}
