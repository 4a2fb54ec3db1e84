/*
 * Builds one contract's credit-bureau export as of a given operation. The result is a dictionary
 * of titled sections, each a segment code with its field map, plus an out model holding the
 * opening record, the payment records and a closing or default record. The method checks its
 * inputs, sorts the history oldest-first and newest-first, picks a last-payment operation from the
 * operation type, and loads the client. Payment schedules come from an operation's inline JSON, or
 * else from a big-data record found in the buffer or through OperationBigDataFactory. It builds
 * the opening record, then one entry per payment and synthetic late entry in date order, with
 * running sums carried between entries; then the closing or default record; then the header,
 * personal-data, PA01, TR01 and trailer sections. Unless loadAllOperations is set, records outside
 * beginDate to endDate are dropped at the end.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Utils;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.Contracts.NbkiExport2;
using DRADELIN.Validator;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo: DRADELIN.Base.Dogovors.BaseDogovor
        {
            /// <summary>
            /// Section titles are the dictionary keys, so Dictionary.Add throws ArgumentException
            /// if two sections share a title, including any sections added by
            /// CollectPersonalDataForNBKI. The operation supplies the report date and selects most
            /// branches. allOperations must hold the contract's whole history, because the opening,
            /// closing, default and payment operations are all looked up in it.
            /// </summary>
            public Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKIRequest(List<DRADELIN.Base.Operations.OperationBigDataItem> bigDataItemsBuffer, List<CalculationInfo> calculationsBuffer, bool renderHeaderAndFooter, DRADELIN.Base.Operations.Operation operation, List<DRADELIN.Base.Operations.Operation> allOperations, bool loadAllOperations, DateTime beginDate, DateTime endDate, System.Data.IDbTransaction transaction, out string NBKILogin, out ModelNbki2Contract modelNbki2Contract)
            {
                // The calculations buffer is required because payment sums are split using it. A
                // missing big-data buffer just means every big-data lookup falls through to the
                // database.
                if (calculationsBuffer == null) throw new Exception("не заполнен буффер начислений");
                // The substitute list is local. Records fetched through OperationBigDataFactory
                // are never added to it, so every later lookup of the same BigDataId goes to the
                // database again.
                if (bigDataItemsBuffer == null) bigDataItemsBuffer = new List<DRADELIN.Base.Operations.OperationBigDataItem>();

                // Everything below reads a payment schedule, so contracts without one are rejected
                // before any database access.
                if (!IsPaymentGraphContract) throw new Exception("для договора невозможно формирование выгрузки в НКБИ");

                // The operation is the reference point of the export. Its AccountingDate becomes
                // the report date, and its type picks the last-payment operation, the PA01
                // section, the account rating, the MOP code and the outstanding amount.
                if (operation == null) throw new Exception("для расчета выгрузки НБКИ необходим объект операции");

                // sortedOperations is oldest-first. The FirstOrDefault lookups below therefore
                // pick the earliest opening, closing and default operations.
                var sortedOperations = allOperations;
                // allOperations must not be null, because OrderBy throws on a null source. OrderBy
                // is a stable sort, so operations with the same AccountingDate keep the caller's
                // order, and that order decides which of them the earliest-match lookups below
                // return.
                sortedOperations = sortedOperations.OrderBy(x => x.AccountingDate).ToList();

                // allOperations is reassigned to a newest-first list without the system sentinel
                // date. From here on, FirstOrDefault on it finds the most recent issuance or
                // restructuring. sortedOperations was copied from the caller's list before this
                // line, so it still includes the sentinel-dated operations.
                allOperations = allOperations.Where(o => o.AccountingDate.Date < OBBELOR.Libs.DateTime2.MaxSystemDate).OrderByDescending(x => x.AccountingDate).ToList();

                // accountDate feeds the schedule build, the advance cut-off, the header, Date
                // Reported, the MOP delay and the last-payment past-due filter. It keeps its time
                // of day, which matters wherever it is compared without .Date.
                var accountDate = operation.AccountingDate;

                modelNbki2Contract = new ModelNbki2Contract();
                // The model is created fresh on each call, so no records carry over from an
                // earlier export. Contract links it back to this contract instance.
                modelNbki2Contract.Contract = this;

                Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> res = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();

                // Set only in the additional-agreement branch below. It later decides whether an
                // additional agreement produces the PA01 section.
                bool contractCloseByFact = false;

                // Stays null for issuances, regular payments, defaults and any other type the
                // branches below do not handle. A null value makes Date Of Last Payment use the
                // placeholder date and leaves the six last-payment debt fields empty.
                DRADELIN.Base.Operations.Operation lastPaymentOperation = null;

                if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.PayOneSum || operation.OperationType == DRADELIN.Base.Operations.OperationTypes.ClosingContractWithLeasing)
                {
                    // A one-sum payment or a closing is its own last payment, so its previous
                    // schedule later becomes paymentGraphInfoLast.
                    lastPaymentOperation = operation;
                }
                else if (operation.OperationType == OperationTypes.RestructContractLeasingLateFullOperation || operation.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLate || operation.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructureContractWithByingBackCollateral)
                {
                    // For restructurings, the last payment reference is the newest issuance or
                    // restructuring operation, taken from the newest-first list.
                    lastPaymentOperation = allOperations.FirstOrDefault(x => x.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLeasing || x.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasing || x.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLunch);
                }
                else if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.AdditionalAgreementLeasingPart)
                {
                    // An additional agreement with a LeasingCost1 or LeasingCost3 calculation is
                    // treated as closing the contract in fact. It then serves as the last payment,
                    // and the PA01 payment section is produced for it.
                    var currOp = calculationsBuffer.Where(c => c.CalculationOperationId == operation.Id);
                    // currOp is a deferred query over the buffer and is evaluated once for each
                    // check. A single LeasingCost1 or LeasingCost3 calculation attached to this
                    // operation is enough to mark the closing in fact.
                    if (currOp.FirstOrDefault(c => c.Type == CalculationTypes.LeasingCost1) != null ||
                        currOp.FirstOrDefault(c => c.Type == CalculationTypes.LeasingCost3) != null)
                    {
                        contractCloseByFact = true;
                        lastPaymentOperation = operation;
                    }
                    else
                    {
                        // Without such a calculation, the agreement falls back to the newest
                        // issuance or restructuring, just as the restructuring branch does. If
                        // neither exists, lastPaymentOperation stays null.
                        lastPaymentOperation = allOperations.FirstOrDefault(x => x.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLeasing || x.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasing || x.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLunch);
                    }

                }

                // The login is also returned through the out parameter for the caller's upload.
                NBKILogin = this.Company.Nbki_SendDataLogin;

                // Dates in the flat sections are written as eight digits, year first, with no
                // separators.
                string dateFormat = "yyyyMMdd";
                // This placeholder date is written where no last payment date applies.
                string filledIndefinite = "19000102";

                // The client is loaded once and then drives the client-type gate, the account type
                // and relationship, and the personal-data sections.
                DRADELIN.Base.Clients.ClientInfo client = null;

                // The client is read inside the caller's transaction when one is given.
                TransactionHelper.InTransaction(tr =>
                {
                    // If GetClient returns null, the LegalClientType check just below throws a
                    // NullReferenceException.
                    client = GetClient(tr);
                }, transaction);

                // Only individuals, legal entities and sole proprietors get any sections. For
                // other client types, ContractOpen stays null and the check at 1182 throws.
                if (client.LegalClientType == ClientLegalStatusTypes.Person || client.LegalClientType == ClientLegalStatusTypes.Company || client.LegalClientType == ClientLegalStatusTypes.PersonIe)
                {
                    // moneyInfo supplies ClientPayments and AllPayments, which are read for the
                    // PA01 section, the Balance field and the last-payment principal figure. These
                    // reads happen only after the opening record has been built.
                    var moneyInfo = GetMoneyInfo(transaction) as LombardMoneyInfo;

                    //формируем график на дату операции
                    var paymentGraphInfo = PaymentGraphInfo.BuildCurrentPaymentGraph(this, accountDate, allOperations, transaction, bigDataItemsBuffer);
                    // paymentGraphInfo is the schedule as of the operation date, built from the
                    // newest-first list without sentinel-dated operations. It feeds the closing
                    // record's condition section, Contract Amount outside leasing, Past Due, Next
                    // Payment, Amount Outstanding and both credit-cost fields.
                    if (paymentGraphInfo == null)
                        throw new Exception("не удалось получить график платежей из текущей операции");

                    PaymentGraphInfo previousPaymentGraphInfo = null;
                    // For this restructuring type, the earlier schedule is read from the
                    // operation's current data, not its previous data. Only this variable feeds
                    // the MOP grading below.
                    if (operation.OperationType == OperationTypes.RestructureContractWithByingBackCollateral)
                    {
                        string prevJson = operation.CurrentData;
                        // The schedule is searched in the same order used throughout the method:
                        // the operation's own JSON first, then the big-data record with the same
                        // id from the buffer, then the database. A BigDataId of zero or less means
                        // there is no record, and the variable then stays null.
                        if (string.IsNullOrEmpty(prevJson) && operation.BigDataId > 0)
                        {
                            var bigData = bigDataItemsBuffer.FirstOrDefault(x => x.Id == operation.BigDataId);
                            if (bigData == null)
                            {
                                bigData = new DRADELIN.Base.Operations.OperationBigDataFactory().GetById(operation.BigDataId, transaction);
                            }
                            prevJson = bigData.CurrentData;
                        }
                        if (!string.IsNullOrEmpty(prevJson))
                        {
                            // When the JSON is missing or empty, previousPaymentGraphInfo stays
                            // null, and the MOP field falls back to code 1 for every type that has
                            // no fixed code.
                            previousPaymentGraphInfo = JsonConvert.DeserializeObject(prevJson, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                        }
                    }
                    else
                    {
                        string prevJson = operation.PreviousData;
                        if (string.IsNullOrEmpty(prevJson) && operation.BigDataId > 0)
                        {
                            var bigData = bigDataItemsBuffer.FirstOrDefault(x => x.Id == operation.BigDataId);
                            if (bigData == null)
                            {
                                bigData = new DRADELIN.Base.Operations.OperationBigDataFactory().GetById(operation.BigDataId, transaction);
                            }
                            prevJson = bigData.PrevData;
                        }
                        if (!string.IsNullOrEmpty(prevJson))
                        {
                            previousPaymentGraphInfo = JsonConvert.DeserializeObject(prevJson, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                        }
                    }

                    // paymentGraphInfoLast is used only for the last-payment debt fields. If a
                    // last payment operation exists but this stays null, neither branch of that
                    // block runs, and those six fields are left out of TR01 instead of being
                    // written empty.
                    PaymentGraphInfo paymentGraphInfoLast = null;
                    if (lastPaymentOperation != null)
                    {
                        string json = lastPaymentOperation.PreviousData;
                        if (string.IsNullOrEmpty(json) && lastPaymentOperation.BigDataId > 0)
                        {
                            var bigData = bigDataItemsBuffer.FirstOrDefault(x => x.Id == lastPaymentOperation.BigDataId);
                            if (bigData == null)
                            {
                                bigData = new DRADELIN.Base.Operations.OperationBigDataFactory().GetById(lastPaymentOperation.BigDataId, transaction);
                            }
                            json = bigData.PrevData;
                        }
                        // The last payment's schedule is always read from its previous data, even
                        // when that operation is the current one.
                        if (!string.IsNullOrEmpty(json))
                        {
                            paymentGraphInfoLast = JsonConvert.DeserializeObject(json, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                        }
                    }

                    // Resetting all three keeps the later null checks meaningful. The payment list
                    // is created only when there are payment entries or a closing or default
                    // record, and ContractClose is created only for a closing or a default.
                    modelNbki2Contract.ContractOpen = null;
                    modelNbki2Contract.ContractClose = null;
                    modelNbki2Contract.ContractPayments = null;

                    // Searching the oldest-first list returns the earliest opening-like operation,
                    // sentinel-dated ones included. Both late restructuring types count as
                    // openings here, so they can become the opening when they are the earliest
                    // match.
                    DRADELIN.Base.Operations.Operation contractOpenDateOperation = sortedOperations.FirstOrDefault(o => o.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLunch ||
                                                                                                            o.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLeasing ||
                                                                                                            o.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasing ||
                                                                                                            o.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLate ||
                                                                                                            o.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLateFullOperation);


                    List<DRADELIN.Base.Operations.Operation> buildingRelatedOpenOperations = new List<DRADELIN.Base.Operations.Operation>();
                    // When the exported operation is itself an issuance, it replaces the earliest
                    // opening operation found above.
                    if (operation.OperationType == OperationTypes.IssuanceLeasing)
                    {
                        contractOpenDateOperation = operation;
                    }
                    if (contractOpenDateOperation != null)
                    {
                        // GetAllRelatedOperations decides whether an opening record is built at
                        // all. An empty result skips the opening block, and the export then fails
                        // for lack of ContractOpen.
                        buildingRelatedOpenOperations = contractOpenDateOperation.GetAllRelatedOperations();
                    }

                    DRADELIN.Base.Operations.Operation closeOperation = null;

                    DRADELIN.Base.Operations.Operation defaultOperation = null;

                    // The earliest operation of these types counts as the closing. Here an
                    // additional agreement qualifies whatever its calculations, unlike the
                    // last-payment choice above, which needs LeasingCost1 or LeasingCost3.
                    closeOperation = sortedOperations.FirstOrDefault(o => o.OperationType == DRADELIN.Base.Operations.OperationTypes.ClosingContractWithLeasing ||
                                                                                o.OperationType == DRADELIN.Base.Operations.OperationTypes.AdditionalAgreementLeasingPart ||
                                                                                o.OperationType == DRADELIN.Base.Operations.OperationTypes.PayOneSum ||
                                                                                o.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLateFullOperation);

                    List<DRADELIN.Base.Operations.Operation> buildingRelatedCloseOperations = new List<DRADELIN.Base.Operations.Operation>();
                    // When the exported operation is itself a closing, it replaces the earliest
                    // closing operation found above. The default operation is looked up only when
                    // no closing exists, so closing always takes precedence.
                    if (operation.OperationType == OperationTypes.ClosingContractWithLeasing)
                    {
                        closeOperation = operation;
                    }
                    if (closeOperation != null)
                    {
                        // The related operations feed SetValuesForPaymentOperation for the closing
                        // record and also gate that record. An empty list means no closing record
                        // and, because a closing operation exists, no default record either.
                        buildingRelatedCloseOperations = closeOperation.GetAllRelatedOperations();
                    }
                    else
                    {
                        // Only the earliest default operation is used. Later defaults are not
                        // looked at.
                        defaultOperation = sortedOperations.FirstOrDefault(o => o.OperationType == DRADELIN.Base.Operations.OperationTypes.Defolt);
                    }

                    // These values are shared by the opening block, the payment loop and the
                    // closing block. currentSumm is written only while building the opening
                    // record. The others carry the last real payment's figures into later entries,
                    // and the closing block overwrites the three sums.
                    decimal currentSumm = 0;
                    decimal percentSum = 0;
                    decimal mainDebtSum = 0;
                    decimal otherSum = 0;
                    DateTime lastPayDate = OBBELOR.Libs.DateTime2.MinSystemDate;

                    // Only operations whose type name starts with "Pay" go into this list.
                    // PayOneSum is left out because it is handled as a closing operation. An
                    // operation must also be dated on or after the start of the current day by the
                    // local clock, so the result depends on when the export runs.
                    var payments = sortedOperations.Where(o => o.OperationType.ToString().StartsWith("Pay") &&
                                                        o.OperationType != DRADELIN.Base.Operations.OperationTypes.PayOneSum &&
                                                        o.AccountingDate.Date >= DateTime.Now.Date)
                                                .ToList();

                    // The late scan runs over a copy, so the closing operation can be scanned
                    // without joining payments. The closing gets its own record later.
                    List<Operation> paymentsOperations = new List<Operation>();
                    paymentsOperations.AddRange(payments);

                    // The closing operation also goes through the late-operation scan, so missed
                    // schedule items before closing get late entries too.
                    if (closeOperation != null)
                    {
                        paymentsOperations.Add(closeOperation);
                    }

                    // Synthetic entries are collected first and merged afterwards, so the merge
                    // can compare their dates with the real payments.
                    List<DRADELIN.Base.Operations.Operation> lateCreditOperations = new List<Operation>();

                    foreach (var oper in paymentsOperations)
                    {
                        // Inline data is preferred. The big-data record is read only when both
                        // inline fields are empty, and then both values come from it.
                        string json = oper.CurrentData;
                        string prevJson = oper.PreviousData;
                        if (oper.OperationType != OperationTypes.RestructureContractWithByingBackCollateral)
                        {
                            if (string.IsNullOrEmpty(json) && string.IsNullOrEmpty(prevJson) && oper.BigDataId > 0)
                            {
                                var bigData = bigDataItemsBuffer.FirstOrDefault(x => x.Id == oper.BigDataId);
                                if (bigData == null)
                                {
                                    bigData = new DRADELIN.Base.Operations.OperationBigDataFactory().GetById(oper.BigDataId, transaction);
                                }
                                json = bigData.CurrentData;
                                prevJson = bigData.PrevData;
                            }

                            if (!string.IsNullOrEmpty(prevJson))
                            {
                                // Each payment or closing operation that has a previous schedule
                                // yields one synthetic late operation per non-full-repayment
                                // schedule item. These operations have no Id, so no calculations
                                // are matched to them later.
                                PaymentGraphInfo originalPaymentGraph = (JsonConvert.DeserializeObject(prevJson, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo);

                                // The number of synthetic entries equals the non-full-repayment
                                // items in each scanned operation's previous schedule. Schedules
                                // that repeat across several payments therefore produce many
                                // same-dated entries, which the merge reduces to one per date.
                                foreach (var px in originalPaymentGraph.Items.Where(x => x.Type != PaymentGraphItemTypes.FullRepayment))
                                {
                                    var lateOperation = new Operation();
                                    // The synthetic entries are typed
                                    // RestructureContractWithByingBackCollateral. That type sends
                                    // them down the late-payment branches below: IsLatePaymentOper
                                    // is set, calculations are skipped, overdue debt comes from
                                    // the previous schedule, and running totals leave them out.
                                    lateOperation.OperationType = OperationTypes.RestructureContractWithByingBackCollateral;
                                    // Each synthetic entry is dated at its schedule item and
                                    // carries the previous schedule as both current and previous
                                    // data. The main loop therefore reads that same schedule both
                                    // for due items and for overdue items.
                                    lateOperation.AccountingDate = px.PaymentDate;
                                    lateOperation.CurrentData = prevJson;
                                    lateOperation.PreviousData = prevJson;
                                    // DogovorIdBegin ties the entry to this contract. Id and
                                    // BigDataId are not set here, and both data fields hold a
                                    // non-empty string, so the main loop reads the inline JSON
                                    // without any big-data lookup.
                                    lateOperation.DogovorIdBegin = ID;
                                    lateCreditOperations.Add(lateOperation);
                                }
                            }
                        }
                    }

                    foreach (var lateOper in lateCreditOperations)
                    {
                        // A synthetic late entry is added only when no entry already in payments
                        // shares its date. Because payments grows inside this loop, two late
                        // entries for the same date also collapse into one.
                        if (payments.Count(x => x.AccountingDate.Date == lateOper.AccountingDate.Date) == 0)
                        {
                            // Example: with real payments on the 5th and 20th and synthetic
                            // entries for the 5th, 15th and 15th, only one entry for the 15th is
                            // added. The comparison uses the calendar date only.
                            payments.Add(lateOper);
                        }
                    }

                    // The list is re-sorted after the synthetic entries are inserted. The later
                    // loop relies on chronological order, because lastPayDate, mainDebtSum,
                    // percentSum, otherSum and overdueDebtDate carry over from one entry to the
                    // next.
                    payments = payments.OrderBy(x => x.AccountingDate).ToList();

                    // openPaymentGraph holds the opening schedule and is read only inside the
                    // opening block.
                    PaymentGraphInfo openPaymentGraph = null;

                    if (buildingRelatedOpenOperations.Count > 0)
                    {
                        // These codes are set again to the same values after the opening figures
                        // are filled in.
                        modelNbki2Contract.ContractOpen = new ModelNbki2ContractPayment();
                        modelNbki2Contract.ContractOpen.CodePayment = 1;
                        modelNbki2Contract.ContractOpen.CodeDueDate = 1;
                        modelNbki2Contract.ContractOpen.DurationOfDelay = 0;

                        // The opening schedule is searched in this order: the open operation's
                        // current data, then its stored big data, then its previous data (falling
                        // back to the first payment's big data), then the contract's current
                        // schedule. No schedule at all stops the export.
                        string openJson = contractOpenDateOperation.CurrentData;
                        if (string.IsNullOrEmpty(openJson))
                        {
                            if (contractOpenDateOperation.BigDataId > 0)
                            {
                                var bigData = bigDataItemsBuffer.FirstOrDefault(x => x.Id == contractOpenDateOperation.BigDataId);
                                if (bigData == null)
                                {
                                    bigData = new DRADELIN.Base.Operations.OperationBigDataFactory().GetById(contractOpenDateOperation.BigDataId, transaction);
                                }
                                openJson = bigData.CurrentData;
                            }
                            else
                            {
                                // This lookup does not exclude PayOneSum, so a one-sum payment can
                                // serve as the first payment here even though it is kept out of
                                // the payments list.
                                var firstPeriodPayOperation = sortedOperations.OrderBy(x => x.AccountingDate).FirstOrDefault(x => x.OperationType.ToString().StartsWith("Pay"));
                                if (firstPeriodPayOperation != null)
                                {
                                    openJson = contractOpenDateOperation.PreviousData;
                                    if (string.IsNullOrEmpty(openJson) && firstPeriodPayOperation.BigDataId > 0)
                                    {
                                        var bigData = bigDataItemsBuffer.FirstOrDefault(x => x.Id == firstPeriodPayOperation.BigDataId);
                                        if (bigData == null)
                                        {
                                            bigData = new DRADELIN.Base.Operations.OperationBigDataFactory().GetById(firstPeriodPayOperation.BigDataId, transaction);
                                        }
                                        openJson = bigData.PrevData;
                                    }
                                }
                                else if (CurrentPaymentGraph != null)
                                {
                                    // The contract's current schedule is used only when the open
                                    // operation has no inline data and no big-data record, and no
                                    // Pay operation exists at all.
                                    openJson = CurrentPaymentGraph.Json;
                                }
                            }
                        }

                        if (!string.IsNullOrEmpty(openJson))
                        {
                            openPaymentGraph = JsonConvert.DeserializeObject(openJson, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                            // Pdn can be absent. PdnResult is then left unset.
                            if (openPaymentGraph.Pdn != null)
                            {
                                // The ratio is stored as a percentage with three decimals.
                                // Example: 0.456789 becomes 45.679.
                                modelNbki2Contract.PdnResult = Math.Round(100d * openPaymentGraph.Pdn.ResultPdn, 3);
                            }
                            // Total with percents is the principal from the settings plus every
                            // item's RecalcSumm. Example: 100,000 plus items totalling 18,500
                            // gives 118,500.
                            modelNbki2Contract.TotalSumWithPercents = openPaymentGraph.GraphSettings.Summ + openPaymentGraph.Items.Sum(x => x.RecalcSumm);

                            // For an empty schedule both items are null, and the condition section
                            // receives those nulls.
                            var firstGraphItem = openPaymentGraph.Items.FirstOrDefault();
                            var lastGraphItem = openPaymentGraph.Items.LastOrDefault();
                            GeneratePAYMTCONDITIONSecionForNbki2(modelNbki2Contract.ContractOpen, firstGraphItem, lastGraphItem);

                            // currentSumm keeps the opening debt for every later payment entry.
                            // For non-leasing contracts it is BaseSummBalance unchanged.
                            currentSumm = openPaymentGraph.BaseSummBalance;
                            if (Family == DogovorFamily.Lease)
                            {
                                // For leasing, advances are added to the balance, less the first
                                // advance payment. Example: 1,000,000 + 200,000 - 50,000 =
                                // 1,150,000.
                                currentSumm = currentSumm + LeasingAvansesSum - LeasingAvansesFirstPay;
                            }

                            modelNbki2Contract.ContractOpen.IsHasDebt = true;
                            modelNbki2Contract.ContractOpen.SumOfDebtAtDateTransferOfFinancing = currentSumm;
                            modelNbki2Contract.ContractOpen.IsHasLastPayment = true;
                            // The opening is dated at the contract's CreationDate, not at the
                            // opening operation's date. For non-leasing contracts the period
                            // filter checks this SettlementDate.
                            modelNbki2Contract.ContractOpen.SettlementDate = this.CreationDate;
                            modelNbki2Contract.ContractOpen.DateUrgenDebt = this.CreationDate;
                            modelNbki2Contract.ContractOpen.IsHasLastPaymentUrgenDebt = true;
                            // The urgent figures use BaseSummBalance without the leasing advance
                            // adjustment, so for leasing they can differ from
                            // SumOfDebtAtDateTransferOfFinancing. Example: a balance of 1,000,000
                            // with advances of 200,000 and a first advance of 50,000 gives an
                            // urgent debt of 1,000,000 but 1,150,000 at transfer.
                            modelNbki2Contract.ContractOpen.SumUrgenDebt = openPaymentGraph.BaseSummBalance;
                            modelNbki2Contract.ContractOpen.SumUrgenDebtPrincipal = openPaymentGraph.BaseSummBalance;
                            modelNbki2Contract.ContractOpen.SumUrgenDebtPercent = 0;
                            modelNbki2Contract.ContractOpen.SumUrgenDebtOther = 0;
                            modelNbki2Contract.ContractOpen.SettlementDateUrgenDebt = this.CreationDate;
                            // TotalSum takes the schedule's rounded starting total, while
                            // TotalSumWithPercents above adds RecalcSumm to the settings
                            // principal. The two are computed independently.
                            modelNbki2Contract.ContractOpen.TotalSum = openPaymentGraph.BeginTotalRoundedSumm;
                            modelNbki2Contract.ContractOpen.SumOverdueDebt = 0;
                            modelNbki2Contract.ContractOpen.AmountOfPaymentsMadeOnPrincipalDebt = 0;
                            modelNbki2Contract.ContractOpen.AmountOfPaymentsMadeOnPercent = 0;
                            modelNbki2Contract.ContractOpen.AmountOfPaymentsMadeOnOther = 0;

                            if (Family == DogovorFamily.Lease)
                            {
                                // For leasing, LeasingActDate also decides whether the opening
                                // record survives the period filter.
                                modelNbki2Contract.LeasingActDate = LeasingActDate;
                            }
                            else
                            {
                                modelNbki2Contract.LeasingActDate = this.CreationDate;
                            }

                            if (Family == DogovorFamily.Lease && LeasingAvansesSum > 0)
                            {
                                modelNbki2Contract.AvansesSum = LeasingAvansesSum;
                                // Only advance payments made on or before the operation date count
                                // toward the opening record. If there are none, the last and
                                // all-payments sums are reported as zero.
                                var avansPayments = GetAllContractPayments(true, null, true).Where(x => x.CreationTime.Date <= accountDate.Date);
                                var avansPaymentsSum = (decimal)avansPayments.PaymentsSum();
                                if (avansPaymentsSum > 0)
                                {
                                    modelNbki2Contract.ContractOpen.SumOfLastPayment = avansPaymentsSum;
                                    modelNbki2Contract.ContractOpen.SumOfLastPaymentMainDebt = avansPaymentsSum;
                                    modelNbki2Contract.ContractOpen.SumOfAllPayments = avansPaymentsSum;
                                    modelNbki2Contract.ContractOpen.AmountOfPaymentsMadeOnPrincipalDebt = avansPaymentsSum;
                                    // Max is reached only when the sum is positive, which needs at
                                    // least one payment, so it never runs on an empty sequence.
                                    // avansPayments is a deferred query and is enumerated again by
                                    // Max.
                                    modelNbki2Contract.ContractOpen.DateOfLastPayment = avansPayments.Max(x => x.CreationTime);
                                    lastPayDate = modelNbki2Contract.ContractOpen.DateOfLastPayment;
                                    // Seeding mainDebtSum with the advance total means synthetic
                                    // late entries before the first real payment report it as
                                    // their last principal payment. SumOfLastPaymentPercent and
                                    // SumOfLastPaymentOther are not assigned on the opening record
                                    // here.
                                    mainDebtSum = modelNbki2Contract.ContractOpen.SumOfLastPaymentMainDebt.Value;
                                }
                                else
                                {
                                    // With no advance paid yet, SumOfLastPaymentMainDebt is not
                                    // assigned and the mainDebtSum seed stays zero.
                                    modelNbki2Contract.ContractOpen.SumOfLastPayment = 0;
                                    modelNbki2Contract.ContractOpen.SumOfAllPayments = 0;
                                }
                            }
                            else
                            {
                                // Non-leasing contracts, and leasing contracts without advances,
                                // start with zero payments.
                                modelNbki2Contract.ContractOpen.SumOfLastPayment = 0;
                                modelNbki2Contract.ContractOpen.SumOfAllPayments = 0;
                            }

                            modelNbki2Contract.ContractOpen.CodePayment = 1;
                            modelNbki2Contract.ContractOpen.CodeDueDate = 1;
                            modelNbki2Contract.ContractOpen.DurationOfDelay = 0;

                            // The mean covers all schedule items, rounded to whole units. Example:
                            // 10,000, 10,000 and 10,001 give 10,000. An empty schedule throws
                            // DivideByZeroException here.
                            var averageMonthlyPayment = Math.Round(openPaymentGraph.Items.Sum(x => x.TotalSumm) / openPaymentGraph.Items.Count, 0);
                            // The calculation date of the average payment is the contract's
                            // CreationDate, matching the other opening dates.
                            modelNbki2Contract.ContractOpen.AverageMonthlyPayment = averageMonthlyPayment;
                            modelNbki2Contract.ContractOpen.DateOfCalculationAverageMonthlyPayment = this.CreationDate;

                            // string.Join treats a null element as empty. Example: a second field
                            // of Car and a null first field give "Car,".
                            modelNbki2Contract.NameCollateral = string.Join(",", new string[] { CollateralField2, CollateralField1 });
                        }
                        else
                        {
                            throw new Exception("не удалось получить график при открытии договора");
                        }
                    }

                    // Auto collateral gets code 2, other collateral gets 1, and everything else
                    // gets 99. This can be overridden at 421.
                    if (CollateralType == CollateralTypes.Auto)
                    {
                        // This numeric code is separate from the TR01 collateral code set later.
                        // Realty falls into 99 here but gets a code of its own in TR01.
                        modelNbki2Contract.CodeCollateral = 2;
                    }
                    else if (CollateralType == CollateralTypes.Other)
                    {
                        modelNbki2Contract.CodeCollateral = 1;
                    }
                    else
                    {
                        modelNbki2Contract.CodeCollateral = 99;
                    }

                    // A null first field becomes an empty string, so the checks below never see
                    // null.
                    modelNbki2Contract.NumCollateral = CollateralField1 ?? "";
                    // For auto collateral, the third field is used when the first field is empty
                    // or fails the simple VIN check.
                    if (CollateralType == CollateralTypes.Auto)
                    {
                        if (string.IsNullOrEmpty(modelNbki2Contract.NumCollateral) || !VIN.SimpleValidate(modelNbki2Contract.NumCollateral))
                        {
                            // Example: a first field ABC that fails VIN.SimpleValidate is replaced
                            // by the third field. If the third field is empty, the next check
                            // restores ABC and sets the code to 99.
                            modelNbki2Contract.NumCollateral = CollateralField3 ?? "";
                        }
                    }

                    // If the identifier is still empty, the code falls back to the first field and
                    // the collateral code becomes 99. An empty result stops the export.
                    if (string.IsNullOrEmpty(modelNbki2Contract.NumCollateral))
                    {
                        modelNbki2Contract.NumCollateral = CollateralField1 ?? "";
                        modelNbki2Contract.CodeCollateral = 99;
                    }

                    // An empty value here means every candidate field was null or empty.
                    if (string.IsNullOrEmpty(modelNbki2Contract.NumCollateral))
                    {
                        throw new Exception("идентификатор имущества не указан, для авто укажите либо VIN либо гос-номер, для прочего имущества любой не пустой идентификатор");
                    }

                    // The identifier is stored trimmed and upper-cased.
                    modelNbki2Contract.NumCollateral = modelNbki2Contract.NumCollateral.Trim().ToUpper();

                    // Without an opening record, no payment, close or default record can be built.
                    if (modelNbki2Contract.ContractOpen == null)
                    {
                        throw new Exception("операция открытия договора отсутвует, продолжение выгрузки невозможно");
                    }

                    // overdueDebtDate starts at the minimum system date and is written into every
                    // payment entry and into the closing or default record. If no entry ever has
                    // overdue items, all of them carry that minimum.
                    DateTime overdueDebtDate = OBBELOR.Libs.DateTime2.MinSystemDate;

                    if (payments.Count > 0)
                    {
                        // The list is created only when there is at least one real or synthetic
                        // payment. Otherwise it stays null until a closing or default record needs
                        // it.
                        modelNbki2Contract.ContractPayments = new List<ModelNbki2ContractPayment>();

                        foreach (var oper in payments)
                        {
                            string json = oper.CurrentData;
                            string prevJson = oper.PreviousData;
                            if (string.IsNullOrEmpty(json) && string.IsNullOrEmpty(prevJson) && oper.BigDataId > 0)
                            {
                                var bigData = bigDataItemsBuffer.FirstOrDefault(x => x.Id == oper.BigDataId);
                                if (bigData == null)
                                {
                                    bigData = new DRADELIN.Base.Operations.OperationBigDataFactory().GetById(oper.BigDataId, transaction);
                                }
                                json = bigData.CurrentData;
                                prevJson = bigData.PrevData;
                            }

                            // An entry without current schedule JSON is skipped and adds no record
                            // at all. An entry whose schedule has no matching item still adds an
                            // empty record.
                            if (!string.IsNullOrEmpty(json))
                            {
                                PaymentGraphInfo operPaymentGraph = (JsonConvert.DeserializeObject(json, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo);

                                // The deserialized schedule is a fresh object, so these changes
                                // affect only this export. Setting FullCloseMinMonth to 0 and
                                // zeroing XBaseSum/XBaseSum2 on regular items means overdue sums
                                // from this schedule can only come from RecalcSumm2 or from
                                // full-repayment items.
                                operPaymentGraph.GraphSettings.FullCloseMinMonth = 0;

                                foreach (var px in operPaymentGraph.Items.Where(x => x.Type != PaymentGraphItemTypes.FullRepayment))
                                {
                                    px.XBaseSum = 0;
                                    px.XBaseSum2 = 0;
                                }

                                PaymentGraphInfo previousOperPaymentGraph = null;
                                if (!string.IsNullOrEmpty(prevJson))
                                {
                                    previousOperPaymentGraph = JsonConvert.DeserializeObject(prevJson, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                                }

                                ModelNbki2ContractPayment contractPayment = new ModelNbki2ContractPayment();
                                // The period filter uses OperationHeaderDate for this record, so
                                // it is set before anything can leave the record half-filled.
                                contractPayment.OperationHeaderDate = oper.AccountingDate;

                                if (oper.OperationType == OperationTypes.RestructureContractWithByingBackCollateral)
                                {
                                    contractPayment.IsLatePaymentOper = true;
                                }

                                // The entry joins the list before its figures are computed, which
                                // is why the running-total filters further down see the current
                                // entry.
                                modelNbki2Contract.ContractPayments.Add(contractPayment);

                                // For IssuanceLunch, the schedule item is matched on day and month
                                // only, ignoring the year. Other types need the exact date. If
                                // nothing matches, the first item on or after the operation date
                                // is used. If there is still none, the operation adds an entry
                                // with no figures filled in.
                                var paymentGraphItem = operPaymentGraph.Items.FirstOrDefault(i => oper.OperationType == OperationTypes.IssuanceLunch ? i.PaymentDate.Day == oper.AccountingDate.Day && i.PaymentDate.Month == oper.AccountingDate.Month : i.PaymentDate.Date == oper.AccountingDate.Date);
                                if (paymentGraphItem == null)
                                {
                                    // Example: for a payment on the 12th with items on the 10th
                                    // and 25th and no exact match, the item on the 25th is used.
                                    paymentGraphItem = operPaymentGraph.Items.FirstOrDefault(i => i.PaymentDate.Date >= oper.AccountingDate.Date);
                                }
                                if (paymentGraphItem != null)
                                {
                                    var calculations = new List<CalculationInfo>();
                                    if (oper.OperationType != OperationTypes.RestructureContractWithByingBackCollateral)
                                    {
                                        // Synthetic late entries get an empty calculation list.
                                        // Real payments get every buffered calculation whose
                                        // CalculationOperationId matches their Id.
                                        calculations = calculationsBuffer.Where(c => c.CalculationOperationId == oper.Id).ToList();
                                    }

                                    // This compares each item's date with the full accounting
                                    // date-time. An item dated the same day but earlier than the
                                    // operation's time of day is therefore skipped.
                                    var relativePaymentGraphItem = operPaymentGraph.Items.FirstOrDefault(i => i.PaymentDate.Date >= oper.AccountingDate);
                                    var paymentGraphLastItem = operPaymentGraph.Items.LastOrDefault();
                                    // The condition section receives the first item dated from the
                                    // operation's accounting date-time onward, together with the
                                    // schedule's last item.
                                    GeneratePAYMTCONDITIONSecionForNbki2(contractPayment, relativePaymentGraphItem, paymentGraphLastItem);

                                    // The report-date call further down passes a different
                                    // schedule and date and leaves out calcNDSAsIs. Those are the
                                    // only differences between the two calls.
                                    var operKassaPaymentsGraph = GetPaymentsForGraph(operPaymentGraph, oper.AccountingDate, transaction: transaction, calcNDSAsIs: true);
                                    // The closing period is preferred, then a period with zero
                                    // remaining days. SetCurrentSum updates that object in place
                                    // before its totals are read.
                                    var currentGraphInfo = operKassaPaymentsGraph.FirstOrDefault(x => x.IsClosePeriod == true);

                                    if (currentGraphInfo == null)
                                    {
                                        currentGraphInfo = operKassaPaymentsGraph.FirstOrDefault(x => x.RemainDays == 0);
                                    }

                                    if (currentGraphInfo != null)
                                    {
                                        // Each flag is on only when its configuration value is the
                                        // string 1. The NDS value falls back to 0 when the company
                                        // or its NDS is null.
                                        currentGraphInfo.SetCurrentSum(currentGraphInfo.TotalCalculationSum + currentGraphInfo.RecalculationSumm, operPaymentGraph, Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1", this.Company?.NDS ?? 0, Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1");
                                    }

                                    contractPayment.IsHasDebt = true;
                                    // currentSumm is set only while building the opening record,
                                    // so every payment entry reports the opening debt as the sum
                                    // at the date financing was transferred.
                                    contractPayment.SumOfDebtAtDateTransferOfFinancing = currentSumm;

                                    // The settlement and urgent-debt dates both take the
                                    // operation's date. SumUrgenDebt starts at zero and is
                                    // recomputed once the principal and percent are known.
                                    contractPayment.IsHasLastPayment = true;
                                    contractPayment.SettlementDate = oper.AccountingDate;

                                    contractPayment.DateUrgenDebt = oper.AccountingDate;
                                    contractPayment.IsHasLastPaymentUrgenDebt = true;
                                    contractPayment.SumUrgenDebt = 0;

                                    if (oper.OperationType == OperationTypes.RestructureContractWithByingBackCollateral)
                                    {
                                        // Both branches read the principal from the chosen period.
                                        // When no closing or zero-day period was found, it falls
                                        // back to 0.
                                        contractPayment.SumUrgenDebtPrincipal = currentGraphInfo?.TotalBaseSumm ?? 0;
                                        // For late entries the percent also comes from that
                                        // period, not from the earlier schedule items.
                                        contractPayment.SumUrgenDebtPercent = currentGraphInfo?.TotalPercentSum ?? 0;
                                    }
                                    else
                                    {
                                        contractPayment.SumUrgenDebtPrincipal = currentGraphInfo?.TotalBaseSumm ?? 0;
                                        // For real payments, the urgent percent figure is the
                                        // total of every schedule item dated before the
                                        // operation's day, not only interest.
                                        contractPayment.SumUrgenDebtPercent = operPaymentGraph.Items.Where(x => x.PaymentDate < oper.AccountingDate && x.PaymentDate.Date != oper.AccountingDate.Date).Sum(y => y.TotalSumm);
                                    }

                                    contractPayment.SumUrgenDebtOther = 0;

                                    IEnumerable<PaymentGraphItem> overduePaymentGraphItems = null;
                                    if (oper.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructureContractWithByingBackCollateral)
                                    {
                                        // Late entries take their overdue items from the previous
                                        // schedule, whose XBaseSum fields were not zeroed. Real
                                        // payments use the mutated current schedule. An entry
                                        // without the needed schedule gets an empty list instead.
                                        overduePaymentGraphItems = previousOperPaymentGraph?.Items.Where(x => x.PaymentDate.Date != oper.AccountingDate.Date && x.PaymentDate <= oper.AccountingDate);
                                    }
                                    else
                                    {
                                        // Overdue items are those dated up to the operation's
                                        // date-time but not on its calendar day. Example: for a
                                        // payment on the 15th at noon, items on the 1st and 10th
                                        // are overdue and an item on the 15th is not.
                                        overduePaymentGraphItems = operPaymentGraph?.Items.Where(x => x.PaymentDate.Date != oper.AccountingDate.Date && x.PaymentDate <= oper.AccountingDate);
                                    }

                                    if (overduePaymentGraphItems == null)
                                    {
                                        // The empty list keeps the sums at zero and makes
                                        // FirstOrDefault below return null.
                                        overduePaymentGraphItems = new List<PaymentGraphItem>();
                                    }

                                    // The overdue total adds the principal, recalculated and
                                    // second base parts of each overdue item.
                                    contractPayment.SumOverdueDebt = overduePaymentGraphItems.Sum(x => x.XBaseSum + x.RecalcSumm2 + x.XBaseSum2);

                                    // The items keep schedule order, so the first one is taken as
                                    // the start of the overdue period. overdueDebtDate is declared
                                    // outside the loop and is only ever moved forward from
                                    // MinSystemDate. Once set, it is carried into every later
                                    // payment and into the close or default record.
                                    var firstOverdueDate = overduePaymentGraphItems.FirstOrDefault()?.PaymentDate ?? OBBELOR.Libs.DateTime2.MinSystemDate;
                                    // Example: overdue items on the 1st and 10th give a first
                                    // overdue date of the 1st. An entry with no overdue items
                                    // keeps the date set by an earlier entry.
                                    if (firstOverdueDate > OBBELOR.Libs.DateTime2.MinSystemDate)
                                    {
                                        overdueDebtDate = firstOverdueDate;
                                    }
                                    contractPayment.DateOverdueDebt = overdueDebtDate;

                                    if (contractPayment.SumOverdueDebt > 0)
                                    {
                                        contractPayment.IsHasLastPaymentOverdueDebt = true;
                                        // A positive overdue total needs at least one item, so the
                                        // Last calls below cannot fail. The principal uses only
                                        // XBaseSum and the percent only XBaseSum2, so RecalcSumm2
                                        // is counted in SumOverdueDebt but in neither part.
                                        contractPayment.SumOverdueDebtPrincipal = overduePaymentGraphItems.Sum(x => x.XBaseSum);
                                        contractPayment.SumOverdueDebtPercent = overduePaymentGraphItems.Sum(x => x.XBaseSum2);
                                        contractPayment.SumOverdueDebtOther = 0;
                                        contractPayment.SettlementDateOverdueDebt = oper.AccountingDate;

                                        // Both last overdue dates take the latest overdue item in
                                        // schedule order.
                                        contractPayment.LastDateOverdueDebtPrincipal = overduePaymentGraphItems.Last().PaymentDate;
                                        contractPayment.LastDateOverdueDebtPercent = overduePaymentGraphItems.Last().PaymentDate;

                                        // Overdue parts are moved out of the current (urgent) debt
                                        // here. If the result is negative, the check at 580 stops
                                        // the whole export.
                                        contractPayment.SumUrgenDebtPrincipal = contractPayment.SumUrgenDebtPrincipal - contractPayment.SumOverdueDebtPrincipal;
                                        contractPayment.SumUrgenDebtPercent = contractPayment.SumUrgenDebtPercent - contractPayment.SumOverdueDebtPercent;

                                        contractPayment.SettlementDateOverdueDebt = oper.AccountingDate;
                                    }

                                    // Example: a principal of 40,000 less 5,000 overdue and a
                                    // percent of 3,000 less 1,000 overdue give an urgent debt of
                                    // 37,000.
                                    contractPayment.SumUrgenDebt = contractPayment.SumUrgenDebtPrincipal + contractPayment.SumUrgenDebtPercent;
                                    if (contractPayment.SumUrgenDebt < 0)
                                    {
                                        throw new Exception("сумма срочной задолженности отрицательная, проверьте платежи по договору");
                                    }

                                    // A zero urgent debt leaves SettlementDateUrgenDebt unset.
                                    if (contractPayment.SumUrgenDebt > 0)
                                    {
                                        contractPayment.SettlementDateUrgenDebt = oper.AccountingDate;
                                    }

                                    // Late entries leave lastPayDate and the three sums unchanged,
                                    // so they repeat the values of the preceding real payment. If
                                    // no real payment precedes them, they repeat the opening
                                    // values: leasing advances, or zeros.
                                    if (oper.OperationType != DRADELIN.Base.Operations.OperationTypes.RestructureContractWithByingBackCollateral)
                                    {
                                        lastPayDate = oper.AccountingDate;

                                        // Principal is the total of calculations whose type name
                                        // starts with Leasing. Example: a Leasing-prefixed total
                                        // of 8,000, a Percent-prefixed total of 1,500 and 300 in
                                        // other types give principal 8,000, percent 1,500 and
                                        // other 300.
                                        mainDebtSum = (decimal)calculations.Where(c => c.Type.ToString().StartsWith("Leasing")).CalculationsSum();
                                        if (mainDebtSum < 0)
                                        {
                                            throw new Exception($"C28_PAYMT: сумма ОД для операции {oper.Id} ({oper.AccountingDate.ToString()}) меньше 0");
                                        }

                                        // A negative principal has already stopped the export at
                                        // this point. A negative percent is handled below.
                                        percentSum = (decimal)calculations.Where(c => c.Type.ToString().StartsWith("Percent")).CalculationsSum();

                                        // subsum keeps the unclamped percent sum, so otherSum is
                                        // still computed from the raw figures. Example: total 100,
                                        // principal 120, percent -20 gives other = 100 - (120 -
                                        // 20) = 0, while percent is reported as 0.
                                        var subsum = percentSum;
                                        if (percentSum < 0)
                                        {
                                            // For these two configured registration keys a
                                            // negative percent sum is reported as zero. For any
                                            // other key it stops the export.
                                            if (DRADELIN.Base.Config.RegKey == "00000000-0000-0000-0000-000000000001" || DRADELIN.Base.Config.RegKey == "00000000-0000-0000-0000-000000000002")
                                            {
                                                percentSum = 0m;
                                            }
                                            else
                                            {
                                                throw new Exception($"C28_PAYMT: сумма процентов для операции {oper.Id} ({oper.AccountingDate.ToString()}) меньше 0");
                                            }
                                        }

                                        // otherSum is whatever remains of the operation's
                                        // calculations after the principal and the raw percent. A
                                        // negative remainder stops the export.
                                        otherSum = (decimal)calculations.CalculationsSum() - (mainDebtSum + subsum);

                                        if (otherSum < 0)
                                        {
                                            throw new Exception($"C28_PAYMT: сумма прочих платежей для операции {oper.Id} ({oper.AccountingDate.ToString()}) меньше 0");
                                        }
                                    }

                                    // Synthetic entries reach these assignments with the values
                                    // left by the previous real payment.
                                    contractPayment.DateOfLastPayment = lastPayDate;
                                    contractPayment.SumOfLastPaymentMainDebt = mainDebtSum;
                                    contractPayment.SumOfLastPaymentPercent = percentSum;
                                    contractPayment.SumOfLastPaymentOther = otherSum;

                                    // Example: 8,000 + 1,500 + 300 gives a last payment of 9,800.
                                    contractPayment.SumOfLastPayment = contractPayment.SumOfLastPaymentMainDebt + contractPayment.SumOfLastPaymentPercent + contractPayment.SumOfLastPaymentOther;
                                    // Earlier real payment entries have both DateOfLastPayment and
                                    // DateOfCalculationAverageMonthlyPayment set to their own
                                    // accounting date, so this filter leaves them out. The entry
                                    // just added at 483 still has no calculation date, so it is
                                    // counted. Late-operation entries are always excluded. The
                                    // opening record's amounts are then added on top.
                                    contractPayment.SumOfAllPayments = modelNbki2Contract.ContractPayments.Where(p => p.IsLatePaymentOper != true && p.DateOfLastPayment != p.DateOfCalculationAverageMonthlyPayment).Sum(p => p.SumOfLastPayment) + (modelNbki2Contract.ContractOpen.SumOfAllPayments ?? 0);
                                    // The principal total adds the opening record's
                                    // SumOfLastPaymentMainDebt. That holds the advance total for
                                    // leasing contracts with advances paid, and is otherwise
                                    // unassigned, adding zero through the ?? operator.
                                    contractPayment.AmountOfPaymentsMadeOnPrincipalDebt = modelNbki2Contract.ContractPayments.Where(p => p.IsLatePaymentOper != true && p.DateOfLastPayment != p.DateOfCalculationAverageMonthlyPayment).Sum(p => p.SumOfLastPaymentMainDebt) + (modelNbki2Contract.ContractOpen.SumOfLastPaymentMainDebt ?? 0);
                                    contractPayment.AmountOfPaymentsMadeOnPercent = modelNbki2Contract.ContractPayments.Where(p => p.IsLatePaymentOper != true && p.DateOfLastPayment != p.DateOfCalculationAverageMonthlyPayment).Sum(p => p.SumOfLastPaymentPercent) + (modelNbki2Contract.ContractOpen.SumOfLastPaymentPercent ?? 0);
                                    contractPayment.AmountOfPaymentsMadeOnOther = modelNbki2Contract.ContractPayments.Where(p => p.IsLatePaymentOper != true && p.DateOfLastPayment != p.DateOfCalculationAverageMonthlyPayment).Sum(p => p.SumOfLastPaymentOther) + (modelNbki2Contract.ContractOpen.SumOfLastPaymentOther ?? 0);

                                    // When none of the three conditions below holds, this initial
                                    // 1 stays.
                                    contractPayment.CodePayment = 1;

                                    var totalDebt = contractPayment.SumDebtPrincipal + contractPayment.SumDebtPercent;
                                    var totalOverdueDebt = contractPayment.SumOverdueDebtPrincipal + contractPayment.SumOverdueDebtPercent;

                                    // Payment code 1 means no overdue debt, 3 means the whole debt
                                    // is overdue, and 2 means it is partly overdue.
                                    if (totalOverdueDebt == 0)
                                    {
                                        contractPayment.CodePayment = 1;
                                    }
                                    else if (totalOverdueDebt == totalDebt)
                                    {
                                        contractPayment.CodePayment = 3;
                                    }
                                    else if (totalOverdueDebt > 0 && totalOverdueDebt != totalDebt)
                                    {
                                        contractPayment.CodePayment = 2;
                                    }

                                    // Due-date code 2 means nothing is overdue. Code 3 means there
                                    // is an overdue amount, and then a delay is set.
                                    if (contractPayment.SumOverdueDebt == 0)
                                    {
                                        // The due-date code depends on the full overdue sum. The
                                        // payment code above depends only on the principal and
                                        // percent parts.
                                        contractPayment.CodeDueDate = 2;
                                        contractPayment.DurationOfDelay = 0;
                                    }
                                    else
                                    {
                                        contractPayment.CodeDueDate = 3;
                                        if (firstOverdueDate.Date > OBBELOR.Libs.DateTime2.MinSystemDate)
                                        {
                                            // The delay counts the days between the first overdue
                                            // date and the operation date, minus one. It is never
                                            // below 1. Example: with the overdue item on the 1st
                                            // and the payment on the 11th, the result is the day
                                            // count minus one, and any result of zero or less
                                            // becomes 1.
                                            contractPayment.DurationOfDelay = DateTools.GetCountDaysBeetwenDates(firstOverdueDate.Date, oper.AccountingDate.Date) - 1;
                                            // GetCountDaysBeetwenDates receives the first overdue
                                            // date and the payment date, both with the time
                                            // removed.
                                            if (contractPayment.DurationOfDelay <= 0)
                                            {
                                                contractPayment.DurationOfDelay = 1;
                                            }
                                        }
                                        else
                                        {
                                            // Without a known first overdue date, a delay of one
                                            // day is reported.
                                            contractPayment.DurationOfDelay = 1;
                                        }
                                    }

                                    // Unlike the overdue filter, this one includes items dated on
                                    // the operation's own day.
                                    var paySumForGraphItem = operPaymentGraph.Items.Where(x => x.PaymentDate.Date <= oper.AccountingDate.Date).Sum(x => x.TotalSumm);
                                    var paySumForGraphItemCount = operPaymentGraph.Items.Count(x => x.PaymentDate.Date <= oper.AccountingDate.Date);
                                    // The average payment is the current overdue debt plus the
                                    // rounded mean of all schedule items up to this date. Example:
                                    // overdue 500 plus items of 10,000 and 10,002 gives 500 +
                                    // 10,001 = 10,501. With no items yet, only the overdue part is
                                    // reported.
                                    contractPayment.AverageMonthlyPayment = contractPayment.SumOverdueDebt + (paySumForGraphItemCount > 0 ? Math.Round(paySumForGraphItem / paySumForGraphItemCount, 0) : 0);

                                    // A late entry gets its own date here while its
                                    // DateOfLastPayment holds an earlier real payment date, and
                                    // the merge rules out a real payment on the same day. The date
                                    // test alone would therefore count it, and the
                                    // IsLatePaymentOper flag is what excludes it.
                                    contractPayment.DateOfCalculationAverageMonthlyPayment = oper.AccountingDate;
                                }
                            }
                        }
                    }

                    // The closing record's totals include every non-late entry plus the opening
                    // amounts. Its own entry is added at 693 before the sums are taken.
                    if (buildingRelatedCloseOperations.Count > 0)
                    {
                        // A contract with no payment entries still gets a list here, because the
                        // closing entry is added to it.
                        if (modelNbki2Contract.ContractPayments == null)
                        {
                            modelNbki2Contract.ContractPayments = new List<ModelNbki2ContractPayment>();
                        }

                        ModelNbki2ContractPayment contractPayment = new ModelNbki2ContractPayment();
                        // This entry goes into the payment list in addition to the separate
                        // ContractClose record built below. Both use the closing date.
                        contractPayment.OperationHeaderDate = closeOperation.AccountingDate;
                        modelNbki2Contract.ContractPayments.Add(contractPayment);

                        // Calculations are matched by the closing operation's Id. The split below
                        // mirrors the payment loop and overwrites the shared running sums.
                        var calculations = calculationsBuffer.Where(c => c.CalculationOperationId == closeOperation.Id);
                        contractPayment.DateOfLastPayment = closeOperation.AccountingDate;

                        mainDebtSum = (decimal)calculations.Where(c => c.Type.ToString().StartsWith("Leasing")).CalculationsSum();
                        if (mainDebtSum < 0)
                        {
                            throw new Exception($"C28_PAYMT-закрытие: сумма ОД для операции {closeOperation.Id} ({closeOperation.AccountingDate.ToString()}) меньше 0");
                        }

                        contractPayment.SumOfLastPaymentMainDebt = mainDebtSum;
                        percentSum = (decimal)calculations.Where(c => c.Type.ToString().StartsWith("Percent")).CalculationsSum();

                        var subsum = percentSum;
                        if (percentSum < 0)
                        {
                            if (DRADELIN.Base.Config.RegKey == "00000000-0000-0000-0000-000000000001" || DRADELIN.Base.Config.RegKey == "00000000-0000-0000-0000-000000000002")
                            {
                                percentSum = 0m;
                            }
                            else
                            {
                                throw new Exception($"C28_PAYMT-закрытие: сумма процентов для операции {closeOperation.Id} ({closeOperation.AccountingDate.ToString()}) меньше 0");
                            }
                        }

                        contractPayment.SumOfLastPaymentPercent = percentSum;
                        // Example: total calculations of 10,000 with principal 9,000 and percent
                        // 1,200 leave -200 as other, which stops the export.
                        otherSum = (decimal)calculations.CalculationsSum() - (mainDebtSum + subsum);
                        if (otherSum < 0)
                        {
                            throw new Exception($"C28_PAYMT-закрытие: сумма прочих платежей для операции {closeOperation.Id} ({closeOperation.AccountingDate.ToString()}) меньше 0, ВАЖНО! если использовалась скидка убедитесь что она была создана в режиме разделения суммы");
                        }
                        contractPayment.SumOfLastPaymentOther = otherSum;
                        contractPayment.SumOfLastPayment = contractPayment.SumOfLastPaymentMainDebt + contractPayment.SumOfLastPaymentPercent + contractPayment.SumOfLastPaymentOther;

                        // Unlike the payment loop, this filter does not exclude entries by date,
                        // so all earlier real payments are counted.
                        contractPayment.SumOfAllPayments = modelNbki2Contract.ContractPayments.Where(p => p.IsLatePaymentOper != true).Sum(p => p.SumOfLastPayment) + (modelNbki2Contract.ContractOpen.SumOfAllPayments ?? 0);
                        contractPayment.AmountOfPaymentsMadeOnPrincipalDebt = modelNbki2Contract.ContractPayments.Where(p => p.IsLatePaymentOper != true).Sum(p => p.SumOfLastPaymentMainDebt) + (modelNbki2Contract.ContractOpen.SumOfLastPaymentMainDebt ?? 0);
                        contractPayment.AmountOfPaymentsMadeOnPercent = modelNbki2Contract.ContractPayments.Where(p => p.IsLatePaymentOper != true).Sum(p => p.SumOfLastPaymentPercent) + (modelNbki2Contract.ContractOpen.SumOfLastPaymentPercent ?? 0);
                        contractPayment.AmountOfPaymentsMadeOnOther = modelNbki2Contract.ContractPayments.Where(p => p.IsLatePaymentOper != true).Sum(p => p.SumOfLastPaymentOther) + (modelNbki2Contract.ContractOpen.SumOfLastPaymentOther ?? 0);

                        // The closing entry always reports code 1 with no delay, whatever overdue
                        // debt earlier entries showed.
                        contractPayment.CodePayment = 1;
                        contractPayment.CodeDueDate = 2;
                        contractPayment.DurationOfDelay = 0;

                        string closeJson = closeOperation.CurrentData;
                        // Only CurrentData, then the big-data record's CurrentData, are tried.
                        // There is no previous-data fallback here.
                        if (string.IsNullOrEmpty(closeJson) && closeOperation.BigDataId > 0)
                        {
                            var bigData = bigDataItemsBuffer.FirstOrDefault(x => x.Id == closeOperation.BigDataId);
                            if (bigData == null)
                            {
                                bigData = new DRADELIN.Base.Operations.OperationBigDataFactory().GetById(closeOperation.BigDataId, transaction);
                            }
                            closeJson = bigData.CurrentData;
                        }

                        if (!string.IsNullOrEmpty(closeJson))
                        {
                            // Only the last schedule item is used, for the condition section.
                            // Without closing JSON, the debt fields below are not set on this
                            // entry.
                            var closeGraphLastItem = (JsonConvert.DeserializeObject(closeJson, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo).Items.LastOrDefault();
                            GeneratePAYMTCONDITIONSecionForNbki2(contractPayment, null, closeGraphLastItem);

                            contractPayment.SumUrgenDebt = 0;
                            contractPayment.IsHasDebt = false;
                            contractPayment.DateOverdueDebt = overdueDebtDate;
                            contractPayment.SumOverdueDebt = 0;
                            contractPayment.AverageMonthlyPayment = 0;
                            contractPayment.DateOfCalculationAverageMonthlyPayment = closeOperation.AccountingDate;
                        }

                        // ContractClose is a separate object filled from the related operations by
                        // SetValuesForPaymentOperation. The fields set after that call replace
                        // whatever it wrote to them.
                        modelNbki2Contract.ContractClose = new ModelNbki2ContractPayment();
                        modelNbki2Contract.ContractClose.OperationHeaderDate = closeOperation.AccountingDate;
                        SetValuesForPaymentOperation(this, closeOperation, modelNbki2Contract.ContractClose, buildingRelatedCloseOperations);

                        modelNbki2Contract.ContractClose.CodePayment = 1;
                        modelNbki2Contract.ContractClose.CodeDueDate = 2;
                        modelNbki2Contract.ContractClose.DurationOfDelay = 0;

                        // The condition section of ContractClose uses the last item of the
                        // report-date schedule, not the last item of the closing operation's
                        // schedule.
                        var paymentGraphLastItem = paymentGraphInfo.Items.LastOrDefault();
                        GeneratePAYMTCONDITIONSecionForNbki2(modelNbki2Contract.ContractClose, null, paymentGraphLastItem);

                        modelNbki2Contract.ContractClose.SumUrgenDebt = 0;
                        modelNbki2Contract.ContractClose.IsHasDebt = false;
                        modelNbki2Contract.ContractClose.DateOverdueDebt = overdueDebtDate;
                        modelNbki2Contract.ContractClose.SumOverdueDebt = 0;

                        modelNbki2Contract.ContractClose.DateOfLastPayment = closeOperation.AccountingDate;
                        // The payment figures are copied from the closing entry, so both records
                        // report the same last payment and running totals.
                        modelNbki2Contract.ContractClose.SumOfLastPaymentMainDebt = contractPayment.SumOfLastPaymentMainDebt;
                        modelNbki2Contract.ContractClose.SumOfLastPaymentPercent = contractPayment.SumOfLastPaymentPercent;
                        modelNbki2Contract.ContractClose.SumOfLastPaymentOther = contractPayment.SumOfLastPaymentOther;
                        modelNbki2Contract.ContractClose.SumOfLastPayment = contractPayment.SumOfLastPayment;
                        modelNbki2Contract.ContractClose.SumOfAllPayments = contractPayment.SumOfAllPayments;
                        modelNbki2Contract.ContractClose.AmountOfPaymentsMadeOnPrincipalDebt = contractPayment.AmountOfPaymentsMadeOnPrincipalDebt;
                        modelNbki2Contract.ContractClose.AmountOfPaymentsMadeOnPercent = contractPayment.AmountOfPaymentsMadeOnPercent;
                        modelNbki2Contract.ContractClose.AmountOfPaymentsMadeOnOther = contractPayment.AmountOfPaymentsMadeOnOther;

                        modelNbki2Contract.ContractClose.CodePayment = 1;
                        modelNbki2Contract.ContractClose.CodeDueDate = 2;
                        modelNbki2Contract.ContractClose.DurationOfDelay = 0;

                        modelNbki2Contract.ContractClose.AverageMonthlyPayment = 0;
                        modelNbki2Contract.ContractClose.DateOfCalculationAverageMonthlyPayment = closeOperation.AccountingDate;


                        // Example: planned and actual closing on the same calendar day give 1, and
                        // closing a day early gives 3.
                        var contractClosingCode = 3;
                        // The termination code is 1 only when the planned and actual closing dates
                        // fall on the same day. Otherwise it is 3.
                        if (ClosedDate.Date == FactClosedDate.Date)
                        {
                            contractClosingCode = 1;
                        }

                        // The termination date is the closing operation's date, and the period
                        // filter tests this record against it.
                        modelNbki2Contract.ContractClose.CodeTermaination = contractClosingCode;
                        modelNbki2Contract.ContractClose.DateTermination = closeOperation.AccountingDate;

                    }
                    else if (defaultOperation != null)
                    {
                        // A default is reported only when no closing exists. Its payment figures
                        // are copied from the last payment entry, or from the opening record if
                        // there are no payments.
                        modelNbki2Contract.DefoltDate = defaultOperation.AccountingDate.Date;
                        // DefoltSaldo is the default operation's own Sum. DefoltDate and the
                        // record dates drop the time part.
                        modelNbki2Contract.DefoltSaldo = defaultOperation.Sum;
                        modelNbki2Contract.ContractClose = new ModelNbki2ContractPayment();
                        modelNbki2Contract.ContractClose.OperationHeaderDate = defaultOperation.AccountingDate.Date;

                        modelNbki2Contract.ContractClose.SumNextPaymentOnThePrincipalDebt = 0;
                        modelNbki2Contract.ContractClose.SumNextPaymentOnThePercent = 0;

                        // For the default record, the frequency code is explicitly null and both
                        // next-payment sums are zero.
                        modelNbki2Contract.ContractClose.PaymentFrequencyCode = null;

                        modelNbki2Contract.ContractClose.SumUrgenDebt = 0;
                        modelNbki2Contract.ContractClose.IsHasDebt = false;
                        modelNbki2Contract.ContractClose.DateOverdueDebt = overdueDebtDate;
                        modelNbki2Contract.ContractClose.SumOverdueDebt = 0;
                        modelNbki2Contract.ContractClose.DateOfLastPayment = defaultOperation.AccountingDate.Date;

                        if (modelNbki2Contract.ContractPayments == null)
                        {
                            modelNbki2Contract.ContractPayments = new List<ModelNbki2ContractPayment>();
                        }

                        // The default record copies the latest payment entry in list order. That
                        // order is chronological, because entries were added while walking the
                        // sorted payments.
                        var lastPayment = modelNbki2Contract.ContractPayments.LastOrDefault();
                        if (lastPayment == null)
                        {
                            // With no payment entries, the opening record supplies the figures.
                            // For a leasing contract with paid advances, they then equal the
                            // advance totals.
                            lastPayment = modelNbki2Contract.ContractOpen;
                        }

                        //по состоянию на дату закрытия договора
                        modelNbki2Contract.ContractClose.SumOfLastPaymentMainDebt = lastPayment?.SumOfLastPaymentMainDebt;
                        modelNbki2Contract.ContractClose.SumOfLastPaymentPercent = lastPayment?.SumOfLastPaymentPercent;
                        modelNbki2Contract.ContractClose.SumOfLastPaymentOther = lastPayment?.SumOfLastPaymentOther;
                        modelNbki2Contract.ContractClose.SumOfLastPayment = lastPayment?.SumOfLastPayment;
                        modelNbki2Contract.ContractClose.SumOfAllPayments = lastPayment?.SumOfAllPayments;
                        modelNbki2Contract.ContractClose.AmountOfPaymentsMadeOnPrincipalDebt = lastPayment?.AmountOfPaymentsMadeOnPrincipalDebt;
                        modelNbki2Contract.ContractClose.AmountOfPaymentsMadeOnPercent = lastPayment?.AmountOfPaymentsMadeOnPercent;
                        modelNbki2Contract.ContractClose.AmountOfPaymentsMadeOnOther = lastPayment?.AmountOfPaymentsMadeOnOther;

                        // The default record reports payment code 3 and due-date code 3 with zero
                        // delay, and termination code 3.
                        modelNbki2Contract.ContractClose.CodePayment = 3;
                        modelNbki2Contract.ContractClose.CodeDueDate = 3;
                        modelNbki2Contract.ContractClose.DurationOfDelay = 0;

                        modelNbki2Contract.ContractClose.AverageMonthlyPayment = 0;
                        modelNbki2Contract.ContractClose.DateOfCalculationAverageMonthlyPayment = defaultOperation.AccountingDate.Date;
                        modelNbki2Contract.ContractClose.CodeTermaination = 3;
                        modelNbki2Contract.ContractClose.DateTermination = defaultOperation.AccountingDate.Date;

                    }

                    // The header and trailer go around the other sections only when requested.
                    // Sections are added in the order they should appear.
                    if (renderHeaderAndFooter)
                    {
                        // The header is built from the company and the report date and is added
                        // before any other section.
                        var header = GenerateNBKIHeader(Company, accountDate);
                        res.Add("Общая информация", new KeyValuePair<string, Dictionary<string, string>>("TUTDF", header));
                    }

                    //Personal data

                    CollectPersonalDataForNBKI(client, modelNbki2Contract, res);

                    // Hyphens are removed for the check. The original value, hyphens included, is
                    // still sent at 1161.
                    var sscfUniqueId = CBRFUniqueId.Replace("-", "");


                    // Because hyphens are removed first, an identifier made only of hyphens counts
                    // as empty.
                    if (string.IsNullOrEmpty(sscfUniqueId) || sscfUniqueId == "не сформирован")
                    {
                        throw new Exception("не указан код ЦБ РФ");
                    }

                    // The PA01 payment section is emitted only for one-sum payment, closing, or
                    // closing in fact through an additional agreement.
                    if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.PayOneSum || operation.OperationType == DRADELIN.Base.Operations.OperationTypes.ClosingContractWithLeasing || (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.AdditionalAgreementLeasingPart && contractCloseByFact))
                    {
                        var paymentSectionOPSM = new Dictionary<string, string>();

                        var calculations2 = calculationsBuffer.Where(c => c.CalculationOperationId == operation.Id);
                        // sum leaves out PaymentCost calculations and penalties, and sum2 adds the
                        // penalties back, so the reported amount covers all calculations except
                        // PaymentCost. Example: principal 8,000, percent 1,500, penalty 300 and
                        // fee 200 give 9,800.
                        var sum = calculations2.Where(c => c.Type != CalculationTypes.PaymentCost && !c.Type.IsPeny()).CalculationsSum();
                        var sum2 = calculations2.Where(c => c.Type.IsPeny()).CalculationsSum();

                        // Both payment amount fields receive the same rounded total of non-fee
                        // calculations and penalties.
                        paymentSectionOPSM.Add("Сумма произведенного платежа (Payment Amount)", Math.Round(sum + sum2, 0).ToString());
                        // Math.Round with no mode rounds halves to the even neighbour, so 9,800.5
                        // becomes 9,800 and 9,801.5 becomes 9,802.
                        paymentSectionOPSM.Add("Сумма произведенного платежа, за исключением просроченных платежей сроком свыше 30 дней (Payment Amount except 30 + Past Due)", Math.Round(sum + sum2, 0).ToString());
                        paymentSectionOPSM.Add("Валюта платежа (Payment Currency)", "RUB");

                        paymentSectionOPSM.Add("Дата платежа (Payment Date)", (operation.AccountingDate).ToString(dateFormat));
                        paymentSectionOPSM.Add("Объем платежа (Payment Volume)", "F");

                        // CreationTime keeps its time of day but is compared with the operation
                        // date at midnight, so payments made later on that day are left out. The
                        // advance cut-off earlier compares whole dates instead.
                        var totalCurrentPayments = moneyInfo.ClientPayments.Where(x => x.CreationTime <= operation.AccountingDate.Date).PaymentsSum();

                        // The rounded total of those payments is written as is. This code applies
                        // no further period limit to it.
                        paymentSectionOPSM.Add("Суммарный размер фактических платежей за 24 календарных месяца за исключением просроченных платежей сроком свыше 30 дней (24m Payment Amount except 30 + Past Due)", Math.Round(totalCurrentPayments, 0).ToString());

                        res.Add("Фактическое исполнение обязательств", new KeyValuePair<string, Dictionary<string, string>>("PA01", paymentSectionOPSM));
                    }


                    var contractParamsOPSM = new Dictionary<string, string>();

                    contractParamsOPSM.Add("Имя пользователя (Member Code)", NBKILogin);
                    // The account number is the identifier with hyphens removed. The unchanged
                    // value goes into the unique-ID field later.
                    contractParamsOPSM.Add("Номер счета (Account Number)", sscfUniqueId);

                    if (client.LegalClientType == ClientLegalStatusTypes.Company || client.LegalClientType == ClientLegalStatusTypes.PersonIe)
                    {
                        // The choice uses the client loaded earlier, and only the three handled
                        // client types reach it, so individuals take the else branch.
                        contractParamsOPSM.Add("Тип счёта (Account Type)", "04");
                        contractParamsOPSM.Add("Отношение к счёту (Account Relationship)", "9"); //9 - Другое
                    }
                    else
                    {
                        contractParamsOPSM.Add("Тип счёта (Account Type)", "16"); //Необеспеченный потребительский кредит
                        contractParamsOPSM.Add("Отношение к счёту (Account Relationship)", "1"); //Единственный
                    }

                    contractParamsOPSM.Add("Дата открытия счёта/Дата заключения договора займа (кредита)/поручительства/банковской гарантии (Date Account Opened)", this.CreationDate.ToString(dateFormat));

                    if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLeasing)
                    {
                        contractParamsOPSM.Add("Дата последней выплаты (Date Of Last Payment)", filledIndefinite);
                    }
                    else if (lastPaymentOperation != null)
                    {
                        // For a restructuring, this is the date of the newest issuance or
                        // restructuring chosen earlier, not the date of a payment.
                        contractParamsOPSM.Add("Дата последней выплаты (Date Of Last Payment)", lastPaymentOperation.AccountingDate.ToString(dateFormat));
                    }
                    else
                    {
                        contractParamsOPSM.Add("Дата последней выплаты (Date Of Last Payment)", filledIndefinite);
                    }

                    // A closing or a late restructuring gets rating 13, a full late restructuring
                    // gets 95, and all other operations get 00 with no rating date.
                    if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.ClosingContractWithLeasing || operation.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLate)
                    {
                        // The rating date is filled only for the two rated cases and written empty
                        // otherwise, so the field is present either way.
                        contractParamsOPSM.Add("Состояние счёта (Account Rating)", "13");
                        contractParamsOPSM.Add("Дата состояния счёта (Date Account Rating)", operation.AccountingDate.ToString(dateFormat));
                    }
                    else if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLateFullOperation)
                    {
                        contractParamsOPSM.Add("Состояние счёта (Account Rating)", "95");
                        contractParamsOPSM.Add("Дата состояния счёта (Date Account Rating)", operation.AccountingDate.ToString(dateFormat));
                    }
                    else
                    {
                        contractParamsOPSM.Add("Состояние счёта (Account Rating)", "00");
                        contractParamsOPSM.Add("Дата состояния счёта (Date Account Rating)", "");
                    }
                    contractParamsOPSM.Add("Дата составления отчёта (Date Reported)", accountDate.ToString(dateFormat));

                    // Outside leasing, the contract amount is the report-date schedule's
                    // principal, rounded to whole units.
                    var teoSum = Math.Round(paymentGraphInfo.GraphSettings.Summ, 0).ToString();

                    if (Family == DogovorFamily.Lease)
                    {
                        // For leasing, the contract amount is the purchase sum plus the
                        // installment payments of opened services, minus advances. Service amounts
                        // are cut to whole units by the cast to long.
                        teoSum = (LeasingDKPSum + (OpenedServicesList?.Sum(x => (long)x.InstallmentPayment) ?? 0) - LeasingAvansesSum).ToString();
                    }

                    // Example: a purchase sum of 1,500,000, services of 30,000.90 and 15,000 cut
                    // to 30,000 and 15,000, and advances of 200,000 give 1,345,000.
                    contractParamsOPSM.Add("Лимит кредита/ Исходная сумма кредита (Credit Limit/Contract Amount)", teoSum);
                    if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLeasing)
                    {
                        // An issuance reports zero balance and zero past due.
                        contractParamsOPSM.Add("Баланс (Balance)", "0");
                        contractParamsOPSM.Add("Просрочка (Past Due)", "0");
                    }
                    else if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.ClosingContractWithLeasing)
                    {
                        // For a closing, Balance is the total of all client payments with no date
                        // limit, and Past Due is zero.
                        var totalCurrentPayments = moneyInfo.ClientPayments.PaymentsSum();
                        contractParamsOPSM.Add("Баланс (Balance)", ToNbkiSum(totalCurrentPayments));

                        contractParamsOPSM.Add("Просрочка (Past Due)", "0");
                    }
                    else
                    {
                        var totalCurrentPayments = moneyInfo.ClientPayments.Where(x => x.CreationTime <= operation.AccountingDate.Date).PaymentsSum();
                        contractParamsOPSM.Add("Баланс (Balance)", ToNbkiSum(totalCurrentPayments));
                        // This filter uses the contract's own AccountingDate member, not the
                        // exported operation's date. The same applies at 982.
                        var items = paymentGraphInfo.Items.Where(x => x.PaymentDate.Date < AccountingDate.Date);
                        var sum = items.Sum(f => f.TotalSumm);
                        // Past Due is summed as decimal, converted to double and rounded. Halves
                        // go to the even neighbour, so 2,500.5 becomes 2,500.
                        contractParamsOPSM.Add("Просрочка (Past Due)", Math.Round(Convert.ToDouble(sum), 0).ToString());
                    }

                    decimal payOffCurrentSum = 0;

                    if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLeasing)
                    {
                        // For an issuance the next payment is the first schedule item. Otherwise
                        // it is the first item on or after the contract's AccountingDate, or 0
                        // when none is left.
                        payOffCurrentSum = paymentGraphInfo.Items.FirstOrDefault()?.TotalSumm ?? 0;
                    }
                    else
                    {
                        payOffCurrentSum = paymentGraphInfo.Items.FirstOrDefault(f => f.PaymentDate.Date >= AccountingDate.Date)?.TotalSumm ?? 0;
                    }

                    // следующий платеж формируется только если договор не закрывается
                    if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.ClosingContractWithLeasing || operation.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLate || operation.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLateFullOperation)
                    {
                        contractParamsOPSM.Add("Следующий платеж (Next Payment)", "0");
                    }
                    else
                    {
                        contractParamsOPSM.Add("Следующий платеж (Next Payment)", ToNbkiSum(payOffCurrentSum));
                    }
                    contractParamsOPSM.Add("Частота выплат (Credit Payment Frequency)", "3");
                    if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLeasing)
                    {
                        // Fixed MOP codes take precedence in this order: issuance, additional
                        // agreement, then the two late restructurings. Only other operation types
                        // reach the delay grading.
                        contractParamsOPSM.Add("Своевременность платежей (MOP)", "0");
                    }
                    else if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.AdditionalAgreementLeasingPart)
                    {
                        contractParamsOPSM.Add("Своевременность платежей (MOP)", "7");
                    }
                    else if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLateFullOperation || operation.OperationType == DRADELIN.Base.Operations.OperationTypes.RestructContractLeasingLate)
                    {
                        contractParamsOPSM.Add("Своевременность платежей (MOP)", "9");
                    }
                    else if (previousPaymentGraphInfo != null)
                    {
                        // The search starts at the report date in the earlier schedule. If no item
                        // falls on or after it, code 1 is written.
                        var relativeGraphItem = previousPaymentGraphInfo.Items.FirstOrDefault(x => x.PaymentDate.Date >= accountDate.Date);
                        if (relativeGraphItem != null)
                        {
                            var delay2 = relativeGraphItem.PaymentDate;
                            // The delay counts days from the first schedule item on or after the
                            // report date up to the day before the report date. The buckets are:
                            // 2-7 days gives B, 8-29 gives C, 30-59 gives 2, 60-89 gives 3, 90-119
                            // gives 4, 120 or more gives 5, and anything else gives 1. Example: 10
                            // days gives C.
                            var delay = DateTools.GetCountDaysBeetwenDates(delay2, accountDate.Date.AddDays(-1));
                            if (delay > 1 && delay <= 7)
                            {
                                contractParamsOPSM.Add("Своевременность платежей (MOP)", "B");
                            }
                            else if (delay >= 8 && delay <= 29)
                            {
                                contractParamsOPSM.Add("Своевременность платежей (MOP)", "C");
                            }
                            else if (delay >= 30 && delay <= 59)
                            {
                                contractParamsOPSM.Add("Своевременность платежей (MOP)", "2");
                            }
                            else if (delay >= 60 && delay <= 89)
                            {
                                contractParamsOPSM.Add("Своевременность платежей (MOP)", "3");
                            }
                            else if (delay >= 90 && delay <= 119)
                            {
                                contractParamsOPSM.Add("Своевременность платежей (MOP)", "4");
                            }
                            else if (delay >= 120)
                            {
                                contractParamsOPSM.Add("Своевременность платежей (MOP)", "5");
                            }
                            else
                            {
                                contractParamsOPSM.Add("Своевременность платежей (MOP)", "1");
                            }
                        }
                        else
                        {
                            contractParamsOPSM.Add("Своевременность платежей (MOP)", "1");
                        }
                    }
                    else
                    {
                        contractParamsOPSM.Add("Своевременность платежей (MOP)", "1");
                    }


                    contractParamsOPSM.Add("Код валюты (Currency Code)", "RUB");


                    // Unlike the numeric collateral code in the model, realty has its own value
                    // here, and both None and unknown types write 20.
                    switch (CollateralType)
                    {
                        case CollateralTypes.Auto: contractParamsOPSM.Add("Код залога (Collateral Code)", "01"); break;
                        case CollateralTypes.Realty: contractParamsOPSM.Add("Код залога (Collateral Code)", "16"); break;
                        case CollateralTypes.None: contractParamsOPSM.Add("Код залога (Collateral Code)", "20"); break;
                        case CollateralTypes.Other: contractParamsOPSM.Add("Код залога (Collateral Code)", "11"); break;
                        default: contractParamsOPSM.Add("Код залога (Collateral Code)", "20"); break;
                    }
                    // The planned closing date fills the termination, final payment, final
                    // interest and collateral expiration fields.
                    var gencloseDateString = ClosedDate.ToString(dateFormat);
                    contractParamsOPSM.Add("Дата окончания срока договора (Date of Contract Termination)", gencloseDateString);
                    contractParamsOPSM.Add("Дата финального платежа (Date Payment Due)", gencloseDateString);
                    contractParamsOPSM.Add("Дата финальной выплаты процентов (Date Interest Payment Due)", gencloseDateString);
                    contractParamsOPSM.Add("Частота выплат процентов (Interest Payment Frequency)", "3");
                    contractParamsOPSM.Add("Старое имя пользователя (Old Member Code)", "");
                    contractParamsOPSM.Add("Старый номер счета (Old Account Number)", "");

                    // The outstanding amount uses the report-date schedule and the operation's
                    // date, and leaves calcNDSAsIs out, unlike the per-payment call.
                    var kassaPaymentsGraph = GetPaymentsForGraph(paymentGraphInfo, operation.AccountingDate, transaction: transaction);
                    var currentGraphInfo2 = kassaPaymentsGraph.FirstOrDefault(x => x.IsClosePeriod == true);

                    if (currentGraphInfo2 == null)
                    {
                        currentGraphInfo2 = kassaPaymentsGraph.FirstOrDefault(x => x.RemainDays == 0);
                    }

                    decimal totalSumm = 0;
                    // For a closing, the outstanding amount is always 0, even when a closing
                    // period is found.
                    if (operation.OperationType != DRADELIN.Base.Operations.OperationTypes.ClosingContractWithLeasing && currentGraphInfo2 != null)
                    {
                        // SetCurrentSum gets the same flags and NDS as in the payment loop, but
                        // for the report-date schedule. Its TotalPaymentSumm becomes the
                        // outstanding amount.
                        currentGraphInfo2.SetCurrentSum(currentGraphInfo2.TotalCalculationSum + currentGraphInfo2.RecalculationSumm, paymentGraphInfo, Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1", this.Company?.NDS ?? 0, Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1");
                        totalSumm = currentGraphInfo2.TotalPaymentSumm;
                    }
                    else
                    {
                        // When no closing or zero-day period was found, the outstanding amount is
                        // also zero.
                        totalSumm = 0;
                    }

                    contractParamsOPSM.Add("Текущая задолженность (Amount Outstanding)", ToNbkiSum(totalSumm));

                    // No guarantor or bank guarantee is reported. The related amount and term
                    // fields are sent empty.
                    contractParamsOPSM.Add("Флаг о наличии поручителя (Guarantor indicator)", "N");
                    contractParamsOPSM.Add("Объем обязательства, обеспечиваемого поручительством (Volume of debt secured by guarantee)", "");
                    contractParamsOPSM.Add("Сумма поручительства  (Guarantee sum)", "");
                    contractParamsOPSM.Add("Срок поручительства  (Guarantee term)", "");
                    contractParamsOPSM.Add("Флаг о наличии банковской гарантии (Bank guarantee indicator)", "N");
                    contractParamsOPSM.Add("Объем обязательства, обеспечиваемого банковской гарантией (Volume of debt secured by bank guarantee)", "");
                    contractParamsOPSM.Add("Сумма банковской гарантии (Bank guarantee sum)", "");
                    contractParamsOPSM.Add("Срок банковской гарантии (Bank guarantee term)", "");

                    // The assessed cost goes through double before it is rounded to whole units.
                    contractParamsOPSM.Add("Оценочная стоимость залога (Collateral value)", Math.Round(Convert.ToDouble(CollateralAssessedCost), 0).ToString());
                    // The collateral valuation date is the contract's CreationDate.
                    contractParamsOPSM.Add("Дата оценки стоимости залога (Collateral date)", this.CreationDate.ToString(dateFormat));
                    contractParamsOPSM.Add("Срок действия договора залога (Collateral agreement expiration date)", gencloseDateString);

                    // The decimal separator is swapped for a comma.
                    contractParamsOPSM.Add("Полная стоимость кредита, в процентах годовых (Overall value of credit, per cent per annum)", paymentGraphInfo.PSK.ToString().Replace(".", ","));
                    // N2 formats with two decimals and the current culture's separators, so a rate
                    // of 12.5 becomes 12.50 in a culture that uses a point.
                    contractParamsOPSM.Add("Процентная ставка (intRate)", string.Format("{0:N2}", OriginalPercent));
                    contractParamsOPSM.Add("Наименования приобретателя права требования (Right of Claim Acquirer’s Names)", "");
                    contractParamsOPSM.Add("Идентификационные данные приобретателя права требования (Right of Claim Acquirer’s Registration Data)", "");
                    contractParamsOPSM.Add("ИНН приобретателя права требования (Right of Claim Acquirer’s Taxpayer ID)", "");
                    contractParamsOPSM.Add("СНИЛС приобретателя права требования (Right of Claim Acquirer’s Social Insurance Number)", "");

                    if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.ClosingContractWithLeasing)
                    {
                        // Only a closing fills the full-performance date, using the closing's
                        // accounting date.
                        contractParamsOPSM.Add("Дата фактического исполнения обязательств в полном объеме", operation.AccountingDate.ToString(dateFormat));
                    }
                    else
                    {
                        contractParamsOPSM.Add("Дата фактического исполнения обязательств в полном объеме", "");
                    }

                    // The last-payment debt fields stay empty for an issuance, or when no last
                    // payment operation was found.
                    if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.IssuanceLeasing || lastPaymentOperation == null)
                    {
                        // The six fields are written empty here, so they stay present in TR01.
                        contractParamsOPSM.Add("Срочная задолженность по основному долгу на дату последнего платежа (Principal amount outstanding as of last payment date)", "");
                        contractParamsOPSM.Add("Срочная задолженность по процентам на дату последнего платежа (Interest amount outstanding as of last payment date)", "");
                        contractParamsOPSM.Add("Сумма подлежащих уплате комиссий и иных аналогичных требований к заемщику в составе срочной задолженности на дату последнего платежа (Other amount outstanding as of last payment date)", "");
                        contractParamsOPSM.Add("Просроченная задолженность по основному долгу на дату последнего платежа (Principal amount past due as of last payment date)", "");
                        contractParamsOPSM.Add("Просроченная задолженность по процентам на дату последнего платежа (Interest amount past due as of last payment date)", "");
                        contractParamsOPSM.Add("Сумма просроченных комиссий, а также сумма неустойки (штрафы, пени) и иных аналогичных требований к заемщику на дату последнего платежа (Other amount past due as of last payment date)", "");
                    }
                    else if (lastPaymentOperation != null && paymentGraphInfoLast != null)
                    {
                        // Payments are counted starting from the day after the last payment
                        // operation.
                        var lastPaymentDate = lastPaymentOperation.AccountingDate.Date.AddDays(1);

                        // sum3 is assigned only outside the closing case. There it is the total
                        // XBaseSum over the last payment's whole schedule.
                        decimal sum3;
                        if (operation.OperationType == DRADELIN.Base.Operations.OperationTypes.ClosingContractWithLeasing)
                        {
                            // A closing writes zero for the three urgent debt fields.
                            contractParamsOPSM.Add("Срочная задолженность по основному долгу на дату последнего платежа (Principal amount outstanding as of last payment date)", "0");
                            contractParamsOPSM.Add("Срочная задолженность по процентам на дату последнего платежа (Interest amount outstanding as of last payment date)", "0");
                            contractParamsOPSM.Add("Сумма подлежащих уплате комиссий и иных аналогичных требований к заемщику в составе срочной задолженности на дату последнего платежа (Other amount outstanding as of last payment date)", "0");
                        }
                        else
                        {
                            // сумма платежей за период
                            var totalCurrentPayments2 = -1 * moneyInfo.AllPayments.Where(x => x.CreationTime < operation.AccountingDate && x.CreationTime >= lastPaymentDate).PaymentsSum();
                            // The principal outstanding figure negates the total of all payments
                            // from the day after the last payment up to the operation's date-time.
                            // Example: if PaymentsSum gives -5,000 for that window, the field
                            // reads 5,000.
                            sum3 = paymentGraphInfoLast.Items.Sum(f => f.XBaseSum);
                            contractParamsOPSM.Add("Срочная задолженность по основному долгу на дату последнего платежа (Principal amount outstanding as of last payment date)", Math.Round(totalCurrentPayments2, 0).ToString());
                            contractParamsOPSM.Add("Срочная задолженность по процентам на дату последнего платежа (Interest amount outstanding as of last payment date)", Math.Round(Convert.ToDouble(sum3), 0).ToString());
                            contractParamsOPSM.Add("Сумма подлежащих уплате комиссий и иных аналогичных требований к заемщику в составе срочной задолженности на дату последнего платежа (Other amount outstanding as of last payment date)", "0");
                        }
                        // Past-due items must be dated before the day after the last payment and
                        // before the report date-time. Principal past due adds RecalcSumm2 and
                        // XBaseSum2, and interest past due adds RecalcSumm. Example: two such
                        // items, each with RecalcSumm2 1,000, XBaseSum2 200 and RecalcSumm 150,
                        // give 2,400 and 300.
                        contractParamsOPSM.Add("Просроченная задолженность по основному долгу на дату последнего платежа (Principal amount past due as of last payment date)", Math.Round(Convert.ToDouble(paymentGraphInfoLast.Items.Where(x => x.PaymentDate.Date < lastPaymentDate && x.PaymentDate.Date < accountDate).Sum(f => f.RecalcSumm2 + f.XBaseSum2)), 0).ToString());
                        contractParamsOPSM.Add("Просроченная задолженность по процентам на дату последнего платежа (Interest amount past due as of last payment date)", Math.Round(Convert.ToDouble(paymentGraphInfoLast.Items.Where(x => x.PaymentDate.Date < lastPaymentDate && x.PaymentDate.Date < accountDate).Sum(f => f.RecalcSumm)), 0).ToString());
                        contractParamsOPSM.Add("Сумма просроченных комиссий, а также сумма неустойки (штрафы, пени) и иных аналогичных требований к заемщику на дату последнего платежа (Other amount past due as of last payment date)", "0");
                    }


                    // The grace period and restructuring-reason fields are sent empty.
                    contractParamsOPSM.Add("Дата окончания льготного периода (Grace period end date)", "");
                    contractParamsOPSM.Add("Уникальный идентификатор договора (сделки) (Trade universally unique ID)", CBRFUniqueId);
                    contractParamsOPSM.Add("Дата неподтверждения/неустановления льготного периода (Date grace period declined)", "");
                    contractParamsOPSM.Add("Основание установления льготного периода/проведения реструктуризации договора займа (кредита) (Grace period / resctucturing reason)", "");
                    contractParamsOPSM.Add("Дата начала льготного периода (Grace period start date)", "");

                    // The monetary credit cost is the total RecalcSumm of the report-date
                    // schedule.
                    var totalOverPercent = paymentGraphInfo.Items.Sum(x => x.RecalcSumm);
                    contractParamsOPSM.Add("Полная стоимость кредита, в денежном выражении (Overall value of credit, monetary amount)", ToNbkiSum(totalOverPercent, true));

                    // TR01 is the last data section added, after PA01 when that section exists.
                    res.Add("Параметры договора", new KeyValuePair<string, Dictionary<string, string>>("TR01", contractParamsOPSM));

                    if (renderHeaderAndFooter)
                    {
                        var trlr = new Dictionary<string, string>();
                        // The counter is the number of sections so far plus one, so the trailer
                        // counts itself.
                        trlr.Add("Счётчик (Counter)", (res.Count + 1).ToString());
                        // Example: with a header, two personal-data sections and TR01 already
                        // added, the counter is 5.
                        res.Add("Сегмент «Трейлер»", new KeyValuePair<string, Dictionary<string, string>>("TRLR", trlr));
                    }

                    // The model gets the unchanged identifier, hyphens included, and the internal
                    // contract number.
                    modelNbki2Contract.CBRFUniqueId = CBRFUniqueId;
                    modelNbki2Contract.ContractNumberLocal = InternalCode;
                }

                // This check also catches client types outside the three handled ones, whose model
                // was never filled.
                if (modelNbki2Contract.ContractOpen == null)
                {
                    throw new Exception("не удалось построить модель НБКИ для договора: modelNbki2Contract.ContractOpen == null");
                }

                // When only a period is exported, the opening, payment and closing records outside
                // [beginDate, endDate] are dropped. For leasing, the opening record is judged by
                // the act date, not the settlement date.
                if (!loadAllOperations)
                {
                    // Example: a non-leasing contract created before beginDate loses its opening
                    // record, while its payments inside the window are kept.
                    if (Family != DogovorFamily.Lease)
                    {
                        if (modelNbki2Contract.ContractOpen.SettlementDate.Date < beginDate || modelNbki2Contract.ContractOpen.SettlementDate.Date > endDate)
                        {
                            modelNbki2Contract.ContractOpen = null;
                        }
                    }
                    else
                    {
                        // LeasingActDate is compared with its time of day, unlike the dates tested
                        // for the other records.
                        if (LeasingActDate < beginDate || LeasingActDate > endDate)
                        {
                            modelNbki2Contract.ContractOpen = null;
                        }
                    }

                    // Records are collected first and removed afterwards, because removing from a
                    // List during foreach throws InvalidOperationException.
                    List<ModelNbki2ContractPayment> opersToDelete = new List<ModelNbki2ContractPayment>();
                    if (modelNbki2Contract.ContractPayments != null)
                    {
                        foreach (var op in modelNbki2Contract.ContractPayments)
                        {
                            // A payment record without a header date stops the export, even when
                            // it falls inside the period.
                            if (op.OperationHeaderDate.Date > OBBELOR.Libs.DateTime2.MinSystemDate)
                            {
                                if (op.OperationHeaderDate.Date < beginDate || op.OperationHeaderDate.Date > endDate)
                                {
                                    opersToDelete.Add(op);
                                }
                            }
                            else
                            {
                                throw new Exception("для операции не задана OperationHeaderDate");
                            }
                        }
                    }
                    foreach (var op in opersToDelete)
                    {
                        modelNbki2Contract.ContractPayments.Remove(op);
                    }

                    if (modelNbki2Contract.ContractClose != null)
                    {
                        // The closing or default record is judged by its termination date.
                        if (modelNbki2Contract.ContractClose.DateTermination.Date < beginDate || modelNbki2Contract.ContractClose.DateTermination.Date > endDate)
                        {
                            modelNbki2Contract.ContractClose = null;
                        }
                    }
                }

                // These prohibition fields come from the contract's Client property, not from the
                // client loaded at 90.
                modelNbki2Contract.ClientProhibitionDate = this.Client.NbkiClientProhibitionDate;
                // The prohibition fields are copied after the period filter, so they are filled
                // even when every record was filtered out.
                modelNbki2Contract.ClientProhibitionStartDate = this.Client.NbkiClientProhibitionStartDate;
                modelNbki2Contract.ClientProhibitionTime = this.Client.NbkiClientProhibitionTime;
                modelNbki2Contract.ClientProhibitionType = this.Client.NbkiClientProhibitionType;

                // The sections are returned and the model goes out through the out parameter. For
                // a client type that is not handled, the method throws before it gets here.
                return res;
            }
        }
    }
}
