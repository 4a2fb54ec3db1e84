/*
 * Runs a fixed list of tasks on a background thread, one Tick per interval, until Stop cancels the
 * shared token source. Each Tick walks the list in order and runs only the tasks that report both
 * CanRun and NeedRun. It blocks until each task finishes and logs whether the task was skipped,
 * ran or failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DRADELIN.Base.Common.Utils.Logging;

namespace DRADELIN.Base.Common.Utils.TaskManagment
{
    /// <summary>
    /// The program's task loop: on each tick runs, one after another, the tasks whose CanRun and
    /// NeedRun hold. A task's failure is logged and the loop goes on.
    /// </summary>
    public class TaskRunner
    {
        private readonly List<ITask> _tasks;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public TaskRunner(IEnumerable<ITask> tasks)
        {
            _tasks = new List<ITask>(tasks);
        }

        public void Start(TimeSpan tick)
        {
            new Thread(() =>
            {
                while (!_cts.IsCancellationRequested)
                {
                    Tick();
                    // Waiting on the token's handle instead of sleeping lets Stop end the pause at
                    // once rather than after a full tick.
                    _cts.Token.WaitHandle.WaitOne(tick);
                }
            }) { IsBackground = true, Name = nameof(TaskRunner) }.Start();
        }

        public void Stop()
        {
            _cts.Cancel();
        }

        public void Tick()
        {
            foreach (var task in _tasks)
            {
                var name = task.GetType().Name;
                try
                {
                    if (!task.CanRun || !task.NeedRun)
                    {
                        Logger.Instance.Info($"{nameof(TaskRunner)}: {name} skipped");
                        continue;
                    }
                    // Waiting here keeps the tasks strictly sequential. A fault surfaces as an
                    // exception that the catch below logs, so one failing task does not stop the
                    // rest.
                    task.Run(_cts.Token).Wait();
                    Logger.Instance.Info($"{nameof(TaskRunner)}: {name} ran");
                }
                catch (Exception ex)
                {
                    Logger.Instance.Error($"{nameof(TaskRunner)}: {name} failed", ex);
                }
            }
        }
    }
}
