using System;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.Utils.TaskManagment
{
    /// <summary>
    /// Задача, запускаемая не чаще одного раза за период
    /// </summary>
    public class SimplePeriodicTask : SimpleSingleTaskWithLastLaunchTime
    {
        /// <summary>
        /// Период запуска
        /// </summary>
        public TimeSpan Period { get; }

        public SimplePeriodicTask(Func<CancellationToken, Task> action, TimeSpan period) : base(action)
        {
            Period = period;
        }

        /// <summary>
        /// Нужно ли запустить задачу: с последнего запуска прошел период
        /// </summary>
        public override bool NeedRun => base.NeedRun && DateTime.UtcNow - LastLaunchTime > Period;
    }
}
