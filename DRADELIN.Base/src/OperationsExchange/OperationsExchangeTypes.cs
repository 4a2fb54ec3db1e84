/*
 * Exchange kinds; CashPoint is 10, leaving a gap after Operations at 0.
 */
namespace DRADELIN.Base.OperationsExchange
{
	public enum OperationsExchangeTypes
	{
		Operations = 0,
		CashPoint = 10
	}
}
