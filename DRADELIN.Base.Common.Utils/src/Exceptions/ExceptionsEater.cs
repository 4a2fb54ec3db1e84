using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.Utils.Exceptions
{
	/// <summary>
	/// Runs an action and swallows what it throws: the Call* forms give a default value instead,
	/// the TryCall* forms give the exception back to the caller.
	/// </summary>
	public static class ExceptionsEater
	{
		/// <summary>
		/// Runs the action; an exception of one of throwTypes (or a subclass) is passed on, any
		/// other is caught and returned in exception. Returns true when nothing was thrown.
		/// </summary>
		public static bool TryCall(Action action, out Exception exception, Type[] throwTypes = null)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			exception = null;
			try
			{
				action();
				return true;
			}
			catch (Exception ex) when (throwTypes == null || !throwTypes.Any(t => t != null && t.IsInstanceOfType(ex)))
			{
				exception = ex;
				return false;
			}
		}

		/// <summary>
		/// Runs the action and catches every exception. Returns true when nothing was thrown;
		/// otherwise false, with the exception in exceptionReturn.
		/// </summary>
		public static bool TryCallDefault(this Action action, out Exception exceptionReturn)
		{
			return TryCall(action, out exceptionReturn);
		}

		/// <summary>
		/// Awaits the action and returns the exception it threw, or null when it completed.
		/// </summary>
		public static async Task<Exception> TryCallDefaultAsync(Func<CancellationToken, Task> action, CancellationToken ct)
		{
			if (action == null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			try
			{
				await action(ct);
				return null;
			}
			catch (Exception ex)
			{
				return ex;
			}
		}

		/// <summary>
		/// Runs the action and swallows any exception.
		/// </summary>
		public static void CallDefault(Action action)
		{
			TryCall(action, out _);
		}

		/// <summary>
		/// Returns what func returns, or defaultValue when it throws.
		/// </summary>
		public static T CallDefault<T>(Func<T> func, T defaultValue = default(T))
		{
			if (func == null)
			{
				throw new ArgumentNullException(nameof(func));
			}

			try
			{
				return func();
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Awaits the action and swallows any exception.
		/// </summary>
		public static async Task CallDefaultAsync(Func<CancellationToken, Task> action, CancellationToken ct)
		{
			await TryCallDefaultAsync(action, ct);
		}
	}
}
