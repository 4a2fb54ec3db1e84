/*
 * Fluent helpers that copy paging bounds onto a MyTaskFilter and build its order-by fragment from
 * sort entries, each returning the same instance for chaining.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DRADELIN.Base.Common.MyTasks
{
    public static class MyTaskFilterExtension
    {
        /// <summary>
        /// Allows only word characters, dots and square brackets, since the names go straight into
        /// the order-by text.
        /// </summary>
        private static readonly Regex SortFieldRegex = new Regex(@"^[\w\.\[\]]*$");

        /// <summary>
        /// Stores skip and take as given, nulls included, without checks.
        /// </summary>
        public static MyTaskFilter ApplyPaging(
            this MyTaskFilter instance, long? skip, long? take)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            instance.Skip = skip;
            instance.Take = take;

            return instance;
        }

        /// <summary>
        /// Clears OrderQuery first. Item2 of 1 means ascending and any other value descending.
        /// Example: ("name", 1, _) then ("t.[date]", 0, _) gives " order by name asc , t.[date]
        /// desc".
        /// </summary>
        public static MyTaskFilter ApplySorting(
            this MyTaskFilter instance,
            List<Tuple<string, int, int>> sortInfo)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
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
