using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.AddServices;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Events;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Services;
using DRADELIN.Common.Contracts;
using DRADELIN.Common.Contracts.NbkiExport2;
using DRADELIN.Common.Services.OKB;

namespace RennoLio
{
    public partial class Dogovor
    {
        public partial class DogovorInfo : BaseDogovor, IEventTapeHolder_1
        {
            /// <summary>Set while the collaterals migration rewrites the contract.</summary>
            public bool IsMigrationMode { get; set; }

            /// <summary>
            /// Guarantors of the contract: the clients whose codes the contract's "Guarantors" field
            /// lists, separated by commas. A contract without that field has none.
            /// </summary>
            public IEnumerable<ClientInfo> GetGuarantors(IDbTransaction transaction = null)
            {
                return (DBItem.GetItemPropertyString("Guarantors") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => long.TryParse(x.Trim(), out long id) ? new ClientItemsFactory().GetById(id, transaction) : null)
                    .Where(x => x != null).ToList();
            }

            /// <summary>
            /// Additional commission sum of the contract (the print tag additionalComissionSum), read
            /// from the contract's "AdditionalComissionSum" field. A contract without that field has 0.
            /// </summary>
            public decimal AdditionalComissionSum
            {
                get { return (decimal)(DBItem.GetItemPropertyDouble("AdditionalComissionSum") ?? 0); }
            }

            /// <summary>
            /// The company's data as saved on the contract (the XML its "companyData" field holds,
            /// see UpdatePrimaryData). Without saved data the company is not IsValid.
            /// </summary>
            public DRADELIN.Base.Companies.Company CompanyData
            {
                get { return new DRADELIN.Base.Companies.Company(DBItem.GetItemPropertyString("companyData") ?? ""); }
            }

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
                                    if (nextTrancheAltGraphItem != null)
                                    {
                                        trancheDate = nextTrancheAltGraphItem.PaymentDate;
                                        trancheSum = nextTrancheAltGraphItem.TotalSumm;
                                    }
                                    var tmpGraph = altGraph.Items.LastOrDefault();
                                    var trancheAltFactPayments2 = GetPaymentsForGraph(altGraph, oper.AccountingDate, false, transaction, true);
                                    //распределение платежей по графику для предыдущего транша с новыми платежами по нему же договору, но с другой датой операции
                                    var i = trancheAltFactPayments2.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.PartClose);
                                    if (i == null)
                                        i = trancheAltFactPayments2.FirstOrDefault(x => x.PaymentType == FactPaymentTypes.ByGraph);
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

            #region Большие данные договора (contract_bigData)

            private ContractBigDataItem _bigDataItem;

            /// <summary>
            /// Set when the contract_bigData record was changed and has to be written by
            /// UpdateBigData.
            /// </summary>
            private bool _needUpdateBigData;

            /// <summary>
            /// Id of the contract_bigData record of the contract; 0 or less while there is none.
            /// </summary>
            public long BigDataId
            {
                get { return GetLongPropertyValue("BigDataId"); }
                set { SetProperty("BigDataId", value); }
            }

            /// <summary>
            /// Reads the linked contract_bigData record (from buffer when it is there, so no query
            /// is made for it), or makes a new one owned by this contract when there is none yet
            /// (it is written by UpdateBigData).
            /// </summary>
            public void InitBigDataItem(IDbTransaction transaction = null, Dictionary<long, ContractBigDataItem> buffer = null)
            {
                if (_bigDataItem != null) return;
                if (BigDataId > 0 && buffer != null)
                    buffer.TryGetValue(BigDataId, out _bigDataItem);
                if (_bigDataItem == null && BigDataId > 0)
                    _bigDataItem = new ContractBigDataFactory().GetById(BigDataId, transaction);
                if (_bigDataItem == null)
                    _bigDataItem = new ContractBigDataItem { OwnerId = ItemID };
            }

            /// <summary>
            /// Writes the changed contract_bigData record and links it to the contract (BigDataId)
            /// without saving the contract: the caller saves it right after.
            /// </summary>
            public void UpdateBigData(IDbTransaction transaction)
            {
                if (!_needUpdateBigData) return;
                InitBigDataItem(transaction);
                _bigDataItem.OwnerId = ItemID;
                new ContractBigDataFactory().ModifyOrAdd(_bigDataItem, transaction);
                if (BigDataId != _bigDataItem.Id)
                    BigDataId = _bigDataItem.Id;
                _needUpdateBigData = false;
            }

