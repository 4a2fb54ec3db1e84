/*
 * Actions an import rule can apply to a payment, numbered 0 to 4.
 */
namespace DRADELIN.Base.Money
{
	public enum ImportPaymentRuleAction
	{
		Load = 0,
		Skip = 1, 
		MoneyMoveOperationRule = 2,
		AppendToClientAccount = 3,
		SearchByClientFio = 4,
	}
}
