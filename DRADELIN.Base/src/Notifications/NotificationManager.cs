/*
 * Polls unfinished notifications for the current user, roles and branches on a background loop and
 * pushes each batch to NotificationsUpdated subscribers, and it also creates, finishes and looks
 * up notifications tied to base objects. Start launches GrabNotificationsAsync under _cts. Stop
 * cancels that source and waits for the loop. Between polls the loop waits on a token linked to
 * both _cts and Cts, so ForceGrab, which cancels Cts, cuts the wait short and triggers an
 * immediate re-poll. Writes go through Factory inside TransactionHelper.InTransaction, so callers
 * can pass their own transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Workers;
using DRADELIN.Base.Events;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Security;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Notifications
{
    public class NotificationManager : IStartable, IDisposable
    {
        /// <summary>
        /// Fallback wait between polls, in milliseconds (30000 ms is 30 s), handed to
        /// SafeInvokeOrDefaultAsync together with TimeoutAccessor.
        /// </summary>
        private const int DefaultTijmeout = 30000;

        private NotificationsFactory Factory { get; } = new NotificationsFactory();

        /// <summary>
        /// Controls the lifetime of the polling loop: it is created by Start and cancelled by Stop,
        /// and Started/Stopped are derived from it.
        /// </summary>
        private CancellationTokenSource _cts;

        private List<long> _aviableFilialsIds = new List<long>();
        private long _currentUserId = -1;
        protected string _currentUserName = "";
        private List<string> _currentRoleIds = new List<string>();

        private bool IsSlave { get; }

        /// <summary>
        /// Separate from _cts: cancelling it only ends the current wait between polls. The loop
        /// swaps in a fresh instance after each such cancel.
        /// </summary>
        private CancellationTokenSource Cts { get; set; } = new CancellationTokenSource();
        private Func<CancellationToken, Task<int>> TimeoutAccessor { get; }

        public NotificationManager(
            long userId,
            string userName,
            bool notificationsManagmentPermitted,
            List<string> roleIds,
            List<long> aviableFilialIds,
            Func<CancellationToken, Task<int>> timeoutAccessor = null
        )
        {
            _aviableFilialsIds = aviableFilialIds;
            _currentUserName = userName;
            _currentUserId = userId;
            _currentRoleIds = roleIds;

            // A user without management permission is treated as a slave, which makes
            // CanFinishNotification apply its restrictions.
            IsSlave = !notificationsManagmentPermitted;

            TimeoutAccessor = timeoutAccessor;
        }

        public event Func<IEnumerable<Notification>, CancellationToken, Task> NotificationsUpdated;

        #region Работа с оповещениями

        /// <summary>
        /// Stopped is true when _cts is null or already cancelled, so a second Start while the loop
        /// runs throws, while a Start right after Stop is allowed even if the old loop is still
        /// winding down.
        /// </summary>
        public void Start()
        {
            if (!Stopped)
                throw new InvalidOperationException();
            _cts = new CancellationTokenSource();
            CurrentTask = GrabNotificationsAsync(_cts.Token);
        }

        /// <summary>
        /// Copies _cts and CurrentTask into locals first, so a Start that runs during the await
        /// gets a fresh source that this call neither cancels nor disposes.
        /// </summary>
        public async void Stop()
        {
            var cts = _cts;
            var task = CurrentTask;
            cts?.Cancel(false);
            if (task != null)
            {
                try
                {
                    // The loop checks its token and exits, but a cancelled Task.Run or Delay can
                    // surface as OperationCanceledException, which is ignored here.
                    await task;
                }
                catch (OperationCanceledException)
                {
                }
                task.Dispose();
            }
            cts?.Dispose();
            // Clears the field only if it still holds the source this call cancelled; otherwise it
            // would wipe out a source created by a Start that ran in between.
            if (_cts == cts)
                _cts = null;
        }

        public void ForceGrab()
        {
            // Cts is linked into the delay token in GrabNotificationsAsync, so cancelling it ends
            // the current wait at once and the loop fetches again.
            ExceptionsEater.CallDefault(() => { Cts?.Cancel(true); });
        }

        public event Action<long> NotificationShowed;

        public void FireShowedNotification(long id)
        {
            NotificationShowed.SafeInvoke(id);
        }

        public async Task GrabNotificationsAsync(CancellationToken ct)
        {
            // Each pass fetches and publishes first, then waits; the first batch therefore arrives
            // right after Start, with no initial delay.
            while (!ct.IsCancellationRequested)
            {
                await ExceptionsEater.CallDefaultAsync(async c =>
                {
                    // Fetch and event raising are wrapped in ExceptionsEater.CallDefaultAsync, so
                    // the loop moves on to the wait step after each pass.
                    var notifications = await Task.Run(() => GetNotificationsAsync(c), c);
                    await NotificationsUpdated.SafeInvokeAsync(notifications, c);
                }, ct);

                // The linked source ends the wait when either the loop is stopped (ct) or
                // ForceGrab cancels Cts.
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, Cts.Token))
                {
                    var token = cts.Token;
                    try
                    {
                        await ExceptionsEater.TryCallDefaultAsync(async c =>
                        {
                            // The delay length is requested anew on every pass, so the value from
                            // TimeoutAccessor can change between polls.
                            await Task.Delay(await TimeoutAccessor.SafeInvokeOrDefaultAsync(DefaultTijmeout, c), c);
                        }, token);
                    }
                    catch (OperationCanceledException e)
                    {
                        // Можем свалиться из задачи
                    }
                    // A cancelled CancellationTokenSource cannot be reset, so it is replaced;
                    // otherwise every later wait would end immediately and the loop would poll
                    // without pause.
                    if (Cts?.IsCancellationRequested == true)
                    {
                        Cts.Dispose();
                        Cts = new CancellationTokenSource();
                    }
                }
            }
        }

        public async Task<IEnumerable<Notification>> GetNotificationsAsync(IDbTransaction transaction, CancellationToken ct)
        {
            // Runs the unfinished-for-user query on the thread pool, using the user id, role ids
            // and branch ids captured in the constructor.
            return await Task.Run(() => Factory.GetUnfinishedForUser(_currentUserId, _currentRoleIds, _aviableFilialsIds, 0, 0, null, false, null), ct);
        }

        public async Task<IEnumerable<Notification>> GetNotificationsAsync(CancellationToken ct)
        {
            return await GetNotificationsAsync(null, ct);
        }

        private Notification SetNotificationCommonData(
            Notification notification,
            IBaseObject baseObject,
            ClientInfo client,
            string comment,
            List<long> users,
            List<long> branches,
            List<string> customRoles,
            DateTime? notificationTime
            )
        {
            // Creates a new notification through Factory when null is passed; an existing one is
            // overwritten field by field.
            notification = notification ?? Factory.Create();
            notification.LinkedObject = baseObject;
            notification.NotificationAuthorCode = _currentUserId;
            notification.NotificatioAuthorName = _currentUserName;
            notification.Comment = comment;
            notification.TargetUserCodesList = users;
            notification.TargetBranchCodesList = branches;
            var clientSession = baseObject as IClientHolder;
            // Client code is chosen in order: explicit client, then the object's IClientHolder
            // ClientSlaveId, then -1. For example, a null client with a holder whose ClientSlaveId
            // is 42 gives 42.
            notification.LinkedClientCode = client?.ID ?? clientSession?.ClientSlaveId ?? -1;
            notification.LinkedClientName = client?.DisplayName ?? clientSession?.ClientSlaveName ?? "";
            notification.CreationTime = DateTime.UtcNow;
            notification.TargetCustomRoles = customRoles;
            // Only UTC times are accepted: a Local or Unspecified Kind throws. A null time means
            // now in UTC.
            if (notificationTime.HasValue && notificationTime.Value.Kind != DateTimeKind.Utc)
                throw new Exception("Дата уведомления должна быть в UTC");
            notification.NotificationTime = notificationTime ?? DateTime.UtcNow;
            return notification;
        }

        /// <summary>
        /// Saves the notification, refreshes the linked holder's notification data and records a
        /// Warning event, all with the same transaction t.
        /// </summary>
        private void UpdateNotificationInternal([NotNull] Notification notification, IBaseObject baseObject,
            string comment, IDbTransaction transaction)
        {
            if (notification == null)
                throw new ArgumentNullException(nameof(notification));
            TransactionHelper.InTransaction(t =>
            {
                Factory.ModifyOrAdd(notification, t);
                var linkedObject = (baseObject as INotificationsHolder);
                // A holder that reports a failed refresh makes the callback throw
                // SimpleErrorMessageException inside the transaction.
                if (linkedObject != null && !linkedObject.UpdateBaseObjectNotifications(t))
                    throw new SimpleErrorMessageException("Не удалось обновить базовый объект напоминания");
                var commentEvent = "установлено напоминание";
                // The event text shows the notification time converted to local time in dd.MM.yyyy
                // HH:mm format, falling back to the current time; a non-empty comment is added on
                // a new line.
                var commentNotEvent = $"время напоминания: {notification.NotificationTime?.ToLocalTime() ?? DateTime.UtcNow.ToLocalTime():dd.MM.yyyy HH:mm}";
                if (!string.IsNullOrEmpty(comment))
                {
                    commentNotEvent += Environment.NewLine + "комментарий: " + comment;
                }
                // A null base object is logged as BaseObjectTypes.None with id -1. The event
                // timestamp uses local DateTime.Now, unlike the UTC times stored on the
                // notification.
                EventsFactory.AddEvent(
                    0,
                    baseObject?.BaseObjectType ?? BaseObjectTypes.None,
                    baseObject?.BaseObjectId ?? -1,
                    EventSlaveObjectType.Warning,
                    null,
                    notification.NotificationAuthorCode,
                    notification.NotificatioAuthorName,
                    commentEvent,
                    commentNotEvent,
                    DateTime.Now,
                    out var ex,
                    false,
                    t);
            }, transaction);
        }

        public void UpdateEventNotification(
            Notification notification,
            IBaseObject baseObject,
            ClientInfo client,
            string comment,
            List<long> users,
            List<long> branches,
            List<string> customRoles,
            DateTime? notificationTime,
            NotificationEventTypes type,
            IDbTransaction transaction = null)
        {
            notification = SetNotificationCommonData(notification, baseObject,
                client, comment, users, branches, customRoles, notificationTime);
            notification.NotificationEventType = type;
            UpdateNotificationInternal(notification, baseObject, comment, transaction);
        }

        /// <summary>
        /// Targets only the current user; branches and custom roles are passed as null.
        /// </summary>
        public void UpdateEventSelfNotification(
            Notification notification,
            IBaseObject baseObject,
            ClientInfo client,
            string comment,
            DateTime? notificationTime,
            NotificationEventTypes type,
            IDbTransaction transaction = null)
        {
            UpdateEventNotification(notification, baseObject,
                client, comment, new List<long> { _currentUserId }, null, null, notificationTime, type, transaction);
        }

        public void RemoveAllExpiredObjectAndEventTypeNotifications(IBaseObject baseObject, bool master,
            NotificationEventTypes type, IDbTransaction transaction = null)
        {
            // The event type enum is passed as its integer value, widened to the long subType.
            RemoveAllExpiredObjectAndTypeNotificationsInternal(baseObject, master, (int)type, transaction);
        }

        private void RemoveAllExpiredObjectAndTypeNotificationsInternal(IBaseObject baseObject, bool master, long subType,
            IDbTransaction transaction = null)
        {
            // A null object returns immediately, skipping both the transaction and ForceGrab.
            if (baseObject == null)
                return;
            TransactionHelper.InTransaction((t) =>
            {
                var notifications = Factory.GetExpiredUnfinishedForObjectAndType(baseObject.BaseObjectType,
                    baseObject.BaseObjectId, master, subType, t);
                foreach (var n in notifications)
                {
                    // Each expired notification is finished inside the same transaction t as the
                    // query that found it.
                    FinishNotification(n.Id, t);
                }
            }, transaction);
            // Lets the polling loop pick up the removals right away instead of waiting for the
            // next timeout.
            ForceGrab();
        }

        #endregion

        #region Работа с оповещениями
        public bool CanFinishNotification(long notificationId, IDbTransaction transaction = null)
        {
            // A notification that GetById cannot find (null) yields false through the overload
            // below.
            var notification = Factory.GetById(notificationId, transaction);
            return CanFinishNotification(notification);
        }

        public bool CanFinishNotification(Notification notification)
        {
            if (notification == null)
                return false;
            // Users with management permission can finish any notification.
            if (!IsSlave)
                return true;
            var self = notification.NotificationAuthorCode == _currentUserId;
            // TargetUserCodesList must be non-null here, because Contains is called on it
            // directly.
            var privateUser = notification.TargetUserCodesList.Contains(_currentUserId);
            var eventTask = notification.NotificationEventType == NotificationEventTypes.Task;
            var eventMessage = notification.NotificationEventType == NotificationEventTypes.Message;
            var eventAny = notification.NotificationEventType == NotificationEventTypes.Any;
            // True when more than two minutes have passed since NotificationTime. Example: time
            // 10:00 UTC and now 10:01 gives false, now 10:03 gives true. A null NotificationTime
            // makes the comparison false.
            var secondMemuntOnly = TimeSpan.FromMinutes(2) < DateTime.UtcNow - notification.NotificationTime;
            if (self && privateUser)
                return true;
            // For slaves, Task and Message notifications can be finished only by an author who is
            // also a target (checked above); Any needs the two-minute delay; other types pass. In
            // addition, the user must be the author or an addressee.
            return !eventTask && !eventMessage && (!eventAny || secondMemuntOnly)
                && (self || notification.IsAddressedTo(_currentUserId, _currentRoleIds, _aviableFilialsIds));
        }

        public void FinishNotification(long notificationId, IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                var notification = Factory.GetById(notificationId, t);
                // Expects the notification to exist; a null result from GetById fails at this
                // assignment.
                notification.IsFinished = true;
                notification.Completor = ClientSession.Instance.User;
                Factory.Modify(notification, t);
                var result = notification.GetLinkedObject(t);
                if (result is INotificationsHolder hasNotifications)
                {
                    // Logging happens only when the config string is exactly "1". The log call is
                    // wrapped in ExceptionsEater.CallDefault, whereas a failed holder refresh
                    // below throws.
                    if (Security.Config.LoggingFinishNotification == "1")
                    {
                        ExceptionsEater.CallDefault(() =>
                        {
                            UserLogManager.Instance?.AddLogAction(UserEventTypes.UserAction, UserActionType.Change,
                                "Удаление оповещения", result, $"Оповещение, ID:{notificationId}", "", "",
                                t);
                        });
                    }
                    if (!hasNotifications.UpdateBaseObjectNotifications(t))
                        throw new SimpleErrorMessageException("Не удалось обновить базовый объект напоминания");
                }
            }, transaction);
        }
        #endregion 

        /// <summary>
        /// Holds the loop task from the last Start; Stop disposes it but does not clear this
        /// property.
        /// </summary>
        private Task CurrentTask { get; set; }

        /// <summary>
        /// With _cts null, !null is null and null == true is false, so the manager counts as not
        /// started.
        /// </summary>
        public bool Started => !_cts?.IsCancellationRequested == true;

        public bool Stopped => !Started;

        public void Dispose()
        {
            // Removes all subscribers first, so the winding-down loop raises no further updates.
            NotificationsUpdated = null;
            var runningTask = CurrentTask;
            // Stop returns at its first await, and the loop may still use Cts, so disposing Cts is
            // deferred until the captured loop task finishes.
            Stop();
            if (runningTask == null)
                Cts?.Dispose();
            else
                runningTask.ContinueWith(_ => Cts?.Dispose(), TaskScheduler.Default);
        }

        public IEnumerable<Notification> GetNotificationsForObject(BaseObjectTypes type, long id, IDbTransaction transaction = null)
        {
            return Factory.GetUnfinishedForObjectAndSession(null, type, id, false, null, transaction: transaction);
        }

        public IEnumerable<Notification> GetNotificationsForObject(IBaseObject baseObject, IDbTransaction transaction = null)
        {
            // A null object maps to BaseObjectTypes.None and id -1.
            return GetNotificationsForObject(baseObject?.BaseObjectType ?? BaseObjectTypes.None, baseObject?.BaseObjectId ?? -1, transaction);
        }

        public Notification GetLastNotificationForObject(BaseObjectTypes type, long id, IDbTransaction transaction = null)
        {
            // Same query as the list overload but with 1 in place of null. The first item is
            // returned, or null if there is none.
            return Factory.GetUnfinishedForObjectAndSession(null, type, id, false, 1, transaction: transaction).FirstOrDefault();
        }

        public Notification GetLastNotificationForObject(IBaseObject baseObject, IDbTransaction transaction = null)
        {
            return GetLastNotificationForObject(baseObject?.BaseObjectType ?? BaseObjectTypes.None, baseObject?.BaseObjectId ?? -1, transaction);
        }

        public Notification GetLastNotificationForObject(BaseObjectTypes type, long id, NotificationEventTypes? eventType, IDbTransaction transaction = null)
        {
            // Loads the full unfinished list and filters by event type in memory, returning the
            // first match in the order Factory returns them.
            return Factory.GetUnfinishedForObjectAndSession(null, type, id, false, null, transaction: transaction).FirstOrDefault(n => n.NotificationEventType == eventType);
        }

        public Notification GetLastNotificationForObject(IBaseObject baseObject, NotificationEventTypes? eventType, IDbTransaction transaction = null)
        {
            return GetLastNotificationForObject(baseObject?.BaseObjectType ?? BaseObjectTypes.None, baseObject?.BaseObjectId ?? -1, eventType, transaction);
        }
    }
}
