/*
 * Records each form that derives from this one as the process-wide last activated form when it
 * activates, and clears that record to null when any such form closes.
 */
using System;
using System.Windows.Forms;

namespace DRADELIN.Controls.BaseForms
{
	public partial class ActivationManagmentForm : Form
	{
		public ActivationManagmentForm()
		{
			InitializeComponent();
		}

		protected override void OnActivated(EventArgs e)
		{
			BaseFormActivationManager.Instance.LastActivatedForm = this;
			base.OnActivated(e);
		}

		/// <summary>
		/// Runs Form's own activation handling without recording this form as last activated.
		/// </summary>
		protected virtual void OnActivatedBase(EventArgs e)
		{
			base.OnActivated(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			BaseFormActivationManager.Instance.LastActivatedForm = null;
			base.OnClosed(e);
		}
	}
}
