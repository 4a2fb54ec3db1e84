/*
 * Null-tolerant invocation helpers: each one runs the delegate only when it is non-null and
 * otherwise does nothing, so optional callbacks need no checks at the call site. The async forms
 * await the delegate's task, so its exceptions propagate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Images.Utils.Progress
{
    internal static class SafeInvokeUtils
    {
        public static void SafeInvoke(this Action instance)
        {
            instance?.Invoke();
        }

        public static async Task SafeInvokeAsync(this Func<Task> instance)
        {
            if (instance != null)
            {
                await instance();
            }
        }

        public static async Task SafeInvokeAsync(this Func<CancellationToken, Task> instance, CancellationToken ct)
        {
            if (instance != null)
            {
                await instance(ct);
            }
        }
    }
}
