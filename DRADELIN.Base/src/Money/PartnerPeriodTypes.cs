/*
 * Partner settlement periods, with Untyped at -1 and EveryDay at 0.
 */
namespace DRADELIN.Base.Money
{
	public enum PartnerPeriodTypes
	{
		Untyped = -1,
		EveryDay = 0,
		LastDayInMonth = 1,
		EveryMonday = 2,
		EveryFriday = 3,
		EveryHalfMonthAndLastDayInMonth = 4,
		EveryHalfMonthAndFirstDayInMonth = 5,
	}
}
