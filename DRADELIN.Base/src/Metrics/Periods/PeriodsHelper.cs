/*
 * Converts period types and shift directions into Russian display labels and computes calendar
 * periods for metrics. GetTimePeriod first turns a direction and count into a signed shift with
 * GetActualShiftSize, moves the current UTC time by whole periods with DoShift, rounds down with
 * GetStartPeriod and measures the length with GetPeriodTimeSpan. GetDateTimeIntervals uses the
 * same rounding and length helpers to list period starts between two bounds in Moscow time, and
 * GetStringIntervals formats those starts. The remaining helpers map a period type to a smaller
 * step, the allowed steps or an SQL rounding unit with a multiplier. No state is kept between
 * calls.
 */
#region Usings

using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common.Utils.DateTimes;
using DRADELIN.Base.Common.Utils.ViewHelpers;
using DRADELIN.Base.Metrics.ModuleMetrics;
using DRADELIN.Base.Utils;

#endregion


namespace DRADELIN.Base.Metrics.Periods
{
    /// <summary>
    /// Хелпер для работы с перидами
    /// </summary>
    public static class PeriodsHelper
    {
        #region Представление

        /// <summary>
        /// Получить строковое представление
        /// </summary>
        /// <param name="periodType"></param>
        /// <returns></returns>
        public static string ToBaseViewRepresentation(this TimeSpanPeriodType periodType)
        {
            // Values without a case get an empty label; SmoothWeek and SmoothMonth have labels
            // here even though DoShift, GetStartPeriod and GetPeriodTimeSpan have no cases for
            // them.
            switch (periodType)
            {
                case TimeSpanPeriodType.Hour:
                    return "Час";
                case TimeSpanPeriodType.Day:
                    return "День";
                case TimeSpanPeriodType.Week:
                    return "Неделя";
                case TimeSpanPeriodType.SmoothWeek:
                    return "Ровная неделя";
                case TimeSpanPeriodType.Month:
                    return "Месяц";
                case TimeSpanPeriodType.SmoothMonth:
                    return "Ровный месяц";
                case TimeSpanPeriodType.Quarter:
                    return "Квартал";
                case TimeSpanPeriodType.HalfYear:
                    return "Полугодие";
                case TimeSpanPeriodType.Year:
                    return "Год";
                case TimeSpanPeriodType.TillNow:
                    return "До текущего момента";
                case TimeSpanPeriodType.AllTime:
                    return "За все время";
                default:
                    return "";
            }
        }


        /// <summary>
        /// Получить род, для отображения
        /// </summary>
        /// <param name="periodType"></param>
        /// <returns></returns>
        public static Gender GetGenderType(this TimeSpanPeriodType periodType)
        {
            // Only Week is feminine for adjective agreement; every other type, SmoothWeek
            // included, is masculine.
            if (periodType == TimeSpanPeriodType.Week)
                return Gender.Female;

            return Gender.Male;
        }

        /// <summary>
        /// Получить строковое представление
        /// </summary>
        /// <param name="directionType"></param>
        /// <param name="periodType"></param>
        /// <returns></returns>
        public static string ToBaseViewRepresentation(this TimeSpanShiftDirection directionType, TimeSpanPeriodType periodType)
        {
            // The period's gender picks the adjective ending, so Last with Week gives "Прошлая"
            // and Last with Month gives "Прошлый".
            var isFemale = GetGenderType(periodType) == Gender.Female;

            switch (directionType)
            {
                case TimeSpanShiftDirection.Present:
                    return isFemale ? "Текущая" : "Текущий";
                case TimeSpanShiftDirection.Last:
                    return isFemale ? "Прошлая" : "Прошлый";
                case TimeSpanShiftDirection.Future:
                    return isFemale ? "Будущая" : "Будущий";
                // Any direction without a case yields an empty string, whatever the period.
                default:
                    return "";
            }
        }

        #endregion

        #region Основное

