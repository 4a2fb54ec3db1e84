/*
 * Rounds money sums to kopecks or whole rubles depending on configuration, and defines a
 * background task meant to run about every half hour. Each run first writes a daily history
 * snapshot of open contracts, which only happens after 22:00, and then drops cached contracts
 * older than three hours. Each step is wrapped by Exec, which logs its start and end and turns a
 * failure into an error log entry, so a failure in the history step does not stop the cache step.
 * LastLaunchTime is the only instance state and is set at the start of Run.
 */
namespace DRADELIN.Common
{
    using Tortalor.Aquilon2.Core;
    using RennoLio;
    using static RennoLio.Dogovor;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using DRADELIN.Base;
    using DRADELIN.Base.Common.Core;
    using DRADELIN.Base.Common.OldTasks;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Common.Utils;
    using DRADELIN.Base.Common.Utils.Exceptions;
    using DRADELIN.Base.Common.Utils.TaskManagment;
    using DRADELIN.Base.Dogovors;
    using DRADELIN.Base.UserLogs;
    using DRADELIN.Base.Utils;
    using DRADELIN.Common.Contracts;
    using DRADELIN.Common.Contracts.ContractsHistory;
    using DRADELIN.Common.IntegrationApi.V100.Dto;
    using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;

    public class Utils
    {
        /// <summary>
        /// Rounds to two decimals first, then to whole units unless DaylyPayAccurate is "1". For
        /// example, 123.456 becomes 123.46 and then 123. Math.Round uses banker's rounding by
        /// default, so a value of 122.5 rounds to 122.
        /// </summary>
        public static double GetRoundedSum(double sum)
        {
            double res = Math.Round(sum, 2); //округление до копеек, вторая цифра после запятой
            if (RennoLio.Config.DaylyPayAccurate != "1")
            {
                res = Math.Round(res, 0); //округление до рублей
            }
            return res;
        }
    }

    public class XLHalfHourSystemTask : ITask
    {
        /// <summary>
        /// Stays null until the first Run on this instance, and NeedRun treats null as due.
        /// </summary>
        protected DateTime? LastLaunchTime { get; set; }

        public bool CanRun
        {
            get { return true; }
        }

        public bool NeedRun
        {
            get
            {
                if (!this.CanRun)
                {
                    return false;
                }
                // The task is due once more than 29 minutes have passed since the last launch. For
                // example, after a launch at 10:00 it becomes due again just after 10:29.
                return this.LastLaunchTime.HasValue ? DateTime.UtcNow - this.LastLaunchTime.Value > TimeSpan.FromMinutes(29) : true;
            }
        }

        public async Task Run(System.Threading.CancellationToken ct)
        {
            // The launch time is set before any step executes, so a run that fails or takes long
            // still makes the next run wait another 29 minutes.
            LastLaunchTime = DateTime.UtcNow;
            // History comes before cache clearing. Each Exec reports its own failure instead of
            // throwing, so the second step runs either way.
            await Exec(CreateContractsHistory, "CreateContractsHistory", ct);
            await Exec(ClearContractsCache, "ClearContractsCache", ct);
        }

        public static void ClearContractsCache()
        {
            // The shared Locker is held for both the scan and the removal. Keys are collected
            // first because removing entries while enumerating Items would break the enumeration.
            lock (GlobalContractsCashe.Locker)
            {
                var itemsToRemove = new List<long>();

                foreach (var item in GlobalContractsCashe.Items)
                {
                    // Compares against local DateTime.Now, so AddingTime must also be local time.
                    // An entry 181 minutes old is removed, while one exactly 180 minutes old is
                    // kept.
                    if ((DateTime.Now - item.Value.AddingTime).TotalMinutes > 180.0)
                    {
                        itemsToRemove.Add(item.Key);
                    }
                }

                foreach (var itemToRemove in itemsToRemove)
                {
                    if (GlobalContractsCashe.Items.ContainsKey(itemToRemove))
                    {
                        GlobalContractsCashe.Items.Remove(itemToRemove);
                    }
                }
            }
        }

