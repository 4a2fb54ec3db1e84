/*
 * Field view kinds, numbered explicitly from -1 to 14.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
	public enum ViewFieldTypes
	{
		Untyped = -1,
		SimpleView = 0,
		ClientView = 1,
		Notification = 2,
		CallBackBlock = 3,
		Flags = 4,
		Comment = 5,
		BaseObjectView = 6,
		BaseObjectLiteView = 7,
		SummaryInfo = 8,
		SimpleWithTextDetail = 9,
		Icon = 10,
		TextPercentAndDetailMain = 11,
		TextPercentAndDetailAdditional = 12,
		CommentLeader = 13,
		SimpleWithIcon = 14,
		/// <summary>
		/// Has no explicit value, so it follows SimpleWithIcon and gets 15.
		/// </summary>
		ComplexObject,
	}
}
