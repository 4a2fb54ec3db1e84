/*
 * A notification kind with only one member, Common, at 0.
 */
namespace DRADELIN.Base.Notifications
{
	public enum NotificationCommonTypes
	{
		Common = 0
	}
}
