/*
 * Provides data access for SmartTask-derived records kept in one table. It creates instances,
 * loads one by id through constructors found by reflection, and saves items through their own Add
 * and Update methods. It also lists and counts records with a TaskFilter. Each database step runs
 * inside TransactionHelper.InTransaction, which receives the caller's transaction (possibly null).
 * The static AppendFilter helpers build a filter's condition text: each appends SQL fragments to a
 * StringBuilder and registers the matching SqlParameter objects in filter.FilterParams, so text
 * and parameters must be built against the same filter. The Try methods wrap the throwing versions
 * and return a boolean.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Enumerable;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Common.OldTasks
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Text;
    using global::OBBELOR.Libs.Services.Tasks;

    public class DefaultTaskItemsFactory<T> : IItemsFactory<T>
        where T : SmartTask
    {
        /// <summary>
        /// Default for the withoutParent argument of the parameterless GetAll, GetAllAsync and
        /// CreateFilter overloads; subclasses can override it.
        /// </summary>
        protected virtual bool WithoutParentDefault { get; } = true;

        public DefaultTaskItemsFactory(string tableName)
        {
            // A null table name is rejected at construction, so TableName is never null
            // afterwards.
            TableName = tableName ?? throw new ArgumentNullException(nameof(tableName));
        }

        public string TableName { get; }

        /// <summary>
        /// Возвращает SQL-оператор, соответствующий условию фильтрации.
        /// </summary>
        public static string ConditionToString(Conditions condition)
        {
            switch (condition)
            {
                case Conditions.Greater:
                    return ">";
                case Conditions.GreaterOrEqual:
                    return ">=";
                case Conditions.Less:
                    return "<";
                case Conditions.LessOrEqual:
                    return "<=";
                case Conditions.Equal:
                    return "=";
                case Conditions.NotEqual:
                    return "<>";
                case Conditions.Like:
                    return "LIKE";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unwraps a nullable struct and forwards it to the single-value overload. A null value is
        /// forwarded as an object null, so it can only produce a NULL check, and only when
        /// checkNull has a value.
        /// </summary>
        public static void AppendFilter<TP>(
            TaskFilter filter,
            StringBuilder sb,
            TP? value,
            bool? checkNull,
            Conditions condition,
            string parameterName,
            params string[] properties)
            where TP : struct
        {
            if (null != value)
                AppendFilter(
                    filter,
                    sb,
                    value.Value,
                    checkNull,
                    condition,
                    parameterName,
                    properties);
            else
                AppendFilter(
                    filter,
                    sb,
                    (object)null,
                    checkNull,
                    condition,
                    parameterName,
                    properties);
        }
        /// <summary>
        /// Добавляет условие сравнения свойств объекта <paramref name="properties"/> с каждым из значений <paramref name="values"/>.
        /// <list type="bullet">
        /// <item><paramref name="filter"/> — фильтр, в который добавляются параметры <see cref="SqlParameter"/>;</item>
        /// <item><paramref name="sb"/> — строка условий, в которую добавляется условие с полями, <see cref="SqlParameter.ParameterName"/> и операторами (условия объединяются через OR);</item>
        /// <item><paramref name="parameterName"/> — уникальное имя параметров условия (используется в <see cref="SqlParameter.ParameterName"/> и в строке <paramref name="sb"/>);</item>
        /// </list>
        /// </summary>
        public static void AppendFilter<TP>(TaskFilter filter, StringBuilder sb, List<TP> values, Conditions condition, string parameterName, params string[] properties)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));

            if (sb == null)
                throw new ArgumentNullException(nameof(sb));

            // A null properties array, or one holding only nulls, appends nothing and adds no
            // parameters.
            if (properties == null)
                return;
            properties = properties.Where(p => null != p).ToArray();
            if (0 == properties.Length)
                return;

            var strComp = ConditionToString(condition);
            // Null items are dropped. Each remaining value gets its own parameter: the
            // parameterName followed by its index, for example @st0 and @st1 for parameterName
            // "st" and two values.
            values = values.Where(v => null != (object)v).ToList();
            // LIKE is only accepted when the element type is string; any other type throws
            // NotSupportedException.
            if (Conditions.Like == condition && typeof(TP) != typeof(string))
                throw new NotSupportedException();

            // If no values remain, nothing is appended, so an empty list leaves the query
            // unrestricted. A non-empty sb gets an AND prefix first.
            if (0 < values.Count && 0 != properties.Length)
            {
                if (0 < sb.Length)
                    sb.Append(" AND");
                sb.Append(" (");
                // Trace with values [3, 5], properties [a, b], Equal and name "st": the text
                // becomes " ((a = @st0) OR (b = @st0) OR (a = @st1) OR (b = @st1))".
                for (var i = 0; i < values.Count; i++)
                {
                    var value = values[i];
                    var paramName = $"@{parameterName}{i}";
                    object paramValue = value;
                    // For LIKE, the value is wrapped in percent signs so it matches anywhere in
                    // the column.
                    if (condition == Conditions.Like)
                        paramValue = $"%{value}%";
                    filter.FilterParams.Add(new SqlParameter(paramName, paramValue));
                    foreach (var property in properties)
                    {
                        sb.Append("(" + property + " " + strComp + " " + paramName + ")");
                        sb.Append(" OR ");
                    }
                }
                // Cuts the trailing " OR " (four characters) left by the last property of the last
                // value.
                sb.Remove(sb.Length - 4, 4);
                sb.Append(")");
            }

        }

        /// <summary>
        /// Builds a text-search condition. Each non-empty string term becomes a group of LIKE
        /// clauses joined by OR across the properties. The groups are then joined by OR or AND
        /// according to smartTextSearchPattern, and the whole is wrapped in parentheses.
        /// </summary>
        public static void AppendFilterSmartText<TP>(TaskFilter filter, StringBuilder sb, List<TP> value, SmartTextSearchPattern smartTextSearchPattern, params string[] properties)
        {
            if(filter == null)
                throw new ArgumentNullException(nameof(filter));

            if(sb == null)
                throw new ArgumentNullException(nameof(sb));

            if(value == null)
                return;

            if(properties == null)
                return;

            // The "as string" cast turns non-string items into null, so they are filtered out
            // along with empty strings.
            value = value.Where(v => !String.IsNullOrEmpty(v as string)).ToList();
            if(value.Count == 0)
                return;

            properties = properties.Where(p => p != null).ToArray();
            if(properties.Length == 0)
                return;

            var result = String.Empty;
            // Prefixes AND only when sb already holds some condition, so the first condition
            // starts bare.
            if(!String.IsNullOrEmpty(sb.ToString()))
                result += " AND ";

            result += "(";
            var termIndex = 0;
            foreach(var i in value)
            {
                termIndex++;
                result += "(";
                foreach(var j in properties.ToList())
                {
                    // Non-string and empty terms were removed above, so each property adds a LIKE
                    // clause.
                    var subValue = i as string;
                    if(!String.IsNullOrEmpty(subValue))
                    {
                        // A fresh GUID makes each parameter name unique. Repeated calls on one
                        // filter, or the same term on several properties, therefore never reuse a
                        // name.
                        var paramName = "@smartText" + Guid.NewGuid().ToString("N");
                        // Only spaces are trimmed from the term before wrapping, for example "
                        // abc " becomes "%abc%". Tabs and other whitespace stay.
                        filter.FilterParams.Add(new SqlParameter(paramName, "%" + subValue.Trim(' ') + "%"));
                        result += j + " LIKE " + paramName + " OR ";
                    }
                    // After the last property the trailing " OR " is cut, closing the term's group
                    // cleanly.
                    if(properties.ToList().IndexOf(j) == properties.ToList().Count - 1)
                        result = result.Remove(result.Length - 4, 4);
                }
                result += ")";
                // Trace with terms ["x", "y"], property [a], And and a non-empty sb: the result is
                // " AND ((a LIKE @p1) AND (a LIKE @p2))", where @p1 and @p2 stand for the
                // GUID-based names.
                if(smartTextSearchPattern == SmartTextSearchPattern.Or)
                {
                    result += " OR ";
                    // Removes the connector after the last term, found by its position in the list.
                    if(termIndex == value.Count)
                        result = result.Remove(result.Length - 4, 4);
                }
                else if(smartTextSearchPattern == SmartTextSearchPattern.And)
                {
                    // The AND connector is five characters long, so five are removed after the
                    // last term instead of four.
                    result += " AND ";
                    if(termIndex == value.Count)
                        result = result.Remove(result.Length - 5, 5);
                }
            }
            result += ")";
            sb.Append(result);
        }

        /// <summary>
        /// Adds up to two conditions for one value, joined by AND. The first is an optional IS NULL
        /// or IS NOT NULL check on a single property. The second compares the value against every
        /// property through one shared parameter, with the comparisons joined by OR.
        /// </summary>
        public static void AppendFilter<TP>(TaskFilter filter, StringBuilder sb, TP value, bool? checkNull, Conditions condition, string parameterName, params string[] properties)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));

            if (sb == null)
                throw new ArgumentNullException(nameof(sb));

            if (null == parameterName && !checkNull.HasValue)
                return;  // иначе может произойти конфликт: оба условия (проверка NULL и проверка по значению) NULL

            if (null == (object)value && !checkNull.HasValue)
                return;           // не нужно добавлять условия, которые всегда будут верны

            if (properties == null)
                return;

            properties = properties.Where(p => null != p).ToArray();
            if (0 == properties.Length)
                return;

            // A NULL check supports exactly one property; requesting it with more throws
            // NotSupportedException before anything is appended.
            if (checkNull.HasValue && 1 < properties.Length)
                throw new NotSupportedException();

            var strComp = ConditionToString(condition);
            // Without a usable operator and without a NULL check there is nothing to add, so sb
            // and the parameters stay unchanged.
            if (null == strComp && !checkNull.HasValue)
                return;

            // checkNull true produces IS NULL and false produces IS NOT NULL. Its absence skips
            // this block.
            if (checkNull.HasValue)        // проверяем на NULL
            {
                if (0 < sb.Length)
                    sb.Append(" AND");
                string checkNullingString = "IS NOT NULL";
                //если значение должно быть NULL, меняем условие на IS NULL.
                if (checkNull.Value)
                    checkNullingString = "IS NULL";
                if (1 == properties.Length)
                    sb.Append(" (" + properties[0] + " " + checkNullingString + ")");
                else
                    throw new NotSupportedException();
            }
            // Trace with checkNull false, value 5, Equal, parameterName "o" and properties
            // [ownerid] on an empty sb: the result is " (ownerid IS NOT NULL) AND (ownerid = @o)".
            if (null != (object)value && null != parameterName)
            {
                // Callers pass the name without the at sign; it is added here before use in both
                // the parameter and the text.
                parameterName = "@" + parameterName;
                object paramValue = value;
                var str = value as string;
                if (Conditions.Like == condition)
                {
                    // LIKE needs a string value, otherwise ArgumentException is thrown. An empty
                    // string sets paramValue to null, so no comparison and no parameter are added.
                    if (null == str)
                        throw new ArgumentException();
                    paramValue = string.IsNullOrEmpty(str) ? null : $"%{str}%";
                }
                if (null != paramValue)
                {
                    if (0 < sb.Length)
                        sb.Append(" AND");
                    filter.FilterParams.Add(new SqlParameter(parameterName, paramValue));
                    if (1 == properties.Length)
                        sb.Append(" (" + properties[0] + " " + strComp + " " + parameterName + ")");
                    else
                    {
                        sb.Append(" (");
                        // Several properties share the single parameter, for example " ((a = @o)
                        // OR (b = @o))". The trailing " OR " is then removed below.
                        foreach (var property in properties)
                        {
                            sb.Append("(" + property + " " + strComp + " " + parameterName + ")");
                            sb.Append(" OR ");
                        }

                        sb.Remove(sb.Length - 4, 4);
                        sb.Append(")");
                    }
                }
            }
        }

        public T Create()
        {
            // Passing null leads Create(long?) to use T's parameterless constructor.
            return Create(null);
        }

        public virtual T Create(long? id)
        {
            // The id is boxed as a long, so T needs a public constructor taking a long; otherwise
            // Activator throws MissingMethodException.
            if (id.HasValue)
                return (T)Activator.CreateInstance(typeof(T), id);
            return Activator.CreateInstance<T>();
        }

        /// <summary>
        /// Loads one item inside a transaction. When the lambda gets a null transaction and T has a
        /// (long) constructor, that constructor is used. Otherwise T must have a (long,
        /// IDbTransaction) constructor, or InstanciationException is thrown. If the built item
        /// reports Loaded as false, default(T) (null) is returned rather than an empty object.
        /// </summary>
        public virtual T GetById(long id, System.Data.IDbTransaction transaction = null)
        {
            return TransactionHelper
                .InTransaction(
                    t =>
                    {
                        T item;
                        ConstructorInfo ctor;
                        if (null == t)
                        {
                            ctor = typeof(T).GetConstructor(new[] { typeof(long) });
                            if (null != ctor)
                            {
                                item = (T)ctor.Invoke(new object[] { id });
                                return item.Loaded ? item : default(T);
                            }
                        }
                        ctor = typeof(T).GetConstructor(new[] { typeof(long), typeof(System.Data.IDbTransaction) });
                        if (null == ctor)
                            throw new InstanciationException();
                        item = (T)ctor.Invoke(new object[] { id, t });
                        return item.Loaded ? item : default(T);
                    },
                    transaction
                );
        }

        public virtual async Task<T> GetByIdAsync(long id, System.Data.IDbTransaction transaction, CancellationToken ct)
        {
            // Calls GetById directly, so the lookup runs before the returned task completes.
            return GetById(id, transaction);
        }

        public virtual void Add(T item, System.Data.IDbTransaction transaction = null)
        {
            if (null == (object)item)
                throw new ArgumentNullException(nameof(item));
            TransactionHelper
                .InTransaction(
                    t =>
                    {
                        // A false result from the item's own Add becomes an exception carrying
                        // item.LastError, which makes the surrounding transaction helper see a
                        // failure.
                        if (!item.Add(t))
                            throw new Exception($"ошибка добавления объекта в БД: {item.LastError}");
                    },
                    transaction
                );
        }

        public bool TryAdd(T item, System.Data.IDbTransaction transaction = null)
        {
            // Returns the result of ExceptionsEater.TryCallDefault around Add; the captured
            // exception is not passed back to the caller.
            return ExceptionsEater.TryCallDefault(() => Add(item, transaction), out var ex);
        }

        public virtual void Modify(T item, System.Data.IDbTransaction transaction = null)
        {
            if (null == (object)item)
                throw new ArgumentNullException(nameof(item));
            TransactionHelper
                .InTransaction(
                    t =>
                    {
                        // SmartTask.Update passes false as the default result of
                        // ExceptionsEater.CallDefault, and any false result surfaces here as an
                        // InvalidOperationException with no message.
                        if (!item.Update(t))
                            throw new InvalidOperationException();
                    },
                    transaction
                );
        }

        public bool TryModify(T item, System.Data.IDbTransaction transaction = null)
        {
            return ExceptionsEater.TryCallDefault(() => Modify(item, transaction), out var ex);
        }

        public void ModifyOrAdd(T item, System.Data.IDbTransaction transaction = null)
        {
            if (null == (object)item)
                throw new ArgumentNullException(nameof(item));
            // An Id of zero or below marks a new record and goes to Add; a positive Id goes to
            // Modify.
            if (0 >= item.Id)
                Add(item, transaction);
            else
                Modify(item, transaction);
        }

        public bool TryModifyOrAdd(T item, System.Data.IDbTransaction transaction = null)
        {
            return ExceptionsEater.TryCallDefault(() => ModifyOrAdd(item, transaction), out var ex);
        }

        public virtual IEnumerable<T> GetByFilter(TaskFilter filter, System.Data.IDbTransaction transaction = null)
        {
            // The transaction is cast to SqlTransaction, because GetTasksByPages takes that type,
            // and the type of T is passed so results are built as T.
            var tasks = TransactionHelper
                .InTransaction(
                    t => TaskFactory.GetTasksByPages(filter, typeof(T), (SqlTransaction)t),
                    transaction
                );
            if (null == tasks)
                return null;
            // A null result from GetTasksByPages is returned as null, not as an empty sequence.
            // Otherwise items are cast to T, so a wrong element type throws InvalidCastException
            // when enumerated.
            return tasks.Cast<T>().NotNull() ?? Enumerable.Empty<T>();
        }

        public virtual async Task<IEnumerable<T>> GetByFilterAsync(TaskFilter filter, System.Data.IDbTransaction transaction,
            CancellationToken ct)
        {
            return GetByFilter(filter, transaction);
        }

        public virtual long GetCountByFilter(TaskFilter filter, System.Data.IDbTransaction transaction = null)
        {
            // Runs the filter's CountQuery as a scalar command with the filter's parameters.
            var query = filter.CountQuery;
            return TransactionHelper
                .InTransaction(
                    t =>
                    {
                        using (var cmd = new SqlCommand(query,
                            (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            // Copies each parameter's name and value into the new command instead
                            // of adding the SqlParameter objects, because a SqlParameter already
                            // held by another collection cannot be added again.
                            foreach (SqlParameter pair in filter.FilterParams)
                                cmd.Parameters.AddWithValue(pair.ParameterName, pair.Value);
                            var res = cmd.ExecuteScalar();
                            // A missing or DBNull scalar counts as 0; any other result goes
                            // through Convert.ToInt64, so an int count of 12 becomes 12L.
                            return res == null || res is DBNull ? 0 : Convert.ToInt64(res);
                        }
                    },
                    transaction
                );
        }

        public virtual async Task<long> GetCountByFilterAsync(TaskFilter filter, System.Data.IDbTransaction transaction,
            CancellationToken ct)
        {
            var query = filter.CountQuery;
            // Same as GetCountByFilter, but awaits ExecuteScalarAsync with the token handed to the
            // lambda by InTransactionAsync.
            return await TransactionHelper
                .InTransactionAsync(
                    async (t, c) =>
                    {
                        using (var cmd = new SqlCommand(query,
                            (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            foreach (SqlParameter pair in filter.FilterParams)
                                cmd.Parameters.AddWithValue(pair.ParameterName, pair.Value);
                            var res = await cmd.ExecuteScalarAsync(c);
                            return res == null || res is DBNull ? 0 : Convert.ToInt64(res);
                        }
                    },
                    transaction,
                    ct
                );
        }

        public IEnumerable<T> GetAll(bool onlyCreated, bool withoutParent, System.Data.IDbTransaction transaction)
        {
            // Builds the standard filter for the table and returns every matching row through
            // GetByFilter.
            return GetByFilter(CreateFilter(onlyCreated, withoutParent), transaction);
        }

        public async Task<IEnumerable<T>> GetAllAsync(bool onlyCreated, bool withoutParent, System.Data.IDbTransaction transaction, CancellationToken ct)
        {
            return await GetByFilterAsync(CreateFilter(onlyCreated, withoutParent), transaction, ct);
        }

        public IEnumerable<T> GetAll(System.Data.IDbTransaction transaction)
        {
            return GetAll(OnlyCreatedDefault, WithoutParentDefault, transaction);
        }

        public async Task<IEnumerable<T>> GetAllAsync(System.Data.IDbTransaction transaction, CancellationToken ct)
        {
            return await GetAllAsync(OnlyCreatedDefault, WithoutParentDefault, transaction, ct);
        }

        /// <summary>
        /// With no initializer and no override this is false, so GetAll without arguments does not
        /// restrict by state.
        /// </summary>
        protected virtual bool OnlyCreatedDefault { get; } 

        protected virtual TaskFilter CreateFilter(bool onlyCreated, bool withoutParent)
        {
            // Page 1 with PageSize int.MaxValue returns every row in one page, newest id first.
            // ParentId is set to 0 and client-id filtering is switched off for the select.
            var result = new TaskFilter
            {
                TableName = TableName,
                ParentId = 0,
                QueryMode = PaginatorMode.Query,
                IgnoreClientIdInSelectQuery = true,
                Page = 1,
                PageSize = int.MaxValue,
                OrderQuery = "order by id desc"
            };
            // onlyCreated adds TaskStates.Created to the filter's state list; otherwise States is
            // left as the filter initialises it.
            if (onlyCreated)
                result.States.Add(TaskStates.Created);
            return result;
        }

        public virtual TaskFilter CreateFilter()
        {
            return CreateFilter(OnlyCreatedDefault, WithoutParentDefault);
        }

        public virtual global::System.Linq.IQueryable<T> Queryable
        {
            // This factory exposes no LINQ query source; any access throws NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        public Type GetColumnType(string propertyName)
        {
            if (null == propertyName)
                return null;
            // The lookup is case-sensitive and only finds public properties, so an unknown or
            // non-public name returns null.
            var propInfo = typeof(T).GetProperty(propertyName);
            if (null == propInfo)
                return null;
            return propInfo.PropertyType;
        }

        public string GetColumnTypeString(string propertyName)
        {
            var type = GetColumnType(propertyName);
            if (null == type)
                return null;
            // Only DateTime, int and string have names here. Any other type, such as long or a
            // nullable int, yields an empty string, while an unknown property yields null.
            if (typeof(DateTime) == type)
                return "datetime";
            if (typeof(int) == type)
                return "int";
            if (typeof(string) == type)
                return "string";
            return "";
        }
    }
}
