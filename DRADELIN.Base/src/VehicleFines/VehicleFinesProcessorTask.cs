/*
 * Runs the fines-processing pass as a scheduled task: Run wraps the processor call with start and
 * stop log entries inside an exception-catching wrapper and records the UTC finish time. CanRun
 * reads the config's Enabled flag, and NeedRun combines it with that recorded time and the
 * configured interval to decide when the next pass is due.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.VehicleFines
{
    public class VehicleFinesProcessorTask : DRADELIN.Base.Common.Utils.TaskManagment.ITask
    {
                
        public async Task Run(CancellationToken ct)
        {
            // A non-null result from the wrapper is written to the error log.
            var res = await DRADELIN.Base.Common.Utils.Exceptions.ExceptionsEater.TryCallDefaultAsync(async (c) => 
            {

                UserLogs.UserLogManager.Instance.AddMessageLog(
                    "VehicleFinesProcessorTask",
                    UserLogs.UserActionType.Start, "last running: " + (LastLaunchTime?.ToString() ?? "none"));
                await FinesComponentsFactory.FinesProcessor.ProcessFInesAsync(c);
                UserLogs.UserLogManager.Instance.AddMessageLog(
                    "VehicleFinesProcessorTask",
                    UserLogs.UserActionType.Stop);
            }, ct);

            if (res != null)
                UserLogs.UserLogManager.Instance.AddErrorLog("VehicleFinesProcessorTask:Fail Run method", res);

            // Set whether or not the pass failed, so a failing pass still waits a full interval
            // before NeedRun reports it due again.
            LastLaunchTime = DateTime.UtcNow;
        }


        protected DateTime? LastLaunchTime { get ; set; }

        public bool CanRun
        {
            get
            {
                return Base.Modules.Configs.VehicleFines.VehicleFinesConfig.Instance.Enabled;
            }
        }
        
        public bool NeedRun
        {
            get
            {
                if (!CanRun)
                    return false;

                if (LastLaunchTime.HasValue)
                {
                    // Falls back to three hours when the config has no interval; after a launch at
                    // 10:00 UTC the task becomes due only after 13:00, since the comparison is
                    // strict.
                    return ((DateTime.UtcNow - LastLaunchTime.Value) > (Base.Modules.Configs.VehicleFines.VehicleFinesConfig.Instance.RequestInterval ?? TimeSpan.FromHours(3)));
                }
                else
                {

                    // No launch has been recorded by this instance yet, so the first check reports
                    // the task as due.
                    return true;
                }

            }
        }
        
    }
}
