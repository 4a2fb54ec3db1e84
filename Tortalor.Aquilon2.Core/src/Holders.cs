/*
 * Builds and runs the SQL behind loading, mass-deleting and mass-updating the items and groups of
 * a catalog, which differ only in the DbItems value that picks their table and link columns.
 * SelectSql turns LoadingArguments into a paged or plain select and a count query. Load runs both
 * with the filter manager's parameters, maps rows to holders through the ORM, and then has each
 * holder load its properties from the row columns the mapping left unassigned. Delete and Update
 * share FromWhere and FilterCommand, so they apply the same filter text and parameters. All
 * database work goes through Run, which either reuses the caller's transaction or opens, commits
 * and closes its own.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{
    /// <summary>
    /// What items and groups (the holders of property values) share: running work in a
    /// transaction, the select of a page of holders and the reading of their property data.
    /// </summary>
    internal static class Holders
    {
        /// <summary>
        /// Runs work in the given transaction, or in a new one on its own connection. A database
        /// error is rolled back and, unless logs throw out, logged and answered with default(T).
        /// </summary>
        internal static T Run<T>(IDbTransaction transaction, Func<IDbTransaction, T> work)
        {
            // With a caller's transaction the work runs directly, with no commit, rollback or
            // logging here. Exceptions reach the caller, who owns completing the transaction.
            if (transaction != null)
                return work(transaction);

            using (IDbConnection connection = ORM.DataProvider.GetNewDbConnection())
            {
                // Declared outside the try so the catch can roll back only when BeginTransaction
                // succeeded; a failure in Open leaves it null.
                IDbTransaction tran = null;
                try
                {
                    connection.Open();
                    tran = connection.BeginTransaction();
                    // Commit is reached only when work returns normally; an exception inside work
                    // skips it and goes to the rollback below.
                    T res = work(tran);
                    tran.Commit();
                    return res;
                }
                catch (Exception ex)
                {
                    if (tran != null) tran.Rollback();
                    // In ThrowOut mode the original exception propagates after the rollback.
                    // Otherwise the error is written as a Logs row and the caller gets default(T),
                    // e.g. null for a holder or false for a bool.
                    if (Logs.LoggingType == Logs.LogsType.ThrowOut)
                        throw;
                    new Logs(1, "Aquilon2 core: " + ex.Message, ex.StackTrace).InsertIdentity();
                    return default(T);
                }
                finally
                {
                    // The using block still disposes the connection afterwards, whichever path was
                    // taken.
                    if (connection.State == ConnectionState.Open) connection.Close();
                }
            }
        }

        /// <summary>
        /// Shorthand that always opens its own connection and transaction.
        /// </summary>
        internal static T Run<T>(Func<IDbTransaction, T> work)
        {
            return Run(null, work);
        }

        internal static void AddParameter(IDbCommand cmd, string name, object value)
        {
            IDataParameter p = cmd.CreateParameter();
            p.ParameterName = name;
            // A null value is sent as DBNull.Value so that the parameter is passed as SQL NULL.
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }

        /// <summary>
        /// Language whose value a property holds: the current one for lingual properties, the
        /// default one otherwise.
        /// </summary>
        internal static long LanguageOf(Property p, ContentLanguage current)
        {
            // Example: a lingual property with current language 3 gives 3. A non-lingual property,
            // or any property when current is null, gives the default language's ID.
            return p.IsLingual && current != null ? current.ID : BaseInfo.ConfigSettings.DefaultLanguage.ID;
        }

        /// <summary>
        /// Column of a global property in the holder's table, e.g. Property_1_42.
        /// </summary>
        internal static string ColumnOf(Property p, ContentLanguage current)
        {
            return string.Format("Property_{0}_{1}", LanguageOf(p, current), p.ID);
        }

        internal static string ItemDataColumn(string systemColumnType)
        {
            return systemColumnType;
        }

        internal static void SetLoadedValue(Property p, object value)
        {
            if (value == null || value is DBNull) return;
            p.ObjectValue = value;
            p.IsChanged = false;
        }

        /// <summary>
        /// Rows of ItemData_{catalogId} of one holder, keyed "propertyId_languageId", each a map of
        /// column name to value.
        /// </summary>
        internal static Dictionary<string, Dictionary<string, object>> ReadItemData(long catalogId, string holderColumn, long holderId, IDbTransaction tran)
        {
            var res = new Dictionary<string, Dictionary<string, object>>();
            // The catalog and column name are formatted into the SQL text; the holder ID is the
            // only parameter.
            IDbCommand cmd = ORM.DataProvider.GetNewDbCommand(string.Format(
                "select * from ItemData_{0} where {1} = @holderId", catalogId, holderColumn), tran);
            AddParameter(cmd, "@holderId", holderId);
            using (IDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Column lookups ignore case, so PropertyId, LanguageId and the value columns
                    // are found whatever case the table reports.
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                        row[reader.GetName(i)] = reader.GetValue(i);
                    // Example: PropertyId 42 with LanguageId 1 is stored under "42_1", the same
                    // key Item.LoadProperties builds from the property ID and LanguageOf. A later
                    // row with the same pair replaces an earlier one.
                    res[Convert.ToInt64(row["PropertyId"]) + "_" + Convert.ToInt64(row["LanguageId"])] = row;
                }
            }
            return res;
        }

        /// <summary>
        /// The SQL that selects the holders of the arguments (Items_{catalog} or Groups_{catalog}
        /// as "maintable"), filtered, sorted and paged, and the SQL that counts them unpaged.
        /// </summary>
        internal static string SelectSql(DbItems entity, LoadingArguments args, out string countSql)
        {
            // Missing managers are replaced by empty ones. Managers that are passed in get
            // modified below (language, catalog, deftable, LastExecQuery), so arguments reused
            // across calls keep these settings.
            FilterManager fm = args.filterManager ?? new FilterManager();
            SortManager sm = args.sortManager ?? new SortManager();
            string main = string.IsNullOrEmpty(args.mainTableName) ? "maintable" : args.mainTableName;
            // Only unset values are filled from the arguments, so a manager that is already set up
            // for a language or catalog keeps its own.
            if (fm.CurrentLanguage == null) fm.CurrentLanguage = args.currentLanguage;
            if (fm.CatalogId <= 0) fm.CatalogId = args.catalogId;
            if (sm.CurrentLanguage == null) sm.CurrentLanguage = args.currentLanguage;
            if (sm.CatalogId <= 0) sm.CatalogId = args.catalogId;

            // The filter manager's isolation level wins over the arguments' one and becomes a
            // table hint. Example: entity Item, catalog 5 and no isolation give "Items_5
            // maintable" followed by the extra tables of the filter.
            string isolation = !string.IsNullOrEmpty(fm.MainIsolationLevel) ? fm.MainIsolationLevel : args.mainIsolationLevel;
            string from = string.Format("{0}s_{1} {2}{3}{4}", entity, args.catalogId, main,
                string.IsNullOrEmpty(isolation) ? "" : " with (" + isolation + ")", fm.GetAddTablesString());

            // Starting with 1=1 lets every condition below be appended as " and ..." without
            // tracking which one comes first.
            var where = new StringBuilder(" where 1=1");
            // A negative groupId adds no group condition, while 0 is compared as a real value.
            // Groups are matched on ParentId and items on GroupId.
            if (args.groupId >= 0)
                where.AppendFormat(" and {0}.{1} = {2}", main, entity == DbItems.Group ? "ParentId" : "GroupId", args.groupId);
            if (args.holderStatus != HolderStatus.All)
                where.AppendFormat(" and {0}.Status = {1}", main, (int)args.holderStatus);
            // An owner object takes precedence over ownerId. An ID of 0 or less adds no owner
            // condition.
            long ownerId = args.owner != null ? args.owner.ID : args.ownerId;
            if (ownerId > 0)
                where.AppendFormat(" and {0}.OwnerId = {1}", main, ownerId);
            string filter = fm.GetFilterSqlString();
            // The filter text follows its own 1=1 inside parentheses, which keeps its conditions
            // grouped apart from the group, status and owner conditions.
            if (!string.IsNullOrEmpty(filter))
                where.AppendFormat(" and (1=1{0})", filter);

            var fields = new StringBuilder(main + ".*");
            foreach (AddField af in args.additionalFields)
            {
                // Fields without a table are bound to the main alias. This changes the AddField
                // objects held by the arguments.
                if (string.IsNullOrEmpty(af.Table)) af.Table = main;
                fields.Append(", ").Append(af.FullField);
            }

            sm.deftable = main;
            string order = sm.GetSortSqlString();
            string groupBy = fm.GetGroupByString();
            // The group-by string is a format template whose {0} becomes the main alias followed
            // by ".*".
            if (!string.IsNullOrEmpty(groupBy))
                groupBy = "\n\tgroup by " + string.Format(groupBy, main + ".*");

            // The count query has no order, group by or paging, so it counts every filtered row;
            // Load turns this into a page count.
            countSql = string.Format("select count(*) from {0}{1}", from, where);
            fm.LastExecQuery = BuildSelect(args, sm, fields.ToString(), from, where.ToString(), groupBy, order);
            return fm.LastExecQuery;
        }

        private static string BuildSelect(LoadingArguments args, SortManager sm, string fields, string from, string where, string groupBy, string order)
        {
            // This paging test matches the one in Load, and both must stay in step. A page size of
            // long.MaxValue counts as unpaged.
            if (args.pageSize > 0 && args.pageSize != long.MaxValue && args.pageNumber > 0)
            {
                // Example: pageNumber 3 with pageSize 20 gives first = 41 and last = 60. SQL
                // Server needs an ORDER BY inside OVER, so paging relies on the sort string
                // supplying one.
                long first = (args.pageNumber - 1) * args.pageSize + 1;
                return string.Format(
                    "select * from (select ROW_NUMBER() over ({0}) as RowNumber, {1} from {2}{3}{4}) paged where paged.RowNumber between {5} and {6} order by paged.RowNumber",
                    order.Trim(), fields, from, where, groupBy, first, first + args.pageSize - 1);
            }

            // Unpaged selects take an optional TOP from the sort manager and append the sort
            // string at the end.
            return string.Format("select {0}{1} from {2}{3}{4}{5}",
                sm.Top > 0 ? "top " + sm.Top + " " : "", fields, from, where, groupBy, order);
        }

        /// <summary>
        /// Loads the holders the arguments select, in order, with their properties.
        /// </summary>
        internal static List<T> Load<T>(string sql, string countSql, LoadingArguments args, IDbTransaction tran, out long totalPages) where T : DbItem, new()
        {
            FilterManager fm = args.filterManager ?? new FilterManager();

            // -1 tells callers that no paging was done.
            totalPages = -1;
            bool paged = args.pageSize > 0 && args.pageSize != long.MaxValue && args.pageNumber > 0;
            if (paged)
            {
                IDbCommand count = ORM.DataProvider.GetNewDbCommand(countSql, tran);
                // The count command gets the same filter parameters as the select, because both
                // share the filter's WHERE text.
                foreach (SqlParameter sp in fm.SqlParameters) AddParameter(count, sp.ParameterName, sp.Value);
                long rows = Convert.ToInt64(count.ExecuteScalar());
                // Ceiling division: 45 rows with page size 20 give (45 + 19) / 20 = 3 pages, and 0
                // rows give 0 pages.
                totalPages = (rows + args.pageSize - 1) / args.pageSize;
            }

            IDbCommand cmd = ORM.DataProvider.GetNewDbCommand(sql, tran);
            foreach (SqlParameter sp in fm.SqlParameters) AddParameter(cmd, sp.ParameterName, sp.Value);

            var language = args.currentLanguage ?? BaseInfo.ConfigSettings.DefaultLanguage;
            NameValuePair[] filter = { new NameValuePair("CurrentLanguage.ID", language.ID) };
            // The binding map for T is built with CurrentLanguage.ID set to the language in use,
            // the same language each holder is given below.
            Dictionary<string, PropertyInfo> binding = ORM.Core.ModifyDynamicalBindings(typeof(T), ORM.Core.GetMappingByAttributes(typeof(T)), filter);

            // The callback pairs each created object with the columns the mapping did not assign.
            // These unmapped columns, such as global property values and additional fields, are
            // what the holders read their properties from.
            var rowsData = new List<KeyValuePair<T, Dictionary<string, object>>>();
            using (IDataReader reader = cmd.ExecuteReader())
            {
                // The loop body is empty because enumerating only drives the reader so that the
                // callback fires for every row. The reader is closed before property loading,
                // which runs further commands on the same connection.
                foreach (object o in ORM.Core.CreateObjectsByDataReader(reader, typeof(T),
                    new AfterAssigment((target, mapped, unassigned) =>
                        rowsData.Add(new KeyValuePair<T, Dictionary<string, object>>((T)target, unassigned))), binding))
                {
                }
            }

            var result = new List<T>();
            foreach (var pair in rowsData)
            {
                T holder = pair.Key;
                // Items and groups are handled alike; any other DbItem type only gets its
                // language.
                holder.CurrentLanguage = language;
                if (holder is Item)
                {
                    var it = holder as Item;
                    it.CatalogId = args.catalogId;
                    it._rowValues = pair.Value;
                    it.LoadProperties(args.loadingType, tran);
                    // Properties are trimmed only after the full load, so args.properties limits
                    // what the caller sees, not what is queried.
                    FilterProperties(it.Properties, args.properties);
                    AddFields(it.AdditionalFields, args, pair.Value);
                }
                else if (holder is Group)
                {
                    var gr = holder as Group;
                    gr.CatalogId = args.catalogId;
                    gr._rowValues = pair.Value;
                    gr.LoadProperties(args.loadingType, tran);
                    FilterProperties(gr.Properties, args.properties);
                    AddFields(gr.AdditionalFields, args, pair.Value);
                }
                result.Add(holder);
            }
            return result;
        }

        private static void FilterProperties(Dictionary<long, Property> props, List<long> wanted)
        {
            // A null list keeps every property, while an empty list removes all of them. The keys
            // are copied first because removing entries while enumerating a Dictionary throws.
            if (wanted == null) return;
            foreach (long id in new List<long>(props.Keys))
                if (!wanted.Contains(id)) props.Remove(id);
        }

        private static void AddFields(Dictionary<string, List<Property>> target, LoadingArguments args, Dictionary<string, object> row)
        {
            foreach (AddField af in args.additionalFields)
            {
                // Fields without a property template, such as the link values added by
                // LinkedArguments, are skipped here and stay in the row for LinkOf.
                if (af.Property == null || row == null || !row.ContainsKey(af.Alias)) continue;
                // Each holder gets its own clone, so one row's value does not overwrite another's.
                // A repeated alias appends to its list.
                var p = (Property)af.Property.Clone();
                SetLoadedValue(p, row[af.Alias]);
                List<Property> list;
                if (!target.TryGetValue(af.Alias, out list)) target[af.Alias] = list = new List<Property>();
                list.Add(p);
            }
        }
            /// <summary>
        /// FROM and WHERE of a mass operation on the holders a filter selects.
        /// </summary>
        private static string FromWhere(DbItems entity, long catalogId, FilterManager fm)
        {
            // The alias is fixed as maintable, which the delete and update statements and the
            // filter's conditions refer to. Example: Item in catalog 5 gives " from Items_5
            // maintable ... where 1=1", plus " and (1=1...)" when there is a filter.
            string filter = fm.GetFilterSqlString();
            return string.Format(" from {0}s_{1} maintable {2} where 1=1{3}", entity, catalogId, fm.GetAddTablesString(),
                string.IsNullOrEmpty(filter) ? "" : " and (1=1" + filter + ")");
        }

        private static IDbCommand FilterCommand(string sql, FilterManager fm, IDbTransaction tran)
        {
            IDbCommand cmd = ORM.DataProvider.GetNewDbCommand(sql, tran);
            foreach (SqlParameter sp in fm.SqlParameters) AddParameter(cmd, sp.ParameterName, sp.Value);
            return cmd;
        }

        /// <summary>
        /// Deletes the holders the filter selects; returns how many.
        /// </summary>
        internal static long Delete(DbItems entity, long catalogId, FilterManager fm, IDbTransaction transaction)
        {
            // The catalog is filled only when the manager has none, in the same way as in
            // SelectSql.
            fm = fm ?? new FilterManager();
            if (fm.CatalogId <= 0) fm.CatalogId = catalogId;
            return Run(transaction, tran =>
                (long)FilterCommand("delete maintable" + FromWhere(entity, catalogId, fm), fm, tran).ExecuteNonQuery());
        }

        /// <summary>
        /// Sets fields of the holders the filter selects: standard fields and global properties in
        /// the holders' table, local properties in ItemData_{catalogId}. Returns the rows changed.
        /// </summary>
        internal static long Update(DbItems entity, ContentLanguage language, long catalogId, FilterManager fm,
            List<Pair<SearchField, object>> fields, IDbTransaction transaction)
        {
            fm = fm ?? new FilterManager();
            if (fm.CatalogId <= 0) fm.CatalogId = catalogId;
            // The manager receives the language before it is defaulted, so a null language leaves
            // the manager's language unset, while the column names below use the default language.
            if (fm.CurrentLanguage == null) fm.CurrentLanguage = language;
            language = language ?? BaseInfo.ConfigSettings.DefaultLanguage;
            return Run(transaction, tran =>
            {
                string fromWhere = FromWhere(entity, catalogId, fm);
                var sets = new List<string>();
                var values = new List<object>();
                var locals = new List<KeyValuePair<Property, object>>();
                foreach (var f in fields)
                {
                    // Positive IDs are properties. An ID of zero or less is a standard field,
                    // stored as its DbItemField value in PropertyId.
                    if (f.FirstObject.PropertyId > 0)
                    {
                        Property p = Property.GetPropertyObject(language, catalogId, f.FirstObject.PropertyId);
                        // Local properties are kept out of the main update and written to ItemData
                        // below; their values are not added to the values list.
                        if (!p.IsGlobal) { locals.Add(new KeyValuePair<Property, object>(p, f.SecondObject)); continue; }
                        sets.Add(ColumnOf(p, language));
                    }
                    else
                    {
                        var field = (DbItemField)f.FirstObject.PropertyId;
                        // Lingual standard fields have one column per language: Title with
                        // language 2 becomes Title_2, while the other fields keep their name.
                        sets.Add(field == DbItemField.Title || field == DbItemField.Description || field == DbItemField.MetaTitle
                            || field == DbItemField.MetaDescription || field == DbItemField.MetaKeywords
                            ? field + "_" + language.ID : field.ToString());
                    }
                    // Values are added only together with a set, so index i of values always
                    // belongs to sets[i].
                    values.Add(f.SecondObject);
                }

                long changed = 0;
                if (sets.Count > 0)
                {
                    var sql = new StringBuilder("update maintable set ");
                    for (int i = 0; i < sets.Count; i++)
                        sql.AppendFormat("{0}maintable.{1} = @set{2}", i > 0 ? ", " : "", sets[i], i);
                    IDbCommand cmd = FilterCommand(sql + fromWhere, fm, tran);
                    for (int i = 0; i < values.Count; i++) AddParameter(cmd, "@set" + i, values[i]);
                    changed = cmd.ExecuteNonQuery();
                }
                // Each local property updates its ItemData rows for the holders that the same
                // filter selects, through a subquery over FromWhere. The value column and language
                // come from the property.
                foreach (var local in locals)
                {
                    IDbCommand cmd = FilterCommand(string.Format(
                        "update ItemData_{0} set {1} = @value where PropertyId = {2} and LanguageId = {3} and {4} in (select maintable.Id{5})",
                        catalogId, local.Key._systemColumnType, local.Key.ID, LanguageOf(local.Key, language),
                        entity == DbItems.Group ? "GroupId" : "ItemId", fromWhere), fm, tran);
                    AddParameter(cmd, "@value", local.Value);
                    // The result is the largest row count of any single statement, not their sum.
                    changed = Math.Max(changed, cmd.ExecuteNonQuery());
                }
                return changed;
            });
        }

        /// <summary>
        /// Arguments that load the items (LinkType 1) or groups (LinkType 2) a link collection
        /// property of its holder points at, with the link values as LinkValue1..3.
        /// </summary>
        internal static LoadingArguments LinkedArguments(DbItems entity, ContentLanguage language, LinkCollectionProperty lc,
            HolderStatus status, LoadingType loadingType, IDbTransaction tran)
        {
            language = language ?? BaseInfo.ConfigSettings.DefaultLanguage;
            var args = new LoadingArguments(lc.CurrentCatalog)
            {
                currentLanguage = language,
                holderStatus = status,
                loadingType = loadingType,
                transaction = tran
            };
            args.filterManager.CatalogId = args.catalogId;
            args.filterManager.CurrentLanguage = language;
            // The join keeps only link targets. The destination ID must equal maintable.Id, the
            // source must be the property's holder (SourceGroupId when the property belongs to a
            // group), LinkType must be the DbItems value, and the destination catalog must be the
            // one being loaded.
            args.filterManager.AdditionalTables.Add(new SearchTable(TableTypes.ItemsLinks, lc.CatalogId, "lnk", TableJoinModifiers.Join,
                new SearchCondition(string.Format(
                    "lnk.{0} = maintable.Id and lnk.SourcePropId = {1} and lnk.{2} = {3} and lnk.LinkType = {4} and lnk.DestCatalogId = {5}",
                    entity == DbItems.Group ? "DestGroupId" : "DestItemId", lc.ID, lc.IsGroup ? "SourceGroupId" : "SourceItemId",
                    lc.HolderId, (int)entity, args.catalogId))));
            // Example: language 2 adds lnk.Value1_2 as LinkValue1, up to lnk.Value3_2 as
            // LinkValue3. With no property attached, they remain in the row values.
            for (int i = 1; i <= 3; i++)
                args.additionalFields.Add(new AddField(string.Format("lnk.Value{0}_{1}", i, language.ID), "LinkValue" + i, null));
            return args;
        }

        internal static CurrentLink LinkOf(Dictionary<string, object> row)
        {
            // Null for holders that were not loaded through LinkedArguments. A DBNull link value
            // becomes an empty string through Convert.ToString.
            if (row == null || !row.ContainsKey("LinkValue1")) return null;
            return new CurrentLink(Convert.ToString(row["LinkValue1"]), Convert.ToString(row["LinkValue2"]), Convert.ToString(row["LinkValue3"]));
        }
    }
}
