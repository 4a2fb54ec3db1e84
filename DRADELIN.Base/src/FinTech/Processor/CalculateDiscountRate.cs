/*
 * Computes a contract's discount rate as an XIRR over the cash flow of its payment graph and
 * writes the rate onto the contract. Execute builds the current graph from the contract's
 * operations, loading them when they are not supplied, and turns it into a discount flow. When the
 * real XIRR cannot be used, it falls back to a default XIRR taken from the graph stored with the
 * opening operation. The resulting rate goes through SetRateDataToContract, either on the contract
 * passed in or on a contract reloaded by ID and saved inside a transaction.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Operations;

namespace DRADELIN.Base.FinTech.Processor
{
    /// <summary>
    /// Расчет ставки дисконтирования
    /// </summary>
    public class CalculateDiscountRate
    {
        /// <summary>
        /// Выполнение расчета
        /// </summary>
        /// <param name="contract">договор</param>
        /// <param name="contractOperations">операции по договору</param>
        /// <param name="needUpdate">сохранить ставку в договоре в бд</param>
        /// <param name="transaction">транзакция</param>
        /// <returns>договор с установленной ставкой</returns>
        public static BaseDogovor Execute(BaseDogovor contract, List<Operation> contractOperations, bool needUpdate, System.Data.IDbTransaction transaction)
        {
            BaseDogovor result = null;

            if (contract == null)
            {
                throw new Exception("объект договора не задан во входящем параметре");
            }

            // Contracts without a payment graph are returned unchanged, with no rate set.
            if (contract.IsPaymentGraphContract)
            {
                double rate = 0;
                PaymentGraphInfo currentPaymentGraph = null;

                if (contractOperations == null)
                {
                    // Operations are loaded only when the caller passed null. An empty list is
                    // kept as it is and leads to the clone branch below.
                    contractOperations = TransactionHelper.InTransaction(t => contract.GetContractOperations(false, t), transaction);
                }

                if (contractOperations.Count > 0)
                {
                    // The graph is built as of DateTime.Now, so repeated runs on the same contract
                    // can give different rates.
                    currentPaymentGraph = PaymentGraphInfo.BuildCurrentPaymentGraph(contract, DateTime.Now, contractOperations, transaction, null);
                    if (currentPaymentGraph == null)
                    {
                        throw new Exception("не удалось получить объект суммарного графика платежей");
                    }
                }
                else
                {
                    // With no operations there is nothing to rebuild from, so the flow comes from
                    // the result of CloneGraph on the contract's current graph.
                    currentPaymentGraph = contract.CurrentPaymentGraph.CloneGraph();
                }

                // The close operation may be absent, and it is then passed on as null.
                var closeContractOperation = contractOperations.FirstOrDefault(x => x.OperationType == OperationTypes.CloseContract);
                List<DiscountFlowItem> discountFlow = currentPaymentGraph.GetDicountFlow(closeContractOperation, contract.CollateralAssessedCost);

                bool needDefXirr = false;
                try
                {
                    JsonConvert.SerializeObject(discountFlow, Config.JsonDateFormatSettings);

                    // XIRR is attempted only with more than two flow items. The rate is rounded to
                    // six decimals, and a zero or negative result is treated as unusable, like a
                    // flow that is too short.
                    if (discountFlow.Count > 2)
                    {
                        rate = Math.Round(XIRR.CalculateXIRR(discountFlow), 6);
                        if (rate <= 0)
                        {
                            needDefXirr = true;
                        }
                    }
                    else
                    {
                        needDefXirr = true;
                    }
                }
                catch (Exception e)
                {
                    // An ArgumentException propagates to the caller. Any other exception in the
                    // XIRR path switches to the default rate instead.
                    if (e is ArgumentException)
                    {
                        throw e;
                    }
                    else
                    {
                        needDefXirr = true;
                    }
                }

                if (needDefXirr)
                {
                    PaymentGraphInfo sumPaymentGraph = null;
                    Operation openContractOperation = contractOperations.FirstOrDefault(x => x.OperationType == OperationTypes.OpenContract);
                    if (openContractOperation != null)
                    {
                        // The opening operation's data is read inline, or from the big-data store
                        // when BigDataId is positive, and is then parsed as a PaymentGraphInfo.
                        string operationData = openContractOperation.CurrentData;

                        if (openContractOperation.BigDataId > 0)
                        {
                            operationData = new OperationBigDataFactory().GetById(openContractOperation.BigDataId, transaction).CurrentData;
                        }

                        if (!string.IsNullOrEmpty(operationData))
                        {
                            sumPaymentGraph = JsonConvert.DeserializeObject(operationData, typeof(PaymentGraphInfo), Config.JsonDateFormatSettings) as PaymentGraphInfo;
                        }
                        else
                        {
                            // Without opening data, the contract's current graph is used.
                            sumPaymentGraph = contract.CurrentPaymentGraph;
                        }
                    }
                    else
                    {
                        sumPaymentGraph = contract.CurrentPaymentGraph;
                    }

                    if (sumPaymentGraph != null)
                    {
                        // The default rate depends only on the number of graph items and the begin
                        // date of the first item.
                        rate = Math.Round(XIRR.GetDefaultXirr(sumPaymentGraph.Items.Count, sumPaymentGraph.Items[0].IntervalBeginDate), 6);
                    }
                }


                // A rate that is still not positive after both attempts ends in an exception. This
                // includes the case where no fallback graph was found.
                if (rate > 0)
                {
                    if (needUpdate)
                    {
                        TransactionHelper.InTransaction(delegate (System.Data.IDbTransaction t)
                        {
                            // The contract is reloaded by ID inside the transaction, and that
                            // instance is updated and returned. The contract passed in is not
                            // changed in this branch.
                            BaseDogovor updateContract = new ContractItemsFactory().GetById(contract.ID, t);
                            SetRateDataToContract(updateContract, rate);
                            if (!updateContract.DBItem.Update(t))
                            {
                                throw new Exception("не удалось сохранить договор");
                            }
                            result = updateContract;
                        }, transaction);
                    }
                    else
                    {
                        SetRateDataToContract(contract, rate);
                        result = contract;
                    }
                }
                else
                {
                    throw new Exception("не удалось рассчитать ставку дисконтирования");
                }
            }
            else
            {
                result = contract;
            }

            return result;
        }

        /// <summary>
        /// Установка ставки дисконтирования в договор и его график платежей
        /// </summary>
        /// <param name="contract">договор</param>
        /// <param name="rate">ставка дисконтирования</param>
        protected static void SetRateDataToContract(BaseDogovor contract, double rate)
        {
            contract.DiscountRateSt = Convert.ToDecimal(rate);
            contract.CurrentPaymentGraph.DiscountRate = rate;
            // Assigning the property to itself runs its setter again after DiscountRate was
            // changed on the graph.
            contract.CurrentPaymentGraph = contract.CurrentPaymentGraph;
        }
    }
}
