/*
 * Cancels requests that have stayed too long in the New or ClientFailure working state, when
 * auto-closing is enabled in RequestsConfig. Matching requests are fetched and updated in batches,
 * each in its own transaction. Each request's state is set to ProcessingCancel and its refuse
 * state to "просрочена". The ids of saved and unsaved requests are collected and written as one
 * system log entry at the end.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Requests.Tasks
{
    public class CloseOverdueRequest
    {
        /// <summary>
        /// One factory instance is shared by every call to Run.
        /// </summary>
        private static RequestItemsFactory factory = new RequestItemsFactory();

        public static void Run()
        {
            RequestsConfig config = RequestsConfig.Instance;
            if (config.AutoCloseRequestEnabled)
            {
                // Requests are taken in batches of 500; each updated request leaves the filter, so
                // the loop repeats until a batch comes back empty or updates nothing.
                var filter = factory.CreateNewFilter().Top(500);
                filter.Condition(34L, SearchSign.In, new List<long>() { (long)RequestWorkingState.ClientFailure, (long)RequestWorkingState.New});
                // Only requests whose LastActionDate is earlier than now minus
                // AutoCloseRequestDays are taken; with 30 days, a request last touched 31 days ago
                // qualifies.
                filter.Condition("LastActionDate", SearchSign.Lower, DateTime.Now.AddDays((-1)*config.AutoCloseRequestDays));

                IEnumerable<Request> requests = null;
                List<long> success = new List<long>();
                List<long> fail = new List<long>();
                int done = 0;
                do
                {
                    // A request whose Update fails still matches the filter and comes back in the
                    // next batch, so the fail list skips ids it already holds and counts each one
                    // once.
                    done = success.Count;
                    try
                    {
                        Common.Transactions.TransactionHelper.InTransaction(
                           (t) =>
                           {
                               requests = factory.GetByFilter(filter, t);
                               foreach (Request request in requests)
                               {
                                   request.WorkingState = RequestWorkingState.ProcessingCancel;
                                   request.RefuseState = "просрочена";
                                   if (request.Update(t))
                                   {
                                       success.Add(request.ItemID);
                                   }
                                   else
                                   {
                                       if (!fail.Contains(request.ItemID))
                                       {
                                           fail.Add(request.ItemID);
                                       }
                                   }
                               }
                           });
                    }
                    catch (Exception e)
                    {
                        // An exception ends the whole run after it is logged; the summary below
                        // still reports the counts gathered up to that point.
                        DRADELIN.Base.UserLogs.UserLogManager.Instance.AddErrorLog("Автоматическое закрытие заявок", e, "");
                        break;
                    }
                } while (success.Count > done);

                string message = "";
                // For example, 3 saved and 2 failed requests with ids 7 and 9 give "Успешно: 3", a
                // newline, then "Неудачно: 2 (7,9)".
                message = string.Format("Успешно: {0}\n", success.Count) + string.Format("Неудачно: {0}", fail.Count);
                if (fail.Count > 0)
                {
                    message = message + " (" + string.Join(",", fail) + ")";
                }

                Exception error;
                DRADELIN.Base.UserLogs.UserLogManager.Instance.AddLogActionSafe(DRADELIN.Base.UserLogs.UserEventTypes.SystemMessage, DRADELIN.Base.UserLogs.UserActionType.Close, "Автоматическое закрытие заявок", "", "", message, out error);
            }
        }
    }
}
