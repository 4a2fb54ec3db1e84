/*
 * Finds requests matching a filter on a numeric field and on DealSum, and re-applies each one's
 * contract link through ChangeContractLink. The work runs in one transaction. A request is handled
 * only when its DogovorId is positive and that contract still exists.
 */
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Bots;
using DRADELIN.Base.Bots.Telegram;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Clients;
using System.Data.SqlClient;
using DRADELIN.Base.Money;
using DRADELIN.Base.Sources;
using System.Data;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;

namespace DRADELIN.Common.DbMigrations.Requests
{
    public static class Actual
    {
        public static void FixRequestDealSum(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                var factory = new RequestItemsFactory();

                var filter = factory.CreateNewEmptyFilter().Condition(41L, (SearchSign)0, 0).Condition("DealSum", (SearchSign)6, 0);

                foreach (Request item in factory.GetByFilter(filter, t))
                {
                    // A request whose contract id is missing or no longer exists is skipped.
                    // ChangeContractLink is called with the request's current id rather than a new
                    // one.
                    if (item.DogovorId > 0 && new ContractItemsFactory().ContractExists(item.DogovorId, t))
                    {
                        item.ChangeContractLink(item.DogovorId, t);
                    }
                }
            }, transaction);
        }
    }


    public static class Temporary
    {
        public static void SingleLinkedRequestTipization(IDbTransaction transaction)
        {
        }
    }
}
