/*
 * Profit kinds; ProfitAndExpense is 3, the sum of Profit and Expense.
 */
namespace DRADELIN.Base.Money
{
	public enum ProfitTypes
	{
		Undefined = -1,
		None = 0,
		Profit = 1,
		Expense = 2,
		ProfitAndExpense = 3,
	}
}
