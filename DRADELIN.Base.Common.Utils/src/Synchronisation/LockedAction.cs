using System;
using System.Threading;

namespace DRADELIN.Base.Common.Utils.Synchronisation
{
	/// <summary>
	/// A lock taken by ActionLocker; disposing it releases the lock once.
	/// </summary>
	public class LockedAction : IDisposable
	{
		private Action _unlockAction;

		public LockedAction(Action unlockAction)
		{
			_unlockAction = unlockAction;
		}

		public void Dispose()
		{
			// Only the first Dispose runs the release.
			Interlocked.Exchange(ref _unlockAction, null)?.Invoke();
		}
	}
}
