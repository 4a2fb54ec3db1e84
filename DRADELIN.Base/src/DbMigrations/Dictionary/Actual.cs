/*
 * Two dictionary migrations, each run through TransactionHelper.InTransaction with an optional
 * outer transaction. One deletes the repair-type items and then calls AutoDamagesConfig.Init, and
 * the other renumbers add-on services by title and then calls AddServices.Config.Init, so each
 * Init runs after the writes on the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Parsing;

namespace DRADELIN.Base.DBMigrations.Dictionary
{
    public class Actual
    {
        public static void ClearRepairTypeDictionary(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                // The join limits the delete to items of the group whose Property_1_2 is
                // 'dicts_repair_types'. The group rows themselves are kept.
                using (
                    SqlCommand cmd =
                        new SqlCommand(
                            "delete i from Items_17 i inner join [Groups_17] g ON g.Id = i.GroupId where g.Property_1_2 = 'dicts_repair_types'",
                            t.Connection as SqlConnection, t as SqlTransaction))
                {
                    cmd.ExecuteNonQuery();
                }

                AutoDamages.AutoDamagesConfig.Init(t);
            }, transaction);
        }


        public static void SortAddServicesByName(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                int sortIndex = 1;
                // Indexes start at 1 and follow title order. For example, titles B, A, C get A=1,
                // B=2, C=3.
                foreach (AddServiceInfo info in AddServices.Config.AddServicesCache.Values.OrderBy(v => v.Title))
                {
                    info.SortIndex = sortIndex++;
                    // A failed update throws, which leaves the loop before any later service is
                    // renumbered.
                    if (!info.Update(t))
                        throw new Exception();
                }

                AddServices.Config.Init(t);
            }, transaction);
        }
    }
}
