/*
 * Provides display helpers for business tasks. One gives the correctly inflected Russian word for
 * a task count. The other evaluates whether a task is overdue by comparing its planned start and
 * finish times with its actual ones, or with the current UTC time when those are missing.
 */
using System;
using DRADELIN.Base.Common.Utils.Text.Ru;
using DRADELIN.Base.Contacts;

namespace DRADELIN.Base.BusinessTasks.View
{
    public static class BuisnessTasksHelper
    {
        /// <summary>
        /// Passes the three noun forms for one, few and many to WordFormUtils.GetCorrectCountForm,
        /// which chooses the form by count.
        /// </summary>
        public static string GetTasksWord(this long count)
        {
            return WordFormUtils.GetCorrectCountForm(count, "Задача", "Задачи", "Задач");
        }

        public static string GetTasksWord(this int count) => GetTasksWord((long)count);

        /// <summary>
        /// Returns a tuple of four items: an overdue flag, the missed deadline ("начало" for start,
        /// "завершение" for finish), how far past that deadline, and the expiration status. All
        /// times are compared with DateTime.UtcNow, so the inputs are expected in UTC.
        /// </summary>
        public static Tuple<bool, string, TimeSpan?, ExpirationStatus> GetOverdueStatus(BusinessTaskStatuses status, DateTime? avaliabilityDateTime, DateTime? expectedСompletionDateTime, DateTime? startDateTime, DateTime? finishDateTime)
        {
            // This is the default when nothing is overdue. ExpirationStatus is Accured once the
            // availability time has passed, and NotAccured otherwise.
            var result = new Tuple<bool, string, TimeSpan?, ExpirationStatus>(false, "", default(TimeSpan?), avaliabilityDateTime != null && avaliabilityDateTime <= DateTime.UtcNow ? ExpirationStatus.Accured : ExpirationStatus.NotAccured);
            switch (status)
            {
                case BusinessTaskStatuses.Build:
                    {
                        return result;
                    }
                case BusinessTaskStatuses.New:
                    {
                        // Completion is checked before start, so when both deadlines have passed,
                        // the finish deadline is the one reported. For example, an expected
                        // completion of 10:00 UTC with the time now 12:00 gives (true,
                        // "завершение", 2 h, Overdued).
                        if (expectedСompletionDateTime != null && DateTime.UtcNow > expectedСompletionDateTime)
                        {
                            return new Tuple<bool, string, TimeSpan?, ExpirationStatus>(true, "завершение", DateTime.UtcNow - expectedСompletionDateTime, ExpirationStatus.Overdued);
                        }
                        if (avaliabilityDateTime != null && DateTime.UtcNow > avaliabilityDateTime)
                        {
                            return new Tuple<bool, string, TimeSpan?, ExpirationStatus>(true, "начало", DateTime.UtcNow - avaliabilityDateTime, ExpirationStatus.Overdued);
                        }
                        return result;
                    }
                case BusinessTaskStatuses.InProgress:
                case BusinessTaskStatuses.Paused:
                    {
                        if (expectedСompletionDateTime != null && DateTime.UtcNow > expectedСompletionDateTime)
                        {
                            return new Tuple<bool, string, TimeSpan?, ExpirationStatus>(true, "завершение", DateTime.UtcNow - expectedСompletionDateTime, ExpirationStatus.Overdued);
                        }
                        // For a started or paused task, the start is late if it never happened or
                        // happened after availability. With no start time the span is null,
                        // because subtraction on a null DateTime? yields null.
                        if (avaliabilityDateTime != null && (startDateTime == null || startDateTime > avaliabilityDateTime))
                        {
                            return new Tuple<bool, string, TimeSpan?, ExpirationStatus>(true, "начало", startDateTime - avaliabilityDateTime, ExpirationStatus.Overdued);
                        }
                        return result;
                    }
                case BusinessTaskStatuses.Finished:
                case BusinessTaskStatuses.Canceled:
                    {
                        // Finished or canceled tasks are measured against their actual finish time
                        // rather than the current time. A missing finish time also counts as
                        // overdue, with a null span.
                        if (expectedСompletionDateTime != null && (finishDateTime == null || finishDateTime > expectedСompletionDateTime))
                        {
                            return new Tuple<bool, string, TimeSpan?, ExpirationStatus>(true, "завершение", finishDateTime - expectedСompletionDateTime, ExpirationStatus.Overdued);
                        }
                        if (avaliabilityDateTime != null && (startDateTime == null || startDateTime > avaliabilityDateTime))
                        {
                            return new Tuple<bool, string, TimeSpan?, ExpirationStatus>(true, "начало", startDateTime - avaliabilityDateTime, ExpirationStatus.Overdued);
                        }
                        return result;
                    }
                default:
                    {
                        return result;
                    }
            }
        }
    }
}
