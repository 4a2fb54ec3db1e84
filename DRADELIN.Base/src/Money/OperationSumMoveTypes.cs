/*
 * Which parts of an operation move: the sum, the commission or both.
 */
namespace DRADELIN.Base.Money
{
	public enum OperationSumMoveTypes
	{
		Untyped = 0,
		OnlySum = 1,
		SumAndComission = 2,
		OnlyComission = 3,
	}
}