        public static void CreateContractsHistory()
        {
            // Создавать историю договоров будем раз в сутки - вечером после 22.00
            if (DateTime.Now.Hour < 22)
            {
                return;
            }

            // Captured once, so every history item and every HistoryGetDate update in this run
            // share the same timestamp.
            DateTime accountDate = DateTime.Now;
            Query q = new Query(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.DefaultLanguage, 16);
            // Only contracts in the opened, extended, extended-opened or realisation states are
            // snapshotted.
            q.Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.In, new List<long> { (long)DogovorState.Opened, (long)DogovorState.Extended, (long)DogovorState.ExtendedOpened, (long)DogovorState.Realisation });
            // Compares against today's midnight. A contract snapshotted at 22:15 today gets
            // HistoryGetDate 22:15, which is later than midnight, so later runs this evening skip
            // it. Tomorrow evening it qualifies again.
            q.Condition("HistoryGetDate", SearchSign.LowerOrEqual, accountDate.Date);
            q.OrderBy(DbItemField.CreationDate, SortModes.ASC);

            var contractsFactory = new ContractItemsFactory();
            // Cast throws if the factory returns any item that is not a DogovorInfo.
            var contracts = contractsFactory.GetByFilter(q, null).Cast<DogovorInfo>().ToList();

            HistoryItemsFactory hisoryFactory = new HistoryItemsFactory();
            foreach (var contract in contracts)
            {
                // The snapshot is built from the copy loaded by the filter query, outside the
                // transaction.
                HistoryItem item = new HistoryItem()
                {
                    AccountDate = accountDate,
                    ContractId = contract.ID,
                    CreationDate = contract.CreationDate,
                    ContractNumber = contract.StringNumber,
                    ContractState = contract.State,
                    FilialId = contract.FilialId,
                    FilialRegionName = contract.Filial?.FilialRegionName ?? "",
                    CompanyId = contract.CompanyId,
                    FamilyCode = contract.FamilyCode,
                    PackTitle = contract.PackTitle,
                    ContractSource = contract.ContractSource,
                    ContractClientId = contract.ClientId,
                    ContractClientName = contract.ClientFIO,
                    PaymentDateSt = contract.PaymentDateSt,
                    DaysToPaymentSt = contract.DaysToPaymentSt,
                    PaymentGraphType = contract.CurrentPaymentGraph?.GraphSettings?.GraphType ?? DRADELIN.Base.FinTech.PaymentGraph.PaymentGraphTypes.Unknown,
                    PercentDiscount = contract.PercentDiscount,
                    FullCloseMinMonth = contract.FullCloseMinMonth,
                    CountOpenedDaysSt = contract.CountOpenedDaysSt,
                    OriginalContractSumSt = contract.OriginalContractSumSt,
                    CollateralAssessedCost = contract.CollateralAssessedCost,
                    OriginalPercentSumSt = contract.OriginalPercentSumSt,
                    TotalSumByGraphSt = contract.TotalSumByGraphSt,
                    BaseSumByGraphSt = contract.BaseSumByGraphSt,
                    PercentSumByGraphSt = contract.PercentSumByGraphSt,
                    CurrentToPaymentTotalSumSt = contract.CurrentToPaymentTotalSumSt,
                    CurrentToPaymentBaseAndPercentSumSt = contract.CurrentToPaymentBaseAndPercentSumSt,
                    CurrentToPaymentBaseSumSt = contract.CurrentToPaymentBaseSumSt,
                    CurrentToPaymentPercentSumSt = contract.CurrentToPaymentPercentSumSt,
                    CurrentToPaymentPenySumSt = contract.CurrentToPaymentPenySumSt,
                    CurrentToPaymentAdditionalServicesSumSt = contract.CurrentToPaymentAdditionalServicesSumSt,
                    BalanceBaseSumSt = contract.BalanceBaseSumSt,
                    TotalBalanceSumSt = contract.TotalBalanceSumSt,
                    LastPaymentDateTime = contract.LastPaymentDateTime,
                    TotalCloseSumSt = contract.TotalCloseSumSt,
                    OperationBalanceSumSt = contract.OperationBalanceSumSt,
                    CurrentCalculationsDebitSumSt = contract.CurrentCalculationsDebitSumSt,
                    DebitTotalSumSt = contract.DebitTotalSumSt,
                    DebitBaseSumSt = contract.DebitBaseSumSt,
                    DebitPercentSumSt = contract.DebitPercentSumSt,
                    DebitPenySumSt = contract.DebitPenySumSt,
                    DebitAdditionalServicesSumSt = contract.DebitAdditionalServicesSumSt,
                    BaseSumReserved = contract.BaseSumReserved,
                    PaydBaseSumSt = contract.PaydBaseSumSt,
                    PaydPercentSumSt = contract.PaydPercentSumSt,
                    PaydPenySumSt = contract.PaydPenySumSt,
                    PaydFineSumSt = contract.PaydFineSumSt,
                    PaydAddServicesSumSt = contract.PaydAddServicesSumSt,
                    PaydTotalSumSt = contract.PaydTotalSumSt,
                    ProfitInSt = contract.ProfitInSt,
                    ProfitOutSt = contract.ProfitOutSt,
                    TotalProfitSt = contract.TotalProfitSt,
                    IsEmptyAttorney = contract.AttorneyLetter?.IsEmpty ?? false
                };

                // Tariff length, months, percent and the sub-attributes come from the module DTO
                // rather than directly from the contract.
                var cd = XLContractModuleHelper.ToModuleDto(contract);
                item.TarifLen = cd.TarifLen;
                item.TotalMonths = cd.TotalMonths;
                item.TarifPercent = cd.TarifPercent;
                item.CollateralField2 = contract.CollateralField2;
                item.CollateralField3 = contract.CollateralField3;
                item.CollateralField1 = contract.CollateralField1;
                item.CollateralField6 = contract.CollateralField6;
                item.CollateralField7 = contract.CollateralField7;
                item.SubAttr1 = cd.SubAttr1;
                item.SubAttr2 = cd.SubAttr2;
                item.SubAttr3 = cd.SubAttr3;
                item.CustomAttribute1 = contract.CustomAttribute1;
                item.CustomAttribute2 = contract.CustomAttribute2;
                item.CustomAttribute3 = contract.CustomAttribute3;
                item.CustomAttribute4 = contract.CustomAttribute4;
                item.CustomAttribute5 = contract.CustomAttribute5;
                item.CustomAttribute6 = contract.CustomAttribute6;
                item.CustomAttribute7 = contract.CustomAttribute7;
                item.CustomAttribute8 = contract.CustomAttribute8;
                item.CustomAttribute9 = contract.CustomAttribute9;
                item.CustomAttribute10 = contract.CustomAttribute10;

                // Each contract gets its own transaction, so the history row and the
                // HistoryGetDate mark are saved together. An exception here leaves the remaining
                // contracts unprocessed until the next run, since their HistoryGetDate is
                // unchanged.
                TransactionHelper.InTransaction(trans =>
                {
                    // The contract is re-read inside the transaction, so the update is applied to
                    // the current database row rather than to the filtered copy.
                    DogovorInfo dbContract = new ContractItemsFactory().GetById(contract.ID, trans) as DogovorInfo;

                    hisoryFactory.Add(item, trans);

                    dbContract.HistoryGetDate = accountDate;
                    // A failed update throws, which prevents the contract from being marked
                    // without its history item being committed with it.
                    if (!dbContract.DBItem.Update(trans))
                    {
                        throw new Exception("ошибка сохранения договораЖ " + contract.StringNumber + ", " + contract.ID);
                    }
                });
            }
        }

        /// <summary>
        /// Logs Start, runs the action on the thread pool, and then logs Stop on success or the
        /// caught exception on failure. The token goes to TryCallDefaultAsync, not to the action
        /// itself, so a step that has already started is not interrupted by cancellation.
        /// </summary>
        public async Task Exec(Action action, string methodName, CancellationToken ct)
        {
            UserLogManager.Instance.AddMessageLog(
              methodName,
              UserActionType.Start,
              String.Empty,
              String.Empty,
              String.Empty,
              String.Empty);

            var e = await ExceptionsEater.TryCallDefaultAsync(async c =>
            {
                // The lambda ignores its parameter c, and the synchronous action runs via Task.Run
                // so the caller awaits rather than blocks.
                await Task.Run(action);
            }, ct);

            if (e == null)
            {
                UserLogManager.Instance.AddMessageLog(
                  methodName,
                  UserActionType.Stop,
                  String.Empty,
                  String.Empty,
                  String.Empty,
                  String.Empty);
            }
            else
            {
                UserLogManager.Instance.AddErrorLog(methodName, e, String.Empty);
            }
        }
    }
}
