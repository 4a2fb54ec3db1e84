/*
 * Passes its optional transaction straight to WarehouseBalanceFactory.RecalcBalance, with no
 * wrapping of its own.
 */
using DRADELIN.Base.WarehouseBalance;
using System.Data;
using System.Data.SqlClient;

namespace DRADELIN.Base.DBMigrations.Warehouse
{
    public static class Actual
    {

        public static void CalculateWarehouseBalanceRealPrice(IDbTransaction transaction = null)
        {
            new WarehouseBalanceFactory().RecalcBalance(transaction);
        }
        
    }
}
