using System.Collections.Generic;
using DRADELIN.Base.FinTech.PDN;
using Xunit;

namespace Back.Tests.Base.Finance
{
    /// <summary>
    /// Debt-to-income ratio (PDN): the average monthly payment of a loan is the annuity on the urgent debt at PSK/12 a
    /// month over T months, plus arrears; of a credit card the larger of 10% of the debt and 5% of the limit. PDN is
    /// the payments over the income.
    /// </summary>
    public class PdnTests
    {
        [Fact]
        public void LoanPaymentIsTheAnnuityAndPdnItsShareOfIncome()
        {
            // r = 12%/12 = 1% a month; 100000 * 0.01 / (1 - 1.01^-12) = 8884.88; 8884.88 / 20000 = 44.424%.
            var loan = new PdnInfo { PSK = 12, T = 12, UrgentDebt = 100000, AvverageIncome = 20000 };

            Assert.Equal(8884.88, loan.CalcAveragePayment(), 2);
            Assert.Equal(0.444244, loan.CalcPdn(), 6);
            Assert.Equal(44.424, loan.RoundedPdnPercent);
        }

        [Fact]
        public void ArrearsAddToThePaymentAndAStoredPaymentWins()
        {
            var loan = new PdnInfo { PSK = 12, T = 12, UrgentDebt = 100000, Arrears = 1000, AvverageIncome = 20000 };
            Assert.Equal(9884.88, loan.AvveragePaymentForCalc, 2);

            loan.AvverragePaymentStatic = 5000;
            Assert.Equal(0.25, loan.CalcPdn(), 10);
        }

        [Fact]
        public void TotalPdnSumsPaymentsOverTheMeanIncome()
        {
            var loan = new PdnInfo { PSK = 12, T = 12, UrgentDebt = 100000, AvverageIncome = 20000 };
            // Credit card: max(1000 * 10%, 10000 * 5%) = 500.
            var card = new PdnInfo { IsCreditCard = true, UrgentDebt = 1000, CreditCardLimit = 10000, AvverageIncome = 30000 };
            Assert.Equal(500, card.CalcAveragePayment(), 10);

            var total = new TotalPdn(new List<PdnInfo> { loan, card });

            // (8884.88 + 500) / ((20000 + 30000) / 2) = 0.375395
            Assert.Equal(9384.88, total.TotalAvveragePayment, 2);
            Assert.Equal(25000, total.TotalAverageIncome, 10);
            Assert.Equal(0.375395, total.ResultPdn, 6);
        }

        [Fact]
        public void CardArrearsAddInFullToTheMinimumPayment()
        {
            // max(1000 * 10% + 200, 10000 * 5% + 200) = 700; 700 / 7000 = 10%.
            var card = new PdnInfo { IsCreditCard = true, UrgentDebt = 1000, CreditCardLimit = 10000, Arrears = 200, AvverageIncome = 7000 };
            Assert.Equal(0.1, card.CalcPdn(), 10);
        }

        [Fact]
        public void NoIncomeOrNoTermGivesZero()
        {
            Assert.Equal(0, new PdnInfo { PSK = 12, T = 12, UrgentDebt = 100000 }.CalcPdn());
            Assert.Equal(0, new PdnInfo { PSK = 12, T = 0, UrgentDebt = 100000, AvverageIncome = 1000 }.CalcAveragePayment());
            Assert.Equal(0, new TotalPdn().ResultPdn);
        }
    }
}
