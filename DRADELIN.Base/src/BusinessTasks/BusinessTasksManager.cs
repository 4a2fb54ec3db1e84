/*
 * Runs a background loop that repeatedly loads the business tasks for the current session's user
 * and passes each batch to the ItemssUpdated subscribers. Start creates CancelledSource and
 * launches GrabItemsAsync. Stop cancels that source and awaits the loop. ForceGrab ends the
 * current wait early, so the next load starts at once. CancelledSource ends the loop, while
 * BreakSource interrupts only one delay and is then replaced. Dispose detaches subscribers, stops
 * the loop and releases BreakSource only after the running loop has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Common.Utils.Exceptions;
using System.Threading;
using DRADELIN.Base.Common.Utils.Workers;
using DRADELIN.Base.Common.Utils.Delegates;
using System.Data;

namespace DRADELIN.Base.BusinessTasks
{
    public class BusinessTasksManager : IDisposable, IStartable
    {
        public event Action<Int64> BusinessTaskShowed;

        public void FireShowedBusinessTask(Int64 id)
        {
            BusinessTaskShowed.SafeInvoke(id);
        }

        public event Func<IEnumerable<BusinessTask>, CancellationToken, Task> ItemssUpdated;

        /// <summary>
        /// This is the wait between loads in milliseconds, 300000 ms or five minutes, used as the
        /// default when TimeoutAccessor supplies no value.
        /// </summary>
        private const int DefaultTijmeout = 300000;
        private BusinessTaskItemsFactory Factory { get; } = new BusinessTaskItemsFactory();
        private ClientSession CurrentSession { get; }
        private Func<CancellationToken, Task<int>> TimeoutAccessor { get; }

        public BusinessTasksManager(ClientSession currentSession, Func<CancellationToken, Task<int>> timeoutAccessor = null)
        {
            CurrentSession = currentSession ?? throw new ArgumentNullException(nameof(currentSession));
            TimeoutAccessor = timeoutAccessor;
        }

        public void Start()
        {
            // Started is true only while a source exists and has not been cancelled, so calling
            // Start twice without a Stop throws.
            if (!Stopped) throw new InvalidOperationException();
            CancelledSource = new CancellationTokenSource();
            CurrentTask = GrabItemsAsync(CancelledSource.Token);
        }

        public async void Stop()
        {
            // The source and task are captured before awaiting, because Start may assign new ones
            // in the meantime. The final check clears CancelledSource only if no newer Start has
            // replaced it.
            var cancelledSource = CancelledSource;
            var task = CurrentTask;
            cancelledSource?.Cancel(false);
            if (task != null)
            {
                try { await task; }
                catch (OperationCanceledException) { }
                task.Dispose();
            }
            cancelledSource?.Dispose();
            if (CancelledSource == cancelledSource)
                CancelledSource = null;
        }

        public void ForceGrab() => ExceptionsEater.CallDefault(() => { BreakSource?.Cancel(true); });

        private CancellationTokenSource BreakSource { get; set; } = new CancellationTokenSource();
        private Task CurrentTask { get; set; }
        private CancellationTokenSource CancelledSource { get; set; }

        /// <summary>
        /// This becomes false as soon as Stop cancels the source, which is before the loop has
        /// actually ended.
        /// </summary>
        public bool Started => CancelledSource?.IsCancellationRequested == false;
        public bool Stopped => !Started;

        public void Dispose()
        {
            ItemssUpdated = null;
            var runningTask = CurrentTask;
            Stop();
            Action releaseBreakSource = () =>
            {
                BreakSource?.Dispose();
                BreakSource = null;
            };
            // The loop reads BreakSource on every pass, so while a loop task exists, the source is
            // disposed only after that task completes.
            if (runningTask == null)
                releaseBreakSource();
            else
                runningTask.ContinueWith(_ => releaseBreakSource(), TaskScheduler.Default);
        }

        public async Task GrabItemsAsync(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                // Each pass loads the items on the thread pool and then awaits the subscribers,
                // using the same token for both.
                await ExceptionsEater.CallDefaultAsync(async c => await ItemssUpdated.SafeInvokeAsync(await Task.Run(() => GetItemsAsync(c), c), c), ct);
                using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, BreakSource.Token))
                {
                    var linkedCt = cts.Token;
                    try
                    {
                        // The delay token is linked to both the stop token and BreakSource, so
                        // either Stop or ForceGrab ends the wait. The cancellation this causes is
                        // caught here.
                        await ExceptionsEater.TryCallDefaultAsync(async c => await Task.Delay(await TimeoutAccessor.SafeInvokeOrDefaultAsync(DefaultTijmeout, c), c), linkedCt);
                    }
                    catch (OperationCanceledException) { }
                    // A cancelled token source cannot be reset, so after a ForceGrab a fresh
                    // BreakSource is created for the next wait.
                    if (BreakSource?.IsCancellationRequested == true)
                    {
                        BreakSource.Dispose();
                        BreakSource = new CancellationTokenSource();
                    }
                }
            }
        }
        
        public async Task<IEnumerable<BusinessTask>> GetItemsAsync(IDbTransaction transaction, CancellationToken ct)
        {
            // Tasks are selected by the session user's ID and role IDs. The transaction may be
            // null.
            var items = await Factory.GetForUserAsync(
                    CurrentSession.User.ID,
                    CurrentSession.RoleIds.ToList(),
                    null,
                    transaction,
                    ct);
            return items;
        }

        public async Task<IEnumerable<BusinessTask>> GetItemsAsync(CancellationToken ct)
        {
            return await GetItemsAsync(null, ct);
        }
    }
}
