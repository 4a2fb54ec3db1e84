using System;
using System.Collections.Generic;
using DRADELIN.Base.Metrics.Periods;

namespace DRADELIN.Base.Utils
{
    /// <summary>
    /// Date arithmetic of the payment graphs, reports and messengers.
    /// </summary>
    public static class DateTools
    {
        /// <summary>
        /// A span from BeginTime to EndTime; EndTime is one second before the next period starts.
        /// </summary>
        public class DateInterval
        {
            public DateTime BeginTime { get; set; }

            public DateTime EndTime { get; set; }
        }

        /// <summary>
        /// Days from the first date to the second counting both of them, e.g. the 1st to the 11th
        /// gives 11; a second date before the first gives zero or less.
        /// </summary>
        public static int GetCountDaysBeetwenDates(DateTime from, DateTime to)
        {
            return (to.Date - from.Date).Days + 1;
        }

        /// <summary>
        /// Whole days of the span, the end not included: 01.01 00:00 to 01.02 00:00 gives 31.
        /// </summary>
        public static int GetWholeDaysBeetwenDates(DateTime from, DateTime to)
        {
            return (int)Math.Floor((to - from).TotalDays);
        }

        /// <summary>
        /// The span in days, rounded to the nearest whole day.
        /// </summary>
        public static double GetRoundedCountDaysBetweenDates(DateTime from, DateTime to)
        {
            return Math.Round((to - from).TotalDays);
        }

        /// <summary>
        /// Whole months between the dates, in either order: 15.01 to 14.03 gives 1, to 15.03 gives 2.
        /// </summary>
        public static int GetCountMonthBettweenDates(DateTime first, DateTime second)
        {
            var from = first <= second ? first.Date : second.Date;
            var to = first <= second ? second.Date : first.Date;
            var months = (to.Year - from.Year) * 12 + to.Month - from.Month;
            if (to.Day < from.Day)
                months--;
            return Math.Max(months, 0);
        }

        public static int GetCountDaysInYear(DateTime date)
        {
            return DateTime.IsLeapYear(date.Year) ? 366 : 365;
        }

        public static DateTime GetFirstDayOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        public static DateTime GetLastDayOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
        }

        public static int GetCountDaysInMonth(this DateTime date)
        {
            return DateTime.DaysInMonth(date.Year, date.Month);
        }

        /// <summary>
        /// The first day of the month after the date's month.
        /// </summary>
        public static DateTime GetNextMonth(DateTime date)
        {
            return GetFirstDayOfMonth(date).AddMonths(1);
        }

        /// <summary>
        /// Whether the month of the date has a day with that number (31 is not in April).
        /// </summary>
        public static bool DayContainsInMonth(int day, DateTime month)
        {
            return day >= 1 && day <= DateTime.DaysInMonth(month.Year, month.Month);
        }

        public static DateTime StartOfWeek(DateTime date, DayOfWeek startOfWeek)
        {
            var diff = (7 + (date.DayOfWeek - startOfWeek)) % 7;
            return date.AddDays(-diff).Date;
        }

        /// <summary>
        /// True when the value has no time of day.
        /// </summary>
        public static bool IsOnlyDateValue(DateTime value)
        {
            return value.TimeOfDay == TimeSpan.Zero;
        }

        /// <summary>
        /// The date with the current time of day.
        /// </summary>
        public static DateTime AppenCurrentTimeToDate(DateTime date)
        {
            return date.Date + DateTime.Now.TimeOfDay;
        }

        /// <summary>
        /// The current time rounded up to the next whole hour.
        /// </summary>
        public static DateTime RoundToUpperCompliteHour()
        {
            var now = DateTime.Now;
            var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, now.Kind);
            return hour == now ? hour : hour.AddHours(1);
        }

        /// <summary>
        /// The hours part of the span, one more when minutes or seconds are left over.
        /// </summary>
        public static int GetUpperCountHours(TimeSpan interval)
        {
            var hours = Math.Abs(interval.Hours);
            return interval.Minutes != 0 || interval.Seconds != 0 ? hours + 1 : hours;
        }

        /// <summary>
        /// The time in UTC; a value of unspecified kind is taken as local time.
        /// </summary>
        public static DateTime GetUTCTime(DateTime value)
        {
            return value.ToUniversalTime();
        }

        public static string GetDateString(DateTime value)
        {
            return value.ToString(Config.DefaultDateFormat);
        }

        /// <summary>
        /// Splits from..to into periods of the type, each cut at the period boundaries: the first
        /// starts at from, each ends one second before the next period starts, the last ends at to.
        /// A type without a length gives the whole span as one period.
        /// </summary>
        public static List<DateInterval> GetIntervalDates(DateTime from, DateTime to, TimeSpanPeriodType periodType)
        {
            var result = new List<DateInterval>();
            var begin = from;
            while (begin < to)
            {
                var next = PeriodsHelper.DoShift(periodType, PeriodsHelper.GetStartPeriod(periodType, begin), 1);
                if (next <= begin)
                {
                    result.Add(new DateInterval { BeginTime = begin, EndTime = to });
                    break;
                }
                var end = next.AddSeconds(-1);
                result.Add(new DateInterval { BeginTime = begin, EndTime = end < to ? end : to });
                begin = next;
            }
            return result;
        }
    }
}
