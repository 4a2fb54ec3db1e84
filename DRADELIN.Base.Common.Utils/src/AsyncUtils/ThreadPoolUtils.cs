/*
 * Wraps synchronous actions as delegates that, on each call, queue the action on the thread pool
 * via Task.Run and return its task.
 */
using System;
using System.Threading.Tasks;
using Contracts = System.Diagnostics.Contracts;

namespace DRADELIN.Base.Common.Utils.AsyncUtils
{
    public static class ThreadPoolUtils
    {
        public static Func<Task> ToThreadPoolTask(this Action instance)
        {
            // A null action gives a null delegate, not one that throws later.
            if (instance == null)
            {
                return null;
            }
            return () =>
                       {
                           return Task.Run(instance);
                       };
        }

        public static Func<TIn, Task> ToThreadPoolTask<TIn>(this Action<TIn> instance)
        {
            if (instance == null)
            {
                return null;
            }
            return tin =>
                       {
                           return Task.Run(() => { instance(tin); });
                       };
        }

    }
}
