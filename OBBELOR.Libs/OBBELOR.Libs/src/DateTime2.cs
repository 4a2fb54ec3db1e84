using System;

namespace OBBELOR.Libs
{
    /// <summary>
    /// Date bounds the program stores for "no date" (MinSystemDate, also what the stored rows hold
    /// in an unset date column) and "no end" (MaxSystemDate), and month names for printing.
    /// </summary>
    public static class DateTime2
    {
        /// <summary>The "no date" marker, the lowest date the program stores: 01.01.1900.</summary>
        public static readonly DateTime MinSystemDate = new DateTime(1900, 1, 1);

        /// <summary>The "no end" marker, the highest date the program stores: 31.12.9999.</summary>
        public static readonly DateTime MaxSystemDate = new DateTime(9999, 12, 31);

        private static readonly string[] MonthTitles =
        {
            "январь", "февраль", "март", "апрель", "май", "июнь",
            "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь"
        };

        private static readonly string[] MonthTitlesGenitive =
        {
            "января", "февраля", "марта", "апреля", "мая", "июня",
            "июля", "августа", "сентября", "октября", "ноября", "декабря"
        };

        /// <summary>
        /// Russian name of the month of date, lower case; genitive gives the form written after a
        /// day ("5 марта"), otherwise the plain form ("март").
        /// </summary>
        public static string GetMonthTitle(DateTime date, bool genitive = false)
        {
            return (genitive ? MonthTitlesGenitive : MonthTitles)[date.Month - 1];
        }

        /// <summary>The last day of the month of date, at midnight.</summary>
        public static DateTime GetLastDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
        }
    }
}
