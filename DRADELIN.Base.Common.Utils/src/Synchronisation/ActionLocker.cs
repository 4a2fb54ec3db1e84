using System;

namespace DRADELIN.Base.Common.Utils.Synchronisation
{
	/// <summary>
	/// Makes locks out of a pair of actions: one that takes the lock and one that releases it.
	/// </summary>
	public class ActionLocker
	{
		/// <summary>
		/// Runs lockAction now and returns a LockedAction whose Dispose runs unlockAction. When
		/// lockAction throws, the exception is passed on and unlockAction never runs.
		/// </summary>
		public LockedAction AccureLock(Action lockAction, Action unlockAction)
		{
			if (lockAction == null)
			{
				throw new ArgumentNullException(nameof(lockAction));
			}

			lockAction();

			return new LockedAction(unlockAction);
		}
	}
}
