/*
 * Sets CreationDateTime to the current UTC time on every fine returned by
 * GetAllWithoutCreationDateTime, in one transaction; the first failed save throws and stops the
 * loop.
 */
using Tortalor.Aquilon2.Core;
using System;
using System.Data;
using System.Data.SqlClient;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.VehicleFines;

namespace DRADELIN.Base.DBMigrations.VehicleFines
{
    public static class Simple
    {
        #region CreationDateTime

        public static void IntroduceCreationDateTime(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction((t) =>
            {
                VehicleFineItemsFactory factory = new VehicleFineItemsFactory();

                foreach (VehicleFine item in factory.GetAllWithoutCreationDateTime(t))
                {
                    // The stamp is the time of this run, not when the fine was really created.
                    // UtcNow is read once per item, so the values differ slightly between fines.
                    item.CreationDateTime = DateTime.UtcNow;
                    if (!item.Update(t, null))
                        throw new Exception("FAIL");
                }
            }, transaction);
        }
        #endregion
    }
}
