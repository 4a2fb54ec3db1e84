/*
 * Declares a generic store for task items of type TItem keyed by TId: create, read by id or
 * filter, add, modify, delete. Each data-access call takes an optional IDbTransaction, so callers
 * can group several calls in one transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DRADELIN.Base.Common.MyTasks
{
    /// <summary>Фабрика задач</summary>
    public interface IMyTaskItemsFactory<TItem, in TId> where TItem : MyTask<TId>
    {
        TItem Create();

        TItem GetById(TId id, IDbTransaction transaction = null);

        void Add(TItem item, IDbTransaction transaction = null);

        void Modify(TItem item, IDbTransaction transaction = null);

        void ModifyOrAdd(TItem item, IDbTransaction transaction = null);

        void Delete(TItem item, IDbTransaction transaction = null);

        IEnumerable<TItem> GetByFilter(MyTaskFilter filter, IDbTransaction transaction = null);

        /// <summary>
        /// Same filter as the overload above, but it also reports a count through totalCount.
        /// </summary>
        IEnumerable<TItem> GetByFilter(MyTaskFilter filter, out long totalCount, IDbTransaction transaction = null);

        IQueryable<TItem> Queryable { get; }
    }
}
