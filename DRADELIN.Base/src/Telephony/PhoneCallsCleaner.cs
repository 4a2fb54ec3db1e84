/*
 * Runs one background thread that, every 30 minutes, asks PhoneCallsItemsFactory to clear old
 * redundant items dated before a point 30 minutes back. Start and Stop flip the Started flag under
 * _lock, so at most one cleaner thread runs. The loop checks the flag before each pass, and Stop
 * then waits for the thread to finish.
 */
using System;
using System.Threading;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Synchronisation;

namespace DRADELIN.Base.Telephony
{
    public class PhoneCallsCleaner : IDisposable
    {
        private static PhoneCallsCleaner _instance;

        public static PhoneCallsCleaner Instance => _instance ?? (_instance = new PhoneCallsCleaner());

        private PhoneCallsItemsFactory PhoneCallsFactory { get; } = new PhoneCallsItemsFactory();

        private readonly object _lock = new object();

        private RwLockedContainer<bool> Started { get; } = new RwLockedContainer<bool>();

        private PhoneCallsCleaner()
        {
        }

        private void Clean()
        {
            while (Started.Value)
            {
                // The cut-off is recomputed on every pass. A pass starting at 12:00 clears items
                // dated before 11:30.
                var threshold = DateTime.Now - TimeSpan.FromMinutes(30);
                // The database call is wrapped in ExceptionsEater.CallDefault, so the loop goes on
                // to its sleep and next pass.
                ExceptionsEater.CallDefault(() => CleanDb(threshold));
                Thread.Sleep(new TimeSpan(0, 0, 30, 0));
            }            
        }

        private void CleanDb(DateTime threshold)
        {
            PhoneCallsFactory.ClearOldRedundantItems(threshold, null);
        }

        private Thread Cleaner { get; set; }

        public void Start()
        {
            lock (_lock)
            {
                // A thread is created only when SetValueInCondition reports that it moved Started
                // from false to true, so a second Start while running does nothing.
                if (Started.SetValueInCondition(value => !value, true))
                {
                    Cleaner = new Thread(Clean) {IsBackground = true};
                    Cleaner.Start();
                }
            }
        }

        

        public void Stop()
        {
            lock (_lock)
            {
                if (Started.SetValueInCondition(value => value, false))
                {
                    // Join blocks until the loop next reads the flag. That can take up to the rest
                    // of the current 30-minute sleep, and _lock stays held meanwhile.
                    Cleaner.Join();
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
