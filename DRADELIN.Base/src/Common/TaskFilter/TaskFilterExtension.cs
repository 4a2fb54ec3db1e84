/*
 * Fills a library TaskFilter from skip/take paging and from sort entries, returning the same
 * instance for chaining; sorting works as in MyTaskFilterExtension, while paging is converted to
 * pages.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DRADELIN.Base.Common.TaskFilter
{
    public static class TaskFilterExtension
    {
        private static readonly Regex SortFieldRegex = new Regex(@"^[\w\.\[\]]*$");

        /// <summary>
        /// Both bounds are required, and skip must be a whole number of pages. Skip 40 with take 20
        /// gives Page 3 and PageSize 20; skip 30 with take 20 throws; take 0 throws
        /// DivideByZeroException at the remainder.
        /// </summary>
        public static OBBELOR.Libs.Services.Tasks.TaskFilter ApplyPaging(
            this OBBELOR.Libs.Services.Tasks.TaskFilter instance, long? skip, long? take)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (!skip.HasValue || !take.HasValue)
            {
                throw new NotSupportedException();
            }

            if (0 != (skip.Value % take.Value))
            {
                throw new NotSupportedException(); // как реализовать нецелочисленные отступы -у меня ума не хватает
            }

            instance.Page = (int)((skip / take) + 1);
            instance.PageSize = (int)take;

            return instance;
        }

        /// <summary>
        /// An empty list returns at once and keeps any existing OrderQuery, whereas
        /// MyTaskFilterExtension clears it.
        /// </summary>
        public static OBBELOR.Libs.Services.Tasks.TaskFilter ApplySorting(
            this OBBELOR.Libs.Services.Tasks.TaskFilter instance,
            List<Tuple<string, int, int>> sortInfo)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (0 == sortInfo.Count)
            {
                return instance;
            }

            instance.OrderQuery = "";
            foreach (var item in sortInfo)
            {
                if (!SortFieldRegex.IsMatch(item.Item1 ?? string.Empty))
                {
                    throw new NotSupportedException();
                }

                string direction = 1 == item.Item2 ? "asc" : "desc";

                if (!string.IsNullOrEmpty(instance.OrderQuery))
                {
                    instance.OrderQuery +=
                     " , " + item.Item1 + " " + direction;
                }
                else
                {
                    instance.OrderQuery =
                    " order by " + item.Item1 + " " + direction;
                }
            }

            return instance;
        }
    }
}
