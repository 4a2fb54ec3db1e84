/*
 * Payment object kinds, numbered one after another from commodity at 1 to csiContributions at 25.
 * No member has the value 0, so default(PaymentObjectTypes) is unnamed.
 */
namespace DRADELIN.Base.Money
{
	public enum PaymentObjectTypes
	{
		commodity = 1,
		excise,
		job,
		service,
		gamblingBet,
		gamblingPrize,
		lottery,
		lotteryPrize,
		intellectualActivity,
		payment,
		agentCommission,
		composite,
		another,
		proprietaryLaw,
		nonOperatingIncome,
		otherContributions,
		merchantTax,
		resortFee,
		deposit,
		consumption,
		soleProprietorCPIContributions,
		cpiContributions,
		soleProprietorCMIContributions,
		cmiContributions,
		csiContributions,
        /// <summary>
        /// Set explicitly to 26, which is the same value it would get implicitly after
        /// csiContributions at 25.
        /// </summary>
        casinoPayment = 26
    }
}
