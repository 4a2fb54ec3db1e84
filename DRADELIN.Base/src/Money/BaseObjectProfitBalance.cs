/*
 * Computes income and expense totals for a base object, or for a set of object ids, from the
 * a2_tasks table, optionally limited to a factCreationDate range. Each public Calculate method
 * runs two queries inside the transaction that TransactionHelper hands it, one for
 * ProfitTypes.Profit and one for ProfitTypes.Expense, and pairs the results as (income, expense).
 * All queries share the filter built by WhereQuery and the signed sum in SumQuery. AddParamsIfNeed
 * must be applied to every command so that the @startDate and @finishDate placeholders written by
 * WhereQuery get values. Results come back as one pair, a pair per day, or a pair per category.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Parsing;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Base.Money
{
    /// <summary>
    /// All state is fixed at construction, so every query built by one instance uses the same
    /// object filter and date bounds.
    /// </summary>
    public class BaseObjectProfitBalance
    {
        public long              BaseObjectId   { get; }
        public BaseObjectTypes   BaseObjectType { get; }
        /// <summary>
        /// Inclusive lower bound on factCreationDate when set, and the first day produced by the
        /// by-days methods.
        /// </summary>
        private DateTime?        StartDate;
        /// <summary>
        /// Exclusive upper bound: a day equal to FinishDate is neither queried nor padded.
        /// </summary>
        private DateTime?        FinishDate;
        /// <summary>
        /// When null, only BaseObjectId is filtered on; when non-null, these ids are merged with
        /// BaseObjectId in WhereQuery.
        /// </summary>
        public long[]            ParentObjectIds { get; }

        public BaseObjectProfitBalance(long baseObjectId, BaseObjectTypes baseObjectType, long[] parentObjectIds, DateTime? startDate = null
            , DateTime? finishDate = null)
        {
            BaseObjectId = baseObjectId;
            BaseObjectType = baseObjectType;
            ParentObjectIds = parentObjectIds;
            StartDate = startDate;
            FinishDate = finishDate;
        }

        /// <summary>
        /// Reads the id and type from baseObject before chaining, so a null baseObject fails here.
        /// </summary>
        public BaseObjectProfitBalance(IBaseObject baseObject, long[] parentObjectIds, DateTime? startDate = null
            , DateTime? finishDate = null) : this(baseObject.BaseObjectId, baseObject.BaseObjectType, parentObjectIds, startDate, finishDate)
        { }

        /// <summary>
        /// Item1 is the income sum and Item2 the expense sum, each rounded to two places and 0 when
        /// no rows match.
        /// </summary>
        public Tuple<decimal, decimal> Calculate(IDbTransaction transaction)
        {
            return TransactionHelper.InTransaction(t =>
            {
                var income = GetProfitSum(ProfitTypes.Profit, t);
                var expense = GetProfitSum(ProfitTypes.Expense, t);
                return new Tuple<decimal, decimal>(income, expense);
            }, transaction);
        }

        public Dictionary<DateTime, Tuple<decimal, decimal>> CalculateByDays(IDbTransaction transaction)
        {
            return TransactionHelper.InTransaction(t =>
            {
                var income = GetProfitSumByDays(ProfitTypes.Profit, t);
                var expense = GetProfitSumByDays(ProfitTypes.Expense, t);
                var result = new Dictionary<DateTime, Tuple<decimal, decimal>>();
                // The dictionary is filled only when both dates are set; otherwise it stays empty
                // even though both queries ran. Indexing income[date] and expense[date] relies on
                // GetProfitSumByDays having padded every day in the range. Example: StartDate 1
                // March and FinishDate 4 March give keys for 1, 2 and 3 March.
                if (StartDate.HasValue && FinishDate.HasValue)
                    for (var date = StartDate.Value; date < FinishDate; date = date.AddDays(1))
                        result.Add(date, new Tuple<decimal, decimal>(income[date], expense[date]));
                return result;
            }, transaction);
        }

        /// <summary>
        /// Same as Calculate, but each query is awaited with the token that InTransactionAsync
        /// passes to the lambda; the two queries still run one after the other on the same
        /// transaction.
        /// </summary>
        public async Task<Tuple<decimal, decimal>> CalculateAsync(IDbTransaction transaction, CancellationToken ct)
        {
            return await TransactionHelper.InTransactionAsync(async (t, c) =>
            {
                var income = await GetProfitSumAsync(ProfitTypes.Profit, t, c);
                var expense = await GetProfitSumAsync(ProfitTypes.Expense, t, c);
                return new Tuple<decimal, decimal>(income, expense);
            }, transaction, ct);
        }

        /// <summary>
        /// Turns per-id income and expense sums into pairs keyed by FinCategory. Ids that have
        /// income take their expense from outcomes.GetOrDefault; ids found only in outcomes get
        /// income 0m; ids for which GetCategoryByIdFromBuffer returns null are dropped. Example:
        /// incomes {3: 100} and outcomes {3: 40, 8: 15} give category 3 → (100, 40) and category 8
        /// → (0, 15).
        /// </summary>
        private Dictionary<FinCategory, Tuple<decimal, decimal>> MergeCategoryDatas(Dictionary<long, decimal> incomes, Dictionary<long, decimal> outcomes)
        {
            if (incomes == null) throw new ArgumentNullException(nameof(incomes));
            if (outcomes == null) throw new ArgumentNullException(nameof(outcomes));
            var result = new Dictionary<FinCategory, Tuple<decimal, decimal>>();
            foreach (var item in incomes)
            {
                var income = item.Value;
                var outcome = outcomes.GetOrDefault(item.Key);
                var cat = CategoriesFactory.GetCategoryByIdFromBuffer(item.Key);
                if (cat != null) result[cat] = new Tuple<decimal, decimal>(income, outcome);
            }
            // Skips ids already handled by the first loop, so their income is not replaced with
            // zero.
            foreach (var item in outcomes.Where(p => !incomes.ContainsKey(p.Key)))
            {
                var income = 0m;
                var outcome = item.Value;
                var cat = CategoriesFactory.GetCategoryByIdFromBuffer(item.Key);
                if (cat != null) result[cat] = new Tuple<decimal, decimal>(income, outcome);
            }
            return result;
        }

        /// <summary>
        /// Category ids come from the objectId_1 column that GetProfitCategoriesQuery groups by.
        /// </summary>
        public Dictionary<FinCategory, Tuple<decimal, decimal>> CalculateByCategories(IDbTransaction transaction)
        {
            return TransactionHelper.InTransaction(t =>
            {
                var income = GetProfitCategories(ProfitTypes.Profit, t);
                var outcome = GetProfitCategories(ProfitTypes.Expense, t);
                return MergeCategoryDatas(income, outcome);
            }, transaction);
        }

        public async Task<Dictionary<FinCategory, Tuple<decimal, decimal>>> CalculateByCategoriesAsync(IDbTransaction transaction, CancellationToken ct)
        {
            return await TransactionHelper.InTransactionAsync(async (t, c) =>
            {
                var income = await GetProfitCategoriesAsync(ProfitTypes.Profit, t, c);
                var outcome = await GetProfitCategoriesAsync(ProfitTypes.Expense, t, c);
                return MergeCategoryDatas(income, outcome);
            }, transaction, ct);
        }

        /// <summary>
        /// Builds the shared WHERE clause from an object filter, the fixed conditions
        /// nonProfitInBaseObjects = 0 and objectType = 0, and optional date bounds. Contracts are
        /// matched on dogId; other types on SecondaryObjectId together with the numeric
        /// BaseObjectType.
        /// </summary>
        private string WhereQuery
        {
            get
            {
                string queryPartByObject = "";
                // Without parent ids the own id is used as given, with no check that it is
                // positive.
                if (ParentObjectIds == null)
                {
                    if (BaseObjectType == BaseObjectTypes.Contract)
                        queryPartByObject = $"dogId = {BaseObjectId}";
                    else
                        queryPartByObject = $"SecondaryObjectId = {BaseObjectId} and SecondaryObjectType = {(int)BaseObjectType}";
                }
                else
                {
                    var objectIds = ParentObjectIds.ToList();
                    objectIds.Add(BaseObjectId);
                    // Drops ids of zero or below and removes duplicates. Example: parents [5, 0,
                    // 5] with BaseObjectId 7 give [5, 7], so a contract produces dogId in (5,7).
                    objectIds = objectIds.Where(x => x > 0).Distinct().ToList();
                    // Throws when no positive id remains, for example an empty parent array with
                    // BaseObjectId 0.
                    if (objectIds.Count == 0) throw new Exception("коды объектов для формирования запросов не заданы");
                    // A single remaining id uses equality rather than an IN list.
                    if (objectIds.Count == 1)
                    {
                        if (BaseObjectType == BaseObjectTypes.Contract)
                            queryPartByObject = $"dogId = {objectIds[0]}";
                        else
                            queryPartByObject = $"SecondaryObjectId = {objectIds[0]} and SecondaryObjectType = {(int)BaseObjectType}";
                    }
                    else
                    {
                        if (BaseObjectType == BaseObjectTypes.Contract)
                            queryPartByObject = "dogId in (" + string.Join(",", objectIds) + ")";
                        else
                            queryPartByObject = $"SecondaryObjectId in ({string.Join(",", objectIds)}) and SecondaryObjectType = {(int)BaseObjectType}";
                    }
                }

                // Start is inclusive and finish exclusive. These placeholders are the ones
                // AddParamsIfNeed binds, and both sides test the same HasValue conditions, so they
                // stay in step.
                string queryPartByDates = "";
                if (StartDate.HasValue)
                {
                    queryPartByDates += "(factCreationDate >= @startDate)";
                }
                if (FinishDate.HasValue)
                {
                    if (!string.IsNullOrEmpty(queryPartByDates)) queryPartByDates += "and";
                    queryPartByDates += "(factCreationDate < @finishDate)";
                }

                var where = $"nonProfitInBaseObjects = 0 and objectType = 0 and ({queryPartByObject})";
                if (!string.IsNullOrEmpty(queryPartByDates)) where += $"and ({queryPartByDates})";
                return where;
            }
        }

        /// <summary>
        /// Must run on each command built from WhereQuery; otherwise a set date leaves its
        /// placeholder undeclared and the command fails on the server.
        /// </summary>
        private void AddParamsIfNeed(SqlCommand command)
        {
            if (StartDate.HasValue)
            {
                command.Parameters.Add(new SqlParameter("@startDate", StartDate));
            }
            if (FinishDate.HasValue)
            {
                command.Parameters.Add(new SqlParameter("@finishDate", FinishDate));
            }
        }

        /// <summary>
        /// Signed sum: payDirection 1 adds floatSumm, 2 subtracts it, and any other value adds 0.
        /// Rows of 100 with direction 1 and 30 with direction 2 sum to 70.
        /// </summary>
        private static string SumQuery { get; } = "SUM(case payDirection when 1 then floatSumm when 2 then -1*floatSumm else 0 end)";

        /// <summary>
        /// Produces one row per objectId_1 value with its signed sum, restricted to the given
        /// profit type.
        /// </summary>
        private string GetProfitCategoriesQuery(ProfitTypes profitType)
        {
            return $"select objectId_1, {SumQuery} "
                + "from a2_tasks "
                + $"where {WhereQuery} and profitType = {(int)profitType} group by objectId_1";
        }

        /// <summary>
        /// Builds an objectId_1 → sum map. Each sum is rounded to two places with Math.Round's
        /// default to-even rule, so 10.125 becomes 10.12. No rows gives an empty dictionary.
        /// </summary>
        private Dictionary<long, decimal> GetProfitCategories(ProfitTypes profitType, [NotNull] IDbTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            var result = new Dictionary<long, decimal>();
            using (var cmd = new SqlCommand(GetProfitCategoriesQuery(profitType), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                AddParamsIfNeed(cmd);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var objectId = Convert.ToInt64(reader[0]);
                            var sum = Math.Round(Convert.ToDecimal(reader[1]), 2);
                            result[objectId] = sum;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Async twin of GetProfitCategories; the token is passed both to the execute call and to
        /// every read.
        /// </summary>
        private async Task<Dictionary<long, decimal>> GetProfitCategoriesAsync(ProfitTypes profitType, [NotNull] IDbTransaction transaction, CancellationToken ct)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            var result = new Dictionary<long, decimal>();
            using (var cmd = new SqlCommand(GetProfitCategoriesQuery(profitType), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                AddParamsIfNeed(cmd);
                using (var reader = await cmd.ExecuteReaderAsync(ct))
                {
                    if (reader.HasRows)
                    {
                        while (await reader.ReadAsync(ct))
                        {
                            var objectId = Convert.ToInt64(reader[0]);
                            var sum = Math.Round(Convert.ToDecimal(reader[1]), 2);
                            result[objectId] = sum;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same filter as the other queries but has no GROUP BY, so exactly one row comes
        /// back.
        /// </summary>
        private string GetProfitSumQuery(ProfitTypes profitType)
        {
            string whereQuery = "";
            whereQuery = WhereQuery;
            return "select " + SumQuery
                + $" from a2_tasks where {whereQuery} and profitType = {(int)profitType}";
        }

        private decimal GetProfitSum(ProfitTypes profitType, [NotNull] IDbTransaction transaction)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            using (var cmd = new SqlCommand(GetProfitSumQuery(profitType), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                AddParamsIfNeed(cmd);
                var sum = cmd.ExecuteScalar();

                // SUM over no matching rows yields NULL, which is reported as 0.
                if (sum == null || sum == DBNull.Value) return 0;

                return Math.Round(Convert.ToDecimal(sum), 2);
            }
        }

        private async Task<decimal> GetProfitSumAsync(ProfitTypes profitType, [NotNull] IDbTransaction transaction, CancellationToken ct)
        {
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            var query = GetProfitSumQuery(profitType);
            using (var cmd = new SqlCommand(query, (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                AddParamsIfNeed(cmd);
                var sum = await cmd.ExecuteScalarAsync(ct);

                if (sum == null || sum == DBNull.Value) return 0;

                return Math.Round(Convert.ToDecimal(sum), 2);
            }
        }

        /// <summary>
        /// Groups rows by the value dbo.f_TimeRound returns for factCreationDate; these values
        /// become the keys of GetProfitSumByDays.
        /// </summary>
        private string GetProfitSumQueryByDays(ProfitTypes profitType)
        {
            return $"select dbo.f_TimeRound(3, 1, factCreationDate), {SumQuery} "
                + $"from a2_tasks where {WhereQuery} and profitType = {(int)profitType} "
                + "group by dbo.f_TimeRound(3, 1, factCreationDate)";
        }

        private Dictionary<DateTime, decimal> GetProfitSumByDays(ProfitTypes profitType, [NotNull] IDbTransaction transaction)
        {
            var result = new Dictionary<DateTime, decimal>();
            if (transaction == null) throw new ArgumentNullException(nameof(transaction));
            using (var cmd = new SqlCommand(GetProfitSumQueryByDays(profitType), (SqlConnection)transaction.Connection, (SqlTransaction)transaction))
            {
                AddParamsIfNeed(cmd);
                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            var date = Convert.ToDateTime(reader[0]);
                            var sum = Math.Round(Convert.ToDecimal(reader[1]), 2);
                            result[date] = sum;
                        }
                    }
                }
            }

            // Adds 0 for every day from StartDate up to, but not including, FinishDate that the
            // query did not return. It steps in whole days from StartDate's own time of day, and
            // CalculateByDays reads only these generated dates.
            if (StartDate.HasValue && FinishDate.HasValue)
                for (var date = StartDate.Value; date < FinishDate; date = date.AddDays(1))
                {
                    if (!result.ContainsKey(date)) result.Add(date, 0);
                }
            return result;
        }
    }
}
