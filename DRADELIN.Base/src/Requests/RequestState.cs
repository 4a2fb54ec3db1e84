/*
 * Request states; Unknown is 3, after Closed.
 */
namespace DRADELIN.Base.Requests
{
	public enum RequestState
	{
		New = 0,
		Process = 1,
		Closed = 2,
		Unknown = 3
	}
}
