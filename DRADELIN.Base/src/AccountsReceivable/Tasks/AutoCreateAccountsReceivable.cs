/*
 * Creates accounts receivable records for contracts that are in debt or overdue. Run reads the
 * Config values, which Config.Init must already have loaded. It continues only when the feature is
 * on, the deal type exists and a positive threshold is set. It then builds a contract filter: a
 * state condition that depends on the project type, no linked record yet, and either threshold
 * met. Inside one transaction it saves one new record per matching contract. Any exception is
 * caught and written to the user log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Base.AccountsReceivable.Tasks
{
    /// <summary>
    /// Таск на автоматическое создание делопроизводства для договоров с отрицательным балансом
    /// </summary>
    public class AutoCreateAccountsReceivable
    {
        /// <summary>
        /// Идентификатор поля статуса договора
        /// </summary>
        private const long ContractStateFieldId = 48L;

        public static void Run()
        {
            // Catches any exception from the whole body into the exception variable instead of
            // letting it propagate.
            ExceptionsEater.TryCallDefault(
                action: () =>
                {
                    
                    // Проверим конфиг объектов на включенность
                    bool isEnable = Config.IsEnableAutoCreateAccountsReceivable == @"1";
                    
                    // Проверка на вид задолженности
                    long dealTypeId = Config.DealTypeIdAccountsReceivable.GetLong();
                    // A null result stops the run.
                    DealType dealType = new DealTypeFactory().GetById(id: dealTypeId);
                    
                    // Если конфиг и вид задолженности разрешают создание, то идем дальше
                    if (isEnable && dealType != null)
                    {
                        // Определяем необходимые конфиг-ключи и параметры создания делопроизводства
                        decimal sumAfterAccountsReceivableAutoCreate = Config.SumAfterAccountsReceivableCreate.GetDecimal();
                        long countDaysOfOverdue = Config.CountDayOfOverdue.GetLong();
                        
                        // With both thresholds at zero or below, the OR group below would have no
                        // conditions, so nothing is done.
                        if (sumAfterAccountsReceivableAutoCreate > 0 || countDaysOfOverdue > 0)
                        {
                            // The filter query and every CreateOrUpdate call share the same
                            // transaction.
                            TransactionHelper.InTransaction(
                                action:
                                    transaction =>
                                    {
                                        var contractFilter = new ContractItemsFactory().CreateNewFilter();

                                        // The state condition depends on the project type. Other
                                        // project types get no state condition.
                                        if (Base.Config.CurrentProjectType == Strategy.ProjectType.XAuto)
                                            contractFilter.Condition(ContractStateFieldId, SearchSign.Lower, 9L);

                                        if (Base.Config.CurrentProjectType == Strategy.ProjectType.XLombard)
                                            contractFilter.Condition(
                                                ContractStateFieldId,
                                                SearchSign.In,
                                                new List<long>()
                                                {
                                                    8L,
                                                    11L,
                                                    18L,
                                                    50L
                                                });

                                        // Only contracts with an AccountsReceivableId at or below
                                        // zero qualify.
                                        contractFilter.Condition(nameof(BaseDogovor.AccountsReceivableId), SearchSign.LowerOrEqual, 0);

                                        // A separate OR group, so meeting either threshold is
                                        // enough. For example, with a sum of 1000 and 30 days, a
                                        // contract qualifies when OperationBalanceSumSt ≤ -1000 or
                                        // DaysToPaymentSt ≤ -30.
                                        var conditions = new ContractItemsFactory().CreateNewFilter();
                                        conditions.Or();
                                        
                                        // Если задана сумма, привязка идет по ней
                                        if (sumAfterAccountsReceivableAutoCreate > 0)
                                            conditions.Condition("OperationBalanceSumSt", SearchSign.LowerOrEqual, (-1)*sumAfterAccountsReceivableAutoCreate);
                                        // Если задано количество дней, привязка происходит по задержке дней
                                        if (countDaysOfOverdue > 0)
                                            conditions.Condition("DaysToPaymentSt", SearchSign.LowerOrEqual, (-1)*countDaysOfOverdue);
                                        
                                        // Combines the base conditions and the threshold group
                                        // with AND.
                                        contractFilter = contractFilter.And(conditions);

                                        // ToList loads all matches before any record is created.
                                        List<BaseDogovor> contracts = new ContractItemsFactory().GetByFilter(contractFilter, transaction).ToList();
                                        foreach (var contract in contracts)
                                        {
                                            var ar = new AccountsReceivable();
                                            ar.AccountContractId = contract.ID;
                                            ar.AccountClientId = contract.ClientId;
                                            ar.AccountClientFIO = contract.ClientFIO;
                                            ar.AccountContractStringNumber = contract.StringNumber;
                                            ar.AccountingDate = DateTime.Now;
                                            ar.Status = AccountReceivableStates.New;
                                            // Turns the negative balance into a positive debt, so
                                            // -1500 gives 1500. A contract that matched on days
                                            // only may have a balance of zero or above, which
                                            // gives zero or less.
                                            ar.SumN = contract.OperationBalanceSumSt * -1;
                                            // The second sum starts equal to the first.
                                            ar.SumT = ar.SumN;
                                            ar.DealTypeId = dealType.ItemID;
                                            // Takes the deal type's SalesSteps through CloneInfo.
                                            ar.SalesSteps = dealType.SalesSteps.CloneInfo();
                                            // When the global flag is not "1", IsSyncSumDebit
                                            // keeps its default value.
                                            if (Config.IsSyncSumDebit == "1")
                                                ar.IsSyncSumDebit = Config.IsSyncSumDebitInContract == "1";

                                            var accountsReceivableFactory = new AccountsReceivableFactory();
                                            // Saved through the shared transaction.
                                            accountsReceivableFactory.CreateOrUpdate(accountsReceivable: ar, transaction: transaction);
                                        }
                                    });
                        }
                    }
                },
                exceptionReturn: out var exception
            );

            if (exception != null)
            {
                // Logs only the exception message under a fixed title.
                UserLogManager.Instance.AddErrorLog(
                    title: "AutoCreateAccountsReceivable",
                    error: "Ошибка автоматического создания делопроизводства для договоров с отрицательным балансом",
                    stackTrace: exception.Message);
            }
        }
    }
}
