/*
 * Query helpers over the ModuleFilters table. Each method takes a fresh filter from NewFilter,
 * appends its conditions through AppendFilter into a StringBuilder, and appends that text to
 * AdditionalFilter. It then runs GetByFilter inside the optional transaction. The methods differ
 * only in which conditions they add: an exact name and module, an exact module, or a module
 * prefix.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.ModuleFilter
{
    public class ModuleFilterFactory : DefaultMyVerySmartTaskItemsFactory<ModuleFilter, long>
    {
        protected override string TableName => ModuleFilter.TableName;


        public IEnumerable<ModuleFilter> GetItems(long? userId, string moduleId, string filterName, IDbTransaction transaction = null)
        {
            var f = NewFilter;
            var additionalFilter = new StringBuilder();

            AppendFilter(f, additionalFilter, userId, null, Conditions.Equal, "UserId", "UserId");
            // A null or empty filterName adds no name condition, so the query returns every filter
            // name stored for that user and module.
            if (!string.IsNullOrEmpty(filterName))
                AppendFilter(f, additionalFilter, filterName, null, Conditions.Equal, "FilterName", "FilterName");
            AppendFilter(f, additionalFilter, moduleId, null, Conditions.Equal, "ModuleId", "ModuleId");
            // The `+=` keeps any text that NewFilter already placed in AdditionalFilter.
            f.AdditionalFilter += additionalFilter.ToString();

            return GetByFilter(f, transaction);
        }

        public IEnumerable<ModuleFilter> GetModuleFilters(long? userId, string moduleId, IDbTransaction transaction = null)
        {
            var f = NewFilter;
            var additionalFilter = new StringBuilder();

            AppendFilter(f, additionalFilter, userId, null, Conditions.Equal, "UserId", "UserId");
            AppendFilter(f, additionalFilter, moduleId, null, Conditions.Equal, "ModuleId", "ModuleId");
            f.AdditionalFilter += additionalFilter.ToString();


            return GetByFilter(f, transaction);
        }

        public IEnumerable<ModuleFilter> GetModuleFiltersByBaseModule(long? userId, string moduleId, IDbTransaction transaction = null)
        {
            var f = NewFilter;
            var additionalFilter = new StringBuilder();
            AppendFilter(f, additionalFilter, userId, null, Conditions.Equal, "UserId", "UserId");
            // An empty moduleId adds no module condition, so the query returns all of the user's
            // filters.
            if (!string.IsNullOrEmpty(moduleId))
                AppendFilter(f, additionalFilter, $"{moduleId}%", null, Conditions.Like, "ModuleId", "ModuleId");
            f.AdditionalFilter += additionalFilter.ToString();

            return GetByFilter(f, transaction);
        }
    }

    
}
