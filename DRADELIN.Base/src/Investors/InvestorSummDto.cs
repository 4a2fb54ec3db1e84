/*
 * Carries an investment sum's values for sending to the server, with no core item behind it. Id
 * and the reference ids default to -1. An Id below zero makes
 * InvestorSummItemFactory.SaveInvestorSumm create a new core item instead of loading an existing
 * one. Delete only sets NeedDelete and IsChanged, so nothing is removed until some caller acts on
 * those flags.
 */
namespace DRADELIN.Base.Investors
{
    public class InvestorSummDto
    {
        public long Id { get; set; } = -1;

        public long DogovorId { get; set; } = -1;

        public long SummState { get; set; } = -1;

        /// <summary>
        /// Uses the same code-to-label table as InvestorSumm.StateTitle.
        /// </summary>
        public string StateTitle
        {
            get
            {
                var result = "";
                switch (SummState)
                {
                    case 0:
                        result = "используются";
                        break;
                    case 1:
                        result = "начислены проценты";
                        break;
                    case 2:
                        result = "проценты оплачены";
                        break;
                    case 3:
                        result = "не используются";
                        break;
                }
                return result;
            }
        }

        public long PercentSumm { get; set; }

        public long CalculationId { get; set; } = -1;

        public long InvestorId { get; set; } = -1;

        public Investor Investor
        {
            get
            {
                Investor result;

                if (!Config.InvestorsCache.TryGetValue(InvestorId, out result))
                {
                    return null;
                }

                return result;
            }
        }

        public long Summ { get; set; }

        public long SummPrev { get; set; }

        public bool NeedDelete { get; set; }

        public void Delete()
        {
            NeedDelete = true;
            IsChanged = true;
        }

        public bool IsChanged { get; set; }
    }
}
