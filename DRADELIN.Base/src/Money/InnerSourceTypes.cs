/*
 * Inner money sources, numbered in steps of 100.
 */
namespace DRADELIN.Base.Money
{
	public enum InnerSourceTypes
	{
		None = 0,
		ClientAccount = 100,
		ContractDeposit = 200,
		ContractPrepayment = 300,
		ClientBonuses = 400,
		ContractBalance = 500
	}
}
