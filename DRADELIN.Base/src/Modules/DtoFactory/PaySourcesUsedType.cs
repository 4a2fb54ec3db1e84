/*
 * Contexts in which pay sources are used, implicitly numbered 0 to 3.
 */
namespace DRADELIN.Base.Modules.DtoFactory
{
	public enum PaySourcesUsedType
	{
		Filter,
		ClientOperations,
		CashPoint,
		ViewAll
	}
}
