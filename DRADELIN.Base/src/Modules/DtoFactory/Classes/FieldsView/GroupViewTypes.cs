/*
 * Layouts for field groups; SummaryInfo is 4 and CallInfo is 5.
 */
namespace DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView
{
	public enum GroupViewTypes
	{
		PanelList = 0,
		DoublePanelList = 1,
		LinkedPanels = 2,
		NumbersGroup = 3,
		SummaryInfo,
		CallInfo,
	}
}
