using Tortalor.Aquilon2.Core;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.OldTasks;
using BaseObject = DRADELIN.Base.Common.BaseObjects.Contracts.IBaseObject;

namespace DRADELIN.Base.Common.BaseObjects
{
    using TaskFilter = OBBELOR.Libs.Services.Tasks.TaskFilter;

    /// <summary>
    /// Adapts the task-table factory to the untyped base-object contracts, as
    /// MyTaskBaseObjectFactory does for MyTask items: every explicit member only casts and
    /// forwards to the inherited typed method with the same arguments.
    /// </summary>
    public class TaskBaseObjectFactory<TItem> : DefaultTaskItemsFactory<TItem>, IBaseObjectFactory<TItem, TaskFilter>, IBaseObjectFactory<TItem>, IBaseObjectFactory
        where TItem : SmartTask, BaseObject
    {
        public TaskBaseObjectFactory(string tableName) : base(tableName) { }

        BaseObject IBaseObjectFactory.GetById(long id, IDbTransaction transaction) => GetById(id, transaction);
        async Task<BaseObject> IBaseObjectFactory.GetByIdAsync(long id, IDbTransaction transaction, CancellationToken ct) => await GetByIdAsync(id, transaction, ct);

        IEnumerable<BaseObject> IBaseObjectFactory.GetAll(IDbTransaction transaction) => GetAll(transaction);
        async Task<IEnumerable<BaseObject>> IBaseObjectFactory.GetAllAsync(IDbTransaction transaction, CancellationToken ct) => await GetAllAsync(transaction, ct);

        /// <summary>
        /// The filter must be a TaskFilter; any other non-null type throws InvalidCastException.
        /// </summary>
        IEnumerable<BaseObject> IBaseObjectFactory.GetByFilter(object filter, IDbTransaction transaction) => GetByFilter((TaskFilter)filter, transaction);
        async Task<IEnumerable<BaseObject>> IBaseObjectFactory.GetByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct) => await GetByFilterAsync((TaskFilter)filter, transaction, ct);

        IEnumerable<TItem> IBaseObjectFactory<TItem>.GetByFilter(object filter, IDbTransaction transaction) => GetByFilter((TaskFilter)filter, transaction);
        async Task<IEnumerable<TItem>> IBaseObjectFactory<TItem>.GetByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct) => await GetByFilterAsync((TaskFilter)filter, transaction, ct);

        long IBaseObjectFactory.GetCountByFilter(object filter, IDbTransaction transaction) => GetCountByFilter((TaskFilter)filter, transaction);
        async Task<long> IBaseObjectFactory.GetCountByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct) => await GetCountByFilterAsync((TaskFilter)filter, transaction, ct);

        /// <summary>
        /// Item must be a TItem, otherwise the cast throws InvalidCastException.
        /// </summary>
        void IBaseObjectFactory.Modify(BaseObject item, IDbTransaction transaction) => Modify((TItem)item, transaction);
        /// <summary>
        /// Task rows have no separate light update: this performs the same Modify as above.
        /// </summary>
        void IBaseObjectFactory.SimpleUpdate(BaseObject item, IDbTransaction transaction) => Modify((TItem)item, transaction);

        /// <summary>
        /// Возвращает DTO фабрику; null, пока производная фабрика её не задаст.
        /// </summary>
        public virtual Modules.DtoFactory.BaseDtoFactory GetDtoFactory()
        {
            return null;
        }

        /// <summary>
        /// Возвращает объект фильтрации; здесь null, производные фабрики строят свой TaskFilter.
        /// </summary>
        public virtual object RestoreCollectionFilter(
            string moduleId, List<long> aviableUserFilials, long currentUserFilial, List<long> aviableUserCompanies, long currentUserId,
            List<string> currentUserRoles, Dictionary<string, string> filter,
            int? pageNumber,
            int? pageSize,
            string sortProperty,
            SortModes orderDirection)
        {
            return null;
        }
    }
}
