/*
 * Describes one part of a day by colour, title, time and an untyped Contex payload.
 */
using System;
using System.Drawing;

namespace DRADELIN.Controls.Calendar
{
    public class PartDayInfo  {

        public Color PartColor { get; set; }
        public string Title { get; set; }

        public object Contex { get; set; }
        public DateTime Time { get; set; }
        public PartDayInfo()
        {

        }
    }
}