            #endregion

            #region Залог, скопированный на договор

            /// <summary>
            /// Type of the main collateral of the contract.
            /// </summary>
            public CollateralTypes CollateralType
            {
                get { return (CollateralTypes)GetLongPropertyValue(nameof(CollateralType)); }
                set { SetProperty(nameof(CollateralType), (long)value); }
            }

            public string CollateralField1
            {
                get { return GetStringPropertyValue(nameof(CollateralField1)); }
                set { SetProperty(nameof(CollateralField1), value); }
            }

            public string CollateralField2
            {
                get { return GetStringPropertyValue(nameof(CollateralField2)); }
                set { SetProperty(nameof(CollateralField2), value); }
            }

            public string CollateralField3
            {
                get { return GetStringPropertyValue(nameof(CollateralField3)); }
                set { SetProperty(nameof(CollateralField3), value); }
            }

            public string CollateralField4
            {
                get { return GetStringPropertyValue(nameof(CollateralField4)); }
                set { SetProperty(nameof(CollateralField4), value); }
            }

            /// <summary>
            /// The number field of the collateral (the car type of a vehicle).
            /// </summary>
            public long CollateralField5
            {
                get { return GetLongPropertyValue(nameof(CollateralField5)); }
                set { SetProperty(nameof(CollateralField5), value); }
            }

            public string CollateralField6
            {
                get { return GetStringPropertyValue(nameof(CollateralField6)); }
                set { SetProperty(nameof(CollateralField6), value); }
            }

            public string CollateralField7
            {
                get { return GetStringPropertyValue(nameof(CollateralField7)); }
                set { SetProperty(nameof(CollateralField7), value); }
            }

            public string CollateralField8
            {
                get { return GetStringPropertyValue(nameof(CollateralField8)); }
                set { SetProperty(nameof(CollateralField8), value); }
            }

            /// <summary>
            /// Copies the type and the main fields of the collateral onto the contract, without
            /// saving the contract.
            /// </summary>
            public void FixCollateralRedundancy(CollateralBase collateral)
            {
                CollateralType = collateral.CollateralType;
                CollateralField1 = collateral.MainField1;
                CollateralField2 = collateral.MainField2;
                CollateralField3 = collateral.MainField3;
                CollateralField4 = collateral.MainField4;
                CollateralField5 = collateral.MainField5;
                CollateralField6 = collateral.MainField6;
                CollateralField7 = collateral.MainField7;
                CollateralField8 = collateral.MainField8;
            }

            /// <summary>
            /// Joined identifiers of the observers of the vehicle collateral.
            /// </summary>
            public string ObserverListIdentifiers
            {
                get { return GetStringPropertyValue(nameof(ObserverListIdentifiers)); }
                set { SetProperty(nameof(ObserverListIdentifiers), value); }
            }

            /// <summary>
            /// OKATO codes of the usage territory (alias UsingTerritoryCodes, comma separated).
            /// </summary>
            public List<long> UsingTerritoryOkato
            {
                get
                {
                    return (GetStringPropertyValue("UsingTerritoryCodes") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => long.TryParse(x.Trim(), out var code) ? code : -1)
                        .Where(code => code > 0)
                        .ToList();
                }
            }

            #endregion

            #region Главный и подчиненные договоры

            /// <summary>
            /// The contract whose collaterals this contract uses; 0 or less for none.
            /// </summary>
            public long MasterContractId
            {
                get { return GetLongPropertyValue(nameof(MasterContractId)); }
                set { SetProperty(nameof(MasterContractId), value); }
            }

            public BaseDogovor GetMasterContract(IDbTransaction transaction = null)
            {
                return MasterContractId > 0 ? new ContractItemsFactory().GetById(MasterContractId, transaction) : null;
            }

            [JsonIgnore]
            public BaseDogovor MasterContract => GetMasterContract();

