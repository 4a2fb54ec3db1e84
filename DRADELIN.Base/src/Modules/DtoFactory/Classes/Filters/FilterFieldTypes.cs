/*
 * Filter field kinds; CheckedList through Flags are implicitly numbered 4 to 8, just before
 * CompanyList at 9.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Classes.Filters
{
	public enum FilterFieldTypes
	{
		Untyped = 0,
		Text = 1,
		Combobox = 2,
		Date = 3,
		CheckedList,
		FilialsList,
		FilialsCheckedList,
		CheckBox,
		Flags,
		CompanyList = 9
	}
}
