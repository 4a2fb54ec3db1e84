/*
 * Exposes a task items factory through the untyped IBaseObjectFactory contracts, so callers that
 * work with base objects and object-typed filters can load, count and modify tasks. Each explicit
 * interface member casts its arguments to MyTaskFilter or TItem and forwards to the inherited
 * typed method of the same kind. Two virtual hooks return null until a derived class overrides
 * them.
 */
using Tortalor.Aquilon2.Core;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.MyTasks;
using BaseObject = DRADELIN.Base.Common.BaseObjects.Contracts.IBaseObject;

namespace DRADELIN.Base.Common.BaseObjects
{
    /// <summary>
    /// TItem must be both a task keyed by long and a base object, so every loaded item can be
    /// handed out as either type without conversion.
    /// </summary>
    public class MyTaskBaseObjectFactory<TItem> : DefaultMyVerySmartTaskItemsFactory<TItem, long>, IBaseObjectFactory<TItem, MyTaskFilter>, IBaseObjectFactory<TItem>, IBaseObjectFactory
        where TItem : VerySmartTask<long>, BaseObject, new()
    {
        BaseObject IBaseObjectFactory.GetById(long id, IDbTransaction transaction) => GetById(id, transaction);
        /// <summary>
        /// Awaiting lets the inner result be returned under this interface's result type, because
        /// Task&lt;T&gt; is not covariant and cannot be converted directly.
        /// </summary>
        async Task<BaseObject> IBaseObjectFactory.GetByIdAsync(long id, IDbTransaction transaction, CancellationToken ct) => await GetByIdAsync(id, transaction, ct);

        IEnumerable<BaseObject> IBaseObjectFactory.GetAll(IDbTransaction transaction) => GetAll(transaction);
        async Task<IEnumerable<BaseObject>> IBaseObjectFactory.GetAllAsync(IDbTransaction transaction, CancellationToken ct) => await GetAllAsync(transaction, ct);

        /// <summary>
        /// A filter of any type other than MyTaskFilter makes this cast throw InvalidCastException
        /// before any query runs.
        /// </summary>
        IEnumerable<BaseObject> IBaseObjectFactory.GetByFilter(object filter, IDbTransaction transaction) => GetByFilter((MyTaskFilter)filter, transaction);
        async Task<IEnumerable<BaseObject>> IBaseObjectFactory.GetByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct) => await GetByFilterAsync((MyTaskFilter)filter, transaction, ct);

        IEnumerable<TItem> IBaseObjectFactory<TItem>.GetByFilter(object filter, IDbTransaction transaction) => GetByFilter((MyTaskFilter)filter, transaction);
        async Task<IEnumerable<TItem>> IBaseObjectFactory<TItem>.GetByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct) => await GetByFilterAsync((MyTaskFilter)filter, transaction, ct);

        long IBaseObjectFactory.GetCountByFilter(object filter, IDbTransaction transaction) => GetCountByFilter((MyTaskFilter)filter, transaction);
        async Task<long> IBaseObjectFactory.GetCountByFilterAsync(object filter, IDbTransaction transaction, CancellationToken ct) => await GetCountByFilterAsync((MyTaskFilter)filter, transaction, ct);

        void IBaseObjectFactory.Modify(BaseObject item, IDbTransaction transaction) => Modify((TItem)item, transaction);
        /// <summary>
        /// SimpleUpdate forwards to the same Modify call, so both members behave identically here.
        /// </summary>
        void IBaseObjectFactory.SimpleUpdate(BaseObject item, IDbTransaction transaction) => Modify((TItem)item, transaction);

        /// <summary>
        /// Returns null unless a derived class overrides it, so callers then receive no DTO
        /// factory.
        /// </summary>
        public virtual DRADELIN.Base.Modules.DtoFactory.BaseDtoFactory GetDtoFactory()
        {
            return null;
        }

        /// <summary>
        /// Ignores every argument and returns null unless overridden.
        /// </summary>
        public virtual object RestoreCollectionFilter(
            string moduleId, System.Collections.Generic.List<long> aviableUserFilials, long currentUserFilial, System.Collections.Generic.List<long> aviableUserCompanies, long currentUserId,
            System.Collections.Generic.List<string> currentUserRoles, System.Collections.Generic.Dictionary<string, string> filter,
            int? pageNumber,
            int? pageSize,
            string sortProperty,
            SortModes orderDirection)
        {
            return null;
        }

    }
}