        /// <summary>
        /// Получить временной период для указанного смещения
        /// </summary>
        /// <param name="periodType"></param>
        /// <param name="shiftSize"></param>
        /// <returns></returns>
        public static Tuple<DateTime, TimeSpan> GetTimePeriod(TimeSpanPeriodType periodType, int shiftSize)
        {
            // The rounding below works on UTC calendar fields of this value, and those fields are
            // reinterpreted as local time just before returning.
            var startPeriod = DateTime.UtcNow;

            //<Начальная дата периода
            startPeriod = GetStartPeriod(periodType, DoShift(periodType, startPeriod, shiftSize));

            //<Период времени от даты до даты
            var timeSpan = GetPeriodTimeSpan(periodType, startPeriod);

            // A negative span is flipped and the start moved back, so callers always receive a
            // start with a non-negative length.
            if (timeSpan < TimeSpan.Zero)
            {
                // Subtracting from zero gives the absolute length, and moving the start back by it
                // makes the interval end where the computed start was.
                timeSpan = TimeSpan.Zero - timeSpan;
                startPeriod = startPeriod - timeSpan;
            }
            //>

            startPeriod = DateTime.SpecifyKind(startPeriod, DateTimeKind.Local).ToUniversalTime();

            // The returned start is the wall-clock value from above, marked Local and converted to
            // UTC, so on a server at UTC+3 a Day start of 00:00 comes back as 21:00 UTC of the
            // previous day; the length is not adjusted.
            return new Tuple<DateTime, TimeSpan>(startPeriod, timeSpan);
        }

        /// <summary>
        /// Получить временной период для указанного смещения (с учетом направления)
        /// </summary>
        /// <param name="periodType"></param>
        /// <param name="directionType"></param>
        /// <param name="shiftSize"></param>
        /// <returns></returns>
        public static Tuple<DateTime, TimeSpan> GetTimePeriod(TimeSpanPeriodType periodType, TimeSpanShiftDirection directionType, int shiftSize)
        {
            // With Present, any count gives the period containing now; with Last and count 0 the
            // shift becomes -1, giving the previous period.
            return GetTimePeriod(periodType, GetActualShiftSize(directionType, shiftSize));
        }

        /// <summary>
        /// Получить фактический размер смещения
        /// </summary>
        /// <param name="directionType"></param>
        /// <param name="shiftSize"></param>
        /// <returns></returns>
        public static int GetActualShiftSize(TimeSpanShiftDirection directionType, int shiftSize)
        {
            // Worked cases: Last with 2 becomes -3, Future with 0 becomes 1, and Present is always
            // 0; a direction with no case passes the count through unchanged.
            switch (directionType)
            {
                case TimeSpanShiftDirection.Last:
                    shiftSize *= -1;
                    shiftSize--;
                    break;

                case TimeSpanShiftDirection.Future:
                    shiftSize++;
                    break;

                case TimeSpanShiftDirection.Present:
                    shiftSize = 0;
                    break;
            }

            return shiftSize;
        }

