using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Common.MyTasks
{
    /// <summary>
    /// Store of MyTask rows of one table: reads by id or by a MyTaskFilter, and writes through the
    /// item's own Add/Update/Delete. Filter conditions are built like those of the task-table
    /// factory (DefaultTaskItemsFactory.AppendFilter), on a MyTaskFilter.
    /// </summary>
    public class DefaultMyTaskItemsFactory<TItem, TId> : IMyTaskItemsFactory<TItem, TId>, IMyTaskItemsAsyncFactory<TItem, TId>
        where TItem : MyTask<TId>, new()
    {
        /// <summary>
        /// Table of the items; by default the item type's public TableName constant, else the type
        /// name.
        /// </summary>
        protected virtual string TableName =>
            typeof(TItem).GetField("TableName", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string ?? typeof(TItem).Name;

        /// <summary>
        /// A fresh filter on the table, with no conditions.
        /// </summary>
        public MyTaskFilter NewFilter => new MyTaskFilter { TableName = TableName };

        #region Filter conditions

        /// <summary>
        /// Unwraps a nullable value; a null value adds only the NULL check, if one is asked for.
        /// </summary>
        public static void AppendFilter<TP>(MyTaskFilter filter, StringBuilder sb, TP? value, bool? checkNull = null, Conditions conditionType = Conditions.Equal,
            string alias = null, params string[] fieldNames)
            where TP : struct
        {
            if (null != value)
                AppendFilter(filter, sb, value.Value, checkNull, conditionType, alias, fieldNames);
            else
                AppendFilter(filter, sb, (object)null, checkNull, conditionType, alias, fieldNames);
        }

        /// <summary>
        /// Adds "(field op @alias)" for the value, ORed over the fields and ANDed to what sb holds;
        /// checkNull adds an IS NULL (true) or IS NOT NULL (false) check of a single field. Like
        /// values are wrapped in %; an empty Like value adds nothing.
        /// </summary>
        public static void AppendFilter<TP>(MyTaskFilter filter, StringBuilder sb, TP value, bool? checkNull = null, Conditions conditionType = Conditions.Equal,
            string alias = null, params string[] fieldNames)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            if (sb == null)
                throw new ArgumentNullException(nameof(sb));
            if (null == alias && !checkNull.HasValue)
                return;
            if (null == (object)value && !checkNull.HasValue)
                return;
            if (fieldNames == null)
                return;
            fieldNames = fieldNames.Where(p => null != p).ToArray();
            if (0 == fieldNames.Length)
                return;
            if (checkNull.HasValue && 1 < fieldNames.Length)
                throw new NotSupportedException();
            var strComp = DefaultTaskItemsFactory<SmartTask>.ConditionToString(conditionType);
            if (null == strComp && !checkNull.HasValue)
                return;

            if (checkNull.HasValue)
            {
                if (0 < sb.Length)
                    sb.Append(" AND");
                sb.Append(" (" + fieldNames[0] + " " + (checkNull.Value ? "IS NULL" : "IS NOT NULL") + ")");
            }
            if (null != (object)value && null != alias && null != strComp)
            {
                alias = "@" + alias;
                object paramValue = value;
                if (Conditions.Like == conditionType)
                {
                    var str = value as string;
                    if (null == str)
                        throw new ArgumentException();
                    paramValue = string.IsNullOrEmpty(str) ? null : $"%{str}%";
                }
                if (null != paramValue)
                {
                    if (0 < sb.Length)
                        sb.Append(" AND");
                    filter.FilterParams.Add(new SqlParameter(alias, paramValue));
                    sb.Append(" (" + string.Join(" OR ", fieldNames.Select(p => "(" + p + " " + strComp + " " + alias + ")")) + ")");
                }
            }
        }

        /// <summary>
        /// Adds a condition matching any of the values (parameters @alias0, 1, ...), ORed over values
        /// and fields and ANDed to what sb holds. Null values are skipped; an empty list adds nothing.
        /// </summary>
        public static void AppendFilter<TP>(MyTaskFilter filter, StringBuilder sb, List<TP> values, Conditions conditionType,
            string alias, params string[] fieldNames)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            if (sb == null)
                throw new ArgumentNullException(nameof(sb));
            if (fieldNames == null || values == null)
                return;
            fieldNames = fieldNames.Where(p => null != p).ToArray();
            if (0 == fieldNames.Length)
                return;
            if (Conditions.Like == conditionType && typeof(TP) != typeof(string))
                throw new NotSupportedException();
            var strComp = DefaultTaskItemsFactory<SmartTask>.ConditionToString(conditionType);
            values = values.Where(v => null != (object)v).ToList();
            if (0 == values.Count)
                return;

            var parts = new List<string>();
            for (var i = 0; i < values.Count; i++)
            {
                var paramName = $"@{alias}{i}";
                object paramValue = values[i];
                if (conditionType == Conditions.Like)
                    paramValue = $"%{values[i]}%";
                filter.FilterParams.Add(new SqlParameter(paramName, paramValue));
                parts.AddRange(fieldNames.Select(p => "(" + p + " " + strComp + " " + paramName + ")"));
            }
            if (0 < sb.Length)
                sb.Append(" AND");
            sb.Append(" (" + string.Join(" OR ", parts) + ")");
        }

        #endregion

        #region Reading

        public TItem Create()
        {
            return new TItem();
        }

        /// <summary>
        /// Turns a row loaded as TItem into the item handed out; GetById and GetByFilter pass each
        /// loaded row through it. Factories of a base type override it to give the concrete type.
        /// </summary>
        public virtual TItem Create(TItem value)
        {
            return value;
        }

        public Task<TItem> CreateAsync(CancellationToken ct)
        {
            return Task.FromResult(Create());
        }

        /// <summary>
        /// Null when there is no row with that id.
        /// </summary>
        public virtual TItem GetById(TId id, IDbTransaction transaction = null)
        {
            var item = new TItem();
            item.LoadById(id, transaction);
            return item.Loaded ? Create(item) : null;
        }

        /// <summary>
        /// True when a row with that id exists.
        /// </summary>
        public bool CheckById(TId id, IDbTransaction transaction = null)
        {
            return new TItem().CheckById(id, transaction);
        }

        public virtual async Task<TItem> GetByIdAsync(TId id, IDbTransaction transaction, CancellationToken ct)
        {
            return GetById(id, transaction);
        }

        public virtual IEnumerable<TItem> GetByFilter(MyTaskFilter filter, IDbTransaction transaction = null)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            return TransactionHelper.InTransaction(t =>
            {
                var result = new List<TItem>();
                using (var cmd = new SqlCommand(filter.SelectQuery, (SqlConnection)t.Connection, (SqlTransaction)t))
                {
                    foreach (var p in filter.FilterParams)
                        cmd.Parameters.AddWithValue(p.ParameterName, p.Value);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var item = new TItem();
                            item.LoadFromReader(reader);
                            result.Add(Create(item));
                        }
                    }
                }
                return result;
            }, transaction);
        }

        public virtual IEnumerable<TItem> GetByFilter(MyTaskFilter filter, out long totalCount, IDbTransaction transaction = null)
        {
            long count = 0;
            var result = TransactionHelper.InTransaction(t =>
            {
                count = GetCountByFilter(filter, t);
                return GetByFilter(filter, t);
            }, transaction);
            totalCount = count;
            return result;
        }

        public virtual async Task<IEnumerable<TItem>> GetByFilterAsync(MyTaskFilter filter, IDbTransaction transaction, CancellationToken ct)
        {
            return GetByFilter(filter, transaction);
        }

        public virtual async Task<Tuple<IEnumerable<TItem>, long>> GetByFilterWithCountAsync(MyTaskFilter filter, IDbTransaction transaction, CancellationToken ct)
        {
            var items = GetByFilter(filter, out var count, transaction);
            return Tuple.Create(items, count);
        }

        public virtual long GetCountByFilter(MyTaskFilter filter, IDbTransaction transaction = null)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            return TransactionHelper.InTransaction(t =>
            {
                using (var cmd = new SqlCommand(filter.CountQuery, (SqlConnection)t.Connection, (SqlTransaction)t))
                {
                    foreach (var p in filter.FilterParams)
                        cmd.Parameters.AddWithValue(p.ParameterName, p.Value);
                    var res = cmd.ExecuteScalar();
                    return res == null || res is DBNull ? 0L : Convert.ToInt64(res);
                }
            }, transaction);
        }

        public virtual async Task<long> GetCountByFilterAsync(MyTaskFilter filter, IDbTransaction transaction, CancellationToken ct)
        {
            return GetCountByFilter(filter, transaction);
        }

        /// <summary>
        /// Every row of the table.
        /// </summary>
        public IEnumerable<TItem> GetAll(IDbTransaction transaction = null)
        {
            return GetByFilter(NewFilter, transaction);
        }

        public async Task<IEnumerable<TItem>> GetAllAsync(IDbTransaction transaction, CancellationToken ct)
        {
            return GetAll(transaction);
        }

        public virtual IQueryable<TItem> Queryable
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        #region Writing

        public virtual void Add(TItem item, IDbTransaction transaction = null)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            item.Add(transaction);
        }

        public virtual void Modify(TItem item, IDbTransaction transaction = null)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            item.Update(transaction);
        }

        /// <summary>
        /// Adds an item that is not stored yet (not loaded), updates a stored one.
        /// </summary>
        public void ModifyOrAdd(TItem item, IDbTransaction transaction = null)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (item.Loaded)
                Modify(item, transaction);
            else
                Add(item, transaction);
        }

        /// <summary>
        /// Modify that reports a failure as false instead of throwing.
        /// </summary>
        public bool TryModify(TItem item, IDbTransaction transaction = null)
        {
            return ExceptionsEater.TryCallDefault(() => Modify(item, transaction), out var ex);
        }

        /// <summary>
        /// ModifyOrAdd that reports a failure as false instead of throwing.
        /// </summary>
        public bool TryModifyOrAdd(TItem item, IDbTransaction transaction = null)
        {
            return ExceptionsEater.TryCallDefault(() => ModifyOrAdd(item, transaction), out var ex);
        }

        public virtual void Delete(TItem item, IDbTransaction transaction = null)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            item.Delete(transaction);
        }

        public virtual async Task AddAsync(TItem item, IDbTransaction transaction, CancellationToken ct)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            await item.AddAsync(transaction, ct);
        }

        public virtual async Task ModifyAsync(TItem item, IDbTransaction transaction, CancellationToken ct)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            await item.UpdateAsync(transaction, ct);
        }

        public async Task ModifyOrAddAsync(TItem item, IDbTransaction transaction, CancellationToken ct)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (item.Loaded)
                await ModifyAsync(item, transaction, ct);
            else
                await AddAsync(item, transaction, ct);
        }

        public virtual async Task DeleteAsync(TItem item, IDbTransaction transaction, CancellationToken ct)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            await item.DeleteAsync(transaction, ct);
        }

        #endregion
    }
}
