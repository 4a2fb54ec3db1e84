/*
 * Notification event kinds, from Unknown at -1 to Any at 12.
 */
namespace DRADELIN.Base.Notifications
{
	public enum NotificationEventTypes
	{
		Unknown = -1,
		MissedCall = 0,
		NewItem = 1,
		ItemChange = 2,
		ClientRecall = 3,
		TaskStarted = 4,
		TaskFinished = 5,
		FeedBack = 6,
		System = 7,
		TpsEvent = 8,
		Common = 9,
		Task = 10,
		Message = 11,
		/// <summary>
		/// Has the highest value, 12, and comes after every specific event kind.
		/// </summary>
		Any = 12
	}
}
