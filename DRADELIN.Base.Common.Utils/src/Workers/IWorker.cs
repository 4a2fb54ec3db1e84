/*
 * Startable disposable workers built from an iteration delegate and a timeout accessor; the
 * generic iteration returns a value.
 */
using System;

namespace DRADELIN.Base.Common.Utils.Workers
{
    public interface IWorker: IStartable, IDisposable
    {
        Action Iteration { get; set; }

        Func<int> TimeoutAccessor { get; set; }
    }

    public interface IWorker<T> : IStartable, IDisposable
    {
        Func<T> Iteration { get; set; }

        Func<int> TimeoutAccessor { get; set; }
    }
}