            /// <summary>
            /// The sub-contracts of the scheme made by CreateSubDocs: the contracts whose
            /// BaseDogovorId is this contract and whose state is the placeholder -5
            /// (AdditionalDogovor).
            /// </summary>
            public List<BaseDogovor> GetSubContracts(IDbTransaction transaction = null)
            {
                var factory = new ContractItemsFactory();
                var filter = factory.CreateNewFilter()
                    .Condition("BaseDogovorId", ID)
                    .Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.Equal, (long)DogovorState.AdditionalDogovor);
                return factory.GetByFilter(filter, transaction).ToList();
            }

            private List<BaseDogovor> _subContracts;

            /// <summary>
            /// The sub-contracts, read once.
            /// </summary>
            [JsonIgnore]
            public List<BaseDogovor> SubContracts => _subContracts ?? (_subContracts = GetSubContracts());

            public bool IsUsingSubContracts => SubContracts.Count > 0;

            /// <summary>
            /// Set by CreateSubDocs on the pledge sub-contract, the main one of the scheme.
            /// </summary>
            public bool IsMainInSubDocs => GetBoolPropertyValue(nameof(IsMainInSubDocs));

            /// <summary>
            /// The pledge sub-contract, marked IsMainInSubDocs by CreateSubDocs; null when there is
            /// none.
            /// </summary>
            [JsonIgnore]
            public BaseDogovor PrimarySubContract => SubContracts.FirstOrDefault(x => (x as DogovorInfo)?.IsMainInSubDocs == true);

            /// <summary>
            /// The microloan and fixing sub-contracts (all but the primary one).
            /// </summary>
            [JsonIgnore]
            public List<BaseDogovor> SecondarySubContracts => SubContracts.Where(x => (x as DogovorInfo)?.IsMainInSubDocs != true).ToList();

            /// <summary>
            /// The contracts that prolong this one (BaseDogovorId is this contract), the
            /// sub-contracts of the scheme left out.
            /// </summary>
            public IEnumerable<BaseDogovor> GetChildrenContracts(IDbTransaction transaction = null)
            {
                var factory = new ContractItemsFactory();
                var filter = factory.CreateNewFilter()
                    .Condition("BaseDogovorId", ID)
                    .Condition((long)WellKnownContractTableFields.DogovorType, SearchSign.NotEqual, (long)DogovorState.AdditionalDogovor);
                return factory.GetByFilter(filter, transaction).ToList();
            }

            /// <summary>
            /// The contract that prolongs this one; null when there is none.
            /// </summary>
            public BaseDogovor GetChildContract(IDbTransaction transaction = null)
            {
                return GetChildrenContracts(transaction).FirstOrDefault();
            }

            /// <summary>
            /// Deletes the contract item and, with deleteChildContracts, first the contracts linked
            /// to it by BaseDogovorId (its sub-contracts and the contracts that prolong it).
            /// </summary>
            public void DeleteContract(IDbTransaction transaction, bool deleteChildContracts)
            {
                if (deleteChildContracts)
                {
                    foreach (DogovorInfo child in GetSubContracts(transaction).Concat(GetChildrenContracts(transaction)))
                    {
                        child.DeleteContract(transaction, true);
                    }
                }
                if (!DBItem.Delete(transaction))
                    throw new Exception("ошибка удаления договора " + StringNumber);
            }

            /// <summary>
            /// The parent contracts of the chain (ParentContractsIds).
            /// </summary>
            [JsonIgnore]
            public List<BaseDogovor> ParentContracts => new ContractItemsFactory().GetByIds(ParentContractsIds, null).ToList();

            #endregion

            #region Хранимые поля договора

            /// <summary>
            /// The title of the document pack of the contract (ContractTypeName is its alias).
            /// </summary>
            public string PackTitle => DocumentsFactory.GetPackByAlias(ContractTypeName)?.Title ?? "";

            /// <summary>
            /// Source of the contract.
            /// </summary>
            public string ContractSource
            {
                get { return GetStringPropertyValue(nameof(ContractSource)); }
                set { SetProperty(nameof(ContractSource), value); }
            }

            /// <summary>
            /// Расход по договору
            /// </summary>
            public decimal ProfitOutSt
            {
                get { return GetDecimalPropertyValue(nameof(ProfitOutSt)); }
                set { SetProperty(nameof(ProfitOutSt), value); }
            }

