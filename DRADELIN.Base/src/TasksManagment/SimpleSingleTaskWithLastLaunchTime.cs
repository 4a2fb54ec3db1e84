using System;
using System.Threading;
using System.Threading.Tasks;
using OBBELOR.Libs;

namespace DRADELIN.Base.Common.Utils.TaskManagment
{
    /// <summary>
    /// Задача, которая не запускается повторно, пока выполняется, и помнит время последнего запуска
    /// </summary>
    public class SimpleSingleTaskWithLastLaunchTime : ITask
    {
        /// <summary>
        /// Действие задачи
        /// </summary>
        protected Func<CancellationToken, Task> RunAction { get; }

        /// <summary>
        /// Запущена ли задача
        /// </summary>
        protected bool Laucnhed { get; set; }

        /// <summary>
        /// Время последнего запуска (UTC); до первого запуска - DateTime2.MinSystemDate
        /// </summary>
        public DateTime LastLaunchTime { get; protected set; } = DateTime2.MinSystemDate;

        public SimpleSingleTaskWithLastLaunchTime(Func<CancellationToken, Task> action)
        {
            RunAction = action ?? throw new ArgumentNullException(nameof(action));
        }

        /// <summary>
        /// Запустить задачу
        /// </summary>
        public virtual async Task Run(CancellationToken ct)
        {
            try
            {
                Laucnhed = true;
                LastLaunchTime = DateTime.UtcNow;
                var task = RunAction(ct);
                if (task != null)
                    await task;
            }
            finally
            {
                Laucnhed = false;
            }
        }

        /// <summary>
        /// Можно ли запустить задачу: не запущена ли она уже
        /// </summary>
        public virtual bool CanRun => !Laucnhed;

        /// <summary>
        /// Нужно ли запустить задачу
        /// </summary>
        public virtual bool NeedRun => CanRun;
    }
}
