/*
 * Runs a fixed sequence of maintenance jobs about every half hour and, as one of them, keeps
 * Mirerel call subscriptions in place for users who have a telephony internal number. Run stamps
 * LastLaunchTime first and then awaits each job in turn through Exec. Exec writes a start log
 * entry, runs the delegate on the thread pool, and writes either a stop entry or an error entry
 * for the exception it gets back. NeedRun compares the stamp with the clock to tell the scheduler
 * when Run is due again. Some jobs run only when their config flag is on at the moment Run reaches
 * them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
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
using DRADELIN.Base.Telephony;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Users;
using MangoCalls.Mirerel.Api;
using MangoCalls.Uiscom;
using DRADELIN.Base.Requests.Tasks;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.PaymentRequests.Tasks;
using DRADELIN.Base.Modules.Configs.Telephony;
using DRADELIN.Base.ModuleBlocks;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.ModuleViewSettings;
using DRADELIN.Base.AccountsReceivable;
using DRADELIN.Base.CallAnalysis.Tasks;
using DRADELIN.Base.CallAnalysis;
using DRADELIN.Base.PaymentOrders.Tasks;

namespace DRADELIN.Base.GlobalProcessor
{
	/// <summary>
	/// Задачи, исполняемые раз в полчаса
	/// </summary>
	public class VariousHalfHourSystemTask : Common.Utils.TaskManagment.ITask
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
			// The stamp is taken before the jobs, so the interval in NeedRun is measured from the
			// start of a run, not its end; a run that takes longer than the interval can be due
			// again as soon as it finishes.
			LastLaunchTime = DateTime.UtcNow;
			await Exec(Money.Tasks.AutoCloseExchangesProcessor.Run, "Money.AutoCloseExchanges", ct);
			await Exec(Chat.Tasks.AutoCloseAllNonFinishedDialogs.Run, "Chat.AutoCloseAllNonFinishedDialogs", ct);
			await Exec(CheckMirerelSubsribeForUsers, "CheckMirerelSubsribeForUsers", ct);
			// Config flags are read on every run, so switching a module on or off takes effect at
			// the next run without recreating this object.
			if (CallAnalysisConfig.Instance.EnableIntegration)
				await Exec(CallAnalysisProcessor.Run, "CallAnalysisProcessor", ct);
			if (RequestsConfig.Instance.Torvomex_Enabled)
				await Exec(Services.Torvomex.Processor.Run, "TorvomexProcessor", ct);
			// Both conditions must hold: payment orders enabled and a category code of zero or
			// more; a negative code skips the step.
			if (Modules.Configs.VehicleFines.VehicleFinesConfig.Instance.PaymentOrdersEnable && Modules.Configs.VehicleFines.VehicleFinesConfig.Instance.PaymentOrdersCategoryCode>=0)
				await Exec(PaymentOrders.Tasks.CheckOrdersStatesProcessor.Run, "PaymentOrdersProcessor", ct);
		}

		/// <summary>
		/// Отправить запрос на сервер Mirerel, чтобы проверить подписку на звонки для тех пользователей, у кого назначен внутренний номер
        /// И у кого телефония Mirerel
		/// </summary>
		public static void CheckMirerelSubsribeForUsers()
		{
            // This does nothing unless Mirerel is the configured telephony provider.
            if (TelephonyConfig.Instance != null
                && TelephonyConfig.Instance.ProviderType == TelephonyProvider.Mirerel)
            {
                // Each user is handled on its own. Users with no additional settings or no
                // internal number are skipped, and the rest either keep a valid subscription or
                // get a new one.
                foreach (var user in new UserItemsFactory().GetUsers())
                {
                    var settings = user.GetAdditionalSetting();
                    if (settings == null || string.IsNullOrEmpty(settings.TelephonyInternalNumber))
                    {
                        continue;
                    }
                    // A new subscription is needed when no id is stored or when the stored id
                    // fails the check.
                    bool createNewMirerelSubscription = false;
                    if (!string.IsNullOrEmpty(settings.TelephonyMirerelSubId))
                    {
                        var mirerelSettings = new MirerelSettings
                        {
                            BaseUrl = TelephonyConfig.Instance.MirerelUrl,
                            Token = TelephonyConfig.Instance.MirerelToken
                        };
                        var mirerelManager = new MirerelApiManager(mirerelSettings);
                        // The result is a tuple whose first item is the validity flag; a null
                        // result counts as invalid, the same as a false flag.
                        var result = ExceptionsEater.CallDefault(() => mirerelManager.CheckSubscription(settings.TelephonyMirerelSubId));

                        if (!(result?.Item1 ?? false))
                        {
                            //подписка не действительна
                            createNewMirerelSubscription = true;
                        }
                    }
                    else
                    {
                        createNewMirerelSubscription = true;
                    }
                    if (createNewMirerelSubscription)
                    {
                        //проврка валидности номера и приведение к формату: без кода страны и без +
                        var phone = settings.TelephonyInternalNumber;
                        // Normalises to ten digits without a country code. For example,
                        // "+71234567890" loses every '+' and becomes "71234567890"; that has 11
                        // digits and a leading 7, so Substring(1, 10) leaves "1234567890". Numbers
                        // of any other length, or 11 digits starting with another digit, pass
                        // through unchanged after the '+' removal.
                        if (phone.StartsWith("+"))
                        {
                            phone = phone.Replace("+", "");
                        }
                        if (phone.Length == 11)
                        {
                            if (phone.StartsWith("7") || phone.StartsWith("8"))
                            {
                                phone = phone.Substring(1, 10);
                            }
                        }
                        // These are initialised because they are filled through out parameters
                        // inside a lambda, and the compiler cannot assume the lambda ran before
                        // they are read in the log messages below.
                        string execUrl = "";
                        string json = "";
                        string postResult = "";
                        var result = ExceptionsEater.CallDefault(() => MirerelApiManager.CreateSubscription(TelephonyConfig.Instance.MirerelUrl,
                                                                                                                      TelephonyConfig.Instance.MirerelUrlToHandler,
                                                                                                                      TelephonyConfig.Instance.MirerelToken,
                                                                                                                      phone,
                                                                                                                      out execUrl,
                                                                                                                      out json,
                                                                                                                      out postResult
                                                                                                                     ));
                        var mirerelSubscriptionResult = result?.Item1;
                        // Success is judged only by a non-empty subscription id; the response
                        // object is null when the call result is null.
                        if (!string.IsNullOrEmpty(mirerelSubscriptionResult?.subscriptionId))
                        {
                            //подписка успешна - сохраняем ку
                            settings.TelephonyMirerelSubId = mirerelSubscriptionResult.subscriptionId;
                            // The normalised number replaces the stored one, so later runs see a
                            // ten-digit number that the normalisation leaves as it is.
                            settings.TelephonyInternalNumber = phone;
                            TransactionHelper.InTransaction(tran =>
                            {
                                // The user is re-read inside the transaction and the in-memory
                                // settings are written onto that fresh copy before Update. The
                                // save therefore works on the current database row rather than on
                                // the user list loaded before the loop.
                                var u = new UserItemsFactory().GetUserFromDb(user.ID, tran);
                                u.SetAdditionalSettings(settings);
                                if (!u.GetItem().Update(tran))
                                {
                                    // A failed Update throws inside the transaction callback
                                    // instead of logging success for an unsaved profile.
                                    throw new Exception("Ошибка сохранения параметров телефонии в профиле пользоателя");
                                }
                                // The request URL, body and raw response go into the user log so
                                // the subscription can be traced later.
                                UserLogManager.Instance.AddMessageLog("Подписка Mirerel (проверка подписки): " + phone, UserActionType.Action, "",
                                "execUrl: " +
                                execUrl
                                + Environment.NewLine
                                + Environment.NewLine
                                + "json: " +
                                json
                                + Environment.NewLine
                                + Environment.NewLine
                                + "postResult: " +
                                postResult);
                            });
                        }
                        else
                        {
                            //подписка не удалась
                            var error = "Запрос к серверу телефонии закончился неудачей. Ответ сервера Mirerel:\n"
                                        + (result?.Item2 ?? "Неивестная ошибка при отправке запроса к серверу");
                            // On failure nothing is saved, so the user keeps no valid subscription
                            // id and is tried again on the next run.
                            UserLogManager.Instance.AddErrorLog("Подписка Mirerel (проверка подписки): " + phone, "error: " +
                                                                                                   error
                                                                                                   + Environment.NewLine
                                                                                                   + Environment.NewLine
                                                                                                   + "execUrl: " +
                                                                                                   execUrl
                                                                                                   + Environment.NewLine
                                                                                                   + Environment.NewLine
                                                                                                   + "json: " +
                                                                                                   json
                                                                                                   + Environment.NewLine
                                                                                                   + Environment.NewLine
                                                                                                   + "postResult: " +
                                                                                                   postResult, "", "", false);
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Wraps one job: a start entry, the synchronous action run on the thread pool through
        /// ExceptionsEater.TryCallDefaultAsync, then a stop entry when the returned exception is
        /// null or an error entry with it otherwise. The token is handed to TryCallDefaultAsync;
        /// the action itself receives none.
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
            // Always true here, so NeedRun depends only on elapsed time.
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
            // Returns true on the first check after the object is created, because LastLaunchTime
            // lives only in this instance. After that it is true once more than 29 minutes have
            // passed since the last start; for example, a start at 10:00 UTC makes the task due at
            // any check after 10:29.
            get
            {
                if (CanRun)
                {
                    if (LastLaunchTime.HasValue)
                    {
                        //запускаем каждые полчаса
                        return (DateTime.UtcNow - LastLaunchTime.Value) > TimeSpan.FromMinutes(29);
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
