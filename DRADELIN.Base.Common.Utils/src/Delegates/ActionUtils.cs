using System;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.Utils.Delegates
{
	/// <summary>
	/// Invokes a delegate or event only when it is set: a null one does nothing, and a null
	/// function gives the default value.
	/// </summary>
	public static class ActionUtils
	{
		public static void SafeInvoke(this Action instance)
		{
			instance?.Invoke();
		}

		public static void SafeInvoke<T>(this Action<T> instance, T arg)
		{
			instance?.Invoke(arg);
		}

		public static void SafeInvoke<T1, T2>(this Action<T1, T2> instance, T1 arg1, T2 arg2)
		{
			instance?.Invoke(arg1, arg2);
		}

		public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> instance, T1 arg1, T2 arg2, T3 arg3)
		{
			instance?.Invoke(arg1, arg2, arg3);
		}

		public static void SafeInvoke<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> instance, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		{
			instance?.Invoke(arg1, arg2, arg3, arg4);
		}

		public static void SafeInvoke(this EventHandler instance, object sender, EventArgs args)
		{
			instance?.Invoke(sender, args);
		}

		public static void SafeInvoke<T>(this EventHandler<T> instance, object sender, T args)
		{
			instance?.Invoke(sender, args);
		}

		public static TResult SafeInvoke<TResult>(this Func<TResult> instance)
		{
			return instance == null ? default(TResult) : instance();
		}

		public static TResult SafeInvoke<T, TResult>(this Func<T, TResult> instance, T arg)
		{
			return instance == null ? default(TResult) : instance(arg);
		}

		public static Task SafeInvokeAsync<T>(this Func<T, CancellationToken, Task> instance, T arg, CancellationToken ct)
		{
			return instance?.Invoke(arg, ct) ?? Task.CompletedTask;
		}

		/// <summary>
		/// The function's result, or defaultValue when the function is not set.
		/// </summary>
		public static async Task<T> SafeInvokeOrDefaultAsync<T>(this Func<CancellationToken, Task<T>> instance, T defaultValue, CancellationToken ct)
		{
			return instance == null ? defaultValue : await instance(ct);
		}
	}
}
