/*
 * Exposes object locking to the integration API as thin wrappers over the shared
 * LockManager.Instance: take a lock, release one, release all of the caller's locks, and check a
 * lock. Each method rejects a call without CurrentUser and passes the caller's id to LockManager.
 * It then copies the out values into an output DTO, so the outcome travels back in a flag and an
 * Error string rather than as an exception. When LockManager returns a lock record, it is mapped
 * to LockingDto, with the holder's branch title looked up by user code.
 */
using System;
using System.Collections.Generic;

using DRADELIN.Base.Locking;
using DRADELIN.Base.Users;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Locking;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class LockingApi
    {
        /// <summary>
        ///     Запросить блокировку объекта
        /// </summary>
        public LockObjectOutputDto LockObject(LockObjectInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            Locking.Locking lockingObject = null;
            bool selfLockingSuccessful = false;
            string error = "";

            // ForceLock is passed straight through; the outcome flag, the lock record and the
            // error text all come back through out parameters.
            LockManager.Instance.TryLockObject(
                parameters.CurrentUser.ID,
                parameters.CurrentUser.FIO,
                parameters.LockedObjectType,
                parameters.LockedObjectId,
                parameters.ForceLock,
                out lockingObject, out selfLockingSuccessful, out error);

            LockingDto lockingResult = null;
            // No DTO is built when LockManager returns no lock record, so LockingObject in the
            // reply is then null.
            if (lockingObject != null)
            {
                // UserFilial is filled by loading the lock holder by UserCode and taking the title
                // of their branch, or an empty string when no branch is found.
                lockingResult = new LockingDto
                {
                    LockedObjectType = lockingObject.LockedObjectType,
                    LockedObjectCode = lockingObject.LockedObjectCode,
                    LockedObjectName = lockingObject.LockedObjectName,
                    UserName = lockingObject.UserName,
                    LockDateTime = lockingObject.LockDateTime,
                    UserCode = lockingObject.UserCode,
                    UserFilial = UserItemsFactory.Instance.GetUser(lockingObject.UserCode, false, null).GetUserFilial()?.Title ?? ""
                };
            }

            return new LockObjectOutputDto
            {
                SelfLockingSuccessful = selfLockingSuccessful,
                LockingObject = lockingResult,
                Error = error
            };
        }

        /// <summary>
        ///     Освободить объект
        /// </summary>
        public ReleaseObjectOutputDto ReleaseObject(ReleaseObjectInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            bool releaseSuccessful = false;
            string error = "";

            // Only the lock identified by type and id is released, on behalf of the calling user's
            // id.
            LockManager.Instance.ReleaseObject(parameters.CurrentUser.ID, parameters.LockedObjectType,
                parameters.LockedObjectId, out releaseSuccessful, out error);

            return new ReleaseObjectOutputDto {ReleaseSuccessful = releaseSuccessful, Error = error};
        }

        /// <summary>
        ///     Освободить все зацепленные пользователем блокировки
        /// </summary>
        public ReleaseObjectOutputDto ReleaseAllObjects(VoidRequestParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            bool releaseSuccessful = false;
            string error = "";

            // All locks are released by user id alone; the reply reuses ReleaseObjectOutputDto,
            // the same type as a single release.
            LockManager.Instance.ReleaseAllObjects(parameters.CurrentUser.ID, out releaseSuccessful, out error);

            return new ReleaseObjectOutputDto {ReleaseSuccessful = releaseSuccessful, Error = error};
        }

        /// <summary>
        ///     Проверить наличие блокировки
        /// </summary>
        public VerifyLockOutputDto VerifyLock(VerifyLockInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            Locking.Locking lockingObject = null;
            bool verifySuccessful = false;
            string error = "";

            LockManager.Instance.VerifyLock(
                parameters.CurrentUser.ID,
                parameters.LockedObjectType,
                parameters.LockedObjectId,
                out lockingObject, out verifySuccessful, out error, null);

            LockingDto lockingResult = null;
            if (lockingObject != null)
            {
                // Same mapping as in LockObject, including a user lookup on each call to fill
                // UserFilial.
                lockingResult = new LockingDto
                {
                    LockedObjectType = lockingObject.LockedObjectType,
                    LockedObjectCode = lockingObject.LockedObjectCode,
                    LockedObjectName = lockingObject.LockedObjectName,
                    UserName = lockingObject.UserName,
                    LockDateTime = lockingObject.LockDateTime,
                    UserCode = lockingObject.UserCode,
                    UserFilial = UserItemsFactory.Instance.GetUser(lockingObject.UserCode, false, null).GetUserFilial()?.Title ?? ""
                };
            }

            return new VerifyLockOutputDto
            {
                VerifySuccessful = verifySuccessful,
                LockingObject = lockingResult,
                Error = error
            };
        }

        /// <summary>
        ///     Получить процессоры, доступные для вызова
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            // These codes name the four methods of this class, none of which goes through a
            // Validate step.
            return new List<string>
            {
                "LockingApi.LockObject",
                "LockingApi.ReleaseObject",
                "LockingApi.ReleaseAllObjects",
                "LockingApi.VerifyLock"
            };
        }
    }
}
