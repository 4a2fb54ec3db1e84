/*
 * Holds one calendar day's data: a date, a title and up to four PartDayInfo entries. These can be
 * set through a constructor or each property afterwards. Nothing here links the parts to the date
 * or keeps them in time order.
 */
using System;
using System.Media;

namespace DRADELIN.Controls.Calendar
{
    public class DayInfo
    {
        public DayInfo() { }
        public DayInfo(DateTime date, string title)
        {
            Date = date;
            Title = title;
        }
        /// <summary>
        /// Assigns the four parts in argument order. Any of them may be null, since none is
        /// checked.
        /// </summary>
        public DayInfo(DateTime date, string title, PartDayInfo part1, PartDayInfo part2, PartDayInfo part3, PartDayInfo part4)
        {
            Date = date;
            Title = title;
            Part1 = part1;
            Part2 = part2;
            Part3 = part3;
            Part4 = part4;
        }

        public DateTime Date { get; set; }
        public string Title { get; set; }
        
        public PartDayInfo Part1 { get; set; }

        public PartDayInfo Part2 { get; set; }

        public PartDayInfo Part3 { get; set; }

        public PartDayInfo Part4 { get; set; }
    }
}
