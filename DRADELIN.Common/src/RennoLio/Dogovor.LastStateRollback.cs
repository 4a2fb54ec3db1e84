/*
 * Undoes the last operation on a contract by moving it from its current state back to an earlier
 * one. The caller creates LastStateRollback with the contract, the state to return to, an optional
 * JSON snapshot and the type of operation being undone, then calls RollBack inside a database
 * transaction. RollBack switches on the contract's current state and rewrites the state field,
 * balance flag and related fields, and in some states also payment graphs, prolongation lists, BSO
 * blanks or linked contracts. It recalculates balances and then relinks a completed request to the
 * contract. The enums declared after it describe ban periods and commission calculation, profit
 * and closed-period kinds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Tortalor.Aquilon2.Core;

using LANBEREX.Fields;
using Newtonsoft.Json;

using DRADELIN.Base;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserLogs;
using DRADELIN.Common;

using OBBELOR.Libs;

namespace RennoLio
{
    /// <summary>
    /// объекты для работы с договорами
    /// </summary>
    public partial class Dogovor
    {
        #region DogovorInfo
        /// <summary>
        /// класс описывает объект_договор
        /// </summary>
        public partial class DogovorInfo : BaseDogovor
        {
            internal sealed partial class LastStateRollback
            {
                /// <summary>
                /// The contract being rolled back. Every branch reads its current State, and most
                /// branches write to its DBItem properties.
                /// </summary>
                private readonly DogovorInfo contract;
                /// <summary>
                /// The state written back into the DogovorType field in most branches. The
                /// execution branch and the Loan/Commission filling branch write badDebt instead,
                /// and the old-format prolongationBan path writes execution.
                /// </summary>
                private readonly DogovorState prevState;
                /// <summary>
                /// An optional JSON snapshot of what the operation replaced, or null or empty when
                /// there is nothing to restore. Its shape depends on the branch: PaymentGraphInfo
                /// for execution and Extended, ContractPreviousSimpleData for prolongationBan, and
                /// CommissionContractInfo for a Commission contract in filling or Rejected.
                /// </summary>
                private readonly string prevData;
                /// <summary>
                /// Read only in the execution branch and the filling/Rejected branch. There it
                /// decides whether to force badDebt, rebuild the summary graph, or restore
                /// commission values.
                /// </summary>
                private readonly OperationTypes operationType;

                /// <summary>
                /// Only stores its arguments and checks none of them. All work and all validation
                /// happen later in RollBack, under the caller's transaction.
                /// </summary>
                internal LastStateRollback(DogovorInfo contract, DogovorState prevState, string prevData, OperationTypes operationType)
                {
                    this.contract = contract;
                    this.prevState = prevState;
                    this.prevData = prevData;
                    this.operationType = operationType;
                }

                /// <summary>
                /// Undoes the last operation on contract by state: every branch writes through
                /// transaction t, and any exception aborts the rollback before the request
                /// relinking at the end.
                /// </summary>
                internal void RollBack(IDbTransaction t)
                {
                    // Branches on the state the contract is in now, after the operation being
                    // undone, not on prevState. For example, a contract now Closed with prevState
                    // execution is reopened as execution.
                    switch (contract.State)
                    {
                        // KomissionClose below repeats these exact steps. Both set
                        // closedDogovorManager to -1, write prevState, mark the cash status false,
                        // reset property 78 to the system minimum date and recalculate.
                        case DogovorState.Closed:
                            // вернуть закрытый договор в текущие
                            contract.DBItem.AliasProperties["closedDogovorManager"].ObjectValue = -1;
                            // The state is stored as a long in the DogovorType column, so the enum
                            // is cast before assignment.
                            contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                            contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false;
                            contract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                            // Recalculation runs last in each branch so the balance is computed
                            // from fields that have already been restored.
                            contract.RecalcCurrentBalance(t, true, false);
                            break;
                        case DogovorState.KomissionClose:
                            // вернуть закрытый комиссионный договор в текущие
                            contract.DBItem.AliasProperties["closedDogovorManager"].ObjectValue = -1;
                            contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                            contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false;
                            contract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                            contract.RecalcCurrentBalance(t, true, false);
                            break;
                        case DogovorState.Realisation:
                            // Realisation leaves closedDogovorManager and property 78 as they are.
                            // Instead it clears the sale data through ResetSaledInfo before
                            // recalculating.
                            contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState; // переход к предыдущему статусу
                            contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false; //несбалансированный?
                            contract.ResetSaledInfo();
                            contract.RecalcCurrentBalance(t, true, false);
                            break;
                        case DogovorState.execution:
                            // The graph path needs a current graph plus either a snapshot or a
                            // cash payment on that graph. For example, a graph with an empty
                            // prevData and a null KassaPayment falls to the else branch and
                            // becomes badDebt.
                            if (contract.CurrentPaymentGraph != null &&
                                (!String.IsNullOrEmpty(this.prevData) || contract.CurrentPaymentGraph.KassaPayment != null))
                            {
                                contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false; //несбалансированный?
                                // A snapshot takes priority. Without one, the current graph is
                                // kept and only its cash payment is stripped.
                                if (!String.IsNullOrEmpty(this.prevData))
                                {
                                    // тут объект, для того чтобы восстановить конкретную информацию из json, считанного из бд
                                    PaymentGraphInfo restorePgi = ClonnableJsonObject.RestoreObject(this.prevData, typeof(PaymentGraphInfo), false) as PaymentGraphInfo;
                                    // A snapshot that cannot be restored as a PaymentGraphInfo
                                    // throws. This aborts the whole rollback before any
                                    // recalculation or request relinking.
                                    if (restorePgi != null)
                                    {
                                        // The cash payment is cleared before serialization, so the
                                        // stored paymentGraph JSON carries no cash payment.
                                        restorePgi.KassaPayment = null;
                                        contract.DBItem.AliasProperties["paymentGraph"].ObjectValue = restorePgi.Json;
                                        // Only this path copies the restored graph's settings sum
                                        // into OriginalContractSumSt. The Extended branch restores
                                        // the graph without it.
                                        contract.DBItem.AliasProperties["OriginalContractSumSt"].ObjectValue = restorePgi.GraphSettings.Summ;
                                    }
                                    else
                                        throw new SimpleErrorMessageException("ошибка восстановления предыдущего графика");
                                }
                                else
                                {
                                    // Mutates the live CurrentPaymentGraph object, which is
                                    // replaced at the end of this block anyway.
                                    contract.CurrentPaymentGraph.KassaPayment = null;
                                    contract.DBItem.AliasProperties["paymentGraph"].ObjectValue = contract.CurrentPaymentGraph.Json;
                                }

                                // Undoing a Recalc forces badDebt. Any other operation type leaves
                                // the DogovorType field unchanged in this branch.
                                if (this.operationType == OperationTypes.Recalc)
                                {
                                    contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.badDebt;
                                }
                                // The setting must equal the string "1". Any other value,
                                // including null, skips the summary graph rebuild.
                                if (this.operationType == OperationTypes.ExtendContract && Config.EnableSaveSummaryPaymentGraph == "1")
                                {
                                    try
                                    {
                                        List<Operation> ops = contract.GetContractOperations(false, t);
                                        // Builds the summary graph from the contract's operations
                                        // read through the same transaction, using a moment one
                                        // second after the current time.
                                        var summaryPaymentGraph = PaymentGraphInfo.BuildCurrentPaymentGraph(this.contract, DateTime.Now.AddSeconds(1), ops, t);
                                        // A null result is turned into an exception so that it is
                                        // logged the same way as a build failure.
                                        if (summaryPaymentGraph == null) throw new Exception("не удалось получить объект суммарного графика платежей");
                                        contract.SummaryPaymentGraph = summaryPaymentGraph;
                                    }
                                    catch (Exception e)
                                    {
                                        // Build errors are logged with the contract number and
                                        // then swallowed. The rollback continues with the summary
                                        // graph left as it was.
                                        UserLogManager.Instance.AddErrorLog("ошибка построения SummaryPaymentGraph", e, "номер договора: " + contract.StringNumber);
                                    }
                                }
                                // Re-reads the graph from the JSON just stored, so
                                // CurrentPaymentGraph matches the stored value whichever branch
                                // produced it.
                                contract.CurrentPaymentGraph = JsonConvert.DeserializeObject(contract.DBItem.AliasProperties["paymentGraph"].StringValue, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                            }
                            // если остался договор не в состоянии "2-действителен",где платежей нет,только кт
                            else
                            {
                                // This path clears property 84, marks the contract unbalanced,
                                // resets property 78 and forces badDebt, whatever prevState holds.
                                contract.DBItem.Properties[84].ObjectValue = "";
                                contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false; //несбалансированный?
                                contract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                                contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.badDebt;
                            }

                            // Runs after either path of the execution branch.
                            contract.RecalcCurrentBalance(t, true, false);
                            break;
                        case DogovorState.Extended:
                            // вернуть продленный договор в текущие
                            contract.DBItem.AliasProperties["closedDogovorManager"].ObjectValue = -1;
                            // Reopens the contract with the same four field resets as Closed. The
                            // graph is then restored only when the contract is not Commission, has
                            // a current graph and has a non-empty snapshot.
                            contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                            contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false;
                            contract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;

                            // возвращаем к предыдущему графику
                            if (contract.Family != DogovorFamily.Commission && contract.CurrentPaymentGraph != null && !String.IsNullOrEmpty(this.prevData))
                            {
                                // An unreadable snapshot throws here, after the state fields have
                                // been changed in memory but before recalculation.
                                PaymentGraphInfo restorePgi = ClonnableJsonObject.RestoreObject(this.prevData, typeof(PaymentGraphInfo), false) as PaymentGraphInfo;
                                if (restorePgi != null)
                                {
                                    restorePgi.KassaPayment = null;
                                    contract.DBItem.AliasProperties["paymentGraph"].ObjectValue = restorePgi.Json;
                                    // Deserializing from the stored alias value keeps
                                    // CurrentPaymentGraph identical to what was written.
                                    contract.CurrentPaymentGraph = JsonConvert.DeserializeObject(contract.DBItem.AliasProperties["paymentGraph"].StringValue, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                                }
                                else
                                    throw new SimpleErrorMessageException("ошибка восстановления предыдущего графика");
                            }
                            // Runs whether or not a graph was restored.
                            contract.RecalcCurrentBalance(t, true, false);
                            break;
                        case DogovorState.prolongationBan:
                            // Prolongation data that was never loaded throws at the bottom of this
                            // branch instead of being treated as empty.
                            if (contract.ProlongationsInfo != null)
                            {
                                // Takes the first entry of ReverseList that is not a ban. For
                                // example, if ReverseList yields Ban, P2, P1, then P2 is removed.
                                ProlongationInfo lastProlongation = contract.ProlongationsInfo.ReverseList.Where(x => !x.IsBan).FirstOrDefault();
                                if (lastProlongation != null)
                                {
                                    // нет необходимости вызывать ReloadProlongationInfo, т.к. список сбрасывается и загружается
                                    // при вызове SetXml
                                    contract.ProlongationsInfo.PList.Remove(lastProlongation);
                                    // Rewrites the prolongation XML from PList after the removal.
                                    contract.ProlongationsInfo.SetXml();

                                    // исправляем статус (не получилось использовать MoveToPrevContractState, его надо
                                    // переорганизовать)
                                    contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                                    // Marks the contract unbalanced together with restoring
                                    // prevState, as in the other reopening branches.
                                    contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false; //несбалансированный?

                                    // Each sub-contract loses its own first non-ban entry from
                                    // ReverseList. Sub-contracts without such an entry are skipped
                                    // and are not recalculated.
                                    if (contract.IsUsingSubContracts)
                                    {
                                        foreach (Dogovor.DogovorInfo sub in contract.SubContracts)
                                        {
                                            lastProlongation =
                                                sub.ProlongationsInfo.ReverseList.Where(x => !x.IsBan).FirstOrDefault();
                                            if (lastProlongation != null)
                                            {
                                                sub.ProlongationsInfo.PList.Remove(lastProlongation);
                                                sub.ProlongationsInfo.SetXml();

                                                // Sub-contracts reload their prolongation info
                                                // explicitly, then recalculate with false as the
                                                // second argument, unlike the parent's true.
                                                sub.ReloadProlongationInfo();
                                                sub.RecalcCurrentBalance(t, false, false);
                                            }
                                        }
                                    }

                                    // Without a snapshot, the sums set by the ban stay as they
                                    // are.
                                    if (!String.IsNullOrEmpty(this.prevData))
                                    {
                                        // восстанавливаем данные о договоре до бана
                                        ContractPreviousSimpleData restoreCpsd
                                            = Newtonsoft.Json.JsonConvert.DeserializeObject(this.prevData, typeof(ContractPreviousSimpleData),
                                                                                            DRADELIN.Base.Config.JsonDateFormatSettings) as
                                                ContractPreviousSimpleData;

                                        // Only positive values overwrite. For example, ContractSum
                                        // 0 and PaymentSum 1500 leave property 72 unchanged and
                                        // set paymentSumm to 1500.
                                        if (restoreCpsd.ContractSum > 0)
                                            contract.DBItem.Properties[72].ObjectValue = restoreCpsd.ContractSum;
                                        if (restoreCpsd.PaymentSum > 0)
                                            contract.DBItem.AliasProperties["paymentSumm"].ObjectValue = restoreCpsd.PaymentSum;
                                        if (restoreCpsd.MinPay > 0)
                                            contract.DBItem.AliasProperties["minPay"].ObjectValue = restoreCpsd.MinPay;
                                    }

                                    // обновляем информацию о продлениях
                                    contract.ReloadProlongationInfo();
                                    // The parent recalculates only after its sub-contracts and
                                    // restored sums are in place.
                                    contract.RecalcCurrentBalance(t, true);
                                }
                                else
                                {
                                    // With no non-ban prolongation found, contracts created after
                                    // a fixed cutoff throw. Older contracts are moved straight to
                                    // execution instead of prevState.
                                    if (contract.CreationDate > new DateTime(2020, 1, 1))
                                        throw new Exception("не найдена информация о последем продлении договора");
                                    else
                                    {
                                        //это старый формат договоров , где не фиксировалось продление
                                        contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = DogovorState.execution;
                                        // Same unbalanced marking and recalculation as the main
                                        // path, without touching prolongation data.
                                        contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false; //несбалансированный?
                                        contract.RecalcCurrentBalance(t, true);
                                    }
                                }
                            }
                            else
                                throw new Exception("данные о продлениях не были загружены корректно");
                            break;
                        case DogovorState.transformDepositInCentralObject:
                            {
                                // Undoing a deposit-to-central-object transformation requires the
                                // child contract. Without one the branch throws and nothing is
                                // changed.
                                BaseDogovor chContract = contract.GetChildContract(t);
                                if (chContract != null)
                                {
                                    // Because && binds tighter than ||, this reads as bilet or
                                    // bilet_pts with Bilet's flag, or bilet2 or bilet2_pts with
                                    // Bilet2's flag. For example, bilet2 with Bilet2.UseBSOReestr
                                    // "0" skips the BSO step even when Bilet's flag is "1".
                                    if ((contract.ContractTypeName == "bilet" ||
                                         contract.ContractTypeName == "bilet_pts")
                                        && Config.Bilet.UseBSOReestr == "1" ||
                                        (contract.ContractTypeName == "bilet2" ||
                                         contract.ContractTypeName == "bilet2_pts")
                                        && Config.Bilet2.UseBSOReestr == "1")
                                    {
                                        // меняем статус на сданный
                                        BSO.BSOItem bsoItem = BSO.GetBso(chContract.FilialId, chContract.StringNumber, t as System.Data.SqlClient.SqlTransaction);
                                        // A blank that cannot be found is skipped silently. A
                                        // blank whose state change fails throws.
                                        if (bsoItem != null && !bsoItem.ChangeState(BSO.BSOStates.Free, t))
                                            throw new SimpleErrorMessageException("ошибка изменения статуса бланка БСО");
                                    }

                                    // The child is deleted before the parent's fields are touched,
                                    // so a failed delete leaves the parent unchanged.
                                    if (!CoreValues.DeleteCoreItem(chContract.DBItem, t))
                                        throw new SimpleErrorMessageException("ошибка удаления дочернего договора");

                                    // Reopens the parent with prevState, the minimum system date
                                    // in property 78 and closedDogovorManager set to -1.
                                    contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                                    contract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                                    contract.DBItem.AliasProperties["closedDogovorManager"].ObjectValue = -1;
                                    contract.RecalcCurrentBalance(t, true, false);
                                }
                                else
                                    throw new Exception("дочерний договор не найден");
                            }
                            break;
                        case DogovorState.transformCentralObjectInDeposit:
                            {
                                // Property 111 holds the id of the contract to reopen. Zero or a
                                // negative value throws below.
                                long chId = ((IntegerProperty)contract.DBItem.Properties[111]).TypedValue;
                                // The roles are the reverse of the previous case: the current
                                // contract's BSO blank is freed and the current contract is
                                // deleted. The contract loaded by id then receives prevState.
                                if (chId > 0)
                                {
                                    // меняем статус на сданный
                                    if ((contract.ContractTypeName == "bilet" ||
                                        contract.ContractTypeName == "bilet_pts")
                                        && Config.Bilet.UseBSOReestr == "1" ||
                                        (contract.ContractTypeName == "bilet2" ||
                                         contract.ContractTypeName == "bilet2_pts")
                                        && Config.Bilet2.UseBSOReestr == "1")
                                    {
                                        BSO.BSOItem bsoItem = BSO.GetBso(contract.FilialId, contract.StringNumber, t as System.Data.SqlClient.SqlTransaction);
                                        if (bsoItem != null && !bsoItem.ChangeState(BSO.BSOStates.Free, t))
                                            throw new SimpleErrorMessageException("ошибка изменения статуса бланка БСО");
                                    }

                                    // The current contract is deleted before the other one is
                                    // loaded, all under the same transaction.
                                    if (!CoreValues.DeleteCoreItem(contract.DBItem, t))
                                        throw new SimpleErrorMessageException("ошибка удаления текущего договора");

                                    BaseDogovor chContract = new ContractItemsFactory().GetById(chId, t);
                                    chContract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                                    chContract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                                    chContract.DBItem.AliasProperties["closedDogovorManager"].ObjectValue = -1;
                                    chContract.RecalcCurrentBalance(t, true, false);
                                }
                                else
                                    throw new Exception("не установлен код родительского договора");
                            }
                            break;
                        // annuled and the five states grouped below perform the same field resets
                        // as the default branch.
                        case DogovorState.annuled:
                            contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                            contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false;
                            contract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;

                            contract.RecalcCurrentBalance(t, true, false);
                            break;
                        case DogovorState.revokedByUser:
                        case DogovorState.lostByUser:
                        case DogovorState.cancelled:
                        case DogovorState.closedByUser:
                        case DogovorState.forCancellation:
                            contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                            contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false;
                            contract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                            contract.RecalcCurrentBalance(t, true, false);
                            break;
                        case DogovorState.filling:
                        case DogovorState.Rejected:
                            // The Loan and Commission families are handled here, depo and payment
                            // in the else-if, and any other family throws.
                            if (contract.Family == DogovorFamily.Loan ||
                                contract.Family == DogovorFamily.Commission)
                            {
                                // Undoing an extension of a Commission contract restores
                                // commission values from the snapshot. If prevData is empty, only
                                // the recalculation below runs.
                                if (operationType == OperationTypes.ExtendContract && contract.Family == DogovorFamily.Commission)
                                {
                                    if (!String.IsNullOrEmpty(prevData))
                                    {
                                        CommissionContractInfo restoreCci
                                            = CommissionContractInfo.RestoreFromJson(prevData);
                                        contract.CommisionContractValues = restoreCci;
                                        // The restored contract sum goes both into property 72 and
                                        // into OriginalContractSumSt.
                                        contract.DBItem.Properties[72].ObjectValue = restoreCci.ContractSum;
                                        contract.OriginalContractSumSt = restoreCci.ContractSum;
                                        // This path saves the contract explicitly and throws if
                                        // Update returns false.
                                        if (!contract.Update(t))
                                            throw new Exception("ошибка сохранения изменений в договоре");
                                    }
                                }
                                else
                                {
                                    // All other Loan and Commission rollbacks go to badDebt, clear
                                    // property 84 and reset both property 78 and
                                    // MoveToRealisationDateSt.
                                    contract.DBItem.Properties[84].ObjectValue = "";
                                    contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false; //несбалансированный?
                                    contract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                                    contract.MoveToRealisationDateSt = DateTime2.MinSystemDate;
                                    contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)DogovorState.badDebt;
                                }

                                contract.RecalcCurrentBalance(t, true, false);
                            }
                            else if (contract.Family == DogovorFamily.depo || contract.Family == DogovorFamily.payment)
                            {
                                DogovorInfo workedContract = null;

                                // The setting picks which contract is reopened. For "0" it is the
                                // linked contract when linkedDogIdForClosed is positive, otherwise
                                // the current one. For "1" it is always the current one.
                                switch (Config.MoveToSalonType)
                                {
                                    //пирамиды
                                    case "0":
                                        // The alias property is cast to IntegerProperty to read
                                        // its typed value. The id is read again for the lookup.
                                        if (((IntegerProperty)contract.DBItem.AliasProperties["linkedDogIdForClosed"]).TypedValue > 0)
                                        {
                                            BaseDogovor oldContract = new ContractItemsFactory().GetById(((IntegerProperty)contract.DBItem.AliasProperties["linkedDogIdForClosed"]).TypedValue, t);
                                            if (oldContract == null)
                                            {
                                                throw new Exception("ошибка выборки договора");
                                            }
                                            // The loaded contract is cast to DogovorInfo, so a
                                            // contract of another type throws
                                            // InvalidCastException.
                                            workedContract = (DogovorInfo)oldContract;
                                        }
                                        else
                                        {
                                            workedContract = contract;
                                        }
                                        break;
                                    // пагода, аллис
                                    case "1":
                                        workedContract = contract;
                                        break;
                                }

                                // The reopened contract gets the unbalanced mark, the minimum
                                // dates and prevState, then is recalculated.
                                workedContract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false; //несбалансированный?
                                workedContract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                                workedContract.MoveToRealisationDateSt = DateTime2.MinSystemDate;
                                workedContract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                                workedContract.RecalcCurrentBalance(t, true, false);

                                // When a linked contract was reopened, the current contract is
                                // deleted after that contract's recalculation. For example, with
                                // linkedDogIdForClosed 42, contract 42 is reopened and the current
                                // one is removed.
                                if (workedContract.ItemID != contract.ItemID)
                                {
                                    if (!CoreValues.DeleteCoreItem(contract.DBItem, t))
                                        throw new Exception("ошибка удаления связанного договора");
                                }
                            }
                            else
                                throw new Exception("неизвестный тип договора");
                            break;
                        // States without a case of their own get the common reset: prevState,
                        // unbalanced, property 78 at the minimum date, then recalculation.
                        default:
                            contract.DBItem.Properties[(long)WellKnownContractTableFields.DogovorType].ObjectValue = (long)prevState;
                            contract.DBItem.Properties[DogovorFields.CASH_STATUS].ObjectValue = false; //несбалансированный?
                            contract.DBItem.Properties[78].ObjectValue = DateTime2.MinSystemDate;
                            contract.RecalcCurrentBalance(t, true, false);
                            break;
                    }

                    // Runs only if no branch threw. The linked request is looked up by the
                    // contract's DBItem ID and is relinked only when its working state is
                    // Complete.
                    var r = new RequestItemsFactory().GetLinkedRequest(contract.DBItem.ID, t);
                    if (r != null)
                    {
                        if (r.WorkingState == DRADELIN.Base.Requests.RequestWorkingState.Complete)
                            r.ChangeContractLink(contract.DBItem.ID, t);
                    }
                }
            }
        }

        /// <summary>
        /// периуд запрета продления
        /// </summary>
        public enum BanPeriodType
        {
            /// <summary>
            /// None is -1, which keeps 0 and 1 for the two real ways of setting the period.
            /// </summary>
            None = -1,
            /// <summary>
            /// фиксированный период, срок взят из чеклиста из поля P013
            /// </summary>
            FixSumm = 0,
            /// <summary>
            /// период определен на основе срока исполнения заявки продления(в днях)
            /// </summary>
            PerDays = 1
        }

        /// <summary>
        /// Selects the base sum the commission is calculated from. The values are explicit, so
        /// stored integers keep their meaning if members move.
        /// </summary>
        public enum CommissionCalculationType
        {
            /// <summary>
            /// от фактической суммы
            /// </summary>
            FromFactSum = 0,
            /// <summary>
            /// от минимально продливаемой суммы
            /// </summary>
            FromMinimalSum = 1
        }
        /// <summary>
        /// Selects how commission profit is derived. DeltaSum works from the difference between the
        /// actual principal and the minimum.
        /// </summary>
        public enum CommissionProfitType
        {
            /// <summary>
            /// процентная от фактической основной суммы
            /// </summary>
            Percent = 0,
            /// <summary>
            /// фиксированная от фактической основной суммы
            /// </summary>
            FixSum = 1,
            /// <summary>
            /// процентная от разницы  фактической основной суммы и минимальной
            /// </summary>
            DeltaSum = 2
        }
        /// <summary>
        /// Values 0, 1 and 2 are set explicitly, so stored integers keep mapping to the same
        /// members.
        /// </summary>
        public enum CommisionClosedPeriodType
        {
            Month = 0,
            TermLess = 1,
            CustomDate = 2
        }
        #endregion
    }
}
