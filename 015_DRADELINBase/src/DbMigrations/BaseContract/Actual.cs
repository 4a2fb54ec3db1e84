using System.Data;
using System.Security.Policy;
using Tortalor.Aquilon2.Core;
using Core = DRADELIN.Base.Dogovors.Core;
using DRADELIN.Base.BaseElementsAccessGroups;
using DRADELIN.Base.BusinessProcess;
using DRADELIN.Base.Calc.Object;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Classes;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Localization;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Localization;
using DRADELIN.Base.Common.Utils.Object;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Donors;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Filials;
using DRADELIN.Base.FilialServices;
using DRADELIN.Base.Intervals;
using DRADELIN.Base.Language;
using DRADELIN.Base.Map;
using DRADELIN.Base.Map.FormModifier;
using DRADELIN.Base.Map.Graphics;
using DRADELIN.Base.Money;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Products;
using DRADELIN.Base.PropFilters;
using DRADELIN.Base.Serializers;
using DRADELIN.Base.Services;
using DRADELIN.Base.Subscriptions;
using DRADELIN.Base.Users;
using DRADELIN.Base.Users.Groups;
using DRADELIN.Base.Warehouse.Calculator;
using DRADELIN.Base.Warehouse.Purchase;
using A2.CommonVisualElements.Catalog;
using DRADELIN.Base.BusinessProcess.BudgetOutcomeTasks;
using DRADELIN.Base.Catalog;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Map.FormModifier.Items.OfflineAuto;
using DRADELIN.Base.Payments.Order_Items.OfflineAuto;
using DRADELIN.Base.ScriptWorker;
using DRADELIN.Base.Serializers.Json;
using DRADELIN.Base.Services.Debug;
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
        foreach (var baseDogovor in factory.GetAll(t))
        {
          baseDogovor.RecalcCurrentBalance(t, true, false);
        }

      }, transaction);
    }
  }
}
