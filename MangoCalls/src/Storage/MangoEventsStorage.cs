/*
 * Runs a background thread that, while started, removes events older than one day from the shared
 * event storage, then waits an hour before the next pass. Start and Stop share one lock and a
 * started flag, so repeated calls only act on a real change of state.
 */
using System;
using System.Linq;
using System.Threading;
using MangoCalls.DataProviders;
using MangoCalls.Dto;
using DRADELIN.Base.Common.Utils.Synchronisation;
using DRADELIN.Logging;

namespace MangoCalls.Storage
{
    public class MangoEventsStorageCleaner : IDisposable
    {
        private static MangoEventsStorageCleaner _instance = null;
        private readonly object _lock = new object();
        private readonly ManualResetEvent _stopSignal = new ManualResetEvent(false);
        private RwLockedContainer<bool> Started { get; } = new RwLockedContainer<bool>();
        private MangoEventsStorageCleaner()
        {
        }

        public static MangoEventsStorageCleaner Instance => _instance ?? (_instance = new MangoEventsStorageCleaner());

        private void ClearStorage()
        {
            // The flag is read only between passes; a stop request also ends the current
            // sleep early, so it takes effect promptly.
            while (Started.Value)
            {
                // The cutoff is one day before now: a pass at 10:00 passes 10:00 of the previous
                // day.
                var time = DateTime.Now - TimeSpan.FromDays(1);
                MangoEventsStorage.Instance.RemoveOldFast(time);
                _stopSignal.WaitOne((int)TimeSpan.FromHours(1).TotalMilliseconds);
            }
        }
        private Thread StorageCleaner { get; set; }

        public void Start()
        {
            lock (_lock)
            {
                if (Started.SetValueInCondition(v => !v, true))
                {
                    // A previous Stop leaves the signal set, and without this reset the hourly
                    // wait would return at once.
                    _stopSignal.Reset();
                    StorageCleaner = new Thread(ClearStorage)
                    {
                        IsBackground = true
                    };
                    StorageCleaner.Start();
                }
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (Started.SetValueInCondition(v => v, false))
                {
                    _stopSignal.Set();
                    // Joining inside the lock makes Stop return only after the running pass ends,
                    // and a concurrent Start waits until then.
                    StorageCleaner.Join();
                }
            }
        }
        public void Dispose()
        {
            Stop();
        }
    }

    /// <summary>
    /// A single shared instance, built through a private constructor.
    /// </summary>
    public class MangoEventsStorage :ApiStorage<MangoEvent>
   {
        private static MangoEventsStorage _instance = null;
        private MangoEventsStorage() 
        {
        }

        public static MangoEventsStorage Instance => _instance ?? (_instance = new MangoEventsStorage());
    }
}
