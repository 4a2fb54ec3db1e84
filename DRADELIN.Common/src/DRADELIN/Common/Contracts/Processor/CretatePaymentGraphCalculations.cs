/*
 * Records a payment on a contract's payment graph inside one transaction. It feeds the paid sum
 * and date into the contract's "IncomeContractWithComission" calculation. It then builds a new
 * expected-payments graph, or uses one the caller passes in, and creates an OFS sub-operation
 * typed by cash or cashless source. Next it moves the due dates of other graph tasks that changed
 * today. When `setFullCloseAviableFlag` is set and the graph lacks the full-close flag, a contract
 * flag is set before the operation is created and a removal request follows the task updates. The
 * fact date becomes `accountDate` through `DateTools.AppenCurrentTimeToDate`, and every dated step
 * uses it.
 */
namespace DRADELIN.Common.Contracts.Processor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.Data.SqlClient;

    using Tortalor.KORM;
    using Tortalor.Aquilon2.Core;

    using OBBELOR.Libs;

    using DRADELIN.Base.Dogovors;
    using DRADELIN.Validator.Validation;
    using DRADELIN.Base.Common;
    using DRADELIN.Base.Filials;
    using DRADELIN.Base.FinTech.PaymentGraph;
    using DRADELIN.Base.Money;
    using DRADELIN.Base.Calculations;
    using DRADELIN.Base.AddServices;
    using DRADELIN.Base.PaymentCategories;
    using DRADELIN.Base.Clients;
    using DRADELIN.Base.Payments;
    using DRADELIN.Base.Operations;
    using DRADELIN.Base.Flags;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.UserLogs;
    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Utils;

    public class CretatePaymentGraphCalculations
    {
        /// <summary>
        /// Returns the operation created by `CreateSubTask`. `timeLog` receives the string the
        /// transaction lambda returns. A non-null `externalNewGraph` replaces the graph that would
        /// otherwise be built from the contract. `needTimeLog` only adds a fixed line to the
        /// section log.
        /// </summary>
        public static Operation Execute(long userId, string userName, long currentUserFilial, long documentsSignUserID, DateTime _factOperationDate, ActualPaymentSourceTypes actualSource,
            long contractId, KassaPaymentInfo paymentInfo, string operationComment, bool setFullCloseAviableFlag, IDbTransaction transaction,
            out string timeLog, bool needTimeLog = false, PaymentGraphInfo externalNewGraph = null)
        {
            DateTime now = DateTime.Now;

            timeLog = "";

            Operation _operation = null;
            // Only the CashPoint source counts as cash. Every other `ActualPaymentSourceTypes`
            // value takes the cashless operation type, values and processing flag below.
            bool isKassa = actualSource == ActualPaymentSourceTypes.CashPoint;

            OperationBigDataItem bdItem = null;
            
            // One timestamp is shared by the calculation inputs, the calculation properties, the
            // new graph and the operation.
            DateTime accountDate = DateTools.AppenCurrentTimeToDate(_factOperationDate);

            timeLog = TransactionHelper.InTransaction<string>(t =>
            {
                    #region Расчет графика оплат

                    string log = "";

                    // These named inputs go to `icomp.Execute`. The same sum and date are also
                    // written as properties onto the calculation's last result below.
                    Dictionary<string, AutoCalculationValue> valuesDict = new Dictionary<string, AutoCalculationValue>();
                    valuesDict.Add("paymentSum", new AutoCalculationValue(paymentInfo.CurrentSum));
                    valuesDict.Add("isPaid", new AutoCalculationValue(true));
                    valuesDict.Add("factDate", new AutoCalculationValue(accountDate));
            
                    var contract = new ContractItemsFactory().GetById(contractId, t) as RennoLio.Dogovor.DogovorInfo;
                    // A missing contract, or one that is not the concrete contract type (the `as`
                    // cast yields null), stops the payment with an exception.
                    if (contract == null)
                    {
                        throw new Exception("договор CompanyId=" + contractId + " не найден");
                    }

                    contract = new ContractItemsFactory().GetById(contractId, t) as RennoLio.Dogovor.DogovorInfo;

                    WorkpaperCalculationCompilator icomp = new WorkpaperCalculationCompilator(contract, "IncomeContractWithComission");

                    // When the calculation already has a result, its `paymentSum` and `factDate`
                    // task properties are overwritten with this payment's values. That result's
                    // big-data item is then loaded so it can be closed after the run. With no
                    // earlier result, `bdItem` stays null.
                    if (icomp.LastResult != null)
                    {
                        DbValue bdcalcvalue = new DbValue();
                        bdcalcvalue.Parent = icomp.LastResult.DBItem;
                        bdcalcvalue.Key = "PROPERTY_102";
                        bdcalcvalue.ObjectType = DbObjectType.PRP;
                        bdcalcvalue.ObjectValue = paymentInfo.CurrentSum.ToString();
                        icomp.LastResult.SetTaskProperty("paymentSum", bdcalcvalue);

                        DbValue bdcalcvalue2 = new DbValue();
                        bdcalcvalue2.Parent = icomp.LastResult.DBItem;
                        bdcalcvalue2.Key = "PROPERTY_103";
                        bdcalcvalue2.ObjectType = DbObjectType.PRP;
                        bdcalcvalue2.DateProperty = accountDate;
                        icomp.LastResult.SetTaskProperty("factDate", bdcalcvalue2);

                        bdItem = new OperationBigDataFactory().GetById(icomp.LastResult.ID, t);
                    }

                    // Calculation errors come back in `LastError` and are rethrown, which ends the
                    // lambda before the graph or operation is touched.
                    CalculationResult res = icomp.Execute(valuesDict, t);
                    if (res.LastError != null)
                    {
                        throw res.LastError;
                    }

                    // The earlier result's item gets an end time and is filed under the Operation
                    // relation in the contract payment-graph context.
                    if (bdItem != null)
                    {
                        bdItem.EndTime = DateTime.Now;
                        BigDataPartitioner bdParsing = new BigDataPartitioner(t);
                        bdParsing.Add(bdItem, RelatedTypes.Operation, context: ContextTypes.Contract_PaymentGraph);
                    }

                    PaymentGraphInfo _newGraph;
                    // A graph supplied by the caller is used as is. Otherwise a new
                    // expected-payments graph is built for `accountDate` on `t`.
                    if (externalNewGraph == null)
                    {
                        _newGraph = WorkpaperPaymentGraph.CreateExpectedPaymentsGraph(contract, accountDate, t, path: "WPPayOFS");
                    }
                    else
                    {
                        _newGraph = externalNewGraph;
                    }

                    // The contract the operation is created for comes from the calculation's
                    // big-data item, not from the contract loaded at the top.
                    RennoLio.Dogovor.DogovorInfo contractInfo = (RennoLio.Dogovor.DogovorInfo)(bdItem.GetDogovorInfo(t));
                    if (contractInfo == null)
                    {
                        throw new Exception("не найден договор для операции ОФС");
                    }

                    // True when the graph has no flag whose template id is the full-close code,
                    // that is, when zero such flags are found.
                    bool isFullCloseAviableFlagToAdd = _newGraph.FlagsList().Where(f => f.TemplateId == RennoLio.Config.PaymentGraph.FullCloseContractAviableFlagCode).Count() == 0;

                    // The same two conditions gate the removal block after the task updates, so
                    // both blocks run or neither does.
                    if (setFullCloseAviableFlag == true && isFullCloseAviableFlagToAdd == true)
                    {
                        var fields = new List<DRADELIN.Validator.Validation.FieldValidResult> {
                                        new FieldValidResult { FieldCode = "flagId",   Value = RennoLio.Config.PaymentGraph.FullCloseContractAviableFlagCode.ToString()}
                                    };

                        string msgInfo = "действие: договор: " + contract.ID + " №: " + contract.StringNumber;

                        Exception setFlagException;
                        bool setResult = Base.Contracts.Processors.Common.SetContractFlag.Process(contract.ID, userId, userName, fields, true, t, out setFlagException);

                        // After the contract flag is set and logged, any matching flags are
                        // dropped from the in-memory graph list. `ToList` copies them first, so
                        // removal does not disturb the enumeration.
                        LogManager.WriteSectionPart(msgInfo + " по ежемесячному отказу установлен флаг договор полностью закроем", "WPPayOFS");

                        // исключаем случай установки флага при полном закрытии договора
                        _newGraph.FlagsList().Where(f => f.TemplateId == RennoLio.Config.PaymentGraph.FullCloseContractAviableFlagCode).ToList().ForEach(
                            flag => _newGraph.FlagsList().Remove(flag));
                    }

                    // Cash and cashless payments, by the caller's source, get different operation
                    // types and different debit and credit values: cash uses 0 and 1, cashless uses
                    // 1 and 55.
                    WorkpaperOperations.CreateSubTask(out _operation, isKassa ? OFSOperationTypes.OFSCategory : OFSOperationTypes.OFSCategoryCashless, accountDate, contractInfo,
                        currentDogovorSum: contractInfo.ContractSum, debut: isKassa == true ? 0 : 1, credit: isKassa == true ? 1 : 55, filial: bdItem.DocFilial());
                    // The flag follows the same source argument as the operation type above.
                    _operation.NeedKassaProcessing = isKassa; 
                    // `_operation.Id` is read just after this call to leave the new operation's
                    // own graph item out of the loop.
                    _operation.Specify();   

                    // Graph items other than the new operation's own are handled.
                    foreach (PaymentGraphItem paid in _newGraph.Items.Where(x => x.OperationId != _operation.Id).ToList())
                    {
                        // Only items whose `DateChanged` equals today's calendar date, by the
                        // clock rather than `accountDate`, are acted on. Type 4 and type 5 items
                        // get their task's expiration set to the item's `PaymentDate`. Any other
                        // type is only logged.
                        LogManager.WriteSectionPart("(CostSale) прооверка новых ПДП == ID: " + paid.ExpPayTaskId() + ", Type: " + paid.ExpPayTaskTypeId() + ", DateChanged = " + paid.DateChanged(), "WPPayOFS", 1);
                        if (paid.DateChanged() == DateTime.Now.Date)
                        {
                            if (paid.ExpPayTaskTypeId() == 4)
                            {
                                // Each task is reloaded on `t` and saved right away. A single
                                // failed save throws and ends the whole payment.
                                var op = new OperationItemsFactory().GetById(paid.ExpPayTaskId(), t);

                                op.SetExpirationDate(paid.PaymentDate);
                                op.AsDate(bdItem);
                                LogManager.WriteSectionPart("-- Установка сроков выполнения --", "WPPayOFS", 1);
                                if (op.Update(t) == false)
                                {
                                    throw new Exception("Ошибка сохранения операции изменения срока выполнения оставшихсоя ПДП по ID: " + op.Id);
                                }
                            }
                            else if (paid.ExpPayTaskTypeId() == 5)
                            {
                                // Type 5 tasks also carry their TimeShift child, if one exists, to
                                // the same payment date.
                                var opOFSRetry = new OperationItemsFactory().GetById(paid.ExpPayTaskId(), t);

                                opOFSRetry.SetExpirationDate(paid.PaymentDate);
                                opOFSRetry.AsDate(bdItem);

                                LogManager.WriteSectionPart("-- Установка сроков выполнения --", "WPPayOFS", 1);
                                if (opOFSRetry.Update(t) == false)
                                {
                                    throw new Exception("Ошибка сохранения операции изменения срока выполнения оставшихсоя ПДП по ID: " + opOFSRetry.Id);
                                }

                                // A missing child is skipped. A child that fails to save throws
                                // with the parent's id in the message.
                                var childOperation1 = opOFSRetry.GetChild(OperationBigDataTypes.TimeShift);

                                if (childOperation1 != null)
                                {
                                    childOperation1.SetExpirationDate(paid.PaymentDate);

                                    childOperation1.AsDate(bdItem);

                                    LogManager.WriteSectionPart("-- Установка сроков выполнения дочерней задачи --", "WPPayOFS", 1);
                                    if (childOperation1.Update(t) == false)
                                    {
                                        throw new Exception("Ошибка сохранения дочерней операции изменения срока выполнения оставшихсоя ПДП по ID родительской задачи: " + opOFSRetry.Id);
                                    }
                                }
                            }
                        }
                    }

                    // Runs only when the flag was set above. It sends `RemoveContractFlag` one
                    // field with value 0, and its result and out error are not inspected.
                    if (setFullCloseAviableFlag == true && isFullCloseAviableFlagToAdd == true)
                    {
                        var fields = new List<DRADELIN.Validator.Validation.FieldValidResult> {
                            new FieldValidResult { FieldCode = "flagID",   Value=0.ToString()}
                        };

                        string msgInfo = "действие: договор: " + contract.ID + " №: " + contract.StringNumber;

                        Exception removeFlagException;

                        bool result = Base.Contracts.Processors.Common.RemoveContractFlag.Process(contract.ID, userId, userName, fields, true, t, out removeFlagException);

                        LogManager.WriteSectionPart(msgInfo + " по ежемесячному отказу снят флагом, возможном полное закрытие договора", "WPPayOFS");
                    } 

                    // `needTimeLog` writes only this fixed marker line to the section log.
                    if (needTimeLog == true)
                    {
                        LogManager.WriteSectionPart("WPPayOFS: WPCheckStandalonePDPs change EventResultValues4: ", "WPPayOFS");
                    }

                    return log;

                    #endregion  Расчет графика оплат
            }, transaction);

            // `_operation` is set inside the lambda through `CreateSubTask`'s out parameter and
            // read here after `InTransaction` returns.
            return _operation;
        }
    }
}
