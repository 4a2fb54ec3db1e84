/*
 * What to do with an imprest over-sum; Undefined is 0.
 */
namespace DRADELIN.Base.Money
{
	public enum ImprestOverSumActionTypes
	{
		Undefined = 0,
		ReturnToCompany = 1,
		CreateNewImprest = 2,
		ReturnToUser = 3
	}
}
