/*
 * Notification groups; Monitoring, OtherEvets and TasksForUser are 4 to 6.
 */
namespace DRADELIN.Base.Notifications
{
	public enum NotificationGroupTypes
	{
		Unknown = -1,
		MissedCall = 0,
		NewItem = 1,
		ItemChange = 2,
		FeedBack = 3,
		Monitoring,
		OtherEvets,
		TasksForUser
	}
}
