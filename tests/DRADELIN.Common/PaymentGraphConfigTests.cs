/*
 * Checks that the third penalty start day is read from its own setting and not from the second.
 */
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using PaymentGraph = RennoLio.Config.PaymentGraph;
using Xunit;

namespace Back.Tests.CommonXL
{
    /// <summary>
    /// The penalty start days of the payment graph settings.
    /// </summary>
    public class PaymentGraphConfigTests
    {
        [Fact]
        public void ThirdPenaltyDay_ReadsTheThirdDaySetting()
        {
            var second = PaymentGraph.PaymentGraph_DayNumberPeny_Second;
            var third = PaymentGraph.PaymentGraph_DayNumberPeny_Third;
            // The two days get different values, so reading the second setting would give 10 and
            // fail. Both are saved first and put back in finally.
            PaymentGraph.PaymentGraph_DayNumberPeny_Second = "10";
            PaymentGraph.PaymentGraph_DayNumberPeny_Third = "30";
            try
            {
                Assert.Equal(30, PaymentGraph.GetPaymentGraph_DayNumberPeny_Third(ActivitiesTypes.Unspecified, ClientLegalStatusTypes.Person));
            }
            finally
            {
                PaymentGraph.PaymentGraph_DayNumberPeny_Second = second;
                PaymentGraph.PaymentGraph_DayNumberPeny_Third = third;
            }
        }
    }
}
