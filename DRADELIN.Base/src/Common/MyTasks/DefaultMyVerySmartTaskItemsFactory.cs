/*
 * Wraps each base add, modify and delete, both sync and async, so that after the base operation
 * finishes the item's change flags are cleared through VerySmartTask.Reset. Each inherited
 * override forwards to an overload with reset set to true. That overload calls the base first and
 * resets afterwards. If the base operation throws, the exception leaves before Reset runs, so the
 * item keeps its flags.
 */
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace DRADELIN.Base.Common.MyTasks
{
    public class DefaultMyVerySmartTaskItemsFactory<TItem, TId> : DefaultMyTaskItemsFactory<TItem, TId>
        where TItem : VerySmartTask<TId>, new()
    {
        public override void Add(TItem item, IDbTransaction transaction = null)
        {
            Add(item, true, transaction);
        }

        /// <summary>
        /// Passing reset as false leaves the change flags set, so a following update built from
        /// GetUpdateAdditionalFields still includes the same properties.
        /// </summary>
        public void Add(TItem item, bool reset = true, IDbTransaction transaction = null)
        {
            base.Add(item, transaction);
            if (reset)
            {
                item.Reset();
            }
        }

        public override void Modify(TItem item, IDbTransaction transaction = null)
        {
            Modify(item, true, transaction);
        }

        public void Modify(TItem item, bool reset = true, IDbTransaction transaction = null)
        {
            base.Modify(item, transaction);
            if (reset)
            {
                item.Reset();
            }
        }

        public override void Delete(TItem item, IDbTransaction transaction = null)
        {
            Delete(item, true, transaction);
        }

        public void Delete(TItem item, bool reset = true, IDbTransaction transaction = null)
        {
            base.Delete(item, transaction);
            if (reset)
            {
                item.Reset();
            }
        }

        public override async Task AddAsync(TItem item, IDbTransaction transaction, CancellationToken ct)
        {
            await AddAsync(item, true, transaction, ct);
        }

        /// <summary>
        /// The await completes before Reset, so flags are cleared only after the base task has
        /// finished; a cancelled or faulted task rethrows here and Reset is skipped.
        /// </summary>
        public async Task AddAsync(TItem item, bool reset, IDbTransaction transaction, CancellationToken ct)
        {
            await base.AddAsync(item, transaction, ct);
            if (reset)
            {
                item.Reset();
            }
        }

        public override async Task ModifyAsync(TItem item, IDbTransaction transaction, CancellationToken ct)
        {
            await ModifyAsync(item, true, transaction, ct);
        }

        public async Task ModifyAsync(TItem item, bool reset, IDbTransaction transaction, CancellationToken ct)
        {
            await base.ModifyAsync(item, transaction, ct);
            if (reset)
            {
                item.Reset();
            }
        }

        public override async Task DeleteAsync(TItem item, IDbTransaction transaction, CancellationToken ct)
        {
            await DeleteAsync(item, true, transaction, ct);
        }

        public async Task DeleteAsync(TItem item, bool reset, IDbTransaction transaction, CancellationToken ct)
        {
            await base.DeleteAsync(item, transaction, ct);
            if (reset)
            {
                item.Reset();
            }
        }
    }
}
