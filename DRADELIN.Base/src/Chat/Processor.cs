/*
 * Finishes chat dialogs that are still open. One method closes only dialogs idle for more than
 * three days; the other closes all of them. Each dialog is handled in its own transaction: its
 * messages are marked read, it is flagged finished, EndTime is set to now, and it is saved.
 * Exceptions are swallowed per dialog, so one failure does not stop the loop.
 */
using System;
using System.Collections.Generic;

using DRADELIN.Base.Integration.Wazzup24;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.Chat
{
    public class Processor
    {
        public static void CloseOutdatedDialogs()
        {

            List<ChatDialogInfo> dialogs = new ChatDialogsFactory().GetNonFinishedDialogs(null);
            foreach (var dialog in dialogs)
            {
                // The comparison is strict. A dialog whose EndTime is 4 days ago is closed; one
                // exactly 3 days old is not.
                if ((DateTime.Now - dialog.EndTime).TotalDays > 3)
                {
                    // The captured exception is not examined, so a failed dialog stays unfinished
                    // and is picked up again on the next run.
                    Exception exept;
                    ExceptionsEater.TryCallDefault(() =>
                    {
                        TransactionHelper.InTransaction((t) =>
                        {
                            new ChatMessagesFactory().MarkAllMessagesAsRead(dialog.Id, t);

                            dialog.IsFinihed = true;
                            // Setting EndTime to now replaces the last-activity time with the
                            // closing time.
                            dialog.EndTime = DateTime.Now;
                            dialog.Update(t);

                        }); 
                    }, out exept);
                }
            }
        }

        /// <summary>
        /// Applies the same closing steps to every unfinished dialog, without the age check.
        /// </summary>
        public static void CloseAllNonFinishedDialogs()
        {

            List<ChatDialogInfo> dialogs = new ChatDialogsFactory().GetNonFinishedDialogs(null);
            foreach (var dialog in dialogs)
            {

                Exception exept;
                ExceptionsEater.TryCallDefault(() =>
                {
                    TransactionHelper.InTransaction((t) =>
                    {
                        new ChatMessagesFactory().MarkAllMessagesAsRead(dialog.Id, t);

                        dialog.IsFinihed = true;
                        dialog.EndTime = DateTime.Now;
                        dialog.Update(t);

                    });
                }, out exept);
            }
        }



    }

}
