/*
 * Finds open contracts whose state has not been updated today and recalculates each one's balance.
 * GetContracts returns one page, ordered by id and starting after lastContractId, together with
 * the last id in that page, so a caller can pass that id back in to get the next page.
 * ProcessContract stamps today's date on a single contract and recalculates it, logging a failure
 * instead of throwing it. Both run their work through Task.Run.
 */
using Tortalor.Aquilon2.Core;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.WPF.Utils.Annotations;

namespace DRADELIN.Common.Contracts
{
    public class ContractsStateUpdaterTask
    {
        public static async Task<Tuple<long, IEnumerable<BaseDogovor>>> GetContracts(long lastContractId, int count, IDbTransaction transaction, CancellationToken ct)
            => await Task.Run(() =>
            {
                var factory = new ContractItemsFactory();
                var realState = factory.CreateNewEmptyFilter();
                realState = realState.Or();
                realState = realState.Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Opened);
                realState = realState.Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.Extended);
                realState = realState.Condition(ContractItemsFactory.ContractCurrentState, (long)DogovorState.ExtendedOpened);
                var filter = factory.CreateNewFilter();
                // Skips contracts already stamped today; ProcessContract sets this same date, so
                // contracts that were processed drop out of later queries on the same day.
                filter = filter.Condition(nameof(BaseDogovor.UpdateContractStateDate), SearchSign.NotEqual, DateTime.Now.Date);
                filter = filter.Condition(DbItemField.ID, SearchSign.Greater, lastContractId);
                filter = filter.And(realState);
                filter = filter.OrderBy(DbItemField.ID, SortModes.ASC);
                // The offset is always 0, because the id > lastContractId condition already moves
                // the window forward page by page.
                filter = filter.ApplyPaging(0, count);
                try
                {
                    var retValue = factory.GetByFilter(filter, transaction).ToList();
                    // Returns -1 as the last id when the page is empty, so the caller can tell
                    // there is nothing more to fetch.
                    return new Tuple<long, IEnumerable<BaseDogovor>>(retValue.LastOrDefault()?.ItemID ?? -1, retValue);
                }
                catch (Exception e)
                {
                    UserLogManager.Instance.AddErrorLog($"{nameof(ContractsStateUpdaterTask)}.{nameof(GetContracts)}: " + lastContractId, e);
                    throw;
                }
            }, ct);

        public static async Task ProcessContract(BaseDogovor contract, [NotNull] IDbTransaction transaction, CancellationToken ct)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }
            await Task.Run(() =>
            {
                Exception e;
                // The date is set before the balance is recalculated, so the in-memory stamp stays
                // even if the recalculation fails. On failure the exception is logged with the
                // contract id, or with -1 when the contract is null.
                var success = ExceptionsEater.TryCallDefault(
                    () =>
                    {
                        contract.UpdateContractStateDate = DateTime.Now.Date;
                        contract.RecalcCurrentBalance(transaction, true);
                    },
                    out e
                    );
                if (!success)
                {
                    UserLogManager.Instance.AddErrorLog($"{nameof(ContractsStateUpdaterTask)}.{nameof(ProcessContract)}: " + (contract?.ItemID ?? -1), e);
                }
            });
        }
    }
}
