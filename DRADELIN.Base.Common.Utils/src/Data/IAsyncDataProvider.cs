/*
 * Data contract that reports its asynchronous load state and signals updates by event.
 */
using System;
using DRADELIN.Base.Common.Utils.Tasks;

namespace DRADELIN.Base.Common.Utils.Data
{
    public interface IAsyncDataProvider<out T>
    {
        T Data { get; }
        TaskStates AsyncState { get; }
        event Action DataUpdated;
    }
}
