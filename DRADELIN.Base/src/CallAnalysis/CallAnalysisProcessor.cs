/*
 * Runs one pass of call analysis against the provider chosen in config. First it hands every
 * unfinished analysis task to the service, then it selects calls matching the configured start
 * date, subjects and minimum duration and sends each one. Both loops share one counter of
 * consecutive failures, so a streak that begins in the task loop carries over into the call loop.
 * A success resets the counter, and a loop stops once it exceeds 9, that is after ten failures in
 * a row. Item errors are gathered and written as one error log at the end, and timing lines go
 * into a separate message log when logging is enabled.
 */
using OBBELOR.Libs;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.Modules.Configs.CallAnalysis;
using DRADELIN.Base.Services.Interaction.CallAnalysis;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace DRADELIN.Base.CallAnalysis
{
    public class CallAnalysisProcessor
    {
        /// <summary>
        /// Appends one timestamped line to the timing log; when a start time is given, the elapsed
        /// seconds follow, e.g. "12.00.01.500000: ProcessTask.42: 0.25".
        /// </summary>
        private static void AddLogInfo(StringBuilder log, string text, DateTime? startDateTime = null)
        {
            log.AppendFormat("{0:HH.mm.ss.ffffff}: {1}", DateTime.Now, text);
            if (startDateTime != null)
            {
                log.AppendFormat(": {0}", (DateTime.Now - startDateTime.Value).TotalSeconds);
            }
            log.AppendLine();
        }

        /// <summary>
        /// Maps the configured provider type to its service implementation; for any other type it
        /// returns null.
        /// </summary>
        public static ICallAnalysisService GetService()
        {
            switch (CallAnalysisConfig.Instance.ProviderType)
            {
                case CallAnalysisProviderTypes.RechkaAI:
                {
                    return new Services.RechkaAI.Service();
                }
                case CallAnalysisProviderTypes.XReCall:
                {
                    return new Services.XReCall.Service();
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Отправка и обработка задач с анализом звонков и звонков
        /// </summary>
        public static void Run()
        {
            // The logging flag is read once, so changing it mid-pass has no effect until the next
            // Run.
            var enableLogs = CallAnalysisConfig.Instance.Module_EnableLog;
            var logText = new StringBuilder();
            var errors = new List<string>();
            // подряд идущие ошибки обработки
            var countOfRowsErrors = 0;
            // A failure outside the item loops, such as loading config, tasks or calls, adds one
            // message and skips the rest of the pass, but the error and timing logs below are
            // still written.
            try
            {
                var fromDate = CallAnalysisConfig.Instance.EnabledFromDate;
                // An unset start date, the system minimum, limits selection to calls created since
                // today's midnight.
                if (fromDate == DateTime2.MinSystemDate)
                {
                    fromDate = DateTime.Now.Date;
                }
                // The configured seconds are parsed with 60 as the fallback passed to GetInt and
                // are converted to milliseconds for durationMsFrom, e.g. "90" becomes 90000.
                var minDuration = CommonTools.GetInt(CallAnalysisConfig.Instance.MinimalCallDurationSeconds, 60) * 1000;
                var subjects = CallAnalysisConfig.Instance.CallSubjects.Deserialize<List<CallSubject>>(null);
                var date = DateTime.Now;
                var service = GetService();
                // The start time is reset only when logging is on, because only the timing lines
                // use it.
                if (enableLogs)
                {
                    date = DateTime.Now;
                }
                var tasksFactory = new CallAnalysisFactory();
                var tasks = tasksFactory.GetUnfinishedTasks(CallAnalysisConfig.Instance.ProviderType);
                if (enableLogs)
                {
                    AddLogInfo(logText, "tasksFactory.GetByFilter", date);
                }
                foreach (var task in tasks)
                {
                    // Ten consecutive failures end the loop early; remaining tasks wait for a
                    // later pass.
                    if (countOfRowsErrors > 9)
                    {
                        break;
                    }
                    try
                    {
                        if (enableLogs)
                        {
                            date = DateTime.Now;
                        }
                        service.ProcessTask(task);
                        if (enableLogs)
                        {
                            AddLogInfo(logText, "ProcessTask." + task.Id, date);
                        }
                        // A success clears the streak, so only uninterrupted failures stop
                        // processing.
                        countOfRowsErrors = 0;
                    }
                    catch (Exception ex)
                    {
                        countOfRowsErrors++;
                        errors.Add(string.Format("Получение анализа звонка {0}: {1}", task.Id, ex.Message));
                    }
                }
                //// отправка звонков на анализ

                var callsFactory = new PhoneCallsItemsFactory();
                // The filter takes nullable subjects; with no configured subjects this list stays
                // empty.
                var xrecallSubjects = new List<CallSubject?>();
                if (subjects != null)
                {
                    xrecallSubjects.AddRange(subjects.Select(x => (CallSubject?)x).ToList());
                }

                // Calls are ordered by creation time, oldest first, so an early stop leaves the
                // newest calls for later.
                var filter = callsFactory.GetFilter("CreatedDateTimeDt", SortOrder.Ascending,
                    createdDateFrom: fromDate,
                    subjects: xrecallSubjects,
                    durationMsFrom: minDuration
                );
                var selectQuery = filter.SelectQuery;
                var calls = callsFactory.GetByFilter(filter).ToList();
                // The number of selected calls is logged on every pass, whether or not timing logs
                // are on.
                UserLogManager.Instance.AddMessageLog("CallAnalysisProcessor", UserActionType.Action, "выбрано звонков для обработки: " + calls.Count);
                foreach (var call in calls)
                {
                    // The counter still holds any streak left over from the task loop.
                    if (countOfRowsErrors > 9)
                    {
                        break;
                    }
                    try
                    {
                        if (enableLogs)
                        {
                            date = DateTime.Now;
                        }
                        service.ProcessCall(call);
                        if (enableLogs)
                        {
                            AddLogInfo(logText, "ProcessCall." + call.Id, date);
                        }
                        countOfRowsErrors = 0;
                    }
                    catch (Exception ex)
                    {
                        countOfRowsErrors++;
                        errors.Add(string.Format("Отправка звонка {0}: {1}", call.Id, ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                errors.Add("Ошибка получения данных анализа звонков: " + ex.Message);
            }
            // All collected errors go out as one entry, separated by CRLF.
            if (errors.Count > 0)
            {
                UserLogManager.Instance.AddErrorLog("CallAnalysisProcessor", "ошибки сервиса", string.Join("\r\n", errors), "");
            }
            if (enableLogs)
            {
                UserLogManager.Instance.AddMessageLog("CallAnalysisProcessor:TimeLog", UserActionType.Action, "", logText.ToString());
            }
        }
    }
}
