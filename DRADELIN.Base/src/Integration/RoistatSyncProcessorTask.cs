/*
 * Scheduled Roistat synchronisation task built on SimpleSingleTaskWithLastLaunchTime. Run marks
 * the task as launched and records LastLaunchTime, then runs ProcessCalls on the thread pool with
 * the last successful API time from Config. On success it stores the current UTC time there and
 * clears LastErrorTime. Any exception is logged with its stack trace and sets LastErrorTime, and
 * the launched flag is cleared in finally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Utils.TaskManagment;
using DRADELIN.Base.Log;
using DRADELIN.Base.UserLogs;
using OBBELOR.Libs;
using System.Diagnostics;
using static DRADELIN.Base.Log.LogFactory;

namespace DRADELIN.Base.Integration
{
	public class RoistatSyncProcessorTask : SimpleSingleTaskWithLastLaunchTime
	{
		protected DateTime LastErrorTime { get; set; } = DateTime2.MinSystemDate;

		private int _errorDelayHours = 3;
		private int _launchDelayHours = 3;

		public RoistatSyncProcessorTask(Func<CancellationToken, Task> action) : base(action)
		{
		}

		/// <summary>
		/// Запустить задачу
		/// </summary>
		/// <returns></returns>
		public async override Task Run(CancellationToken ct)
		{
			try {
				LogFactory.AppendLogForTask(nameof(RoistatSyncProcessorTask), nameof(Run), "started", "");
				Laucnhed = true;
				//
				LastLaunchTime = DateTime.UtcNow;
				// Read before the work starts, so a failed run leaves the stored time unchanged
				// and the next run starts from the same point.
				var lastRestApiDataProcessTime = Config.Modules_Roistat_ApiLastCalledTime;
				//
				await Task.Run(() => {
					ProcessCalls(lastRestApiDataProcessTime);
				}, ct);
				//
				Config.SetModules_Roistat_ApiLastCalledTime(DateTime.UtcNow);
				this.LastErrorTime = DateTime2.MinSystemDate;
				//
				//
				LogFactory.AppendLogForTask(nameof(RoistatSyncProcessorTask), nameof(Run), "finished", "");
			} catch (Exception ex) {
				LogFactory.AppendLogForTask(nameof(RoistatSyncProcessorTask), nameof(Run), "error", ex.StackTrace);
				this.LastErrorTime = DateTime.UtcNow;
			} finally {
				Laucnhed = false;
			}
		}

		public void ProcessCalls(DateTime lastProcessTime)
		{
		}

		/// <summary>
		/// Определяет, можно ли запустить задачу
		/// </summary>
		public override bool CanRun => (base.CanRun && Config.ModuleRoistatIsOK);

		/// <summary>
		/// Определяет, нужно ли запускать задачу
		/// </summary>
		public override bool NeedRun
		{
			get
			{
				if (base.NeedRun) {
					// With the 3-hour delays, a task that was never launched, or whose last error
					// is more than 3 hours old, runs now. Otherwise it runs only once more than 3
					// hours have passed since the last launch, e.g. launched at 10:00 with no
					// error means not before 13:00.
					if ((LastLaunchTime != DateTime2.MinSystemDate) && ((LastErrorTime == DateTime2.MinSystemDate) || (DateTime.UtcNow - LastErrorTime <= TimeSpan.FromHours(_errorDelayHours)))) {
						return (DateTime.UtcNow - LastLaunchTime > TimeSpan.FromHours(_launchDelayHours));
					} else {
						return true;
					}
				} else {
					return false;
				}
			}
		}
	}
}
