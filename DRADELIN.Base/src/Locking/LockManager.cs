/*
 * Records which user holds an edit lock on a base object, with lock records read and written
 * through LockingItemsFactory. LockObject holds the rules for taking a lock. TryLockObject wraps
 * it so that failures come back as an error string instead of an exception, and ReleaseObject,
 * ReleaseAllObjects and VerifyLock follow the same error-string pattern. Every method runs its
 * factory calls inside TransactionHelper.InTransaction with the optional caller transaction, so
 * the reads and writes of one call share the transaction t. CheckLock builds on VerifyLock and
 * turns its result into exceptions for callers about to edit.
 */
using System;
using System.Data;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Locking
{
    public class LockManager : ILockManager
    {
        private static LockManager _instance;
        /// <summary>
        /// The single instance is created on first access and then shared by all callers, together
        /// with its factory.
        /// </summary>
        public static LockManager Instance => _instance ?? (_instance = new LockManager());

        private readonly LockingItemsFactory factory = new LockingItemsFactory();

        /// <summary>
        /// Private so that Instance is the only way to obtain a manager.
        /// </summary>
        private LockManager()
        { }

        public void LockObject(
            long userId, string userName, BaseObjectTypes lockedObjectType, long lockedObjectId,
            bool forceLock, out Locking locking, out bool selfLockingSuccessful, IDbTransaction transaction = null)
        {
            // The object is loaded with the caller's transaction before the InTransaction block,
            // so a failure here propagates as an exception before any lock record is touched.
            var lockedObject = BaseObjectHelper.GetById(lockedObjectType, lockedObjectId, transaction);

            Locking objectLocking = null;
            var selfLocking = false;
            TransactionHelper.InTransaction(t =>
            {
                // The candidate record is built up front but stored only in the no-lock and forced
                // branches; otherwise it is discarded.
                var newLocking = factory.Create();
                newLocking.LockedObject = lockedObject;
                newLocking.LockDateTime = DateTime.UtcNow;
                newLocking.UserCode = userId;
                newLocking.UserName = userName;
                var existingLocking = factory.GetObjectLocking(lockedObject, t);
                if (existingLocking == null)
                {
                    factory.Add(newLocking, t);
                    objectLocking = newLocking;
                    selfLocking = true;
                }
                else if (userId == existingLocking.UserCode)
                {
                    // A user who already holds the lock keeps the existing record, so its original
                    // LockDateTime is kept and nothing is written.
                    objectLocking = existingLocking;
                    selfLocking = true;
                }
                else if (forceLock)
                {
                    // Forcing takes over another user's lock: the old holder's record is deleted
                    // before the new one is added.
                    factory.Delete(existingLocking, t);
                    factory.Add(newLocking, t);
                    objectLocking = newLocking;
                    selfLocking = true;
                }
                else
                {
                    // Example: user 7 asks for an object locked by user 9 without forceLock;
                    // locking returns user 9's record and selfLockingSuccessful is false, so the
                    // caller can see who holds it.
                    objectLocking = existingLocking;
                    selfLocking = false;
                }
            }, transaction);
            // The out parameters are assigned only after the block returns; if any step throws,
            // this method never assigns them.
            locking = objectLocking;
            selfLockingSuccessful = selfLocking;
        }

        public void TryLockObject(
            long userId, string userName, BaseObjectTypes lockedObjectType, long lockedObjectId,
            bool forceLock, out Locking locking, out bool selfLockingSuccessful, out string error, IDbTransaction transaction = null)
        {
            Locking actualLocking = null;
            var selfLocking = false;
            var exception = "";
            TransactionHelper.InTransaction(t =>
            {
                Exception currentException;
                var success = ExceptionsEater.TryCallDefault(() =>
                {
                    // The nested call is given t, so it works in the same transaction context as
                    // this block.
                    LockObject(userId, userName, lockedObjectType, lockedObjectId, forceLock, out actualLocking,
                        out selfLocking, t);
                }, out currentException);

                if (!success)
                {
                    // On failure actualLocking is still null, because LockObject assigns its
                    // outputs only at its end; error carries the exception message and stays an
                    // empty string on success.
                    selfLocking = false;
                    exception = currentException.Message;
                }
            }, transaction);

            locking = actualLocking;
            selfLockingSuccessful = selfLocking;
            error = exception;
        }

        public void ReleaseObject(
            long userId, BaseObjectTypes lockedObjectType, long lockedObjectId,
            out bool releaseSuccessful, out string error, IDbTransaction transaction = null)
        {
            var success = false;
            var exception = "";
            TransactionHelper.InTransaction(t =>
            {
                Exception currentException;
                var result = ExceptionsEater.TryCallDefault(() =>
                {
                    var locking = factory.GetObjectLocking(lockedObjectType, lockedObjectId, t);
                    // Releasing requires ownership: a missing lock and a lock held by another user
                    // both yield false with an empty error, so the error text alone cannot tell
                    // these cases apart.
                    if (locking == null || locking.UserCode != userId)
                    {
                        success = false;
                        return;
                    }
                    factory.Delete(locking, t);
                    success = true;
                }, out currentException);

                if (!result)
                {
                    success = false;
                    exception = currentException.Message;
                }
            }, transaction);

            releaseSuccessful = success;
            error = exception;
        }

        public void ReleaseAllObjects(
            long userId, out bool releaseSuccessful, out string error, IDbTransaction transaction = null)
        {
            var success = false;
            var exception = "";
            TransactionHelper.InTransaction(t =>
            {
                Exception currentException;
                var result = ExceptionsEater.TryCallDefault(() =>
                {
                    var lockings = factory.GetObjectLockingByUser(userId, t);
                    foreach (var item in lockings)
                    {
                        factory.Delete(item, t);
                    }
                    // success is true even when the user holds no locks; it is false only when the
                    // lookup or a delete throws.
                    success = true;
                }, out currentException);

                if (!result)
                {
                    success = false;
                    exception = currentException.Message;
                }
            }, transaction);

            releaseSuccessful = success;
            error = exception;
        }

        /// <summary>
        /// Unlike the other methods, transaction has no default value and must be passed
        /// explicitly, possibly as null.
        /// </summary>
        public void VerifyLock(long userId, BaseObjectTypes lockedObjectType, long lockedObjectId,
            out Locking locking, out bool verifySuccessful, out string error, IDbTransaction transaction)
        {
            Locking actualLocking = null;
            var success = false;
            var exception = "";
            TransactionHelper.InTransaction(t =>
            {
                Exception currentException;
                var result = ExceptionsEater.TryCallDefault(() =>
                {
                    actualLocking = factory.GetObjectLocking(lockedObjectType, lockedObjectId, t);
                    // True only when a lock exists and belongs to userId; the record is still
                    // returned when another user holds it, so callers can tell unlocked (null)
                    // from locked by someone else.
                    success = actualLocking != null && actualLocking.UserCode == userId;
                }, out currentException);

                if (!result)
                {
                    success = false;
                    exception = currentException.Message;
                }
            }, transaction);

            locking = actualLocking;
            verifySuccessful = success;
            error = exception;
        }

        /// <summary>
        /// Guard for editing: returns normally when the object is unlocked or locked by userId, and
        /// throws otherwise.
        /// </summary>
        public void CheckLock(long userId, BaseObjectTypes objectType, long objectId)
        {
            Locking locking;
            bool verifySuccess;
            string error;
            VerifyLock(userId, objectType, objectId, out locking, out verifySuccess, out error, null);
            if (string.IsNullOrEmpty(error))
            {
                // A missing lock (locking null) does not block editing; only a lock held by
                // another user does.
                if (!verifySuccess && locking != null)
                {
                    throw new Exception("Объект заблокирован, редактирование невозможно");
                }
            }
            else
            {
                // Any lookup failure blocks editing, with the underlying message embedded in the
                // exception text.
                throw new Exception("Не удалось получить данные блокировки (" + error + "), редактирование невозможно");
            }
        }
    }
}
