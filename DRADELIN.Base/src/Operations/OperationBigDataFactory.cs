/*
 * Looks up big-data operation records in the dog_operation_bigData table, the same table
 * OperationBigDataItem names for itself. GetByIds cleans the requested ids and builds a task
 * filter limited to top-level rows with those ids. It then runs that filter through the base
 * GetByFilter, via TransactionHelper.InTransaction with the caller's transaction.
 */
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;

namespace DRADELIN.Base.Operations
{
    public class OperationBigDataFactory : TaskBaseObjectFactory<OperationBigDataItem>
    {
        protected override bool OnlyCreatedDefault { get; } = true;
        public OperationBigDataFactory() : base("dog_operation_bigData")
        {
        }
        public override object RestoreCollectionFilter(string moduleId, List<long> aviableUserFilials, long currentUserFilial,
                                          List<long> aviableUserCompanies, long currentUserId, List<string> currentUserRoles,
                                          Dictionary<string, string> filter, int? pageNumber, int? pageSize, string sortProperty,
                                          SortModes orderDirection)
        {
            return null;
        }
        public List<OperationBigDataItem> GetByIds(List<long> ids, IDbTransaction transation)
        {
            // Drops zero, negative and repeated ids, so {3, 0, 3, -1, 5} becomes {3, 5}.
            var aIds = ids.Where(x => x > 0).Distinct().ToList();
            // With no usable id it returns an empty list at once, so no query runs and no empty
            // "id in ()" clause is built.
            if (aIds.Count == 0)
            {
                return new List<OperationBigDataItem>();
            }

            var f = CreateFilter();
            // default(long) is 0, so this keeps only rows whose parentId is 0; for {3, 5} the
            // clause ends as " parentId = 0 and id in (3,5)".
            f.AdditionalFilter = $" parentId = {default(long)}";
            f.AdditionalFilter += " and id in (" + string.Join(",", aIds) + ")";
            f.OrderQuery = ($"order by id asc");
            f.OrderColumnType = ("long");

            // ToList runs inside the callback, so the rows are read before InTransaction returns.
            return TransactionHelper.InTransaction(t => GetByFilter(f, t).ToList(), transation);
        }
        public TaskFilter GetFilter(string text, DateTime? dateBegin, DateTime? dateEnd, List<long> contractStates)
        {
            TaskFilter filter = CreateFilter();
         
            var w = new StringBuilder();


            return filter;
        }
    }
}
