/*
 * Disposable store contract exposing queryable items, add and remove operations, and saving
 * changes synchronously or asynchronously.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.Utils.Dal
{
    public interface IDataCollectionProvider<T> : IDisposable
    {
        IQueryable<T> Data { get; }

        T Add(T item);

        T Remove(T item);

        void SaveChanges();

        Task SaveChangesAsync();
    }
}
