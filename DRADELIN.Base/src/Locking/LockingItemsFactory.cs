/*
 * Reads lock records and sends lock commands to a server. LockingItemsFactory turns optional type,
 * object-code and user criteria into a filter on the Locking table and returns matching Locking
 * records. LockingApiFactory wraps JSON-RPC calls to the LockingApi methods, each starting from a
 * result marked successful and replacing it with the server response; exceptions are captured by
 * ExceptionsEater rather than thrown to the caller. ObjectLockedException is a plain exception
 * carrying a message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Requests;
using DRADELIN.Base.WebHelpers;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Locking;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Locking
{
    //многоразовые блокировки
    public class LockingItemsFactory : DefaultMyVerySmartTaskItemsFactory<DRADELIN.Base.Locking.Locking, long>
    {
        protected override string TableName
        {
            // Reuses Locking.TableName so this factory and the record it builds agree on the
            // table.
            get { return Locking.TableName; }
        }

        public Locking GetObjectLocking(IBaseObject lockedObject, IDbTransaction transaction = null)
        {
            // lockedObject must not be null, since its type and id are read directly. Returns the
            // first matching lock, or null when none exists.
            return GetItems(lockedObject.BaseObjectType, lockedObject.BaseObjectId, null, transaction).FirstOrDefault();
        }

        public Locking GetObjectLocking(BaseObjectTypes lockedObjectType, long lockedObjectId, IDbTransaction transaction = null)
        {
            return GetItems(lockedObjectType, lockedObjectId, null, transaction).FirstOrDefault();
        }

        public IEnumerable<Locking> GetObjectLockingByUser(long UserId, IDbTransaction transaction = null)
        {
            // Only the user code is supplied; type and object code are passed as null. One user
            // may hold several locks, so all matches are returned.
            return GetItems(null, null, UserId, transaction);
        }

        public IEnumerable<Locking> GetItems(BaseObjectTypes? lockedObjectType, long? lockedObjectId, long? UserId, IDbTransaction transaction = null)
        {
            // Every AppendFilter call shares one builder and receives a nullable value, the Equal
            // condition and the column name; the collected text is then added with +=, keeping any
            // text NewFilter already carried.
            MyTaskFilter filter = NewFilter;
            System.Text.StringBuilder addFilterTextBuider = new System.Text.StringBuilder();
            // The enum is converted to short? because the column holds the short form kept in
            // LockedObjectTypeSh.
            AppendFilter(filter, addFilterTextBuider, (lockedObjectType.HasValue ? ((short?)lockedObjectType.Value) : null), null, DRADELIN.Base.Common.OldTasks.Conditions.Equal, "LockedObjectTypeSh", "LockedObjectTypeSh");
            AppendFilter(filter, addFilterTextBuider, lockedObjectId, null, DRADELIN.Base.Common.OldTasks.Conditions.Equal, "LockedObjectCode", "LockedObjectCode");
            AppendFilter(filter, addFilterTextBuider, UserId, null, DRADELIN.Base.Common.OldTasks.Conditions.Equal, "UserCode", "UserCode");
            filter.AdditionalFilter += addFilterTextBuider.ToString();
            return GetByFilter(filter, transaction);
        }
    }

    //апи для многоразовых блокировок
    public class LockingApiFactory
    {
        LockingItemsFactory factory = new LockingItemsFactory();

        public static LockObjectOutputDto LockObject(LockObjectInputDto lockRequest)
        {
            // The result starts as success with an empty LockingDto; the lambda replaces it with
            // the server response when the call completes.
            LockObjectOutputDto lockDto = new LockObjectOutputDto() { SelfLockingSuccessful = true, LockingObject = new LockingDto(), Error = "" };
            Exception ex;
            ExceptionsEater.TryCallDefault(() =>
            {
                // Calls the remote method "LockingApi.LockObject", passing the request and the
                // string "100".
                lockDto = ServerFactory.GetResponse<LockObjectOutputDto, LockObjectInputDto>(("LockingApi.LockObject"), lockRequest, "100");
            }, out ex);
            // On any exception the result becomes a failure carrying the exception message and an
            // empty LockingDto.
            if (ex != null)
                lockDto = new LockObjectOutputDto() { SelfLockingSuccessful = false, LockingObject = new LockingDto(), Error = ex.Message };

            return lockDto;
        }

        public static ReleaseObjectOutputDto ReleaseObject(ReleaseObjectInputDto releaseRequest)
        {
            // Starts as success with an empty error; the lambda replaces it with the server
            // response of "LockingApi.ReleaseObject".
            ReleaseObjectOutputDto releaseDto = new ReleaseObjectOutputDto() { ReleaseSuccessful = true, Error = "" };
            Exception ex;
            ExceptionsEater.TryCallDefault(() =>
            {
                releaseDto = ServerFactory.GetResponse<ReleaseObjectOutputDto, ReleaseObjectInputDto>(("LockingApi.ReleaseObject"), releaseRequest, "100");
            }, out ex);
            return releaseDto;
        }

        public static ReleaseObjectOutputDto ReleaseObjectWithVisualisation(ReleaseObjectInputDto releaseRequest, List<ApiLog> apiLogs = null)
        {
            // A null log list is replaced so the visualisation call always receives a list; a list
            // supplied by the caller is passed on as the same reference.
            if (apiLogs == null)
                apiLogs = new List<ApiLog>();

            ReleaseObjectOutputDto releaseDto = new ReleaseObjectOutputDto() { ReleaseSuccessful = true, Error = "" };
            Exception ex;
            ExceptionsEater.TryCallDefault(() =>
            {
                // Same remote method as ReleaseObject, sent through GetResponseWithVisualisation
                // with a caption and the log list.
                releaseDto = ServerFactory.GetResponseWithVisualisation<ReleaseObjectOutputDto, ReleaseObjectInputDto>(("LockingApi.ReleaseObject"), releaseRequest, "100", "Освобождение блокировки", apiLogs);
            }, out ex);
            
            return releaseDto;
        }

        public static ReleaseObjectOutputDto ReleaseAllObjects()
        {
            ReleaseObjectOutputDto releaseDto = new ReleaseObjectOutputDto() { ReleaseSuccessful = true, Error = "" };
            Exception ex;
            ExceptionsEater.TryCallDefault(() =>
            {
                // Sends VoidRequestParams, so the request carries no arguments for
                // "LockingApi.ReleaseAllObjects".
                releaseDto = ServerFactory.GetResponse<ReleaseObjectOutputDto, VoidRequestParams>(("LockingApi.ReleaseAllObjects"), new VoidRequestParams(), "100");
            }, out ex);
            return releaseDto;
        }

        public static VerifyLockOutputDto VerifyLock(VerifyLockInputDto verifyRequest)
        {
            // Follows the LockObject pattern: optimistic default, remote call, then a failure
            // result with the exception message if the call threw.
            VerifyLockOutputDto verifyDto = new VerifyLockOutputDto() { VerifySuccessful = true, LockingObject = new LockingDto(), Error = "" };
            Exception ex;
            ExceptionsEater.TryCallDefault(() =>
            {
                verifyDto = ServerFactory.GetResponse<VerifyLockOutputDto, VerifyLockInputDto>(("LockingApi.VerifyLock"), verifyRequest, "100");
            }, out ex);
            if (ex != null)
                verifyDto = new VerifyLockOutputDto() { VerifySuccessful = false, LockingObject = new LockingDto(), Error = ex.Message };
            return verifyDto;
        }

        public static VerifyLockOutputDto VerifyLockWithVisualisation(VerifyLockInputDto verifyRequest, List<ApiLog> apiLogs = null)
        {
            if (apiLogs == null)
                apiLogs = new List<ApiLog>();

            VerifyLockOutputDto verifyDto = new VerifyLockOutputDto() { VerifySuccessful = true, LockingObject = new LockingDto(), Error = "" };
            Exception ex;
            ExceptionsEater.TryCallDefault(() =>
            {
                // Same remote method as VerifyLock, routed through the visualisation call with a
                // caption and the log list; failures are turned into a result the same way.
                verifyDto = ServerFactory.GetResponseWithVisualisation<VerifyLockOutputDto, VerifyLockInputDto>(("LockingApi.VerifyLock"), verifyRequest, "100", "Проверка блокировки", apiLogs);
            }, out ex);
            if (ex != null)
                verifyDto = new VerifyLockOutputDto() { VerifySuccessful = false, LockingObject = new LockingDto(), Error = ex.Message };
           
            return verifyDto;
        }
    }

    public class ObjectLockedException : System.Exception
    {
        /// <summary>
        /// Passes the message unchanged to System.Exception.
        /// </summary>
        public ObjectLockedException(string message) : base(message) { }
    }
}
