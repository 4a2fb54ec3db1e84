/*
 * Writes user and system event records to storage through UserLogItemsFactory. Every logging
 * method ends in the full AddLogAction, which fills one record and saves it with ModifyOrAdd. Each
 * AddLogActionSafe twin runs that same path inside ExceptionsEater.TryCallDefault and hands any
 * failure back through an out parameter. Overloads that take no user read the user id and name
 * from ClientSession.Instance at call time. AddErrorLog and AddMessageLog are Safe wrappers fixed
 * to the Error and SystemMessage event types.
 */
using System;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.UserLogs
{
    public sealed class UserLogManager
    {
        private static UserLogManager _instance;

        private UserLogManager()
        {
                
        }

        /// <summary>
        /// Logged as an Error with no action. The message is stored as BeforeValue, and any failure
        /// of the write itself is left in writeError and discarded.
        /// </summary>
        public void AddErrorLog(string title, Exception ex, string ip="")
        {
            // A null exception writes nothing and attempts no storage call.
            if (ex == null) return;
            Exception writeError;
            // Goes through the ip-first Safe overload, which uses ClientSession's IP when ip is
            // empty. A null StackTrace is stored as an empty string.
            AddLogActionSafe(UserEventTypes.Error, UserActionType.None, ip, title, ex.Message, "", ex.StackTrace?.ToString() ?? "", out writeError);
        }

        public void AddErrorLog(string title, Exception ex, string inputValues, string ip = "", bool isImportantChange = false)
        {
            if (ex == null) return;
            // A null inputValues is turned into an empty AfterValue.
            if (inputValues == null) inputValues = "";
            Exception writeError;
            AddLogActionSafe(UserEventTypes.Error, UserActionType.None, ip, title, ex.Message, inputValues, ex.StackTrace?.ToString() ?? "", out writeError, null, isImportantChange);
        }

        /// <summary>
        /// Here error goes straight to BeforeValue and stackTrace is stored as passed, with no null
        /// checks.
        /// </summary>
        public void AddErrorLog(string title, string error, string stackTrace = "", string ip = "", bool isImportantChange = false)
        {
            Exception writeError;
            AddLogActionSafe(UserEventTypes.Error, UserActionType.None, ip, title, error, "", stackTrace, out writeError, null, isImportantChange);
        }

        /// <summary>
        /// Input values are stored as AfterValue. User comes from ClientSession, and IP too when none is given.
        /// </summary>
        public void AddErrorLog(IBaseObject baseObject, string title, string error, string stackTrace, string inputValues, string ip= "", bool isImportantChange= false)
        {
            Exception writeError;
            // Calls the full Safe overload directly, so the baseObject's code, name and type reach
            // the record, unlike the other AddErrorLog forms.
            AddLogActionSafe(UserEventTypes.Error, UserActionType.None, title, baseObject, string.IsNullOrEmpty(ip) ? ClientSession.Instance.IpAddress : ip, ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName, error, inputValues, stackTrace, out writeError, null, isImportantChange);
        }

        /// <summary>
        /// Logged as SystemMessage with the caller's action. val becomes BeforeValue, val2
        /// AfterValue, and title the description. An empty ip falls back to ClientSession's IP.
        /// </summary>
        public void AddMessageLog(string title, UserActionType action, string val = "", string stackTrace = "", string ip = "", string val2 = "")
        {
            Exception writeError;
            AddLogActionSafe(UserEventTypes.SystemMessage, action, ip, title, val, val2, stackTrace, out writeError);
        }

        /// <summary>
        /// Created on first access through Instance; the constructor is private, so this is the
        /// only way in.
        /// </summary>
        public static UserLogManager Instance => _instance ?? (_instance = new UserLogManager());


        /// <summary>
        /// Builds the record from UserLogItemsFactory, stamps it with local time, and saves it with
        /// ModifyOrAdd. Exceptions from the factory or the save pass to the caller.
        /// </summary>
        public void AddLogAction(UserEventTypes eventType, UserActionType actionType, string description, IBaseObject baseObject, string ip, long userid, string userName, string beforeValue, string afterValue, string stackTrace, System.Data.IDbTransaction tran = null, bool isImportantChange = false)
        {
            var logsFactory = new UserLogItemsFactory();
            var newLog = logsFactory.Create();
            newLog.EventType = eventType;
            newLog.ActionTime = DateTime.Now;
            newLog.UserName = userName;
            newLog.UserId = userid;
            newLog.IpAddress = ip;
            newLog.ActionDescription = description;
            newLog.ActionType = actionType;
            // With no baseObject, the record gets ObjectCode -1, an empty ObjectName and the
            // default ObjectType, which marks it as not tied to an object.
            newLog.ObjectCode = baseObject?.BaseObjectId ?? -1;
            newLog.ObjectName = baseObject?.BaseObjectName ?? "";
            newLog.ObjectType = baseObject?.BaseObjectType ?? default(Common.BaseObjects.BaseObjectTypes);
            newLog.BeforeValue = beforeValue;
            newLog.AfterValue = afterValue;
            newLog.StackTrace = stackTrace;
            newLog.IsImportantChange = isImportantChange;
            // tran is handed on unchanged, so a caller with an open transaction can include the
            // log write in it.
            logsFactory.ModifyOrAdd(newLog, tran);
        }
        
        /// <summary>
        /// ex is filled by ExceptionsEater.TryCallDefault around the full AddLogAction.
        /// </summary>
        public void AddLogActionSafe(UserEventTypes eventType, UserActionType actionType, string description, IBaseObject baseObject, string ip, long userid, string userName, string beforeValue, string afterValue, string stackTrace, out Exception ex, System.Data.IDbTransaction tran = null, bool isImportantChange = false)
        {
            DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(new Action(() => AddLogAction(eventType, actionType, description, baseObject, ip, userid, userName, beforeValue, afterValue, stackTrace, tran, isImportantChange)), out ex);
        }

        
        /// <summary>
        /// IP, id and name all come from userInfo. The stack trace is empty, and isImportantChange
        /// is always false here.
        /// </summary>
        public void AddLogAction(UserEventTypes eventType, UserActionType actionType, string description, IBaseObject baseObject, string beforeValue, string afterValue, UserInfoProxy userInfo, System.Data.IDbTransaction tran = null)
        {
            AddLogAction(eventType, actionType, description, baseObject, userInfo.GetUserIP(), userInfo.UserId, userInfo.GetUserName(), beforeValue, afterValue, "", tran);
        }

        /// <summary>
        /// Same as the userInfo overload, run through TryCallDefault with the outcome returned in
        /// ex.
        /// </summary>
        public void AddLogActionSafe(UserEventTypes eventType, UserActionType actionType, string description, IBaseObject baseObject, string beforeValue, string afterValue, UserInfoProxy userInfo, out Exception ex, System.Data.IDbTransaction tran = null)
        {
            DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefault(new Action(() => AddLogAction(eventType, actionType, description, baseObject, beforeValue, afterValue, userInfo, tran)), out ex);
        }

        
        public void AddLogAction(UserEventTypes eventType, UserActionType actionType, string description, IBaseObject baseObject, string beforeValue, string afterValue, string stackTrace, System.Data.IDbTransaction tran = null, bool isImportantChange = false)
        {
            // ClientSession is read at call time, so the record carries whichever user and IP the
            // session holds at that moment.
            AddLogAction(eventType, actionType, description, baseObject, ClientSession.Instance.IpAddress, ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName, beforeValue, afterValue, stackTrace, tran, isImportantChange);
        }

        public void AddLogActionSafe(UserEventTypes eventType, UserActionType actionType, string description, IBaseObject baseObject, string beforeValue, string afterValue, string stackTrace, out Exception ex, System.Data.IDbTransaction tran = null, bool isImportantChange = false)
        {
            // Unlike the ip-first overload, this one always takes ClientSession's IP and has no
            // parameter to override it.
            AddLogActionSafe(eventType, actionType, description, baseObject, ClientSession.Instance.IpAddress, ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName, beforeValue, afterValue, stackTrace, out ex, tran, isImportantChange);                        
        }


        /// <summary>
        /// With no baseObject, the record is stored with ObjectCode -1. isImportantChange is always
        /// false.
        /// </summary>
        public void AddLogAction(UserEventTypes eventType, UserActionType actionType, string description, string beforeValue, string afterValue, string stackTrace, System.Data.IDbTransaction tran = null)
        {
            AddLogAction(eventType, actionType, description, null, ClientSession.Instance.IpAddress, ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName, beforeValue, afterValue, stackTrace, tran);
        }

        /// <summary>
        /// Here ip comes third, before description. Both are strings, so swapping them still
        /// compiles and stores the IP as the description. An empty ip is replaced by the session IP
        /// before the call.
        /// </summary>
        public void AddLogActionSafe(UserEventTypes eventType, UserActionType actionType, string ip, string description, string beforeValue, string afterValue, string stackTrace, out Exception ex, System.Data.IDbTransaction tran = null, bool isImportantChange = false)
        {
            if (string.IsNullOrEmpty(ip))
                ip = ClientSession.Instance.IpAddress;
            AddLogActionSafe(eventType, actionType, description, null, ip, ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName, beforeValue, afterValue, stackTrace, out ex, tran, isImportantChange);
        }

        public void AddLogActionSafe(UserEventTypes eventType, UserActionType actionType, string description, string beforeValue, string afterValue, string stackTrace, out Exception ex, System.Data.IDbTransaction tran = null)
        {
            // Object-less Safe form that uses the session IP and user. isImportantChange is left
            // false.
            AddLogActionSafe(eventType, actionType, description, null, ClientSession.Instance.IpAddress, ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName, beforeValue, afterValue, stackTrace, out ex, tran);
        }


        public void AddLogAction(UserEventTypes eventType, UserActionType actionType, string description, IBaseObject baseObject, System.Data.IDbTransaction tran = null)
        {
            // Before value, after value and stack trace are stored as empty strings.
            AddLogAction(eventType, actionType, description, baseObject, ClientSession.Instance.IpAddress, ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName, "", "", "", tran);
        }

        public void AddLogActionSafe(UserEventTypes eventType, UserActionType actionType, string description, IBaseObject baseObject, out Exception ex, System.Data.IDbTransaction tran = null)
        {
            // Safe twin of the object-only overload, with empty before and after values and stack
            // trace.
            AddLogActionSafe(eventType, actionType, description, baseObject, ClientSession.Instance.IpAddress, ClientSession.Instance.CurrentUserId, ClientSession.Instance.CurrentUserName, "", "", "", out ex, tran);
        }

        public void AddLogAction(UserEventTypes eventType, UserActionType actionType, string description, System.Data.IDbTransaction tran = null)
        {
            // The cast binds the null to the IBaseObject overload, so this is the object-less form
            // of the one above.
            AddLogAction(eventType, actionType, description, null as IBaseObject, tran);
        }

        public void AddLogActionSafe(UserEventTypes eventType, UserActionType actionType, string description, out Exception ex, System.Data.IDbTransaction tran = null)
        {
            // The cast again selects the IBaseObject Safe overload. The record has ObjectCode -1
            // and empty value fields.
            AddLogActionSafe(eventType, actionType, description, null as IBaseObject, out ex, tran);
        }

    }

}
