/*
 * Lifecycle states of an asynchronous operation, with None as zero default.
 */
namespace DRADELIN.Base.Common.Utils.Tasks
{
    public enum TaskStates
    {
        None = 0,
        InProgress,
        Completed,
        Error,
        Cancelled
    }
}
