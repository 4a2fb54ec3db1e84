/*
 * These helpers run a delegate off the UI thread while a modal frmPrint dialog is shown, with the
 * reactor form assigned to it. The reactor's ActionFinished flag is reset before the work starts
 * and set once it ends, whether it succeeds or fails. Failures are reported on the calling thread
 * after the dialog closes: either rethrown, passed to onError, or shown through
 * Errors.ShowErrorDialog. The error message is also stored in LoadingError. Without a reactor, the
 * delegate runs inline with no dialog. CloseFormIfExistLoadError later uses LoadingError to close
 * a reactor form whose load failed.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.Common.Utils.Exceptions;


namespace DRADELIN.Controls
{
	public static partial class XDialogs
	{
		public static void LoadingDataDialog(Action action, XTypes.EndActionInterface parentForm, EventHandler readyCallBack)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			if (parentForm == null)
			{
				// With no form, the action runs synchronously and any exception reaches the caller
				// unchanged.
				action();
			}
			else
			{
				// Reset before the worker starts, so the dialog never sees the flag of an earlier
				// action.
				parentForm.ActionFinished = false;
				// The worker writes error, and it is read only after ShowDialog returns.
				Exception error = null;
				new Thread((() =>
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						error = e;
					}
					finally
					{
						// Set in finally so the dialog is released even when the action throws;
						// that exception is rethrown on the calling thread once the dialog closes.
						parentForm.ActionFinished = true;
					}
				}))
				{
					// As a background thread, the worker does not keep the process alive if the
					// application exits.
					IsBackground = true
				}.Start();
				using (var frm = new frmPrint())
				{
					frm.ActionForm = parentForm;
					frm.ShowDialog();
				}
				if (error != null)
				{
					// The rethrow keeps the worker's original stack trace.
					ExceptionDispatchInfo.Capture(error).Throw();
				}
			}
			// The callback runs only when nothing was rethrown.
			ActionUtils.SafeInvoke(readyCallBack, null, null);
		}

		public static void LoadingDataDialog(Action action, XTypes.EndActionInterface reactor, Action<Exception> onError = null)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			Exception ex = null;
			if (reactor == null)
			{
				// Without a reactor the action runs inline, and ExceptionsEater hands back any
				// exception through ex.
				ExceptionsEater.TryCallDefault(action, out ex);
			}
			else
			{
				// Clearing LoadingError keeps an earlier failure from being reported for this run.
				reactor.LoadingError = "";
				reactor.ActionFinished = false;
				using (frmPrint frm = new frmPrint { ActionForm = reactor })
				using (Task.Run(action)
					.ContinueWith(t =>
					{
						// The continuation runs whether the task succeeds or fails. Only the first
						// inner exception is kept, and ex stays null on success.
						ex = t.Exception?.InnerExceptions.FirstOrDefault();
						reactor.ActionFinished = true;
					}))
				{
					frm.ShowDialog();
				}
			}

			if (ex != null)
			{
				if (reactor != null)
				{
					// A stored message makes CloseFormIfExistLoadError close the reactor form.
					reactor.LoadingError = ex.Message;
				}
				if (onError != null)
				{
					onError(ex);
				}
				else
				{
					Errors.ShowErrorDialog(ex.Message);
				}
			}
		}

		public static void LoadingDataDialog(Action action, XTypes.EndActionInterface reactor, out Exception exception)
		{
			Exception ex = null;
			// Routing errors into a local stops the error dialog from being shown; exception is
			// null on success.
			LoadingDataDialog(action, reactor, x => ex = x);
			exception = ex;
		}


		public static T LoadingDataDialog<T>(Func<T> action, XTypes.EndActionInterface reactor)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			T result = default(T);
			Exception ex = null;
			if (reactor == null)
			{
				ExceptionsEater.TryCallDefault(() => { result = action(); }, out ex);
			}
			else
			{
				reactor.LoadingError = "";
				reactor.ActionFinished = false;
				using (frmPrint frm = new frmPrint { ActionForm = reactor })
				using (Task.Run(action)
				    .ContinueWith(t =>
				    {
					    if (t.Exception != null)
					    {
						    ex = t.Exception?.InnerExceptions.FirstOrDefault();
					    }
					    else
					    {
						    // Result is read only when there is no exception, because reading it
						    // on a faulted task would throw; on failure result stays default(T).
						    result = t.Result;
					    }
					    reactor.ActionFinished = true;
				    }))
				{
					frm.ShowDialog();
				}
			}

			if (ex != null)
			{
				if (reactor != null)
				{
					reactor.LoadingError = ex.Message;
				}
				// This overload always shows the error dialog and then returns default(T).
				Errors.ShowErrorDialog(ex.Message);
			}
			return result;
		}

		public static T LoadingDataDialog<T>(Func<T> action, XTypes.EndActionInterface reactor, Action<Exception> onError = null)
		{
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}
			T result = default(T);
			Exception ex = null;
			if (reactor == null)
			{
				ExceptionsEater.TryCallDefault(() => { result = action(); }, out ex);
			}
			else
			{
				reactor.LoadingError = "";
				reactor.ActionFinished = false;
				using (frmPrint frm = new frmPrint { ActionForm = reactor })
				using (Task.Run(action)
				    .ContinueWith(t =>
				    {
					    if (t.Exception != null)
					    {
						    ex = t.Exception?.InnerExceptions.FirstOrDefault();
					    }
					    else
					    {
						    result = t.Result;
					    }    
					    reactor.ActionFinished = true;
				    }))
				{
					frm.ShowDialog();
				}
			}

			if (ex != null)
			{
				if (reactor != null)
				{
					reactor.LoadingError = ex.Message;
				}
				if (onError != null)
				{
					onError(ex);
				}
				else
				{
					Errors.ShowErrorDialog(ex.Message);
				}
			}
			return result;
		}

		public static bool CloseFormIfExistLoadError(XTypes.EndActionInterface reactor)
		{
			// A null or empty LoadingError means the load succeeded, so the form is left open.
			if (string.IsNullOrEmpty(reactor.LoadingError))
			{
				return false;
			}
			Form frm;
			if ((frm = (reactor as Form)) != null)
			{
				// A form that is already being disposed needs no closing but still counts as
				// failed.
				if (frm.Disposing || frm.IsDisposed)
				{
					return true;
				}
				if (frm.IsHandleCreated)
				{
					CloseForm(frm);
				}
				else
				{
					// Without a handle the form cannot be closed yet, so closing is deferred until
					// it is first shown.
					frm.Shown += Form_Shown;
				}
			}
			// A reactor that is not a Form is not closed, but the call still reports the error.
			return true;
		}

		private static void Form_Shown(object sender, EventArgs e)
		{
			Form frm;
			if ((frm = (sender as Form)) != null)
			{
				CloseForm(frm);
			}
		}
	}
}
