using System;
using System.Threading;

namespace DRADELIN.Base.Common.Utils.Synchronisation
{
	/// <summary>
	/// Holds one value behind a reader-writer lock, so a check and a change of the value can be
	/// made as one step (SetValueInCondition).
	/// </summary>
	public class RwLockedContainer<T> : IRwLockable
	{
		private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		private T _value;

		public RwLockedContainer()
		{
		}

		public RwLockedContainer(T value)
		{
			_value = value;
		}

		public T Value
		{
			get
			{
				LockRead();
				try
				{
					return _value;
				}
				finally
				{
					UnlockRead();
				}
			}
			set
			{
				LockWrite();
				try
				{
					_value = value;
				}
				finally
				{
					UnlockWrite();
				}
			}
		}

		/// <summary>
		/// Sets value when condition holds for the current value; returns whether it was set.
		/// </summary>
		public bool SetValueInCondition(Func<T, bool> condition, T value)
		{
			if (condition == null)
			{
				throw new ArgumentNullException(nameof(condition));
			}

			LockWrite();
			try
			{
				if (!condition(_value))
				{
					return false;
				}

				_value = value;
				return true;
			}
			finally
			{
				UnlockWrite();
			}
		}

		public void LockRead()
		{
			_lock.EnterReadLock();
		}

		public void LockWrite()
		{
			_lock.EnterWriteLock();
		}

		public void UnlockRead()
		{
			_lock.ExitReadLock();
		}

		public void UnlockWrite()
		{
			_lock.ExitWriteLock();
		}
	}
}
