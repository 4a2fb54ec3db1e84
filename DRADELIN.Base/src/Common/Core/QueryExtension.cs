/*
 * Extension methods for the Query that turn paging and sorting arguments into Query settings and
 * turn its filter into raw SQL. ApplyPaging and ApplySorting change the query and return it, so
 * calls can be chained. GetCountFilterString builds a COUNT statement against the table named by
 * GetTableName, with a WHERE clause from GetFilterString. The SQL parameters go into a dictionary
 * the caller supplies, and the caller must pass them along with the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Tortalor.Aquilon2.Core;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.String;

namespace DRADELIN.Base.Common.Core
{
    public static class QueryExtension
    {
        /// <summary>
        /// Применяет пагинацию к объекту Query AQ
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="skip"></param>
        /// <param name="take"></param>
        /// <returns></returns>
        public static Query ApplyPaging(this Query instance, long? skip, long? take)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            // Skip and take must both be given; there is no default for a missing one.
            if (!skip.HasValue || !take.HasValue)
                throw new NotSupportedException();
            // A take of zero or less becomes 50, and the steps below use that 50.
            if (take.Value <= 0)
                take = 50;
            // Paging works in whole pages, so skip must be a multiple of take: skip 100 with take
            // 50 gives page 3, while skip 30 with take 50 throws.
            if (skip.Value % take.Value != 0)
                throw new NotSupportedException();
            instance.PageNumber = (int)(skip.Value / take.Value) + 1;
            instance.PageSize = (int)take.Value;
            return instance;
        }

        /// <summary>
        /// Применяет сортировку к объекту Query AQ
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="sortingInfo"></param>
        /// <returns></returns>
        public static Query ApplySorting(this Query instance, List<Tuple<string, int, int>> sortingInfo)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            foreach (var f in sortingInfo)
            {
                // Item2 equal to 1 sorts ascending; any other value sorts descending.
                var direction = 1 == f.Item2 ? SortModes.ASC : SortModes.DESC;

                var propertyId = -1L;

                // A key that parses as a number is treated as a property id rather than a name.
                if (long.TryParse(f.Item1, out propertyId))
                {
                    instance = instance.OrderBy(propertyId, direction);
                    continue;
                }

                // A name that OrderBy rejects is skipped, and the other sort keys are still
                // applied.
                try
                {
                    instance = instance.OrderBy(f.Item1, direction);
                }
                catch
                {
                    
                }
            }

            return instance;
        }

        /// <summary>
        /// Строит строку фильтрации из метаданных Query и параметров фильтра
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static string GetFilterString(this Query instance,
            Dictionary<string, object> parameters)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var filterManager = instance.GetFilterManager();
            // The "maintable." alias is removed so the clause works against the bare table name in
            // the COUNT statement, and a leading AND is trimmed off.
            var filter = filterManager.GetFilterSqlString().Replace("maintable.", "").Trim().TrimStart("AND");

            foreach (SqlParameter p in filterManager.SqlParameters)
            {
                // Dictionary.Add throws on a duplicate name, so the dictionary passed in must not
                // already hold these parameter names.
                parameters.Add(p.ParameterName, p.Value);
            }

            if (!string.IsNullOrEmpty(filter))
                return filter;
            // An empty filter becomes 1=1 so the WHERE clause stays valid.
            return "1=1";
        }

        /// <summary>
        /// Строит имя таблицы из метаданных Query
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public static string GetTableName(this Query instance)
        {
            return $"Items_{instance.CatalogID}";
        }

        /// <summary>
        /// Строит строку фильтрации на основе данных Query с Select(count)
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static string GetCountFilterString(this Query instance,
            Dictionary<string, object> parameters)
        {
            return $"SELECT COUNT(1) FROM {instance.GetTableName()} WHERE ({instance.GetFilterString(parameters)})";
        }
    }
}
