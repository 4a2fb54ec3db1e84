/*
 * Reader-writer lock contract with paired acquire and release calls for each mode.
 */
namespace DRADELIN.Base.Common.Utils.Synchronisation
{
    public interface IRwLockable
    {
        void LockRead();

        void LockWrite();

        void UnlockRead();

        void UnlockWrite();
    }
}
