/*
 * Queries and deletes ModuleViewSettings rows on top of the generic factory, whose TableName
 * points at the entity's own constant. Lookups by user and module or base module build a filter
 * with AppendFilter and pass it to GetByFilter. The tab-name lookup runs a direct SQL query inside
 * TransactionHelper.InTransaction. Delete removes the module's filters and table view settings
 * before the settings row itself, all in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.ModuleFilter;
using DRADELIN.Base.TableViewSettings;


namespace DRADELIN.Base.ModuleViewSettings
{
    public class ModuleViewSettingsFactory : DefaultMyVerySmartTaskItemsFactory<ModuleViewSettings, long>
    {
        protected override string TableName
        {
            get { return ModuleViewSettings.TableName; }
        }

        #region implementation

        /// <summary>
        /// Matches on both UserId and BaseModuleId, returning every settings row created from the
        /// given base module for that user.
        /// </summary>
        public IEnumerable<ModuleViewSettings> GetCustomModulesByBase(long? userId, string baseModuleId,
                                                                            IDbTransaction transaction = null)
        {
            var filter = NewFilter;
            var customFilter = new StringBuilder();
            AppendFilter(filter, customFilter, userId, null, Conditions.Equal, "UserId", "UserId");
            AppendFilter(filter, customFilter, baseModuleId, null, Conditions.Equal, "BaseModuleId", "BaseModuleId");
            filter.AdditionalFilter += customFilter.ToString();

            return GetByFilter(filter, transaction);
        }

        public List<Tuple<long, string>> GetModuleSettingsListTabPageName(List<long> modulesTabsIds, IDbTransaction transaction = null)
        {
            // A null or empty id list returns null, while a list that matches no rows returns an
            // empty list; callers must handle both.
            if (modulesTabsIds == null || modulesTabsIds.Count == 0)
            {
                return null;
            }
            List<Tuple<long, string>> result = new List<Tuple<long, string>>();
            TransactionHelper.InTransaction(t =>
            {
                // The ids are longs joined into the IN list, so [3, 7] gives "id in (3,7)"; rows
                // with an empty TabPageName are excluded.
                SqlCommand command = new SqlCommand(@"SELECT id, TabPageName
                                FROM ModuleViewSettings
                                WHERE TabPageName != '' AND id in (" + string.Join(",", modulesTabsIds) + ");", t.Connection as SqlConnection)
                {
                    Transaction = t as SqlTransaction
                };
                SqlDataReader reader = command.ExecuteReader();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var tab = new Tuple<long, string>(Convert.ToInt64(reader["id"]), reader["TabPageName"].ToString());
                        result.Add(tab);
                    }
                }
                // The reader is closed before the callback returns, so the connection is free for
                // further commands on the same transaction.
                reader.Close();
            }, transaction);
            return result;
        }

        public ModuleViewSettings GetModuleSettings(long? userId, string moduleId, IDbTransaction transaction = null)
        {
            var filter = NewFilter;
            var customFilter = new StringBuilder();
            AppendFilter(filter, customFilter, userId, null, Conditions.Equal, "UserId", "UserId");
            AppendFilter(filter, customFilter, moduleId, null, Conditions.Equal, "ModuleId", "ModuleId");
            filter.AdditionalFilter += customFilter.ToString();

            // Several rows can match; only the first is returned, and null when none match.
            return GetByFilter(filter, transaction).FirstOrDefault();
        }

        public override void Delete(ModuleViewSettings item, IDbTransaction tran = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var filterFactory = new ModuleFilterFactory();
                // Child filters and view settings are deleted first and the base row last, all
                // with transaction t, so the whole removal runs inside one InTransaction call. The
                // lookups pass userId null and select by the item's ModuleId.
                foreach (var moduleFilter in filterFactory.GetModuleFilters(userId: null, moduleId: item.ModuleId, transaction: t))
                {
                    filterFactory.Delete(moduleFilter, t);
                }

                var viewFactory = new TableViewSettingsFactory();
                foreach (var viewSetting in viewFactory.GetModuleSettings(UserId: null, moduleId: item.ModuleId, transaction: t))
                {
                    viewFactory.Delete(viewSetting, t);
                }
                base.Delete(item, t);
            }, tran);
        }

        #endregion
    }
}
