/*
 * Tests the run conditions of the task scheduler. A periodic task is due first and again once its
 * period has passed. A single task blocks a second run while its action runs and frees itself even
 * when the action throws. A time-of-day range task is due only inside its range. PeriodicTask
 * exists only to reach the protected LastLaunchTime setter, so a test can make the last launch
 * older.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Utils.TaskManagment;
using Xunit;

namespace Back.Tests.Base.Core
{
    public class TaskSchedulingTests
    {
        private class PeriodicTask : SimplePeriodicTask
        {
            public PeriodicTask(Func<CancellationToken, Task> action, TimeSpan period) : base(action, period) { }
            public void SetLastLaunch(DateTime value) => LastLaunchTime = value;
        }

        [Fact]
        public async Task PeriodicTaskRunsFirstThenWaitsForThePeriod()
        {
            var runs = 0;
            var task = new PeriodicTask(ct => { runs++; return Task.CompletedTask; }, TimeSpan.FromHours(3));

            Assert.True(task.NeedRun);
            await task.Run(CancellationToken.None);
            Assert.Equal(1, runs);
            Assert.False(task.NeedRun);

            // Four hours back is more than the three-hour period, so the task is due again without
            // waiting.
            task.SetLastLaunch(DateTime.UtcNow - TimeSpan.FromHours(4));
            Assert.True(task.NeedRun);
        }

        [Fact]
        public async Task SingleTaskCannotRunWhileRunning()
        {
            var gate = new TaskCompletionSource<bool>();
            SimpleSingleTaskWithLastLaunchTime task = null;
            bool canRunInside = true;
            // The action reads CanRun from inside itself, so the flag is taken while the run is in
            // progress. The variable is declared as null first so the lambda can refer to the
            // task.
            task = new SimpleSingleTaskWithLastLaunchTime(async ct => { canRunInside = task.CanRun; await gate.Task; });

            // Run is not awaited yet. The action stops at the unfinished gate, which leaves the
            // task mid-run for the two checks that follow.
            var running = task.Run(CancellationToken.None);
            Assert.False(canRunInside);
            Assert.False(task.NeedRun);
            gate.SetResult(true);
            await running;
            Assert.True(task.CanRun);
        }

        [Fact]
        public async Task FailedActionStillFreesTheTask()
        {
            var task = new SimpleSingleTaskWithLastLaunchTime(ct => throw new InvalidOperationException());
            await Assert.ThrowsAsync<InvalidOperationException>(() => task.Run(CancellationToken.None));
            Assert.True(task.CanRun);
        }

        [Fact]
        public void ScheduledTaskNeedsRunOnlyInsideItsRange()
        {
            var now = DateTime.Now.TimeOfDay;
            // A range from midnight to a full day covers every time of day, so the task is due
            // whenever the test runs.
            var inside = new ScheduledRangeTask(ct => null, TimeSpan.Zero, TimeSpan.FromDays(1));
            Assert.True(inside.NeedRun);

            // a range that ended before now (or, just after midnight, an empty one) never needs a run
            var before = now > TimeSpan.FromMinutes(2) ? now - TimeSpan.FromMinutes(1) : TimeSpan.Zero;
            // At 10:00 the range starts at 09:59 and ends at 09:58:59, and 10:00 does not fall
            // between them.
            var outside = new ScheduledRangeTask(ct => null, before, before - TimeSpan.FromSeconds(1));
            Assert.False(outside.NeedRun);
        }
    }
}
