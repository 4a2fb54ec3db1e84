/*
 * Recalculates the stored current balance of every contract. RecalcBalance passes the caller's
 * transaction, or null, to TransactionHelper.InTransaction, loads all contracts through
 * ContractItemsFactory on that transaction and calls RecalcCurrentBalance on each one with the
 * same transaction.
 */
using System.Data;
using System.Security.Policy;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Money;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Products;
using DRADELIN.Base.Services;
using DRADELIN.Base.Users;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Warehouse;
using DRADELIN.Base.WarehouseBalance;

namespace DRADELIN.Base.DBMigrations.BaseContract
{
  public class Actual
  {
    /// <summary>
    /// Recalculates the current balance of every contract inside one transaction. A single failure
    /// rolls back all contracts.
    /// </summary>
    public static void RecalcBalance(IDbTransaction transaction = null)
    {
      TransactionHelper.InTransaction(t =>
      {
        var factory = new ContractItemsFactory();
        // Every contract is both loaded and recalculated on the same t, so all the updates belong
        // to one transaction.
        foreach (var baseDogovor in factory.GetAll(t))
        {
          baseDogovor.RecalcCurrentBalance(t, true, false);
        }

      }, transaction);
    }
  }
}
