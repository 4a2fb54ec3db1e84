using System;

namespace DRADELIN.Base
{
    /// <summary>
    /// Non-working days: Saturdays, Sundays and the fixed public holidays of the Labour Code
    /// (article 112: 1-8 January, 23 February, 8 March, 1 and 9 May, 12 June, 4 November).
    /// </summary>
    public static class Holydays
    {
        private static readonly int[,] FixedHolidays =
        {
            { 1, 1 }, { 1, 2 }, { 1, 3 }, { 1, 4 }, { 1, 5 }, { 1, 6 }, { 1, 7 }, { 1, 8 },
            { 2, 23 }, { 3, 8 }, { 5, 1 }, { 5, 9 }, { 6, 12 }, { 11, 4 }
        };

        public static bool IsHoliday(DateTime date)
        {
            if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                return true;
            for (int i = 0; i < FixedHolidays.GetLength(0); i++)
            {
                if (date.Month == FixedHolidays[i, 0] && date.Day == FixedHolidays[i, 1])
                    return true;
            }
            return false;
        }
    }
}
