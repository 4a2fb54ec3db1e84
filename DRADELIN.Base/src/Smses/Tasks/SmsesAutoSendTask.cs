/*
 * Runs a scheduled job that creates new automatic SMS messages once per UTC day and then sends
 * every queued automatic message that is due. NeedRun and CanRun decide whether the job may start.
 * Run then waits for the configured send time and records LastLaunchTime. Next it has the
 * processor generate and process the day's batch, and finally it loads accepted auto-send tasks
 * from SmsTaskItemsFactory and sends each one. The Laucnhed flag pairs the start log entry with a
 * stop entry written in the finally block.
 */
using DRADELIN.Base.Common.Utils.TaskManagment;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Modules.Configs.Smses;
using DRADELIN.Base.Smses.Templates;
using System.Collections.Generic;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using SqlClient = System.Data.SqlClient;
using System.Threading.Tasks;
using System.Threading;
using System;
using DRADELIN.Base.Clients;
using OBBELOR.Libs;
using OBBELOR.Libs.Services.Tasks;
using Task = System.Threading.Tasks.Task;

namespace DRADELIN.Base.Smses.Tasks
{
    /// <summary>
	/// Задача по автоматической обработке и отправке sms
	/// </summary>
    public sealed class SmsesAutoSendTask
        : ScheduledRangeTask
    {
        ISmsesAutoProcessor Processor { get; }

        /// <summary>
        /// Holds only the most recent generated batch; it is cleared before each daily generation,
        /// so messages from earlier days are not kept here.
        /// </summary>
        private List<SmsTask> currentSmses { get; } = new List<SmsTask>();

        /// <summary>
        /// Minimum gap in minutes between runs, checked in NeedRun; 20 by default.
        /// </summary>
        public int MinutesDeleay { get; set; } = 20;
        /// <summary>
        /// Starts at the minimum system date, so the date comparison in Run differs on the first
        /// launch and the first run always generates messages.
        /// </summary>
        DateTime LastAutoCreateDateTime { get; set; } = DateTime2.MinSystemDate;
        
        private DateTime LastGetDate { get; set; }  = DateTime.MinValue;

        public SmsesAutoSendTask(ISmsesAutoProcessor processor, TimeSpan timeOfDayMin, TimeSpan timeOfDayMax)
            : base((ct) => null, timeOfDayMin, timeOfDayMax)
		{
            Processor = processor ?? throw new ArgumentNullException("processor");
        }

        public override bool CanRun
        {
            get
            {
                // The job can run when the base conditions hold and either SMS is enabled or the
                // WhatsApp integration flag is "1".
                return base.CanRun && (SmsesConfig.Instance.Enabled || Integration.Config.Wazzap24_Enabled == "1");
            }
        }

        public override bool NeedRun 
        {
            get
            {
                bool res = false;
                if(base.NeedRun)
                {
                    // The task reruns at most once every MinutesDeleay minutes, unless it has
                    // never run.
                    res = LastLaunchTime == DateTime.MinValue || LastLaunchTime == DateTime2.MinSystemDate || ( DateTime.UtcNow - LastLaunchTime > TimeSpan.FromMinutes(MinutesDeleay));
                }
                return res;
            }
        }

        public override async Task Run(CancellationToken ct)
        {
            // Captured once in UTC and used both as LastLaunchTime and as the day key for daily
            // generation.
            DateTime launchTime = DateTime.UtcNow;
            try
            {
                if (!(SmsesConfig.Instance.Enabled || Integration.Config.Wazzap24_Enabled == "1"))
                    return;

                DateTime sendsmsTime = DateTime2.MinSystemDate;

                if (!string.IsNullOrEmpty(SmsesConfig.Instance.AutoSendTime))
                {
                    // The setting is parsed with the "HH:mm" format; a result at or below the
                    // minimum system date counts as unset.
                    sendsmsTime = CommonTools.GetDate(SmsesConfig.Instance.AutoSendTime, true, "HH:mm");
                }

                // Without a valid AutoSendTime setting, sending starts at 09:00 local time.
                if (sendsmsTime <= DateTime2.MinSystemDate)
                {
                    sendsmsTime = DateTime.Now.Date;
                    sendsmsTime += new TimeSpan(9, 0, 0);
                }

                // Before the configured send time, the run exits before LastLaunchTime is set, so
                // NeedRun keeps it eligible on the next check.
                if (sendsmsTime > DateTime.Now)
                    return;

                // Set before anything that can throw, so the finally block always writes the
                // matching stop log.
                Laucnhed = true;

                UserLogManager.Instance.AddMessageLog("SmsTask", UserActionType.Start, "", "", "", "");
                LastLaunchTime = launchTime;
                // New messages are generated only once per UTC day. LastAutoCreateDateTime is set
                // only on success, so a failed generation is retried on the next run the same day.
                if (LastAutoCreateDateTime.Date != launchTime.Date)
                {
                    try
                    {
                        currentSmses.Clear();
                        // Generation and processing share one try block, so an exception during
                        // either leaves LastAutoCreateDateTime unchanged.
                        currentSmses.AddRange(await Processor.CreateNewSmses(ct));
                        UserLogManager.Instance.AddMessageLog("SmsTask", UserActionType.Action, "Сформировано уведомлений: " + currentSmses.Count, "", "", "");

                        // Messages are processed one at a time in generation order; ProcessSms can
                        // report success without sending when an identical completed message
                        // exists today.
                        foreach (var sms in currentSmses)
                            await Processor.ProcessSms(sms, ct);

                        LastAutoCreateDateTime = DateTime.UtcNow;
                    }
                    catch (Exception ex)
                    {
                        UserLogManager.Instance.AddErrorLog("SmsTask: run auto send", ex);
                    }
                }

                SmsTaskItemsFactory factory = new SmsTaskItemsFactory();

                TaskFilter ft = factory.CreateFilter();
                System.Text.StringBuilder filter = new System.Text.StringBuilder();

                // Each call adds a condition and a named parameter to the filter text, limiting
                // results to accepted tasks marked for automatic sending.
                DefaultTaskItemsFactory<SmsTask>.AppendFilter(ft, filter, 1, null, Conditions.Equal, "IsAutoSend", "IsAutoSend"); // IsAutoSend = 1
                DefaultTaskItemsFactory<SmsTask>.AppendFilter(ft, filter, TaskStates.Accepted, null, Conditions.Equal, "State", "State");

                ft.AdditionalFilter = filter.ToString();

                ft.AdditionalFilter += " AND (";
                // Only queued automatic tasks due within the last 24 hours, or with no send-after
                // time, are sent; older ones are left alone.
                ft.AdditionalFilter += "(SendAfterTime <= @SendAfterTime AND SendAfterTime > @SendAfterTime2) OR SendAfterTime = @minDate";
                ft.AdditionalFilter += ")";

                // For example, at 10:00 today the window accepts send-after times later than 10:00
                // yesterday and up to 10:00 now.
                ft.FilterParams.Add(new SqlClient.SqlParameter() { ParameterName = "@SendAfterTime", Value = DateTime.Now });
                ft.FilterParams.Add(new SqlClient.SqlParameter() { ParameterName = "@SendAfterTime2", Value = DateTime.Now.AddDays(-1) });
                ft.FilterParams.Add(new SqlClient.SqlParameter() { ParameterName = "@minDate", Value = DateTime2.MinSystemDate });

                var tasks = factory.GetByFilter(ft);

                foreach (var task in tasks)
                {
                    ClientInfo cl = null;
                    // A positive EmployeeId is looked up as a client ID, and the message is
                    // rendered again with that client's name data.
                    if (task.EmployeeId > 0)
                    {
                        cl = new ClientItemsFactory().GetById(task.EmployeeId);
                        // Tasks tied to a client have their text rendered again here with that
                        // client's name data just before sending.
                        task.Message = SmsTemplatesManager.Instance.RenderSmsText(cl, cl.FIO.FirstName, cl.FIO.MiddleName, cl.FIO.Gender, null, null, null, 0, task.Message, false);
                    }

                    // Each selected task is sent directly with a null argument, one after another,
                    // inside the outer try block.
                    task.SendSms(null);
                }
            }
            catch (Exception ex)
            {
                UserLogManager.Instance.AddErrorLog("SmsTask: unknown error", ex);
            }
            finally
            {
                if (Laucnhed)
                {
                    UserLogManager.Instance.AddMessageLog("SmsTask", UserActionType.Stop, "", "", "", "");
                    Laucnhed = false;
                }
            }
		}
	}
}
