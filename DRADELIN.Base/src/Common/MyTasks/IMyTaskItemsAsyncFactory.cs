using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.MyTasks
{
    /// <summary>
    /// Интерфейс фабрики, выполняемой при асинхронном обращении к базе данных
    /// </summary>
    public interface IMyTaskItemsAsyncFactory<TItem, in TId>
        where TItem : MyTask<TId>
    {
        /// <summary>
        /// Создать новый item
        /// </summary>
        Task<TItem> CreateAsync(CancellationToken ct);

        /// <summary>
        /// Получить item
        /// </summary>
        Task<TItem> GetByIdAsync(TId id, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Создать item в БД
        /// </summary>
        Task AddAsync(TItem item, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Обновить item в БД
        /// </summary>
        Task ModifyAsync(TItem item, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Обновить/создать item в БД
        /// </summary>
        Task ModifyOrAddAsync(TItem item, IDbTransaction transaction, CancellationToken ct);
        
        /// <summary>
        /// Удалить item из БД
        /// </summary>
        Task DeleteAsync(TItem item, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Выбор из БД с использованием фильтра задачи
        /// </summary>
        Task<IEnumerable<TItem>> GetByFilterAsync(MyTaskFilter filter, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Выбор из БД с использованием фильтра с возвратом количества без учета типов
        /// </summary>
        /// <param name="filter">Фильтр</param>
        /// <param name="transaction">Транзакция</param>
        /// <param name="ct">Токен отмены</param>
        /// <returns></returns>
        Task<Tuple<IEnumerable<TItem>, long>> GetByFilterWithCountAsync(MyTaskFilter filter, IDbTransaction transaction, CancellationToken ct);

        /// <summary>
        /// Выбор из Core с использованием queryable-запроса
        /// </summary>
        IQueryable<TItem> Queryable { get; }
    }
}
