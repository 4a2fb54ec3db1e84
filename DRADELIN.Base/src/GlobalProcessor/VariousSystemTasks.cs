/*
 * Runs the slower maintenance jobs about every three hours: index rebuilding, discount and bonus
 * cancelation, notification and user log cleanup, automatic creation of recurring records, and a
 * few guarded integrations. Run stamps LastLaunchTime and then awaits each job in order through
 * Exec. Exec logs start and stop, or the exception it gets back, so Run moves on to the next job.
 * NeedRun uses the stamp to tell the scheduler when the next run is due.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.AccountsReceivable.Tasks;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Money;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Okb;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Requests;
using DRADELIN.Base.SysHealth;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Users;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common;
using DRADELIN.Base.Integration;
using DRADELIN.Base.PaymentRequests.Tasks;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.ModuleViewSettings;
using DRADELIN.Base.CallAnalysis.Tasks;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.PaymentOrders.Tasks;

namespace DRADELIN.Base.GlobalProcessor
{
	/// <summary>
	/// Задачи, исполняемыее раз в 3 часа
	/// </summary>
	public class VariousSystemTasks : Common.Utils.TaskManagment.ITask
	{
		/// <summary>
		/// Время последнего запуска
		/// </summary>
		protected DateTime? LastLaunchTime { get; set; }

		/// <summary>
		/// Перейти задачи к обработке
		/// </summary>
		public async Task Run(CancellationToken ct)
		{
            // Stamped before the jobs, so the three-hour interval is measured between starts.
            LastLaunchTime = DateTime.UtcNow;
			await Exec(SysHealth.RebuildIndexes.Run, "SysHealth.RebuildIndexes", ct);
			await Exec(Money.Tasks.DiscountCancelationProcessor.Run, "Money.DiscountCancelation", ct);
			await Exec(Money.Tasks.BonusCancelationProcessor.Run, "Money.BonusCancelation", ct);
			await Exec(Notifications.Tasks.ClearOlderNotifications.Run, "Notifications.ClearOlderNotifications", ct);
			await Exec(UserLogs.Tasks.ClearUserLogOlderThanMonth.Run, "UserLogs.ClearUserLogOlderThanMonth", ct);
			await Exec(PaymentRequests.Tasks.AutoCreateRegularPaymentRequests.Run, "PaymentRequests.AutoCreateRegularPaymentRequests", ct);
			await Exec(AccountsReceivable.Tasks.AutoCreateAccountsReceivable.Run, "AccountsReceivable.AutoCreateAccountsReceivable", ct);
            await Exec(Requests.Tasks.CloseOverdueRequest.Run, "Requests.CloseOverdueRequest", ct);
            if (CallAnalysisConfig.Instance.EnableIntegration)
                await Exec(CollectAmoCrmCalls.Run, "CallAnalysis.Tasks.CollectAmoCrmCalls", ct);
            // These flags are strings, and only the exact value "1" enables the step; any other
            // value, including "true", skips it.
            if (Money.Config.ImportPaymentsEnabled == "1")
                await Exec(Money.Tasks.ImportPaymentsProcessor.Run, "Money.ImportPayments", ct);
            await Exec(Chat.Processor.CloseOutdatedDialogs, "Chat.Processor.CloseOutdatedDialogs", ct);
            // Sending data out runs when at least one of the four integration modules is enabled,
            // each flag compared with "1".
            if (DRADELIN.Base.Integration.Config.Modules_YandexMetric_Enabled == "1"
                || DRADELIN.Base.Integration.Config.Modules_Roistat_Enabled == "1"
                || DRADELIN.Base.Integration.Config.Modules_MangoCalltracking_Enabled == "1"
                || DRADELIN.Base.Integration.Config.Modules_SmartAnalytics_Enabled == "1")
            {
                await Exec(Requests.Processor.SendDataToExternalServices.Run, "Requests.Processor.SendDataToExternalServices", ct);
            }
            await Exec(PaymentOrders.Tasks.AutoAddPaymentOrder.Run, "PaymentOrder.AutoAddPaymentOrder", ct);
        }

        /// <summary>
        /// Same wrapper as in the half-hour task: a start entry, the action run on the thread pool,
        /// then a stop entry or an error entry depending on whether an exception came back.
        /// </summary>
        public async Task Exec(Action action, string methodName, CancellationToken ct)
        {
            UserLogManager.Instance.AddMessageLog(methodName, UserActionType.Start,"");
            Exception err = await ExceptionsEater.TryCallDefaultAsync(async (c)=> 
                await Task.Run(action), ct);
            if (err == null)
            {
                UserLogManager.Instance.AddMessageLog(methodName, UserActionType.Stop, "");
            }
            else
            {
                UserLogManager.Instance.AddErrorLog(methodName, err);
            }         
        }

        /// <summary>
		/// Можно ли запустить задачу в данный момент
		/// </summary>
		public bool CanRun
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Нужно ли запустить задачу в данный момент
        /// </summary>
        public bool NeedRun
        {
            get
            {
                if (CanRun)
                {
                    // The first check after creation returns true. Later it is true only when
                    // strictly more than three hours have passed, so a run started at 09:00 UTC is
                    // due at any check after 12:00.
                    if (LastLaunchTime.HasValue)
                    {
                        //запускаем каждые три часа
                        return (DateTime.UtcNow - LastLaunchTime.Value) > TimeSpan.FromHours(3);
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
