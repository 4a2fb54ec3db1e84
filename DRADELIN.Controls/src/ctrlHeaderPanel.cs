/*
 * A title bar built entirely in code: a fill label shows the caption, and three buttons are docked
 * to the right. After construction they are reached only through the visibility and Title
 * properties. Once the control has a parent form, it hooks the form's TextChanged so the caption
 * tracks the form's Text. Mouse handlers on both the label and the panel share one drag state, so
 * dragging either one moves the parent form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRADELIN.Controls.Colors;
using DRADELIN.Controls.Interfaces;

namespace DRADELIN.Controls
{
    /// <summary>
    /// Title bar of the borderless forms: it shows the form's Text, moves the form when dragged,
    /// and has close, minimise ("turn") and blur buttons, each shown by its own property.
    /// </summary>
    public class ctrlHeaderPanel : UserControl
    {
        private readonly Label lblTitle;
        private readonly XButton btnClose;
        private readonly XButton btnTurn;
        private readonly XButton btnBlur;
        /// <summary>
        /// _dragStart holds the last cursor position in screen coordinates and is refreshed after
        /// every move. _dragging is true only between a left press and the next release.
        /// </summary>
        private Point _dragStart;
        private bool _dragging;

        public ctrlHeaderPanel()
        {
            lblTitle = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Fill,
                ForeColor = Color.White,
                TextAlign = ContentAlignment.MiddleLeft,
                Padding = new Padding(10, 0, 0, 0),
                Font = new Font("Microsoft Sans Serif", 11F)
            };
            btnClose = CreateButton("X", XButtonStyle.Alert);
            btnTurn = CreateButton("_", XButtonStyle.Blue);
            btnBlur = CreateButton("*", XButtonStyle.Blue);
            // The blur button starts hidden and appears only through ShowBlurButton, while close
            // and turn start visible.
            btnBlur.Visible = false;

            // ParentForm is read when the click happens, not when the handler is made, because
            // inside the constructor the control has no form yet.
            btnClose.Click += (s, e) => XDialogs.CloseForm(ParentForm);
            btnTurn.Click += (s, e) =>
            {
                if (ParentForm != null)
                {
                    ParentForm.WindowState = FormWindowState.Minimized;
                }
            };
            btnBlur.Click += (s, e) =>
            {
                // Toggles the blur of a form that supports it.
                if (ParentForm is IBlurForm blurForm)
                {
                    if (blurForm.IsBlured)
                        blurForm.UnBlurBackScreen();
                    else
                        blurForm.BlurBackScreen();
                }
            };

            // The label and the panel get the same handlers. The label fills the panel and takes
            // most presses, and the panel still sees presses anywhere the label and buttons do not
            // cover.
            lblTitle.MouseDown += Header_MouseDown;
            lblTitle.MouseMove += Header_MouseMove;
            lblTitle.MouseUp += Header_MouseUp;
            MouseDown += Header_MouseDown;
            MouseMove += Header_MouseMove;
            MouseUp += Header_MouseUp;

            BackColor = DefaultColors.TitlePanel;
            Size = new Size(400, 34);
            // Docking is applied from the last-added control back to the first. So btnClose takes
            // the right edge, btnTurn and btnBlur line up to its left, and the fill label, added
            // first, gets whatever width is left. A hidden button takes no space.
            Controls.Add(lblTitle);
            Controls.Add(btnBlur);
            Controls.Add(btnTurn);
            Controls.Add(btnClose);
        }

        private static XButton CreateButton(string text, XButtonStyle style)
        {
            return new XButton
            {
                Text = text,
                ButtonStyle = style,
                Dock = DockStyle.Right,
                Width = 34,
                TabStop = false
            };
        }

        public bool ViewCloseButton
        {
            // A child's Visible reads false while the panel itself is hidden, so these getters
            // report what is on screen, not only the last value set.
            get { return btnClose.Visible; }
            set { btnClose.Visible = value; }
        }

        public bool ViewTurnButton
        {
            get { return btnTurn.Visible; }
            set { btnTurn.Visible = value; }
        }

        public bool ShowBlurButton
        {
            get { return btnBlur.Visible; }
            set { btnBlur.Visible = value; }
        }

        /// <summary>
        /// The caption follows the form's Text; an empty Text keeps the caption set here.
        /// </summary>
        public string Title
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            var form = ParentForm;
            if (form != null)
            {
                // Removing the handler before adding it keeps a single subscription when the
                // parent changes but the form stays the same, so the handler never runs twice for
                // one Text change.
                form.TextChanged -= Form_TextChanged;
                form.TextChanged += Form_TextChanged;
                // The handler is called once directly, so a form whose Text was set before this
                // control joined it shows that caption at once.
                Form_TextChanged(form, EventArgs.Empty);
            }
        }

        private void Form_TextChanged(object sender, EventArgs e)
        {
            // sender is cast with as, so a sender that is not a form yields null text. Like an
            // empty Text, that leaves the caption untouched.
            var text = (sender as Form)?.Text;
            if (!string.IsNullOrEmpty(text))
            {
                lblTitle.Text = text;
            }
        }

        private void Header_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && ParentForm != null)
            {
                _dragging = true;
                // Screen coordinates are used because the panel moves with the form. Positions
                // relative to the control would shift under the cursor with every step.
                _dragStart = Cursor.Position;
            }
        }

        private void Header_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging && ParentForm != null)
            {
                var p = Cursor.Position;
                // The form moves by the cursor's change since the last event, and then the start
                // point is reset, so the steps add up. Example: a cursor going from 500,300 to
                // 510,295 moves the form 10 right and 5 up.
                ParentForm.Location = new Point(ParentForm.Left + p.X - _dragStart.X, ParentForm.Top + p.Y - _dragStart.Y);
                _dragStart = p;
            }
        }

        private void Header_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing any mouse button ends the drag, though only a left press starts one.
            _dragging = false;
        }
    }
}