        /// <summary>
        /// Дата шага
        /// </summary>
        /// <param name="periodType"></param>
        /// <param name="startDate"></param>
        /// <returns></returns>
        public static TimeSpan GetPeriodTimeSpan(TimeSpanPeriodType periodType, DateTime startDate)
        {
            // The length is found by adding one calendar unit and subtracting, so a Month starting
            // on the first of February lasts 28 or 29 days and a Year 365 or 366; DateTime
            // arithmetic ignores Kind, so Hour is always one hour and Day always 24 hours.
            switch (periodType)
            {
                case TimeSpanPeriodType.Hour:
                    return startDate.AddHours(1) - startDate;
                case TimeSpanPeriodType.Day:
                    return startDate.AddDays(1) - startDate;
                case TimeSpanPeriodType.Week:
                    return startDate.AddDays(7) - startDate;
                case TimeSpanPeriodType.Month:
                    return startDate.AddMonths(1) - startDate;
                case TimeSpanPeriodType.Quarter:
                    return startDate.AddMonths(3) - startDate;
                case TimeSpanPeriodType.HalfYear:
                    return startDate.AddMonths(6) - startDate;
                case TimeSpanPeriodType.Year:
                    return startDate.AddYears(1) - startDate;
                case TimeSpanPeriodType.AllTime:
                    // AllTime spans the whole system date range, ignoring startDate.
                    return DateTime2.MaxSystemDate - DateTime2.MinSystemDate;
                // The result changes on every call, and since subtraction ignores Kind it is the
                // Moscow wall-clock value minus the minimum date.
                case TimeSpanPeriodType.TillNow:
                    // TillNow runs from the system minimum up to the current Moscow time.
                    return (TimeZoneUtils.ConvertUtcToMsk(DateTime.UtcNow) - DateTime.SpecifyKind(DateTime2.MinSystemDate, DateTimeKind.Utc));

                // SmoothWeek, SmoothMonth and any other unmapped type get zero length, which
                // GetDateTimeIntervals treats as a stop.
                default:
                    return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Получить смещенную дату
        /// </summary>
        /// <param name="periodType"></param>
        /// <param name="fixedDate"></param>
        /// <param name="shiftSize"></param>
        /// <returns></returns>
        public static DateTime DoShift(TimeSpanPeriodType periodType, DateTime fixedDate, int shiftSize)
        {
            // Shifts move whole periods without rounding; AddMonths clamps the day, so the last
            // day of a 31-day month moved by one Month may land on an earlier day number, which
            // GetStartPeriod then rounds to the first anyway.
            switch (periodType)
            {
                case TimeSpanPeriodType.Hour:
                    return fixedDate.AddHours(shiftSize);
                case TimeSpanPeriodType.Day:
                    return fixedDate.AddDays(shiftSize);
                case TimeSpanPeriodType.Week:
                    // Week has no calendar add, so it moves by 7·shiftSize days; a shift of -2
                    // goes back 14 days.
                    return fixedDate.AddDays(7 * shiftSize);
                case TimeSpanPeriodType.Month:
                    return fixedDate.AddMonths(shiftSize);
                case TimeSpanPeriodType.Quarter:
                    return fixedDate.AddMonths(3 * shiftSize);
                case TimeSpanPeriodType.HalfYear:
                    return fixedDate.AddMonths(6 * shiftSize);
                case TimeSpanPeriodType.Year:
                    return fixedDate.AddYears(shiftSize);
                // TillNow and AllTime ignore the shift because their start is fixed at the system
                // minimum date.
                case TimeSpanPeriodType.TillNow:
                case TimeSpanPeriodType.AllTime:
                    return fixedDate;
                // SmoothWeek and SmoothMonth reach this branch, so the caller's date is discarded
                // for them.
                default:
                    // Unknown types fall back to the local current time.
                    return DateTime.Now;
            }
        }

        /// <summary>
        /// Получить начало периода
        /// </summary>
        /// <param name="periodType"></param>
        /// <param name="fixedDate"></param>
        /// <returns></returns>
        public static DateTime GetStartPeriod(TimeSpanPeriodType periodType, DateTime fixedDate)
        {
            // Quarter and half-year starts come from the month index: in August, (8-1)/3+1 = 3, so
            // the quarter begins in month 7; (8-1)/6+1 = 2, so the half begins in month 7.
            int number = 0;

            // Every case except default throws away the time below the period's unit; only the
            // calendar fields of fixedDate are used, not its Kind.
            switch (periodType)
            {
                //<Округление до нужной даты (и передачная так же)
                case TimeSpanPeriodType.Hour:
                    // The hour is kept and the rest dropped, so 14:47:12 becomes 14:00:00.
                    return DateTime.SpecifyKind(new DateTime(fixedDate.Year, fixedDate.Month, fixedDate.Day, fixedDate.Hour, 0, 0), DateTimeKind.Utc);

                case TimeSpanPeriodType.Day:
                    // Day keeps the input Kind, while the other cases mark the result as Utc.
                    return fixedDate.Date;

                case TimeSpanPeriodType.Week:
                    // The time is removed before the call, and Monday is passed as the first day
                    // of the week.
                    return DateTime.SpecifyKind(DateTools.StartOfWeek(fixedDate.Date, DayOfWeek.Monday), DateTimeKind.Utc);

                case TimeSpanPeriodType.Month:
                    // Any day of the month maps to day 1 at midnight.
                    return DateTime.SpecifyKind(new DateTime(fixedDate.Year, fixedDate.Month, 1), DateTimeKind.Utc);

                case TimeSpanPeriodType.Quarter:
                    number = (fixedDate.Month - 1) / 3 + 1;
                    // Possible quarter starts are months 1, 4, 7 and 10; half-year starts below
                    // are months 1 and 7.
                    return DateTime.SpecifyKind(new DateTime(fixedDate.Year, (number - 1) * 3 + 1, 1), DateTimeKind.Utc);

                case TimeSpanPeriodType.HalfYear:
                    number = (fixedDate.Month - 1) / 6 + 1;
                    return DateTime.SpecifyKind(new DateTime(fixedDate.Year, (number - 1) * 6 + 1, 1), DateTimeKind.Utc);

                case TimeSpanPeriodType.Year:
                    return DateTime.SpecifyKind(new DateTime(fixedDate.Year, 1, 1), DateTimeKind.Utc);

                case TimeSpanPeriodType.TillNow:
                case TimeSpanPeriodType.AllTime:
                    // Both types start at the system minimum date regardless of fixedDate,
                    // matching DoShift leaving them unshifted.
                    return DateTime.SpecifyKind(DateTime2.MinSystemDate, DateTimeKind.Utc);

                default:
                    // Unlike every other case, this returns local now with its time intact;
                    // SmoothWeek and SmoothMonth get it.
                    return DateTime.Now;
            }
        }

        /// <summary>
        /// Получить типа периода на 1 уровень ниже
        /// </summary>
        /// <param name="periodType"></param>
        /// <returns></returns>
        public static TimeSpanPeriodType GetLessPeriodType(this TimeSpanPeriodType periodType)
        {
            // Day maps to Hour, Week and Month to Day, and Quarter and every larger type to Month;
            // Hour and anything unlisted map to Hour.
            switch (periodType)
            {
                case TimeSpanPeriodType.Day:
                    return TimeSpanPeriodType.Hour;
                case TimeSpanPeriodType.Week:
                    return TimeSpanPeriodType.Day;
                case TimeSpanPeriodType.Month:
                    return TimeSpanPeriodType.Day;
                case TimeSpanPeriodType.Quarter:
                    return TimeSpanPeriodType.Month;
                case TimeSpanPeriodType.HalfYear:
                    return TimeSpanPeriodType.Month;
                case TimeSpanPeriodType.Year:
                    return TimeSpanPeriodType.Month;
                case TimeSpanPeriodType.TillNow:
                    return TimeSpanPeriodType.Month;
                case TimeSpanPeriodType.AllTime:
                    return TimeSpanPeriodType.Month;
                default:
                    return TimeSpanPeriodType.Hour;
            }
        }

        /// <summary>
        /// Тип открубления даты в запросах ДляSql
        /// </summary>
        /// <param name="currentStepSize"></param>
        /// <returns></returns>
        public static Tuple<DateTimeSqlRoundUnits, long> ToSqlRoundTypes(this TimeSpanPeriodType currentStepSize)
        {
            // Hour with multiplier 1 is the fallback, so TillNow, AllTime, SmoothWeek and
            // SmoothMonth round by hour.
            var unit = DateTimeSqlRoundUnits.Hour;
            int periodMultiplier = 1;

            switch (currentStepSize)
            {
                case TimeSpanPeriodType.Hour:
                    unit = DateTimeSqlRoundUnits.Hour;
                    periodMultiplier = 1;
                    break;

                case TimeSpanPeriodType.Day:
                    unit = DateTimeSqlRoundUnits.Day;
                    periodMultiplier = 1;
                    break;

                case TimeSpanPeriodType.Week:
                    // Week has no SQL unit of its own and is expressed as 7 days; Quarter and
                    // HalfYear are likewise 3 and 6 months.
                    unit = DateTimeSqlRoundUnits.Day;
                    periodMultiplier = 7;
                    break;

                case TimeSpanPeriodType.Month:
                    unit = DateTimeSqlRoundUnits.Month;
                    periodMultiplier = 1;
                    break;

                case TimeSpanPeriodType.Quarter:
                    unit = DateTimeSqlRoundUnits.Month;
                    periodMultiplier = 3;
                    break;

                case TimeSpanPeriodType.HalfYear:
                    unit = DateTimeSqlRoundUnits.Month;
                    periodMultiplier = 6;
                    break;

                case TimeSpanPeriodType.Year:
                    unit = DateTimeSqlRoundUnits.Year;
                    periodMultiplier = 1;
                    break;
            }

            // The int multiplier is widened to long in the returned pair.
            return new Tuple<DateTimeSqlRoundUnits, long>(unit, periodMultiplier);
        }

        /// <summary>
        /// Создать представитель для типов периодов
        /// </summary>
        /// <param name="periods"></param>
        /// <returns></returns>
        public static IEnumerable<StringPresenter<TimeSpanPeriodType>> CreateSrtingPresenters(this IEnumerable<TimeSpanPeriodType> periods)
        {
            // Enumeration is deferred, so periods is read only when the result is iterated, and a
            // type with no label gets an empty string.
            foreach (TimeSpanPeriodType type in periods)
                yield return new StringPresenter<TimeSpanPeriodType>(type, type.ToBaseViewRepresentation());
        }

        /// <summary>
        /// Получить типы периодов, которые можно использовать как шаг
        /// </summary>
        /// <param name="periodType"></param>
        /// <returns></returns>
        public static List<TimeSpanPeriodType> GetAvailableStepPeriodTypes(this TimeSpanPeriodType periodType)
        {
            // Each call builds a new list, so a caller may change it without affecting later
            // calls.
            switch (periodType)
            {
                case TimeSpanPeriodType.Day:
                    return new List<TimeSpanPeriodType>() { TimeSpanPeriodType.Hour };

                case TimeSpanPeriodType.Week:
                    return new List<TimeSpanPeriodType>() { TimeSpanPeriodType.Day };

                case TimeSpanPeriodType.Month:
                    return new List<TimeSpanPeriodType>() { TimeSpanPeriodType.Day, TimeSpanPeriodType.Week };

                case TimeSpanPeriodType.Quarter:
                    return new List<TimeSpanPeriodType>() { TimeSpanPeriodType.Week, TimeSpanPeriodType.Month };

                case TimeSpanPeriodType.HalfYear:
                    return new List<TimeSpanPeriodType>() { TimeSpanPeriodType.Month, TimeSpanPeriodType.Quarter };

                case TimeSpanPeriodType.Year:
                case TimeSpanPeriodType.TillNow:
                case TimeSpanPeriodType.AllTime:
                    return new List<TimeSpanPeriodType>() { TimeSpanPeriodType.Month, TimeSpanPeriodType.Quarter };
            }

            // Types not listed, Hour and SmoothWeek among them, step by Year.
            return new List<TimeSpanPeriodType>() { TimeSpanPeriodType.Year };
        }

        /// <summary>
        /// Полуичть даты, для которых нужно получить данные
        /// </summary>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="periodType"></param>
        /// <returns></returns>
        public static List<DateTime> GetDateTimeIntervals(DateTime dateFrom, DateTime dateTo, TimeSpanPeriodType periodType)
        {
            // An empty list is returned when the rounded start is not before the end.
            var resultDates = new List<DateTime>();

            // Both bounds are moved to Moscow time so that steps align to Moscow calendar
            // boundaries.
            var fromDate = GetStartPeriod(periodType, TimeZoneUtils.ConvertUtcToMsk(dateFrom));
            // The end is converted but not rounded, so a partial last period still has its start
            // listed.
            dateTo = TimeZoneUtils.ConvertUtcToMsk(dateTo);
            var toDate = dateTo;


            // With Day, a start of 10:00 on the first day and an end of 09:00 on the third give
            // three starts: midnight of each day, the third being still before 09:00; the first
            // entry can precede dateFrom because of the rounding.
            while (fromDate < toDate)
            {
                resultDates.Add(fromDate);

                // The length is recomputed on each step because months and years differ in length.
                var timePeriod = GetPeriodTimeSpan(periodType, fromDate);

                // A zero length from an unmapped type would never advance this loop.
                if (timePeriod <= TimeSpan.Zero)
                    break;

                // Adding the length of the period that begins at fromDate lands on the next period
                // start, for example from the first of one month to the first of the next.
                fromDate += timePeriod;
            }

            // Entries are Moscow wall-clock values; Day entries keep whatever Kind the conversion
            // returned, while the other rounded types are marked Utc.
            return resultDates;
        }

        /// <summary>
        /// Получить строковые значения
        /// </summary>
        /// <param name="intervals"></param>
        /// <param name="periodType"></param>
        /// <returns></returns>
        public static List<string> GetStringIntervals(List<DateTime> intervals, TimeSpanPeriodType periodType)
        {
            // Only Hour uses a separate format, Config.NotYearTimeMediumFormat; the listed date
            // cases and the default branch produce identical strings with
            // Config.DefaultDateFormat.
            switch (periodType)
            {
                case TimeSpanPeriodType.Hour:
                    // A null list throws from Select, since LINQ checks its source.
                    return intervals.Select(i => i.ToString(Config.NotYearTimeMediumFormat)).ToList();

                case TimeSpanPeriodType.Day:
                case TimeSpanPeriodType.Week:
                case TimeSpanPeriodType.Month:
                case TimeSpanPeriodType.Quarter:
                case TimeSpanPeriodType.HalfYear:
                    return intervals.Select(i => i.ToString(Config.DefaultDateFormat)).ToList();

                default:
                    return intervals.Select(i => i.ToString(Config.DefaultDateFormat)).ToList();
            }
        }

        #endregion
    }
}
