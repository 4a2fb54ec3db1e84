/*
 * Scheduled task that runs automatic report generation on the thread pool at most once every
 * twelve hours. Its first check always asks to run. A failed run is logged and moves the recorded
 * launch time back so that the next attempt comes about an hour later.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace DRADELIN.Base.Analytics
{
    public class ReportGeneratorTask : Common.Utils.TaskManagment.ITask
    {
        protected const int _interval = 12;

        public async Task Run(CancellationToken ct)
        {
            // Set before the work starts, so the interval is counted from the start of a run, not
            // its end.
            LastLaunchTime = DateTime.UtcNow;

            // A non-null exception returned by the helper marks the run as failed.
            var ex = await Common.Utils.Exceptions.ExceptionsEater.TryCallDefaultAsync(async (c) =>
            {
                await Task.Run(() =>
                {
                    AnalyticsFactory.AutoGenerateReports();
                });
            }, ct);

            if (ex != null)
            {
                // Example: a run started at 10:00 fails, so LastLaunchTime becomes 23:00 the day
                // before (-12 + 1 = -11 hours). NeedRun turns true once more than 12 hours have
                // passed since then, just after 11:00.
                LastLaunchTime = LastLaunchTime.Value.AddHours(-_interval + 1);

                UserLogs.UserLogManager.Instance?.AddErrorLog("ReportGeneratorTask", ex);
            }
        }

        protected DateTime? LastLaunchTime { get; set; }

        public bool CanRun 
        {
            get 
            {
                return true;
            }
        }

        public bool NeedRun
        {
            get 
            {
                if (CanRun)
                {
                    if (LastLaunchTime.HasValue)
                    {
                        // The comparison is strict, so exactly twelve hours is not yet enough.
                        return DateTime.UtcNow - LastLaunchTime.Value > TimeSpan.FromHours(_interval);
                    }
                    else 
                    {
                        return true;
                    }
                }
                else 
                {
                    return false;
                }
            }
        }
    }
}
