using System;
using System.Collections.Generic;
using System.Globalization;

namespace DRADELIN.Base
{
    /// <summary>
    /// Times of day offered for reminders, as "HH:mm" strings every half hour.
    /// </summary>
    public static class Reminder
    {
        private const string TimeFormat = "HH:mm";

        /// <summary>
        /// The time of day of an "HH:mm" choice; zero when the text is no such time.
        /// </summary>
        public static TimeSpan GetReminderTime(string value)
        {
            return DateTime.TryParseExact((value ?? "").Trim(), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                ? time.TimeOfDay
                : TimeSpan.Zero;
        }

        /// <summary>
        /// The half-hour times of the date's day; for today only those still ahead.
        /// </summary>
        public static List<string> GetTimeReminderList(DateTime date)
        {
            var result = new List<string>();
            var now = DateTime.Now;
            for (var time = date.Date; time < date.Date.AddDays(1); time = time.AddMinutes(30))
            {
                if (date.Date == now.Date && time <= now)
                    continue;
                result.Add(time.ToString(TimeFormat, CultureInfo.InvariantCulture));
            }
            return result;
        }
    }
}
