/*
 * Checks GetOverdueStatus. It takes a task's status and its available, expected-completion, start
 * and finish times. It returns whether the task is overdue, the stage that is late (the Russian
 * words for completion or start), the delay and an expiration status. The cases are an in-progress
 * task past its deadline, a task finished in time, a finished task started late and a new task not
 * yet due.
 */
using System;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.BusinessTasks.View;
using DRADELIN.Base.Contacts;
using Xunit;

namespace Back.Tests.Base.Tasks
{
    /// <summary>
    /// A business task is overdue when its expected completion has passed before it was finished, or when it was
    /// started (or is still unstarted) after the time it became available. The rule is BuisnessTasksHelper.GetOverdueStatus.
    /// </summary>
    public class BusinessTaskOverdueTests
    {
        [Fact]
        public void TaskInProgressPastItsCompletionIsOverdueOnCompletion()
        {
            var expected = DateTime.UtcNow.AddHours(-2);

            // There is no available time here, so only the completion stage can be late.
            var status = BuisnessTasksHelper.GetOverdueStatus(BusinessTaskStatuses.InProgress, null, expected, DateTime.UtcNow.AddDays(-1), null);

            Assert.True(status.Item1);
            Assert.Equal("завершение", status.Item2);
            // The delay is measured up to now, so by the time of this check it is the two hours
            // set plus a little more.
            Assert.True(status.Item3 >= TimeSpan.FromHours(2));
            Assert.Equal(ExpirationStatus.Overdued, status.Item4);
        }

        [Fact]
        public void TaskFinishedBeforeItsCompletionIsNotOverdue()
        {
            var available = DateTime.UtcNow.AddDays(-3);
            var expected = DateTime.UtcNow.AddDays(-1);

            // The task started exactly when it became available and finished five hours before its
            // deadline, so neither stage is late and the delay is null.
            var status = BuisnessTasksHelper.GetOverdueStatus(BusinessTaskStatuses.Finished, available, expected, available, expected.AddHours(-5));

            Assert.False(status.Item1);
            Assert.Equal("", status.Item2);
            Assert.Null(status.Item3);
        }

        [Fact]
        public void FinishedTaskStartedLateIsOverdueOnStartByTheDelay()
        {
            var available = DateTime.UtcNow.AddDays(-3);
            var started = available.AddHours(4);

            var status = BuisnessTasksHelper.GetOverdueStatus(BusinessTaskStatuses.Finished, available, null, started, DateTime.UtcNow);

            Assert.True(status.Item1);
            Assert.Equal("начало", status.Item2);
            // The delay is exact here because it is start minus available, which does not depend
            // on the clock.
            Assert.Equal(TimeSpan.FromHours(4), status.Item3);
        }

        [Fact]
        public void NewTaskNotYetDueIsNotOverdue()
        {
            // The task becomes available only in an hour, so its unstarted state is not yet late.
            var status = BuisnessTasksHelper.GetOverdueStatus(BusinessTaskStatuses.New, DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddDays(1), null, null);

            Assert.False(status.Item1);
            Assert.Equal(ExpirationStatus.NotAccured, status.Item4);
        }
    }
}
