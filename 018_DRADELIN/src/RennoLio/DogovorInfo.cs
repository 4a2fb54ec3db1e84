using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Services;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.Contracts.NbkiExport2;
using DRADELIN.Common.Services.OKB;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo : BaseDogovor
        {
            /// <summary>
            /// Builds the bureau export lines for this contract: one account record, then, when
            /// renderHistory is set, one history record per earlier operation, then the
            /// borrower-name and address records. The list stays empty for client types other than
            /// Physical, LegalRU and LegalNotCIS.
            /// </summary>
            public List<string> GenerateOKBRequest(Service okbService, bool renderHistory, Operation operation, List<Operation> allOperations, IDbTransaction transaction)
            {
                var result = new List<string>();
                if (!IsPaymentGraphContract)
                    throw new Exception("для договора невозможно формирование выгрузки в ОКБ");
                if (operation == null)
                    throw new Exception("для расчета выгрузки ОКБ необходим объект операции");
                // Keeps the full, unfiltered list for the history records, because allOperations
                // is filtered and re-sorted below.
                var tmpAllOperations = allOperations;
                var sortedOperations = allOperations.OrderBy(m => m.AccountingDate).ToList();
                // From here on allOperations excludes payment operations and is newest first, so
                // the FirstOrDefault lookups below pick the latest matching operation dated on or
                // before the current one.
                allOperations = allOperations.Where(m => !m.IsPaymentOperation).OrderByDescending(m => m.AccountingDate).ToList();
                var accountDate = operation.AccountingDate;
                Operation dogovorOperation = null;

                // For DogovorSpravka and DogovorClose the operation itself is the reference
                // operation. For the primary and prolong-limit types the latest earlier
                // DogovorSpravka is used instead. For any other type dogovorOperation stays null
                // and is passed to GetAccountRecord as null.
                if (operation.OperationType == OperationTypes.DogovorSpravka || operation.OperationType == OperationTypes.CloseContract)
                {
                    dogovorOperation = operation;
                }
                else if (operation.OperationType == OperationTypes.DogovorBasePrimary || operation.OperationType == OperationTypes.DogovorPercentPrimary || operation.OperationType == OperationTypes.DogovorPeniPrimary)
                {
                    dogovorOperation = allOperations.FirstOrDefault(x => x.OperationType == OperationTypes.DogovorSpravka && x.AccountingDate <= accountDate);
                }
                else if (operation.OperationType == OperationTypes.DogovorProlongLimit)
                {
                    // A prolongation counts as the reference operation only if it carries a
                    // percent payment or an incoming base-sum payment. Otherwise the latest
                    // earlier DogovorSpravka is used, as for the primary types.
                    var calcs = operation.GetCalculations(null);
                    if (calcs.FirstOrDefault(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay) != null || calcs.FirstOrDefault(x => x.Direction == MoneyDirection.In && x.CategoryId == PaysStandartCategories.DogovorBaseSummPay) != null)
                        dogovorOperation = operation;
                    else
                        dogovorOperation = allOperations.FirstOrDefault(x => x.OperationType == OperationTypes.DogovorSpravka && x.AccountingDate <= accountDate);
                }
                ClientInfo client = null;
                // The client is loaded inside the caller's transaction, so the read sees data not
                // yet committed by that transaction.
                TransactionHelper.InTransaction(t => client = new ClientItemsFactory().GetById(ClientId, null), transaction);

                if (client.LegalClientType == ClientLegalStatusTypes.Person || client.LegalClientType == ClientLegalStatusTypes.Legal || client.LegalClientType == ClientLegalStatusTypes.Company)
                {
                    // The graph is built from non-payment operations up to accountDate. The export
                    // cannot continue without it, so a null graph throws rather than producing a
                    // partial export.
                    var currentGraph = PaymentGraphInfo.BuildCurrentPaymentGraph(this, accountDate, allOperations, null);
                    if (currentGraph == null)
                        throw new Exception("не удалось получить график платежей из текущей операции");
                    //платеж по траншу
                    var dogovorTrancheOperation = sortedOperations.FirstOrDefault(x => x.OperationType == OperationTypes.OpenContract && x.AccountingDate <= operation.AccountingDate);
                    var dogovorTrancheOperations = new List<Operation>();
                    // An opening operation being exported always uses itself, even when an earlier
                    // opening exists.
                    if (operation.OperationType == OperationTypes.OpenContract)
                    {
                        dogovorTrancheOperation = operation;
                    }
                    if (dogovorTrancheOperation != null)
                    {
                        dogovorTrancheOperations = dogovorTrancheOperation.GetAllRelatedOperations();
                    }
                    //закрытие договора
                    var closeDogovorOperation = sortedOperations.FirstOrDefault(x => x.OperationType == OperationTypes.CloseContract && x.AccountingDate <= operation.AccountingDate);
                    if (operation.OperationType == OperationTypes.CloseContract)
                    {
                        closeDogovorOperation = operation;
                    }
                    if (closeDogovorOperation != null)
                    {
                        closeDogovorOperation.GetAllRelatedOperations();
                    }
                    //транши по договору
                    var allDogovorTranchOpers = sortedOperations.Where(x => x.OperationType == OperationTypes.DogovorSpravka && x.AccountingDate <= operation.AccountingDate).ToList();
                    //графики по траншам
                    PaymentGraphInfo alternativeGraph = null;
                    #region работа с траншем
                    //если обрабатываем траншевый транш
                    if (dogovorTrancheOperations.Count > 0)
                    {
                        // The graph JSON is kept either inline in CurrentData or, when that is
                        // empty, in a separate big-data row referenced by BigDataId.
                        var graphCurrentData = dogovorTrancheOperation.CurrentData;
                        if (string.IsNullOrEmpty(graphCurrentData) && dogovorTrancheOperation.BigDataId > 0)
                        {
                            graphCurrentData = new OperationBigDataFactory().GetById(dogovorTrancheOperation.BigDataId, transaction).CurrentData;
                        }
                        if (!string.IsNullOrEmpty(graphCurrentData))
                        {
                            alternativeGraph = JsonConvert.DeserializeObject(graphCurrentData, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                            var firstAltGraphOper = alternativeGraph.Items.FirstOrDefault();
                            var lastAltGraphOper = alternativeGraph.Items.LastOrDefault();
                            // The average payment is rounded to whole units. This line divides by
                            // Items.Count, so an empty Items list would divide by zero.
                            var avg = Math.Round(alternativeGraph.Items.Sum(x => x.TotalSumm) / alternativeGraph.Items.Count, 0);
                        }
                    }
                    #endregion

                    //если работаем с графиком траншей
                    var trancheDate = operation.AccountingDate;
                    // If no tranche graph yields a next step, the tranche date stays the operation
                    // date and the tranche sum stays 0.
                    var trancheSum = 0m;
                    if (allDogovorTranchOpers.Count > 0)
                    {
                        //предыдущая транш операция
                        foreach (var oper in allDogovorTranchOpers)
                        {
                            var data = oper.CurrentData;
                            if (string.IsNullOrEmpty(data) && oper.BigDataId > 0)
                            {
                                data = new OperationBigDataFactory().GetById(oper.BigDataId, transaction).CurrentData;
                            }
                            if (!string.IsNullOrEmpty(data))
                            {
                                //предыдущий график
                                var altGraph = JsonConvert.DeserializeObject(data, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                                //запись из предыдущего графика по текущей операции
                                var currentAltGraphItem = altGraph.Items.FirstOrDefault(x => x.OperationId == oper.Id);
                                // If no graph item is linked to this operation, the code falls
                                // back to the first item with no operation attached (OperationId
                                // <= 0).
                                if (currentAltGraphItem == null)
                                    currentAltGraphItem = altGraph.Items.FirstOrDefault(x => x.OperationId <= 0);
                                if (currentAltGraphItem != null)
                                {
                                    //поступления по предыдущему траншу
                                    var trancheAltFactPayments = altGraph.FactPayments.First(x => x.OperationId == oper.Id);
                                    //следующий шаг после предыдущего транша
                                    var nextTrancheAltGraphItem = altGraph.Items.FirstOrDefault(x => x.PaymentDate > currentAltGraphItem.PaymentDate);
                                    // This is the graph step that follows the tranche, and its
                                    // date and total become the tranche values sent in the account
                                    // record.
                                    trancheDate = nextTrancheAltGraphItem.PaymentDate;
                                    trancheSum = nextTrancheAltGraphItem.TotalSumm;
                                    var tmpGraph = altGraph.Items.LastOrDefault();
                                    var trancheAltFactPayments2 = GetPaymentsForGraph(altGraph, oper.AccountingDate, false, transaction, true);
                                    //распределение платежей по графику для предыдущего транша с новыми платежами по нему же договору, но с другой датой операции
                                    var i = trancheAltFactPayments2.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.FromEarlyGraph);
                                    if (i == null)
                                        i = trancheAltFactPayments2.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.FromGraphItem);
                                    if (i != null)
                                    {
                                        // Re-applies the payment's total plus its recalculation to
                                        // the tranche graph, using the configured penalty-closing
                                        // and VAT settings. The company VAT rate is taken as 0
                                        // when there is no company.
                                        i.SetCurrentSum(i.TotalCalculationSum + i.RecalculationSumm, altGraph,
                                         Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1",
                                         Company?.NDS ?? 0,
                                         Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1");
                                    }
                                }
                            }
                        }
                    }

                    var dogovorSumCalcs = GetMoneyInfo(null);
                    var dogovorSumInfo = dogovorSumCalcs as LombardMoneyInfo;
                    // The total disbursed sum is the sum of outgoing base-sum payments to a client
                    // up to the end of accountDate. The sign is flipped to make it positive,
                    // because outgoing payments sum as negative.
                    var sum = -1 * dogovorSumInfo.AllPayments.Where(x => x.Direction == MoneyDirection.Out && x.AccountingDate < accountDate.Date.AddDays(1) && x.PaymentClientId > 0 && x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum(); //всего сумма выдачи


                    // Both sums are rounded to whole units. For example, an amount of 15000.50
                    // becomes 15000, because Math.Round uses banker's rounding, which rounds a
                    // half to the nearest even number.
                    var accountInfo = okbService.GetAccountRecord(this, operation, dogovorOperation, currentGraph, trancheDate, closeDogovorOperation?.AccountingDate, (int)Math.Round(sum, 0), (int)Math.Round(trancheSum));
                    result.Add(accountInfo);
                    if (renderHistory)
                    {
                        // History is drawn from every operation, including payments, dated on or
                        // before the current one. The current operation is excluded and the list
                        // is newest first, so history number 1 is the latest earlier operation.
                        var dogovorOpers = tmpAllOperations.Where(x => x.AccountingDate <= operation.AccountingDate && x.Id != operation.Id).OrderByDescending(x => x.AccountingDate).ToList();
                        if (dogovorOpers.Count > 0)
                        {
                            var historyNumber = 1;
                            foreach (var dogovorOper in dogovorOpers)
                            {
                                var accountHistoryInfo = okbService.GetAccountHistoryRecord(historyNumber, StringNumber, dogovorOper, currentGraph);
                                result.Add(accountHistoryInfo);
                                historyNumber++;
                            }
                        }
                    }
                    result.Add(okbService.GetClientNameRecord(AccountHolderType.MainBorrower, this));
                    result.Add(okbService.GetAddressRecord(this));
                }
                return result;
            }

            /// <summary>
            /// Builds the data for a refused loan application. It fills a display dictionary of
            /// sections, each holding a caption and its field values, and also fills
            /// modelNbki2Contract.
            /// </summary>
            public Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> GenerateNBKIRejectInfo(List<OperationBigDataItem> bigDataItemsBuffer, List<CalculationInfo> calculationsBuffer, bool renderHeaderAndFooter, Operation operation, List<Operation> allOperations, bool loadAllOperations, DateTime beginDate, DateTime endDate, IDbTransaction transaction, out string NBKILogin, out ModelNbki2Contract modelNbki2Contract)
            {
                NBKILogin = Company.Nbki_SendDataLogin;
                var format = "yyyyMMdd";
                modelNbki2Contract = new ModelNbki2Contract();
                modelNbki2Contract.CBRFUniqueId = CBRFUniqueId;
                modelNbki2Contract.ContractNumberLocal = InternalCode;
                modelNbki2Contract.IsReject = true;
                var dictionary = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>();
                var paramsDictionary = new Dictionary<string, string>();
                // The refusal date, reason code, interest rate and full credit cost are left as
                // empty strings, and the contract amount is written as "0".
                paramsDictionary.Add("Дата отказа", "");
                paramsDictionary.Add("Код причины отказа", "");
                paramsDictionary.Add("Уникальный идентификатор договора (сделки) (Trade universally unique ID)", modelNbki2Contract.CBRFUniqueId);
                // Dates are written as yyyyMMdd, so 5 March 2021 becomes "20210305".
                paramsDictionary.Add("Дата открытия счёта/Дата заключения договора займа (кредита)/поручительства/банковской гарантии (Date Account Opened)", CreationDate.ToString(format));
                var closedDateText = ClosedDate.ToString(format);
                paramsDictionary.Add("Дата окончания срока договора (Date of Contract Termination)", closedDateText);
                paramsDictionary.Add("Срок действия договора залога (Collateral agreement expiration date)", closedDateText);
                paramsDictionary.Add("Дата оценки стоимости залога (Collateral date)", CreationDate.ToString(format));
                paramsDictionary.Add("Лимит кредита/ Исходная сумма кредита (Credit Limit/Contract Amount)", 0.ToString("0"));
                paramsDictionary.Add("Процентная ставка (intRate)", "");
                paramsDictionary.Add("Полная стоимость кредита, в процентах годовых (Overall value of credit, per cent per annum)", "");
                dictionary.Add("Параметры договора", new KeyValuePair<string, Dictionary<string, string>>("Сведения об отказе источника от предложения совершить сделку", paramsDictionary));


                ClientInfo client = null;
                // For one specific registration key, personal data comes from the client in long
                // property 30 when that client is set and differs from the contract's own client.
                TransactionHelper.InTransaction(t => { var clientId = ClientId; if (DRADELIN.Base.Config.RegKey == "50acea3b-0a3a-41dd-a2b6-2d77436a3f2b") { var siaClientId = GetLongPropertyValue(30); if (siaClientId > 0 && siaClientId != ClientId) { clientId = siaClientId; } } client = new ClientItemsFactory().GetById(clientId, null); }, transaction);
                CollectPersonalDataForNBKI(client, modelNbki2Contract, dictionary);
                // The prohibition fields are read from Client, not from the client loaded above.
                // So when property 30 switches the client, the prohibition data still comes from
                // the contract's own client.
                modelNbki2Contract.ClientProhibitionDate = Client.NbkiClientProhibitionDate;
                modelNbki2Contract.ClientProhibitionStartDate = Client.NbkiClientProhibitionStartDate;
                modelNbki2Contract.ClientProhibitionTime = Client.NbkiClientProhibitionTime;
                modelNbki2Contract.ClientProhibitionType = Client.NbkiClientProhibitionType;
                return dictionary;
            }
        }


    }

}
