/*
 * Working states numbered with gaps, from Unknown at -1 up to Complete at 100.
 */
namespace DRADELIN.Base.Requests
{
	public enum RequestWorkingState
	{
		Unknown = -1,
		New = 5,
		ClientFailure = 10,
		CompanyFailure = 20,
		ClientLoss = 22,
        ProcessingCancel = 23,
		InProcess = 28,
		Success = 50,
		Complete = 100,
	}
}
