/*
 * Widget kinds numbered 1 to 4, so the default 0 has no member.
 */
namespace DRADELIN.Base.Metrics.Widgets
{
	public enum WidgetTypes
	{
		SimpleValue = 1,
		DetailValue = 2,
		Chart = 3,
		Table = 4
	}
}
