using System;
using System.Windows.Forms;

namespace DRADELIN.Controls.Utils
{
    /// <summary>
    /// Расширения системных контролов: получение значения DateTimePicker с учётом галочки (ShowCheckBox = true).
    /// </summary>
    public static class SystemControlsExtensions
    {
        public static DateTime? GetValue(this DateTimePicker instance)
        {
            // Without a checkbox the value always counts. With one, an unchecked picker returns
            // null. A null instance also returns null.
            if (instance?.ShowCheckBox == false || instance?.Checked == true)
            {
                return instance.Value;
            }
            return null;
        }
    }
}
