/*
 * A flat 28 by 28 button that never shows caption text. When the mouse hovers over it and
 * ButtonToolTipText is non-empty, it shows that text through XDialogs.ShowToolTip.
 */
using System.Drawing;
using System.Windows.Forms;
using DRADELIN.Controls.Colors;

namespace DRADELIN.Controls
{
    public class XActionButton : Button
    {
        protected string _buttonToolTipText = "";

        public XActionButton()
        {
            BackColor = DefaultColors.TitlePanel;
            Font = new Font(Font.FontFamily, 10, FontStyle.Regular);
            FlatStyle = FlatStyle.Flat;
            Size = new Size(28, 28);
            ForeColor = Color.White;
            Text = "";
            MouseHover += XActionButton_MouseHover;
        }

        void XActionButton_MouseHover(object sender, System.EventArgs e)
        {
            if (!string.IsNullOrEmpty(_buttonToolTipText))
                XDialogs.ShowToolTip(this, _buttonToolTipText);
        }

        #region Overrides of ButtonBase

        public override string Text
        {
            get { return base.Text; }
            // Any assigned caption is discarded, so the base Text stays empty, including the value
            // the constructor assigns.
            set { base.Text = ""; }
        }

        public string ButtonToolTipText
        {
            get { return _buttonToolTipText; }
            set { _buttonToolTipText = value; }
        }
    }
        #endregion
}
