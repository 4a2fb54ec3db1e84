/*
 * One Tick of TaskRunner over four stub tasks must run each task whose CanRun and NeedRun are both
 * true, skip the others, and keep going after a task throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Utils.TaskManagment;
using Xunit;

namespace Back.Tests.Utils
{
    public class TaskRunnerTests
    {
        /// <summary>
        /// Runs is incremented before the throw, so a failing task still counts one run.
        /// </summary>
        private class CountingTask : ITask
        {
            public int Runs;
            public bool Throws;
            public bool CanRun { get; set; } = true;
            public bool NeedRun { get; set; } = true;

            public Task Run(CancellationToken ct)
            {
                Runs++;
                if (Throws) throw new InvalidOperationException("task failed");
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void RunsDueTasksSkipsOthersAndGoesOnAfterAFailure()
        {
            var failing = new CountingTask { Throws = true };
            var notNeeded = new CountingTask { NeedRun = false };
            var cannot = new CountingTask { CanRun = false };
            var due = new CountingTask();

            // The failing task is first in the list, so the due task running proves an exception
            // does not stop the rest. The stubs finish synchronously, so the counts can be read as
            // soon as Tick returns.
            new TaskRunner(new ITask[] { failing, notNeeded, cannot, due }).Tick();

            Assert.Equal(1, failing.Runs);
            Assert.Equal(0, notNeeded.Runs);
            Assert.Equal(0, cannot.Runs);
            Assert.Equal(1, due.Runs);
        }
    }
}
