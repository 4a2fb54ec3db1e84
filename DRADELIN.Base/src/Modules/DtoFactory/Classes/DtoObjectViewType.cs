/*
 * View kinds for DTOs; ToolTip through CustomView are implicitly numbered 3 to 6.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
	public enum DtoObjectViewType
	{
		Unknown = -1,
		ContexView = 0,
		LiteView = 1,
		PrimaryView = 2,
		ToolTip,
		KanbanCard,
		PrimaryEdit,
		CustomView,
	}
}
