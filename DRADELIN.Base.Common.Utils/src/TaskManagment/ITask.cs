/*
 * Cancellable asynchronous job contract reporting whether it can run and needs running.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.Utils.TaskManagment
{
    public interface ITask
    {
        Task Run(CancellationToken ct);

        bool CanRun { get; }

        bool NeedRun { get; }
    }
}
