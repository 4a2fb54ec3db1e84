/*
 * Sets the filial id on every receivables record that has none, all inside one call to
 * TransactionHelper.InTransaction. A record that is linked to a contract takes that contract's
 * filial; any other record takes the last contract filial of its client. The record is then saved.
 * A missing contract, a missing client or a failed update throws, which stops the loop and sends
 * the exception out of the callback.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.AccountsReceivable;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.OldTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using Enumerable = System.Linq.Enumerable;
namespace DRADELIN.Common.DbMigrations.AccountsReceivable
{
    public class Actual
    {
        /// <summary>
        /// Заполнить филиал в делопроизводствах
        /// </summary>
        public static void FillFilialIdIntoDeloItems(IDbTransaction transaction = null)
        {
            TransactionHelper.InTransaction(t =>
            {
                AccountsReceivableFactory factory = new AccountsReceivableFactory();
                var contractItemFactory = new ContractItemsFactory();
                var clientItemsFactory = new ClientItemsFactory();
                TaskFilter tasksFilter = factory.CreateFilter();
                // A raw filter fragment that picks only records with no filial, so a later run
                // skips records already filled with a positive id.
                tasksFilter.AdditionalFilter = "FilialId <= 0";
                var accountsReceivables = factory.GetByFilter(tasksFilter, t);
                foreach (var ar in accountsReceivables)
                {
                    bool changed = false;
                    // An id of zero or less means no linked contract, so the client is used
                    // instead.
                    if (ar.AccountContractId > 0)
                    {
                        var contaract = contractItemFactory.GetById(ar.AccountContractId, t);
                        if (contaract == null)
                        {
                            throw new Exception("Не удалось получить договор для делопроизводства: " + ar.AccountsReceivableStringNumber);
                        }
                        ar.FilialId = contaract.FilialId;
                        changed = true;
                    }
                    else
                    {
                        var client = clientItemsFactory.GetById(ar.AccountClientId, t);
                        if (client == null)
                        {
                            throw new Exception("Не удалось получить клиента для делопроизводства: " + ar.AccountsReceivableStringNumber);
                        }
                        // If the client's last contract filial is itself zero or less, the record
                        // still matches the filter and will be picked again on a later run.
                        ar.FilialId = client.LastContractFilialId;
                        changed = true;
                    }
                    // Both branches set changed, so every record that is fetched gets updated.
                    if (changed)
                    {
                        if (!ar.Update(t))
                        {
                            throw new Exception("Не удалось установить филиал для делопроизводства");
                        }
                    }
                }
            }, transaction);
        }
    }
}
