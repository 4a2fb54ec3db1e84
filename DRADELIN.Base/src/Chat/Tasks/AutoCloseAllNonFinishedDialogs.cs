/*
 * Closes every unfinished dialog, but only when run between 23:00 and midnight local time and when
 * the Wazzup24 after-23 setting equals "1".
 */
using System;



namespace DRADELIN.Base.Chat.Tasks
{
    public class AutoCloseAllNonFinishedDialogs
    {
        public static void Run()
        {
            if (DateTime.Now.Hour >= 23
                && Integration.Config.Wazzap24_AutoCloseDialogsAfter23 == "1")
            {
                Processor.CloseAllNonFinishedDialogs();
                
            }
        }
    }
}
