/*
 * Checks the catalog tables for broken structure and optionally removes what is broken, returning
 * a text report. Verify opens one connection and transaction, runs each check for every catalog in
 * a fixed order, and commits only if all of them finish. Each check runs a query that finds
 * orphaned or inconsistent rows; it adds a line for each to a shared StringBuilder and, in Delete
 * mode, deletes the object through the ORM under the same transaction. The static field cl holds
 * the default language for the current run, and every check reads it. It is set at the start of
 * Verify(act, tran) and shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Tortalor.KORM;

namespace Tortalor.Aquilon2.Core
{   /// <summary>
    /// Contain base methods to remove junk from Aquilon structure
    /// </summary>
    public static class Verification
    {

        /// <summary>
        /// contain Modes of command action
        /// </summary>
        public enum VerifyAction
        {
            /// <summary>
            /// Delete junk from DB
            /// </summary>
            Delete = 0,
            /// <summary>
            /// Only show junk count
            /// </summary>
            Ignore = 1,
        }

        /// <summary>
        /// Default language for the current run, set by Verify(act, tran) before any check is
        /// called and used to build the ORM objects and catalog lists.
        /// </summary>
        private static ContentLanguage cl;

        /// <summary>
        /// Perform basic verifing
        /// </summary>
        /// <returns>Text represantation of result</returns>
        public static string Verify()
        {
            // Report only: nothing is deleted in Ignore mode.
            return Verify(VerifyAction.Ignore);
        }

        /// <summary>
        /// Perform verifing process
        /// </summary>
        /// <param name="act">VerifyAction mode</param>
        /// <returns>Text represantation of result</returns>
        public static string Verify(VerifyAction act)
        {
            string res = "";
            using (IDbConnection conn = ORM.DataProvider.GetNewDbConnection())
            {
                IDbTransaction it = null;
                try
                {
                    conn.Open();
                    it = conn.BeginTransaction();
                    // The report is kept only after the commit succeeds; on any exception the
                    // partial report is dropped and only the error message is returned.
                    string temp = Verify(act, it);
                    it.Commit();
                    res = temp;
                }
                catch (Exception ex)
                {
                    // It is null when Open or BeginTransaction failed, so no rollback is needed.
                    if (it != null)
                        it.Rollback();
                    res = "Error while verifying Error: " + ex.Message;
                }
                finally
                {
                    conn.Close();
                }
            }
            return res;
        }

        /// <summary>
        /// Perform verifing process
        /// </summary>
        /// <param name="act">VerifyAction mode</param>
        /// <param name="tran">IDbTransaction object</param>
        /// <returns>Text represantation of result</returns>
        public static string Verify(VerifyAction act, IDbTransaction tran)
        {
            // Must be set before the first check, because each one lists catalogs and builds
            // objects with this language.
            cl = BaseInfo.ConfigSettings.DefaultLanguage;
            StringBuilder sb = new StringBuilder();
            // All checks share the transaction, so in Delete mode a later check's queries see the
            // changes made by earlier ones; group parents are checked first.
            VerifyGroupsParents(act, tran, ref sb);

            VerifyItemsParents(act, tran, ref sb);
            VerifyPropertiesParents(act, tran, ref sb);

            VerifyLocalPropertiesGroupsToGroups(act, tran, ref sb);

            VerifyPropertiesIsGlobalFlag(act, tran, ref sb);
            VerifyPropertiesIsGroupFlag(act, tran, ref sb);

            // The alias check comes last and only reports.
            VerifyAliases(act, tran, ref sb);


            return sb.ToString();
        }

        /// <summary>
        /// Verify aliases uniqueness. Can not be compensated
        /// </summary>
        /// <param name="act">Action</param>
        /// <param name="tran">DataBase transaction</param>
        /// <param name="sb">StringBuilder to store output</param>
        private static void VerifyAliases(VerifyAction act, IDbTransaction tran, ref StringBuilder sb)
        {
            // The act parameter is not read here: duplicate aliases are always reported with
            // "Ignoring..." and never removed.
            foreach (Catalog c in Catalog.GetAllCatalogs(cl, tran).Values)
            {
                Dictionary<string, string> CheckAliasDict = new Dictionary<string, string>();
                // Four tables per catalog are checked, and each query returns one row for each
                // alias that appears more than once; for catalog 2 the first key is "Items_2".
                CheckAliasDict.Add("Items_" + c.ID, string.Format(@"select alias from Items_{0} group by alias having count(alias) > 1", c.ID));
                CheckAliasDict.Add("Groups_" + c.ID, string.Format(@"select alias from Groups_{0} group by alias having count(alias) > 1", c.ID));
                CheckAliasDict.Add("Properties_" + c.ID, string.Format(@"select alias from Properties_{0} group by alias having count(alias) > 1", c.ID));
                CheckAliasDict.Add("PropertiesGroups_" + c.ID, string.Format(@"select alias from PropertiesGroups_{0} group by alias having count(alias) > 1", c.ID));



                foreach (KeyValuePair<string, string> kvp in CheckAliasDict)
                {
                    IDataReader IR = ORM.DataQueries.GetDataReader(kvp.Value, tran);
                    while (IR.Read())
                    {
                        sb.AppendFormat(" Duplicate Alias: \"{0}\" found in table \"{1}\"  ",
                            IR["alias"], kvp.Key);
                        sb.Append(" Ignoring... \n\r ");
                    }
                    // Each reader is closed before the next query on the same transaction's
                    // connection, since an open reader would block the next command on a SqlClient
                    // connection without multiple active result sets.
                    IR.Close();
                }
            }
        }

        /// <summary>
        /// Verify if some groups have parents that are not exists in structure
        /// </summary>
        /// <param name="act">Action</param>
        /// <param name="tran">DataBase transaction</param>
        /// <param name="sb">StringBuilder to store output</param>
        private static void VerifyGroupsParents(VerifyAction act, IDbTransaction tran, ref StringBuilder sb)
        {
            // ParentId 0 is excluded from the query, so top-level groups are never reported; only
            // a non-zero parent id with no matching group row counts as an orphan.
            foreach(Catalog c in Catalog.GetAllCatalogs(cl, tran).Values)
                foreach (Group g in ORM.Core.GetNewDictionary<long, Group>(ORM.ObjectFactory.GetIndexedObjects(
                        ORM.DataQueries.Build.BuildCommand(string.Format(@"select {1} from Groups_{0} where ParentId != 0 and ParentId not in (select id from Groups_{0})", c.ID, "{Names:*}"), new Group(cl), tran),
                                "Id", typeof(Group))).Values)
                {
                    sb.AppendFormat(" Group without parent found ID = {0} ", g.ID);
                    if (act == VerifyAction.Delete)
                    {
                        sb.AppendFormat(" Deleting... \n\r ", g.ID);
                        // A group without the Deleted status bit is first marked deleted, and
                        // every orphan group is then erased, whatever its earlier status.
                        if ((g.Status & HolderStatus.Deleted) == 0)
                            g.Delete(tran);
                        g.Erase(tran);
                    }
                    else
                    {
                        sb.AppendFormat(" Ignoring... \n\r ", g.ID);
                    }
                }
        }

        /// <summary>
        /// Verify if some items have group that not exists in structure
        /// </summary>
        /// <param name="act">Action</param>
        /// <param name="tran">DataBase transaction</param>
        /// <param name="sb">StringBuilder to store output</param>
        private static void VerifyItemsParents(VerifyAction act, IDbTransaction tran, ref StringBuilder sb)
        {
            // GroupId 0 is excluded, so items outside any group are not treated as orphans.
            foreach (Catalog c in Catalog.GetAllCatalogs(cl, tran).Values)
                foreach (Item it in ORM.Core.GetNewDictionary<long, Item>(ORM.ObjectFactory.GetIndexedObjects(
                        ORM.DataQueries.Build.BuildCommand(string.Format(@"select {1} from Items_{0} where GroupId != 0 and GroupId not in (select id from Groups_{0})", c.ID, "{Names:*}"), new Item(cl), tran),
                                "Id", typeof(Item))).Values)
                {
                    sb.AppendFormat(" Item without group found ID = {0} ", it.ID);
                    if (act == VerifyAction.Delete)
                    {
                        sb.AppendFormat(" Deleting... \n\r ", it.ID);
                        // Orphan items are only deleted through Item.Delete; unlike groups, they
                        // are not erased as well.
                        it.Delete(tran);
                    }
                    else
                    {
                        sb.AppendFormat(" Ignoring... \n\r ", it.ID);
                    }
                }
        }

        /// <summary>
        /// Verify if some Proreties have groups that are not exists in structure
        /// </summary>
        /// <param name="act">Action</param>
        /// <param name="tran">DataBase transaction</param>
        /// <param name="sb">StringBuilder to store output</param>
        private static void VerifyPropertiesParents(VerifyAction act, IDbTransaction tran, ref StringBuilder sb)
        {
            // There is no zero exception here: every property must point to an existing properties
            // group, or it is reported.
            foreach (Catalog c in Catalog.GetAllCatalogs(cl, tran).Values)
                foreach (Property pr in ORM.Core.GetNewDictionary<long, Property>(ORM.ObjectFactory.GetIndexedObjects(
                        ORM.DataQueries.Build.BuildCommand(string.Format(@"select {1} from Properties_{0} where PropertiesGroupId not in (select id from PropertiesGroups_{0})", c.ID, "{Names:*}"), new Property(cl), tran),
                                "Id", typeof(Property))).Values)
                {
                    sb.AppendFormat(" Property without group found ID = {0} ", pr.ID);
                    if (act == VerifyAction.Delete)
                    {
                        sb.AppendFormat(" Deleting... \n\r ", pr.ID);
                        pr.Delete(tran);
                    }
                    else
                    {
                        sb.AppendFormat(" Ignoring... \n\r ", pr.ID);
                    }
                }
        }

        /// <summary>
        /// Verify if some PropertiesGroups have group relations that are not exists in structure
        /// </summary>
        /// <param name="act">Action</param>
        /// <param name="tran">DataBase transaction</param>
        /// <param name="sb">StringBuilder to store output</param>
        private static void VerifyLocalPropertiesGroupsToGroups(VerifyAction act, IDbTransaction tran, ref StringBuilder sb)
        {
            // Only non-global properties groups are checked, through their links to groups; a
            // properties group with several broken links is listed once, because results are keyed
            // by Id.
            foreach (Catalog c in Catalog.GetAllCatalogs(cl, tran).Values)
                foreach (PropertiesGroup pg in ORM.Core.GetNewDictionary<long, PropertiesGroup>(ORM.ObjectFactory.GetIndexedObjects(
                        ORM.DataQueries.Build.BuildCommand(string.Format(@"select {1} from PropertiesGroups_{0} pgs
                        join PropertyGroupsToGroups_{0} pgg on pgg.PropGroupId = pgs.id
                    where IsGlobal = 0 and pgg.GroupId not in (select id from Groups_{0})", c.ID, "{Names:pgs.*}"), new PropertiesGroup(cl), tran),
                                "Id", typeof(PropertiesGroup))).Values)
                {
                    sb.AppendFormat(" Local PropertiesGroup without group found ID = {0} ", pg.ID);
                    if (act == VerifyAction.Delete)
                    {
                        sb.AppendFormat(" Deleting... \n\r ", pg.ID);
                        // The whole properties group is deleted, not just the broken link.
                        pg.Delete(tran);
                    }
                    else
                    {
                        sb.AppendFormat(" Ignoring... \n\r ", pg.ID);
                    }
                }
        }

        /// <summary>
        /// Verify if properties have wrong global flag
        /// </summary>
        /// <param name="act">Action</param>
        /// <param name="tran">DataBase transaction</param>
        /// <param name="sb">StringBuilder to store output</param>
        private static void VerifyPropertiesIsGlobalFlag(VerifyAction act, IDbTransaction tran, ref StringBuilder sb)
        {
            // The inner join skips properties whose group is missing; those were already handled
            // by the parent check above. Here a mismatch of the global flag between a property and
            // its group is found.
            foreach (Catalog c in Catalog.GetAllCatalogs(cl, tran).Values)
                foreach (Property pr in ORM.Core.GetNewDictionary<long, Property>(ORM.ObjectFactory.GetIndexedObjects(
                        ORM.DataQueries.Build.BuildCommand(string.Format(@"select {1} from Properties_{0} pr join PropertiesGroups_{0}
                    pg on pr.PropertiesGroupId = pg.id where pr.isglobal <> pg.isglobal", c.ID, "{Names:pr.*}"), new Property(cl), tran),
                                "Id", typeof(Property))).Values)
                {
                    sb.AppendFormat(" Property.isglobal <> PropertyGroup.IsGlobal found Property.ID = {0} ", pr.ID);
                    if (act == VerifyAction.Delete)
                    {
                        sb.AppendFormat(" Deleting... \n\r ", pr.ID);
                        // A mismatched property is deleted rather than having its flag corrected.
                        pr.Delete(tran);
                    }
                    else
                    {
                        sb.AppendFormat(" Ignoring... \n\r ", pr.ID);
                    }
                }
        }

        /// <summary>
        /// Verify is properties have wrong Group flag
        /// </summary>
        /// <param name="act">Action</param>
        /// <param name="tran">DataBase transaction</param>
        /// <param name="sb">StringBuilder to store output</param>
        private static void VerifyPropertiesIsGroupFlag(VerifyAction act, IDbTransaction tran, ref StringBuilder sb)
        {
            // Same pattern as the global-flag check, but comparing the IsGroup flags of property
            // and properties group.
            foreach (Catalog c in Catalog.GetAllCatalogs(cl, tran).Values)
                foreach (Property pr in ORM.Core.GetNewDictionary<long, Property>(ORM.ObjectFactory.GetIndexedObjects(
                        ORM.DataQueries.Build.BuildCommand(string.Format(@"select {1} from Properties_{0} pr join PropertiesGroups_{0}
                    pg on pr.PropertiesGroupId = pg.id where pr.isgroup <> pg.isgroup", c.ID, "{Names:pr.*}"), new Property(cl), tran),
                                "Id", typeof(Property))).Values)
                {
                    sb.AppendFormat(" Property.IsGroup <> PropertyGroup.IsGroup found Property.ID = {0} ", pr.ID);
                    if (act == VerifyAction.Delete)
                    {
                        sb.AppendFormat(" Deleting... \n\r ", pr.ID);
                        // Here too the property is deleted instead of having its flag aligned.
                        pr.Delete(tran);
                    }
                    else
                    {
                        sb.AppendFormat(" Ignoring... \n\r ", pr.ID);
                    }
                }
        }

        /// <summary>
        /// Verify data and link entities for existing in structure.
        /// It can be deleted, so function can compensate it
        /// </summary>
        /// <param name="act">Action</param>
        /// <param name="tran">DataBase transaction</param>
        /// <param name="sb">StringBuilder to store output</param>
        private static void VerifyItemsDataAndLinks(VerifyAction act, IDbTransaction tran, ref StringBuilder sb)
        {
            foreach (Catalog c in Catalog.GetAllCatalogs(cl, tran).Values)
            {
                Dictionary<string, string> DeleteParendDict = new Dictionary<string, string>();
                DeleteParendDict.Add("ItemData_" + c.ID, string.Format(@"select id from ItemsData_{0} where ItemId not in (select id from Items_{0})", c.ID));
                DeleteParendDict.Add("ItemsLinks_" + c.ID, string.Format(@"select id from ItemsLinks_{0} where 
                        (SourceItemId not in (select id from Items_{0}) and SourceItemId <> 0) or 
                        (DestItemId not in (select id from Items_{0}) and DestItemId <> 0) or 
                        (SourceGroupId not in (select id from Groups_{0}) and SourceGroupId <> 0) or 
                        (DestGroupId not in (select id from Groups_{0}) and DestGroupId <> 0) or 
                        (SourcePropId not in (select id from Properties_{0}) and SourcePropId <> 0) or 
                        (DestPropId not in (select id from Properties_{0}) and DestPropId <> 0)", c.ID));


                foreach (KeyValuePair<string, string> kvp in DeleteParendDict)
                {
                    IDataReader IR = ORM.DataQueries.GetDataReader(kvp.Value, tran);
                    while (IR.Read())
                    {
                        sb.AppendFormat(" Junk found in {1}, ID:{0} ",
                            IR["id"], kvp.Key);
                        if (act == VerifyAction.Delete)
                        {
                            sb.Append(" Deleting... \n\r ");
                        }
                        else
                        {
                            sb.Append(" Ignoring... \n\r ");
                        }
                    }
                    IR.Close();

                }


                if (act == VerifyAction.Delete)
                {
                    ORM.DataQueries.Command(string.Format(@"delete from ItemsData_{0} where ItemId not in (select id from Items_{0})", c.ID));
                    ORM.DataQueries.Command(string.Format(@"delete from ItemsLinks_{0} where 
                            (SourceItemId not in (select id from Items_{0}) and SourceItemId <> 0) or 
                            (DestItemId not in (select id from Items_{0}) and DestItemId <> 0) or 
                            (SourceGroupId not in (select id from Groups_{0}) and SourceGroupId <> 0) or 
                            (DestGroupId not in (select id from Groups_{0}) and DestGroupId <> 0) or 
                            (SourcePropId not in (select id from Properties_{0}) and SourcePropId <> 0) or 
                            (DestPropId not in (select id from Properties_{0}) and DestPropId <> 0)", c.ID));
                }

            }
        }

    }
}
