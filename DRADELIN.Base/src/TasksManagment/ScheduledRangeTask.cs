using System;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.Utils.TaskManagment
{
    /// <summary>
    /// Задача, запускаемая только в промежутке времени суток
    /// </summary>
    public class ScheduledRangeTask : SimpleSingleTaskWithLastLaunchTime
    {
        /// <summary>
        /// Начало промежутка
        /// </summary>
        public TimeSpan TimeOfDayMin { get; }

        /// <summary>
        /// Конец промежутка
        /// </summary>
        public TimeSpan TimeOfDayMax { get; }

        public ScheduledRangeTask(Func<CancellationToken, Task> action, TimeSpan timeOfDayMin, TimeSpan timeOfDayMax) : base(action)
        {
            TimeOfDayMin = timeOfDayMin;
            TimeOfDayMax = timeOfDayMax;
        }

        /// <summary>
        /// Нужно ли запустить задачу: текущее время суток в промежутке
        /// </summary>
        public override bool NeedRun
        {
            get
            {
                var now = DateTime.Now.TimeOfDay;
                return base.NeedRun && now >= TimeOfDayMin && now <= TimeOfDayMax;
            }
        }
    }
}
