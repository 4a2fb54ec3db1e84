using DRADELIN.Base.Money;
using Xunit;

namespace Back.Tests.Base.Domain
{
    /// <summary>
    /// Money taken from an inner source (client account, contract prepayment, deposit, bonuses) to pay with: such a
    /// source may not go below zero, so a withdrawal larger than its balance pays only the balance.
    /// </summary>
    public class InnerSumTests
    {
        [Fact]
        public void AClientAccountIsNotOverdrawn()
        {
            var account = new InnerSumInfo { SourceType = InnerSourceTypes.ClientAccount, BeforeSum = 300, FlowSum = -500 };

            Assert.False(account.AviableNegativeBalance);
            Assert.Equal(300, account.ToPaymentMaxSum);
            Assert.Equal(-200, account.AfterSum);

            // An empty account pays nothing at all.
            var empty = new InnerSumInfo { SourceType = InnerSourceTypes.ContractPrepayment, BeforeSum = 0, FlowSum = -100 };
            Assert.Equal(0, empty.ToPaymentMaxSum);
        }

        [Fact]
        public void AWithdrawalWithinTheBalanceIsPaidInFull()
        {
            var account = new InnerSumInfo { SourceType = InnerSourceTypes.ClientAccount, BeforeSum = 300.004, FlowSum = -120.456 };

            // Sums are kept to the kopeck.
            Assert.Equal(300, account.BeforeSum);
            Assert.Equal(120.46, account.ToPaymentMaxSum);
            Assert.Equal(179.54, account.AfterSum);
        }
    }
}
