/*
 * Appends text to a RichTextBox in the given colour, then resets the selection colour to
 * ForeColor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DRADELIN.Controls.Utils
{
    public static class RichTextBoxExtension
    {
        public static void AppendText(this RichTextBox box, string text, Color color)
        {
            if (box.IsDisposed || box.Disposing)
            {
                return;
            }

            // An empty selection at the end makes the colour apply only to the appended text.
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;

            box.SelectionColor = color;
            box.AppendText(text);
            box.SelectionColor = box.ForeColor;
        }
    }
}
