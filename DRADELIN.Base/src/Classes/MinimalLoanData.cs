/*
 * Carries a loan's sum, period and percent per period together.
 */
namespace DRADELIN.Base.Classes
{
    public class MinimalLoanData
    {
        public long LoanSum { get; set; }
        public long LoanPeriod { get; set; }
        public double LoanPercentInPeriod { get; set; }
    }
}
