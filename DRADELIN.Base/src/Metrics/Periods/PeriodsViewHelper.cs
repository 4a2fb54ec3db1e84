#region Usings


using System;
using DRADELIN.Base.Metrics.ModuleMetrics;

#endregion

namespace DRADELIN.Base.Metrics.Periods
{
    /// <summary>
    /// Хелпер для продставления периодов
    /// </summary>
    public static class PeriodsViewHelper
    {
        /// <summary>
        /// Получить представление периода в виде строки
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public static string GetTimePeriodLabel(this Tuple<DateTime, TimeSpan> period)
        {
            if (period != null)
            {
                var stDate = period.Item1.ToLocalTime();
                var endDate = period.Item1.ToLocalTime() + period.Item2;

                // The end is exclusive, so one millisecond is taken off to show the last included
                // day, e.g. 1 Feb becomes 31 Jan.
                endDate = endDate.AddMilliseconds(-1);

                return $"{stDate.ToString(Config.DefaultDateFormat)} - {endDate.ToString(Config.DefaultDateFormat)}";
            }

            return "";
        }

        /// <summary>
        /// C учетом направления и размера смещения
        /// </summary>
        /// <param name="periodType"></param>
        /// <param name="directionType"></param>
        /// <param name="shiftSize"></param>
        /// <returns></returns>
        public static string GetTimePeriodLabel(TimeSpanPeriodType periodType, TimeSpanShiftDirection directionType, int shiftSize)
        {
            return PeriodsHelper.GetTimePeriod(periodType, directionType, shiftSize).GetTimePeriodLabel();
        }

        /// <summary>
        /// Получить представление периода в виде строки
        /// </summary>
        /// <param name="period"></param>
        /// <returns></returns>
        public static string GetTimePeriodLabel(this Tuple<DateTime, DateTime> period)
        {
            if (period != null)
            {
                var stDate = period.Item1.ToLocalTime();
                var endDate = period.Item2.ToLocalTime();

                endDate = endDate.AddMilliseconds(-1);

                return $"{stDate.ToString(Config.DefaultDateFormat)} - {endDate.ToString(Config.DefaultDateFormat)}";
            }

            return "";
        }

    }

}
