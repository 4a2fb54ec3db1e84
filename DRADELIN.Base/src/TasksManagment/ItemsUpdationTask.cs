using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.TaskManagment;

namespace DRADELIN.Base.TasksManagment
{
    /// <summary>
    /// Задача периодического обновления элементов
    /// </summary>
    public sealed class ItemsUpdationTask<TId,TItem> : ITask
    {
        /// <summary>
        /// Время запуска последней задачи
        /// </summary>
        private DateTime LastLaunchTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Время запуска текущей задачи
        /// </summary>
        private DateTime LaunchTime { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Время запуска задачи
        /// </summary>
        private TimeSpan TimeOfDay { get; }

        /// <summary>
        /// Уникальное значение последнего элемента
        /// </summary>
        private TId LastIdStartValue { get; }

        /// <summary>
        /// Закончена ли задача полностью
        /// </summary>
        private bool Finished { get; set; } = true;

        /// <summary>
        /// Размер пакета
        /// </summary>
        public int BulkSize { get; set; } = 10;

        /// <summary>
        /// Запускается ли задача
        /// </summary>
        private bool Laucnhed { get; set; }

        /// <summary>
        /// Последний загруженный id
        /// </summary>
        private TId LastId { get; set; }

        /// <summary>
        /// Необходимо ли завершить задачу за один запуск
        /// - нужно в случае, если объект updationTask создается заново при каждом проходе задачи
        /// на случай, когда изменения для элемента фиксируются в базе только после выполнения задачи 
        /// </summary>

        public bool CompletateAnyway { get; set; } = false;

        /// <summary>
        /// Поставщик данных 
        /// </summary>
        private Func<TId, int, IDbTransaction, CancellationToken, Task<Tuple<TId, IEnumerable<TItem>>>> ItemsProvider { get; }

        /// <summary>
        /// Обработчик данных
        /// </summary>
        private Func<TItem, IDbTransaction, CancellationToken, Task> ItemProcessor { get; }

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="itemsProvider">Поставщик данных</param>
        /// <param name="itemProcessor">Обработчик данных</param>
        /// <param name="timeOfDay">Время запуска</param>
        /// <param name="lastIdStartValue">Начальное значение идентификатора</param>
        /// <param name="runToday">нужно ли запускать задачу при запуске проекта, если находимся в промежутке запуска</param>
        public ItemsUpdationTask(Func<TId, int, IDbTransaction, CancellationToken, Task<Tuple<TId, IEnumerable<TItem>>>> itemsProvider, Func<TItem, IDbTransaction, CancellationToken, Task> itemProcessor, TimeSpan timeOfDay, TId lastIdStartValue = default(TId), bool runToday = false)
        {
            // timeOfDay has to lie in [00:00, 24:00); for example 1.00:00 is rejected.
            if (TimeSpan.Zero > timeOfDay || TimeSpan.FromDays(1) <= timeOfDay)
                throw new ArgumentException(nameof(timeOfDay));

            TimeOfDay = timeOfDay;
            // LastLaunchTime = now marks today as already done, so the first run waits for the
            // next day's slot unless runToday is set.
            LastLaunchTime = runToday ? DateTime.MinValue : DateTime.Now;

            ItemsProvider = itemsProvider ?? throw new ArgumentNullException(nameof(itemsProvider));
            ItemProcessor = itemProcessor ?? throw new ArgumentNullException(nameof(itemProcessor));

            LastIdStartValue = lastIdStartValue;
        }

        /// <summary>
        /// Запуск задачи
        /// </summary>
        public async Task Run(CancellationToken ct)
        {
            try
            {
                var launchTime = DateTime.Now;
                Laucnhed = true;
                // LastId and LaunchTime are reset only when a new pass starts; an unfinished pass
                // carries on from the saved LastId.
                if (Finished)
                {
                    LastId = LastIdStartValue;
                    LaunchTime = launchTime;
                }

                Finished = await RunInternal(ct);
                if (Finished)
                    LastLaunchTime = LaunchTime;
            }
            finally
            {
                Laucnhed = false;
            }
        }

        /// <summary>
        /// Processes one batch in one transaction and returns true only when the provider returned
        /// no items, meaning the pass is complete.
        /// </summary>
        public async Task<bool> RunInternal(CancellationToken ct)
        {
            TId lastId = default(TId);

            var finished = await TransactionHelper.InTransactionAsync(async (t, c) =>
            {
                var items = await ItemsProvider(LastId,BulkSize, t, c);

                if (items?.Item2 == null)
                    throw new Exception("items provider error");

                lastId = items.Item1;

                // Moving LastId forward inside the transaction lets the next batch go on even if
                // the transaction later fails.
                if (CompletateAnyway)
                    LastId = items.Item1;

                var result = true;
                foreach (var item in items.Item2)
                {
                    result = false;
                    await ItemProcessor(item,t,c);
                }
                    
                return result;
            }, null, ct);

            // Runs only after the transaction succeeds, so a failed batch (without
            // CompletateAnyway) repeats from the same id.
            LastId = lastId;

            return finished;
        }

        /// <summary>
        /// Можно ли запустить задачу
        /// </summary>
        public bool CanRun => !Laucnhed;

        /// <summary>
        /// Нужно ли запустить задачу
        /// </summary>
        public bool NeedRun
        {
            get
            {
                var now = DateTime.Now;
                // An unfinished pass always runs again. Otherwise it runs once per day: after
                // today's slot, or when the last launch was before yesterday's slot. Example with
                // slot 03:00 and last launch two days ago: at 01:00 it still runs to make up the
                // missed day.
                return CanRun &&
                       (!Finished ||
                        ((now.TimeOfDay > TimeOfDay || LastLaunchTime < now.Date - TimeSpan.FromDays(1) + TimeOfDay) &&
                         LastLaunchTime < now.Date + TimeOfDay));
            }
        }
    }
}
