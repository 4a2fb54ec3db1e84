/*
 * Columns for sorting requests, implicitly numbered 0 to 4.
 */
namespace DRADELIN.Base.Requests
{
	public enum RequestsOrderColumns
	{
		RequsetDate,
		NotificationName,
		LastActivity,
		LastActionDate,
        WorkingStateChangedTime
	}
}
