/*
 * A flat 90 by 28 button with white 10-point text whose background colour follows ButtonStyle. The
 * constructor sets the style to Normal through the property, so a background is applied from the
 * start. Several style values share one colour: Normal and Gray, Success and Blue, Action and
 * Green, Warnig and Orange.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DRADELIN.Controls
{
    public class XButton : Button
    {
        protected XButtonStyle _buttonStyle;

        public XButton()
        {
            ButtonStyle = XButtonStyle.Normal;
            Font = new Font(this.Font.FontFamily, 10, FontStyle.Regular);
            FlatStyle = FlatStyle.Flat;
            Size = new Size(90, 28);
            ForeColor = Color.White;
        }

        public XButtonStyle ButtonStyle
        {
            get { return _buttonStyle; }
            set
            {
                _buttonStyle = value;
                // Only the listed values change BackColor; any other value keeps the previous
                // colour but is still stored.
                switch (_buttonStyle)
                {
                    case XButtonStyle.Normal:
                    case XButtonStyle.Gray:
                        BackColor = Color.FromArgb(204, 206, 219);
                        break;
                    case XButtonStyle.Success:
                    case XButtonStyle.Blue:
                        BackColor = Color.FromArgb(0, 166, 208);
                        break;
                    case XButtonStyle.Alert:
                        BackColor = Color.Red;
                        break;
                    case XButtonStyle.Action:
                    case XButtonStyle.Green:
                        BackColor = Color.FromArgb(103, 230, 103);
                        break;
                    case XButtonStyle.Warnig:
                    case XButtonStyle.Orange:
                        BackColor = Color.FromArgb(255, 182, 16);
                        break;
                }
            }
        }
    }
}
