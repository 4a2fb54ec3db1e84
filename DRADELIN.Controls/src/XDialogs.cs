/*
 * Shared dialog helpers that close a form and move focus back to its owner or to the main form.
 * Other helpers show a fixed message that a feature is still in development, show a tooltip
 * through the global tooltip manager, and report errors. ShowErrorDialog uses a generic text or
 * inserts a caller's error text into a template, and ShowAccessErrorDialog reports missing rights
 * through frmMessage.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using DRADELIN.Controls.Forms;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.Common.Utils.Exceptions;
using Timer = System.Windows.Forms.Timer;

namespace DRADELIN.Controls
{
    public static partial class XDialogs
    {
        public static void CloseForm(Form sender)
        {
            // A null form is ignored.
            if (sender != null)
            {
                if (!sender.Modal)
                {
                    // The owner is read while the form is still open, before Close runs.
                    var senderOwner = sender.Owner;

                    sender.Close();

                    if (senderOwner != null)
                    {
                        if (!senderOwner.ContainsFocus)
                        {
                            senderOwner.Focus();
                        }
                    }
                    else
                    {
                        // With no owner, the fallback is the open form named frmMain, looked up by
                        // name in Application.OpenForms.
                        if (Application.OpenForms["frmMain"] != null && !Application.OpenForms["frmMain"].CanFocus)
                        {
                            Application.OpenForms["frmMain"].Focus();
                        }
                    }
                }
                else
                {
                    // A modal form is only closed, without moving focus elsewhere.
                    sender.Close();
                }
            }
        }

        public static void ShowInProgressDialog()
        {
            MessageBox.Show("Данная функциональность находится в стадии разработки.");
        }

        public static void ShowToolTip(this Control instance, string text)
        {
            GlobalToolTipManager.Instance.ShowToolTip(instance, text, 5000, 200, 500);
        }

        public class Errors
        {
            public const string SimpleErrorMessage = "В процессе выполнения операции произошли ошибки. Операция отменена.";
            public const string CustomErrorMessage = "В процессе выполнения операции произошли ошибки. Оригинальный код ошибки: {0}. Операция отменена.";

            public static void ShowAccessErrorDialog()
            {
                frmMessage.ShowWarning("У вас недостаточно прав для совершения операции", "", null);
            }

            public static void ShowErrorDialog(string customErrorText = "")
            {
                string messageText = "";

                if (string.IsNullOrEmpty(customErrorText))
                {
                    messageText = SimpleErrorMessage;
                }
                else
                {
                    // Only one trailing period is removed before the text goes into the template's
                    // {0}, so "Disk full." becomes "Disk full". This keeps the template's own
                    // period from being doubled.
                    if (customErrorText.EndsWith("."))
                    {
                        customErrorText = customErrorText.Substring(0, customErrorText.Length - 1).Trim();
                    }

                    messageText = string.Format(CustomErrorMessage, customErrorText);
                }

                MessageBox.Show(messageText);
            }
        }
    }
}
