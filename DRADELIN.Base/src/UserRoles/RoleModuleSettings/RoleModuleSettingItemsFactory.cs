/*
 * Loads and deletes RoleModuleSetting records through the generic task-items factory, pointed at
 * the same table as the entity. The query methods start from NewFilter and append equality
 * conditions on RoleId and, where needed, ModuleId into one text condition. They then set paging
 * and run the filter with GetByFilter or GetByFilterAsync in the caller's transaction. Deletes of
 * a non-null item are routed through TransactionHelper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Users;

namespace DRADELIN.Base.UserRoles.RoleModuleSettings
{
    public class RoleModuleSettingItemsFactory : DefaultMyVerySmartTaskItemsFactory<RoleModuleSetting, long>
    {
        protected override string TableName { get { return RoleModuleSetting.TableName; } }

        /// <summary>
        /// Appends one equality condition per id to the same builder, then limits the result to one
        /// row. Returns that row, or null when nothing matches or GetByFilter returns null.
        /// </summary>
        public RoleModuleSetting GetByRoleAndModule(string roleId, string moduleId, IDbTransaction transaction = null)
        {
            var filter = NewFilter;
            var condition = new StringBuilder();
            AppendFilter(filter, condition, roleId, null, Conditions.Equal, nameof(RoleModuleSetting.RoleId), new[] { nameof(RoleModuleSetting.RoleId) });
            AppendFilter(filter, condition, moduleId, null, Conditions.Equal, nameof(RoleModuleSetting.ModuleId), new[] { nameof(RoleModuleSetting.ModuleId) });
            filter.AdditionalFilter = condition.ToString();
            filter.Skip = 0;
            filter.Take = 1;
            var list = GetByFilter(filter, transaction);
            return list?.FirstOrDefault();
        }
        /// <summary>
        /// Returns a role's settings ordered by id, capped at 1000 rows by Take, so a role with
        /// more settings gets only the first 1000.
        /// </summary>
        public IEnumerable<RoleModuleSetting> GetByRole(string roleId, IDbTransaction transaction = null)
        {
            var filter = NewFilter;
            var condition = new StringBuilder();
            AppendFilter(filter, condition, roleId, null, Conditions.Equal, nameof(RoleModuleSetting.RoleId), new[] { nameof(RoleModuleSetting.RoleId) });
            filter.OrderQuery = " order by id";
            filter.AdditionalFilter = condition.ToString();
            filter.Skip = 0;
            filter.Take = 1000;
            return GetByFilter(filter, transaction);
        }
        /// <summary>
        /// Async twin of GetByRole with the same filter, order and cap; the token is passed on to
        /// GetByFilterAsync.
        /// </summary>
        public async Task<IEnumerable<RoleModuleSetting>> GetByRoleAsync(string roleId, IDbTransaction transaction, CancellationToken ct)
        {
            var filter = NewFilter;
            var condition = new StringBuilder();
            AppendFilter(filter, condition, roleId, null, Conditions.Equal, nameof(RoleModuleSetting.RoleId), new[] { nameof(RoleModuleSetting.RoleId) });
            filter.OrderQuery = " order by id";
            filter.AdditionalFilter = condition.ToString();
            filter.Skip = 0;
            filter.Take = 1000;
            return await GetByFilterAsync(filter, transaction, ct);
        }
        #region Deletes
        /// <summary>
        /// A null item goes straight to base.Delete with the caller's transaction. Otherwise,
        /// base.Delete runs inside TransactionHelper.InTransaction, which hands it the transaction
        /// t to use.
        /// </summary>
        public override void Delete(RoleModuleSetting item, IDbTransaction transaction = null)
        {
            if (item == null) { base.Delete(null, transaction); return; }
            
            TransactionHelper.InTransaction((t) => base.Delete(item, t), transaction);
        }
        /// <summary>
        /// Follows the same split as Delete. The cancellation token is passed to InTransactionAsync
        /// and forwarded to base.DeleteAsync as c.
        /// </summary>
        public override async Task DeleteAsync(RoleModuleSetting item, IDbTransaction transaction, CancellationToken ct)
        {
            if (item == null) { await base.DeleteAsync(null, transaction, ct); return; }
            
            await TransactionHelper.InTransactionAsync(async (t, c) => 
            {
                await base.DeleteAsync(item, t, c);
            }, transaction, ct);
        }

        #endregion
    }
}