            /// <summary>
            /// Graph type of the current payment graph (GraphSettings.GraphType).
            /// </summary>
            public PaymentGraphTypes PaymentGraphType
            {
                get { return (PaymentGraphTypes)GetLongPropertyValue(nameof(PaymentGraphType)); }
                set { SetProperty(nameof(PaymentGraphType), (long)value); }
            }

            public decimal PaymentGraphVal1St
            {
                get { return GetDecimalPropertyValue(nameof(PaymentGraphVal1St)); }
                set { SetProperty(nameof(PaymentGraphVal1St), value); }
            }

            public decimal PaymentGraphVal2St
            {
                get { return GetDecimalPropertyValue(nameof(PaymentGraphVal2St)); }
                set { SetProperty(nameof(PaymentGraphVal2St), value); }
            }

            private PaymentGraphInfo _summaryPaymentGraph;

            /// <summary>
            /// The summary payment graph of the contract and its operations (alias
            /// SummaryPaymentGraph); null while it is not built.
            /// </summary>
            [JsonIgnore]
            public PaymentGraphInfo SummaryPaymentGraph
            {
                get
                {
                    if (_summaryPaymentGraph == null)
                    {
                        var json = GetStringPropertyValue(nameof(SummaryPaymentGraph));
                        if (!string.IsNullOrEmpty(json))
                        {
                            _summaryPaymentGraph = JsonConvert.DeserializeObject(json, typeof(PaymentGraphInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as PaymentGraphInfo;
                        }
                    }
                    return _summaryPaymentGraph;
                }
                set
                {
                    _summaryPaymentGraph = value;
                    SetProperty(nameof(SummaryPaymentGraph), value == null ? "" : JsonConvert.SerializeObject(value, DRADELIN.Base.Config.JsonDateFormatSettings));
                }
            }

            private List<ServicePriceItem> _openedServicesList;

            /// <summary>
            /// Additional services opened with the contract. Edits of the returned list are saved
            /// when the list is assigned back.
            /// </summary>
            public List<ServicePriceItem> OpenedServicesList
            {
                get
                {
                    if (_openedServicesList == null)
                    {
                        var json = GetStringPropertyValue(nameof(OpenedServicesList));
                        _openedServicesList = string.IsNullOrEmpty(json)
                            ? new List<ServicePriceItem>()
                            : JsonConvert.DeserializeObject<List<ServicePriceItem>>(json, DRADELIN.Base.Config.JsonDateFormatSettings);
                    }
                    return _openedServicesList;
                }
                set
                {
                    _openedServicesList = value;
                    SetProperty(nameof(OpenedServicesList), value == null ? "" : JsonConvert.SerializeObject(value, DRADELIN.Base.Config.JsonDateFormatSettings));
                }
            }

            public string Annotation
            {
                get { return GetStringPropertyValue(nameof(Annotation)); }
                set { SetProperty(nameof(Annotation), value); }
            }

            /// <summary>
            /// Title of the working state of the linked request.
            /// </summary>
            public string RequestWorkingState
            {
                get { return GetStringPropertyValue(nameof(RequestWorkingState)); }
                set { SetProperty(nameof(RequestWorkingState), value); }
            }

            /// <summary>
            /// Refuse (detail) state of the linked request.
            /// </summary>
            public string RequestRefuseState
            {
                get { return GetStringPropertyValue(nameof(RequestRefuseState)); }
                set { SetProperty(nameof(RequestRefuseState), value); }
            }

            /// <summary>
            /// Time the contract was moved to the current ones.
            /// </summary>
            public DateTime LastChangeTimeBeforeActualizationContract
            {
                get { return GetDateTimePropertyValue(nameof(LastChangeTimeBeforeActualizationContract)); }
                set { SetProperty(nameof(LastChangeTimeBeforeActualizationContract), value); }
            }

            /// <summary>
            /// The global state of the contract (request, refused request, opened, closed).
            /// </summary>
            public DogovorGlobalState GlobalState
            {
                get { return (DogovorGlobalState)GetLongPropertyValue(nameof(GlobalState)); }
                set { SetProperty(nameof(GlobalState), (long)value); }
            }

            public string LastEventTapeCommentString_1
            {
                get { return GetStringPropertyValue(nameof(LastEventTapeCommentString_1)); }
                set { SetProperty(nameof(LastEventTapeCommentString_1), value); }
            }

            public string LastEventTapeCommentString_2
            {
                get { return GetStringPropertyValue(nameof(LastEventTapeCommentString_2)); }
                set { SetProperty(nameof(LastEventTapeCommentString_2), value); }
            }

            /// <summary>
            /// The last comment of event tape type 1 (set by the events factory).
            /// </summary>
            [JsonIgnore]
            public IEventTapeItem LastEventTapeComment_1
            {
                get { return string.IsNullOrEmpty(LastEventTapeCommentString_1) ? null : JsonConvert.DeserializeObject<EventTapeItemMock>(LastEventTapeCommentString_1); }
                set { LastEventTapeCommentString_1 = value == null ? "" : JsonConvert.SerializeObject(value); }
            }

            /// <summary>
            /// The last comment of event tape type 2 (set by the events factory).
            /// </summary>
            [JsonIgnore]
            public IEventTapeItem LastEventTapeComment_2
            {
                get { return string.IsNullOrEmpty(LastEventTapeCommentString_2) ? null : JsonConvert.DeserializeObject<EventTapeItemMock>(LastEventTapeCommentString_2); }
                set { LastEventTapeCommentString_2 = value == null ? "" : JsonConvert.SerializeObject(value); }
            }

            /// <summary>
            /// Counts the income and the expense of the contract and its parent contracts (signed
            /// sums of the a2_tasks rows of each profit type) into ProfitInSt, ProfitOutSt and
            /// TotalProfitSt, without saving the contract.
            /// </summary>
            public void CalculateProfitBalance(IDbTransaction transaction)
            {
                var balance = new BaseObjectProfitBalance(this, ParentContractsIds.ToArray()).Calculate(transaction);
                ProfitInSt = balance.Item1;
                ProfitOutSt = balance.Item2;
                TotalProfitSt = balance.Item1 + balance.Item2;
            }

            /// <summary>
            /// Writes the current debt of the contract (DebitTotalSumSt, kept negative) into its
            /// open debt-collection cases that sync the sum, and closes the cases set to finish
            /// once the debt is repaid when there is no debt left.
            /// </summary>
            public void SyncDebitSumWithAccountDeloObject(IDbTransaction transaction)
            {
                var debit = Math.Max(0, -DebitTotalSumSt);
                var factory = new DRADELIN.Base.AccountsReceivable.AccountsReceivableFactory();
                factory.SetSumTForAccountsReceivableWithContract(ID, debit, transaction);
                if (debit == 0)
                    factory.AutoCloseAccountReceivableWithContract(ID, transaction);
            }

            /// <summary>
            /// Id of the request linked to the contract; -1 when there is none.
            /// </summary>
            [JsonIgnore]
            public long RequestId => new RequestItemsFactory().GetLinkedRequest(ID, null)?.ItemID ?? -1;

            /// <summary>
            /// The payment purpose for the QR code: the given description, or "Оплата по договору
            /// №number от date" when it is empty.
            /// </summary>
            public string GeneratePaymentDescription(string paymentDescription, decimal sum)
            {
                return string.IsNullOrEmpty(paymentDescription)
                    ? $"Оплата по договору №{StringNumber} от {GetOpenedDate():dd.MM.yyyy}"
                    : paymentDescription;
            }

            /// <summary>
            /// The primary parameters of the contract (number, filial, document pack, company,
            /// usage territory), one per line, for the change log.
            /// </summary>
            public string GetPrimaryParams(string separator)
            {
                return string.Join(separator, new[]
                {
                    "Номер: " + StringNumber,
                    "Филиал: " + (Filial?.Title ?? FilialId.ToString()),
                    "Пакет документов: " + ContractTypeName,
                    "Компания: " + (Company?.CompanyName ?? CompanyId.ToString()),
                    "Территория эксплуатации: " + GetStringPropertyValue("UsingTerritoryCodes")
                });
            }

            #endregion
        }


    }

}
