/*
 * A small borderless wait window with a fixed message and a marquee bar. It polls its ActionForm
 * on a timer and closes itself once the action reports that it has finished.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace DRADELIN.Controls
{
    /// <summary>
    /// Modal "please wait" window of XDialogs.LoadingDataDialog: it stays open until ActionForm
    /// reports ActionFinished, then closes itself.
    /// </summary>
    public class frmPrint : Form
    {
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so CloseIfFinished can call Close directly
        /// from a tick.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 100 };
        private readonly Label lblText;
        private readonly ProgressBar progress;

        public frmPrint()
        {
            lblText = new Label
            {
                Text = "Загрузка данных, подождите...",
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
                Dock = DockStyle.Top,
                Height = 40,
                Font = new Font("Microsoft Sans Serif", 10F)
            };
            progress = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                Dock = DockStyle.Bottom,
                Height = 18
            };
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 70);
            Padding = new Padding(8);
            BackColor = Colors.DefaultColors.Normal;
            Controls.Add(lblText);
            Controls.Add(progress);
            _timer.Tick += (s, e) => CloseIfFinished();
        }

        /// <summary>
        /// The action whose end closes the window; with none set the window closes at once.
        /// </summary>
        public XTypes.EndActionInterface ActionForm { get; set; }

        /// <summary>
        /// Polling starts only once the window is shown. The immediate check then closes the window
        /// without waiting a tick when the action is already finished or none is set.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _timer.Start();
            CloseIfFinished();
        }

        private void CloseIfFinished()
        {
            if (ActionForm == null || ActionForm.ActionFinished)
            {
                // The timer is stopped before Close, so no later tick runs the check again while
                // the window is closing.
                _timer.Stop();
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The form creates the timer itself, so it disposes the timer along with itself.
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
