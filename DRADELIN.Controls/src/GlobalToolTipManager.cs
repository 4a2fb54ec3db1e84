using System.Drawing;
using System.Windows.Forms;

namespace DRADELIN.Controls
{
    /// <summary>
    /// One tooltip shared by the whole process, shown on demand beside a control.
    /// </summary>
    public class GlobalToolTipManager
    {
        private static GlobalToolTipManager _instance;

        public static GlobalToolTipManager Instance => _instance ?? (_instance = new GlobalToolTipManager());

        private readonly ToolTip _toolTip = new ToolTip();

        private GlobalToolTipManager()
        {
        }

        /// <summary>
        /// Shows text under the control for autoPopDelay milliseconds; initialDelay and
        /// reshowDelay are the tooltip's delays before it first shows and between two controls.
        /// A null control or empty text shows nothing.
        /// </summary>
        public void ShowToolTip(Control control, string text, int autoPopDelay, int initialDelay, int reshowDelay)
        {
            if (control == null || string.IsNullOrEmpty(text))
            {
                return;
            }
            _toolTip.AutoPopDelay = autoPopDelay;
            _toolTip.InitialDelay = initialDelay;
            _toolTip.ReshowDelay = reshowDelay;
            _toolTip.Show(text, control, new Point(0, control.Height), autoPopDelay);
        }
    }
}
