/*
 * Table cell kinds; no member has the value 4, since Flags is 3 and Phone is 5.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
	public enum TableCellTypes
	{
		Untyped = -1,
		Text = 0,
		Id = 1,
		BaseObject = 2,
		Flags = 3,
		Phone = 5,
		Email = 6,
		Passport = 7,
		Icon = 8,
	}
}
