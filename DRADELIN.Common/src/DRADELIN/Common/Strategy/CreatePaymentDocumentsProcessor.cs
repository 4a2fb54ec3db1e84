/*
 * Creates or refreshes the cash orders that go with a payment operation. Execute is the entry
 * point. It resolves the payment source and, from the context object, the calculation operation,
 * contract or pay task, and stores them in instance fields. InitPrintArgs or AddSimplePrintArgs
 * then fill up to four print-argument slots, each holding either one PrintArgs or a list of them,
 * and AddPayOrder saves every slot through PayOrderItemsFactory inside the caller's transaction.
 * Order numbers start from the current incoming and outgoing counters and are handed out in
 * sequence across the slots, and each step appends its elapsed seconds to the text log that
 * Execute returns.
 */
using System;
using System.Linq;
using static RennoLio.Dogovor;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Print;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Products;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Money;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Common.Core;
using System.Collections.Generic;
using System.Data;
using DRADELIN.Base.Users;
using DRADELIN.Controls.Utils;
using DRADELIN.Base.Services;

namespace DRADELIN.Common.Strategy
{
    /// <summary>
    /// Per-call state lives in the fields, so the helper methods depend on Execute having filled
    /// them first. One instance keeps those values between calls, and fields that are set only in
    /// some context branches are not cleared.
    /// </summary>
    public class CreatePaymentDocumentsProcessor
    {
        #region локальные объекты
        /// <summary>
        /// First document slot: either _args1 is used on its own or, for contracts with
        /// sub-contracts, _argsList1 carries several documents. Slots 2 to 4 below pair a single
        /// and a list in the same way.
        /// </summary>
        private PrintArgs _args1 = null;
        private List<PrintArgs> _argsList1 = null;
        private PrintArgs _args2 = null;
        private List<PrintArgs> _argsList2 = null;
        private PrintArgs _args3 = null;
        private List<PrintArgs> _argsList3 = null;
        private PrintArgs _args4 = null;
        private List<PrintArgs> _argsList4 = null;
        /// <summary>
        /// Context resolved by Execute: the contract and client, the calculation and payment
        /// operations, an optional pay task, and the payment source whose type decides whether
        /// document ids are scaled.
        /// </summary>
        private DogovorInfo _dog = null;
        private ClientInfo _client = null;
        private Operation _calcOperation = null;
        private Operation _paymentOperation = null;
        private PayTask _payment = null;
        private SourceObject _source = null;
        #endregion

        public CreatePaymentDocumentsProcessor()
        {

        }

        #region инициализация системных параметров печати
        /// <summary>
        /// Fills the print-argument slots for the current context and returns timing lines for the
        /// debug log. With a contract, KassaDocuments supplies up to four documents, optionally
        /// expanded per sub-contract, and this method numbers them. Without a contract, one order
        /// is built by GetPayOrderArgs from either the calculation operation or the pay task.
        /// Execute must have set _source and the context fields before this runs.
        /// </summary>
        protected string InitPrintArgs(long userId, IDbTransaction transaction)
        {
            bool isLogDebug = true;
            string debugLog = "";
            DateTime start = DateTime.Now;
            int payOrderStartNo = -1;
            int cashOrderStartNo = -1;

            var source = _source;

            if (_dog != null)
            {
                //doc1, doc2 - платежи сторон ДКП
                debugLog += KassaDocuments.InitKassaPrintArgs(userId, _calcOperation, _paymentOperation, source, _dog, _client, _dog.State, transaction,
                     out _args1, out _args2, out _args3, out _args4);
                // Sources other than cash or bank get their document ids multiplied by 100, so 997
                // becomes 99700 and 998 becomes 99800. The numbering switches below list both
                // forms, so scaled documents are still numbered.
                if (source.AdditionalInfo.SourceType != MoneyTransferTypes.Cash
                    && source.AdditionalInfo.SourceType != MoneyTransferTypes.Bank)
                {
                    if (_args1 != null)
                        _args1.DocumentId = _args1.DocumentId * 100;
                    if (_args2 != null)
                        _args2.DocumentId = _args2.DocumentId * 100;
                    if (_args3 != null)
                        _args3.DocumentId = _args3.DocumentId * 100;
                    if (_args4 != null)
                        _args4.DocumentId = _args4.DocumentId * 100;
                }
                // A contract split into sub-contracts gets one document per sub-contract in the
                // lists. The ReturnVehicle operation type keeps the single documents instead.
                if (_dog.IsUsingSubContracts && _calcOperation.OperationType != OperationTypes.ReturnVehicle)
                {
                    start = DateTime.Now;
                    // The sub-contract lists are built from slots 1 to 3 as produced above, and
                    // the list for slot 4 comes back from the same call.
                    _dog.InitKassaPrintArgsForSubDocs(userId, _calcOperation, _paymentOperation, _client, source, _args1, _args2, _args3,
                         transaction,
                         out _argsList1, out _argsList2, out _argsList3, out _argsList4);
                    if (isLogDebug)
                        debugLog += "InitPrintArgs-InitKassaPrintArgsForSubDocs: " +
                                    (DateTime.Now - start).TotalSeconds + Environment.NewLine;

                    // Clearing the singles makes both the numbering below and AddPayOrder take the
                    // list branches, because both check the single before its list.
                    _args1 = null;
                    _args2 = null;
                    _args3 = null;
                    _args4 = null;
                }
                start = DateTime.Now;
                // Latest used incoming (In) and, below, outgoing (Out) order numbers for the
                // contract's company and this source. Each is fetched once and then advanced
                // locally.
                payOrderStartNo = (int)new OperationItemsFactory().GetCurrentPayOrderNumber(_dog.CompanyId, MoneyDirection.In, source, transaction);
                if (isLogDebug)
                    debugLog += "InitPrintArgs-GetCurrentPayOrderNumber: " +
                                (DateTime.Now - start).TotalSeconds + Environment.NewLine;

                start = DateTime.Now;
                cashOrderStartNo = (int)new OperationItemsFactory().GetCurrentPayOrderNumber(_dog.CompanyId, MoneyDirection.Out, source, transaction);
                if (isLogDebug)
                    debugLog += "InitPrintArgs-GetCurrentPayOrderNumber2: " +
                                (DateTime.Now - start).TotalSeconds + Environment.NewLine;

                // The next free numbers: for example, a current incoming number of 41 makes the
                // first incoming order 42 and the next one 43.
                var currentPayOrderNumber = payOrderStartNo + 1;
                var currentCashOrderNumber = cashOrderStartNo + 1;

                #region распределение номеров ордеров
                // Slots are numbered in the order 1, 4, 2, 3, and both counters are shared across
                // them. With an incoming counter starting at 42, an incoming slot 1 and an
                // incoming slot 2 get 42 and 43 even if slot 4 is outgoing. Ids that match no case
                // keep whatever number they already had.
                if (_args1 != null)
                {
                    switch (_args1.DocumentId)
                    {
                        //расходный ордер
                        case 998:
                        case 999:
                        case 99800:
                        case 99900:
                            _args1.DocumentNumber = currentCashOrderNumber;
                            currentCashOrderNumber++;
                            break;
                        //приходный ордер
                        case 997:
                        case 99700:
                            _args1.DocumentNumber = currentPayOrderNumber;
                            currentPayOrderNumber++;
                            break;
                    }
                }
                else if (_argsList1 != null)
                {
                    // Only non-null entries are numbered. Each entry's title is then rebuilt as
                    // its number, a dot, the old title and the formatted sum in roubles in
                    // brackets, for example "42. <title> (<sum> руб.)".
                    if (_argsList1.Count(x => x != null) > 0)
                    {
                        var currentOrderGroupName = "";
                        foreach (var item in _argsList1.Where(x => x != null))
                        {
                            switch (item.DocumentId)
                            {
                                //расходный ордер
                                case 998:
                                case 999:
                                case 99800:
                                case 99900:
                                    item.DocumentNumber = currentCashOrderNumber;
                                    currentCashOrderNumber++;
                                    break;
                                //приходный ордер
                                case 997:
                                case 99700:
                                    item.DocumentNumber = currentPayOrderNumber;
                                    currentPayOrderNumber++;
                                    break;
                            }

                            if (string.IsNullOrEmpty(currentOrderGroupName))
                                currentOrderGroupName = item.OrderGroupName;

                            item.DocumentTitle = item.DocumentNumber + ". " + item.DocumentTitle + " (" + CommonTools.FormatSumm(item.Summ) +
                                                 " руб.)";
                        }
                    }
                }
                // Slot 4 is numbered before slots 2 and 3, so its documents take the lower numbers
                // from whichever counter they share with them.
                if (_args4 != null)
                {
                    switch (_args4.DocumentId)
                    {
                        //расходный ордер
                        case 998:
                        case 999:
                        case 99800:
                        case 99900:
                            _args4.DocumentNumber = currentCashOrderNumber;
                            currentCashOrderNumber++;
                            break;
                        //приходный ордер
                        case 997:
                        case 99700:
                            _args4.DocumentNumber = currentPayOrderNumber;
                            currentPayOrderNumber++;
                            break;
                    }
                }
                else if (_argsList4 != null)
                {
                    // The list branch behaves like slot 1's: it numbers non-null entries and adds
                    // the number and sum to each title.
                    if (_argsList4.Count(x => x != null) > 0)
                    {
                        var currentOrderGroupName = "";

                        foreach (var item in _argsList4.Where(x => x != null))
                        {
                            switch (item.DocumentId)
                            {
                                //расходный ордер
                                case 998:
                                case 999:
                                case 99800:
                                case 99900:
                                    item.DocumentNumber = currentCashOrderNumber;
                                    currentCashOrderNumber++;
                                    break;
                                //приходный ордер
                                case 997:
                                case 99700:
                                    item.DocumentNumber = currentPayOrderNumber;
                                    currentPayOrderNumber++;
                                    break;
                            }

                            if (string.IsNullOrEmpty(currentOrderGroupName))
                                currentOrderGroupName = item.OrderGroupName;

                            item.DocumentTitle = item.DocumentNumber + ". " + item.DocumentTitle + " (" + CommonTools.FormatSumm(item.Summ) +
                                                 " руб.)";
                        }
                    }
                }

                // Slot 2 continues from the counters as slots 1 and 4 left them.
                if (_args2 != null)
                {
                    switch (_args2.DocumentId)
                    {
                        //расходный ордер
                        case 998:
                        case 999:
                        case 99800:
                        case 99900:
                            _args2.DocumentNumber = currentCashOrderNumber;
                            currentCashOrderNumber++;
                            break;
                        //приходный ордер
                        case 997:
                        case 99700:
                            _args2.DocumentNumber = currentPayOrderNumber;
                            currentPayOrderNumber++;
                            break;
                    }
                }
                else if (_argsList2 != null)
                {
                    if (_argsList2.Count(x => x != null) > 0)
                    {
                        var currentOrderGroupName = "";
                        foreach (var item in _argsList2.Where(x => x != null))
                        {
                            switch (item.DocumentId)
                            {
                                //расходный ордер
                                case 998:
                                case 999:
                                case 99800:
                                case 99900:
                                    item.DocumentNumber = currentCashOrderNumber;
                                    currentCashOrderNumber++;
                                    break;
                                //приходный ордер
                                case 997:
                                case 99700:
                                    item.DocumentNumber = currentPayOrderNumber;
                                    currentPayOrderNumber++;
                                    break;
                            }

                            if (string.IsNullOrEmpty(currentOrderGroupName))
                                currentOrderGroupName = item.OrderGroupName;

                            item.DocumentTitle = item.DocumentNumber + ". " + item.DocumentTitle + " (" + CommonTools.FormatSumm(item.Summ) +
                                                 " руб.)";
                        }
                    }
                }

                // Slot 3 is numbered last and takes the highest numbers.
                if (_args3 != null)
                {
                    switch (_args3.DocumentId)
                    {
                        //расходный ордер
                        case 998:
                        case 999:
                        case 99800:
                        case 99900:
                            _args3.DocumentNumber = currentCashOrderNumber;
                            currentCashOrderNumber++;
                            break;
                        //приходный ордер
                        case 997:
                        case 99700:
                            _args3.DocumentNumber = currentPayOrderNumber;
                            currentPayOrderNumber++;
                            break;
                    }
                }
                else if (_argsList3 != null)
                {
                    if (_argsList3.Count(x => x != null) > 0)
                    {
                        var currentOrderGroupName = "";

                        foreach (var item in _argsList3.Where(x => x != null))
                        {
                            switch (item.DocumentId)
                            {
                                //расходный ордер
                                case 998:
                                case 999:
                                case 99800:
                                case 99900:
                                    item.DocumentNumber = currentCashOrderNumber;
                                    currentCashOrderNumber++;
                                    break;
                                //приходный ордер
                                case 997:
                                case 99700:
                                    item.DocumentNumber = currentPayOrderNumber;
                                    currentPayOrderNumber++;
                                    break;
                            }

                            if (string.IsNullOrEmpty(currentOrderGroupName))
                                currentOrderGroupName = item.OrderGroupName;

                            item.DocumentTitle = item.DocumentNumber + ". " + item.DocumentTitle + " (" + CommonTools.FormatSumm(item.Summ) +
                                                 " руб.)";
                        }
                    }
                }
                #endregion
            }
            else
            {
                // Without a contract, a calculation operation of type Payment or PaymentFromBank
                // yields one order in slot 1. Otherwise a pay task does, and if neither applies
                // the slots are left as they are.
                if (_calcOperation != null && (_calcOperation.OperationType == OperationTypes.Payment || _calcOperation.OperationType == OperationTypes.PaymentFromBank))
                {
                    Filial filial = null;
                    // The filial and company come from in-memory buffers keyed by the operation's
                    // ids. A missing key leaves them null, and that null is passed to
                    // GetPayOrderArgs.
                    if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(_calcOperation.FilialId))
                        filial = DRADELIN.Base.Filials.Config.FilialsBuffer[_calcOperation.FilialId];

                    Company company = null;
                    if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(_calcOperation.CompanyId))
                        company = DRADELIN.Base.Companies.Config.CompaniesBuffer[_calcOperation.CompanyId];

                    // The money-movement category is looked up in the category buffer, and
                    // FirstOrDefault gives null when it is not there.
                    var category = CategoriesFactory.GetCategoriesFromBuffer()
                        .Where(x => x.ItemID == DRADELIN.Base.PaymentCategories.Config.PaysCategoryBaseMoneyMove).FirstOrDefault();

                    start = DateTime.Now;
                    _args1 = GetPayOrderArgs(userId, filial, company, source,
                       _calcOperation.Direction, category, _calcOperation.Sum, _calcOperation.MoneyDescription,
                       transaction);
                    if (isLogDebug)
                        debugLog += "InitPrintArgs-GetPayOrderArgs: " +
                                    (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }
                else if (_payment != null)
                {
                    Filial filial = null;
                    if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(_payment.FilialId))
                        filial = DRADELIN.Base.Filials.Config.FilialsBuffer[_payment.FilialId];

                    Company company = null;
                    if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(_payment.CompanyId))
                        company = DRADELIN.Base.Companies.Config.CompaniesBuffer[_payment.CompanyId];

                    // Same lookups as the operation branch, but keyed by the pay task's filial and
                    // company ids.
                    var category = CategoriesFactory.GetCategoriesFromBuffer()
                        .Where(x => x.ItemID == DRADELIN.Base.PaymentCategories.Config.PaysCategoryBaseMoneyMove).FirstOrDefault();

                    start = DateTime.Now;

                    _args1 = GetPayOrderArgs(userId, filial, company, source,
                     _payment.Direction, category, _payment.Sum, _payment.MoneyDescription,
                     transaction);
                    if (isLogDebug)
                        debugLog += "InitPrintArgs-GetPayOrderArgs2: " +
                                    (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }
            }

            // Every filled single slot is tagged with the calculation operation id. List entries
            // are not touched here.
            if (_calcOperation != null)
            {
                if (_args1 != null)
                    _args1.CalcOperationId = _calcOperation.Id;
                if (_args2 != null)
                    _args2.CalcOperationId = _calcOperation.Id;
                if (_args3 != null)
                    _args3.CalcOperationId = _calcOperation.Id;
                if (_args4 != null)
                    _args4.CalcOperationId = _calcOperation.Id;
            }
            return debugLog;
        }

        /// <summary>
        /// Builds one incoming (995) or outgoing (996) order for a payment without a contract. It
        /// returns null when the category is a system one, when the source is not used in cash
        /// operations, or when the direction is neither In nor Out. The document number is set
        /// here, not by the numbering in InitPrintArgs.
        /// </summary>
        private PrintArgs GetPayOrderArgs(long userId, Filial filial, Company company, SourceObject source,
            MoneyDirection direction, FinCategory category, double summ, string description,
            IDbTransaction transaction)
        {
            PrintArgs args = null;
            if (!CategoriesFactory.IsSystemCategory(category.ItemID) && source.UseInKassaOperations)
            {
                switch (direction)
                {
                    case MoneyDirection.In:
                        args = new PrintArgs(995, "Приходный ордер", null);
                        break;
                    case MoneyDirection.Out:
                        args = new PrintArgs(996, "Расходный ордер", null);
                        break;
                }

                if (args != null
                    && source.AdditionalInfo.SourceType != MoneyTransferTypes.Cash
                    && source.AdditionalInfo.SourceType != MoneyTransferTypes.Bank)
                {
                    // Same scaling as for contract documents: 995 becomes 99500 when the source is
                    // neither cash nor bank.
                    args.DocumentId = args.DocumentId * 100;
                }

                if (args != null)
                {
                    args.FilialId = filial.ID;
                    args.FilialTitle = filial.Title;
                    args.CompanyName = company.CompanyName;
                    args.CompanyShortName = company.CompanyShortName;
                    args.StructTitle = company.StructTitle;
                    // Falls back to the filial's structure name when the company has none.
                    if (string.IsNullOrEmpty(args.StructTitle))
                        args.StructTitle = filial.StructName;
                    args.CompanyOkpo = company.OKPO;
                    args.Director = company.DirectorFIO;
                    args.Accountant = company.BuxFIO;
                    args.CurrentUserId = userId;
                    // The cashier name is filled only for a positive user id and a user that is
                    // found; otherwise Kassir stays unset.
                    if (userId > 0)
                    {
                        var currentUser = UserItemsFactory.Instance.GetUser(userId, false, transaction);
                        if (currentUser != null)
                            args.Kassir = currentUser.GetFio().Result;
                    }

                    // Uses the company's own counter for this direction. A negative result leaves
                    // the number unset; otherwise, for example, 41 gives 42.
                    var startNo = new OperationItemsFactory().GetCurrentPayOrderNumber(company.ItemID, direction, source, transaction);
                    if (startNo >= 0)
                    {
                        args.DocumentNumber = startNo + 1;
                    }

                    args.Text1 = description;
                    args.Date = DateTime.Now;
                    args.Summ = summ;
                    // Account numbers tied to the category and direction go into AdditionalParams.
                    args.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(category.ItemID, direction);
                }
            }

            return args;
        }

        /// <summary>
        /// Saves one slot: the single args if present, otherwise every non-null entry of the list,
        /// each linked to the payment operation and its company. It returns false as soon as a
        /// factory call yields null and does not undo orders already added. An empty slot, meaning
        /// both are null or the list holds only nulls, counts as success, so callers can run it for
        /// every slot.
        /// </summary>
        protected bool AddPayOrder(long userId, string userName, SourceObject sourceType, PrintArgs args, List<PrintArgs> argsList, Operation paymentOperation, IDbTransaction tran)
        {
            var res = false;
            if (args != null)
            {
                var payOrder = new PayOrderItemsFactory().AddPayOrder(args, sourceType,
                    paymentOperation.CompanyId, userId, userName, paymentOperation.Id, tran);
                if (payOrder != null)
                    res = true;
            }
            else
            {
                if (argsList != null)
                {
                    if (argsList.Count(x => x != null) > 0)
                    {
                        res = true;
                        foreach (var item in argsList.Where(x => x != null))
                        {
                            var payOrder = new PayOrderItemsFactory().AddPayOrder(item, sourceType,
                                paymentOperation.CompanyId, userId, userName, paymentOperation.Id, tran);
                            if (payOrder == null)
                            {
                                res = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        res = true;
                    }
                }
                else
                {
                    res = true;
                }
            }

            return res;
        }

        /// <summary>
        /// Builds a single incoming (997) or outgoing (998) document for a contract payment that
        /// does not go through the full document set. The direction comes from the payment
        /// operation, and the result replaces whatever was in slot 1.
        /// </summary>
        private void AddSimplePrintArgs()
        {
            var dogTitle = "";
            if (_dog != null)
                dogTitle = _dog.StringNumber + " от " + _dog.FactCreationDate.ToString("dd.MM.yyyy") + " г.";

            _args1 = null;

            if (_paymentOperation.Direction == MoneyDirection.In)
            {
                _args1 = new PrintArgs(997); //ПКО
                _args1.DocumentTitle = "ПКО";
            }
            else
            {
                _args1 = new PrintArgs(998); //РКО
                _args1.DocumentTitle = "РКО";
            }

            _args1.Summ = _paymentOperation.Sum;
            // The basis text is added only when a contract title was built.
            if (!string.IsNullOrEmpty(dogTitle))
                _args1.Text1 = "На основании договора " + dogTitle;
            _args1.ClientId = _dog.ClientId;
            _args1.AdditionalParams = "";
            _args1.DogovorId = _dog?.ID ?? -1;
            _args1.DogovorStringNumber = _dog?.StringNumber;

            // Filial, company and signer fields are filled only when the contract's filial is in
            // the buffer; otherwise the document keeps just the sum, text and contract data.
            // Missing company values become empty strings.
            if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(_dog.FilialId))
            {
                var userName = "";
                var filial = DRADELIN.Base.Filials.Config.FilialsBuffer[_dog.FilialId];
                if (_args1 != null)
                {
                    _args1.FilialId = _dog.FilialId;
                    _args1.FilialTitle = filial.Title;
                    var company = _dog.Company;
                    _args1.CompanyName = company?.CompanyName ?? "";
                    _args1.CompanyShortName = company?.CompanyShortName ?? "";
                    _args1.StructTitle = company?.StructTitle ?? "";
                    if (string.IsNullOrEmpty(_args1.StructTitle))
                        _args1.StructTitle = filial.StructName;
                    _args1.Director = company?.DirectorFIO ?? "";
                    _args1.Accountant = company?.BuxFIO ?? "";
                    _args1.Kassir = userName;
                }
            }
        }

        /// <summary>
        /// Records the payment operation, client and source, then resolves the context. It then
        /// either creates cash documents or refreshes existing ones, and returns the accumulated
        /// timing log. It throws on a null operation, an unknown source, a missing or unsupported
        /// context, or any failed save. When updateData is set, paymentContext is not examined.
        /// </summary>
        public string Execute(long userId, string userName, Operation paymentOperation, ClientInfo client,
            DRADELIN.Base.Common.BaseObjects.Contracts.IBaseObject paymentContext, bool forceCreationCashPointDocuments,
            bool updateData,
            IDbTransaction transaction)
        {
            int isLogDebug = 1;
            var debugLog = "";
            DateTime start = DateTime.Now;
            if (paymentOperation == null)
            {
                throw new Exception("не указан объект платежной операции");
            }
            _paymentOperation = paymentOperation;
            _client = client;

            start = DateTime.Now;

            // The source comes from the operation's source code, and a PayTask context below can
            // replace it with the task's own source.
            _source = SourcesManager.GetSourceByCode(paymentOperation.SourceCode);
            if (_source == null)
            {
                throw new Exception("источник оплаты платежной операции не найден");
            }

            // Context dispatch. An Operation is the calculation operation itself, and a
            // CalculationInfo points to one by id; in both cases the contract is loaded when
            // DogovorIdBegin is positive. A PayTask swaps in its own source, a DogovorInfo is
            // taken as the contract, and a ClientInfo is accepted without setting anything.
            if (!updateData)
            {
                if (paymentContext == null)
                {
                    throw new Exception("не указан контекст платежной операции");
                }

                if (paymentContext is Operation)
                {
                    _calcOperation = (Operation)paymentContext;
                    if (_calcOperation.DogovorIdBegin > 0)
                        _dog = (new ContractItemsFactory()).GetById(_calcOperation.DogovorIdBegin,
                            transaction) as DogovorInfo;
                }
                else if (paymentContext is PayTask)
                {
                    _payment = (PayTask)paymentContext;
                    _source = SourcesManager.GetSourceByCode(_payment.SourceTypeId);
                    if (_source == null)
                    {
                        throw new Exception("источник оплаты платежной операции не найден");
                    }
                }
                else if (paymentContext is CalculationInfo)
                {
                    var calc = (CalculationInfo)paymentContext;
                    // A calculation without a positive operation id leaves _calcOperation and _dog
                    // as they were.
                    if (calc.CalculationOperationId > 0)
                    {
                        _calcOperation = new OperationItemsFactory().GetById(calc.CalculationOperationId,
                            transaction);
                        if (_calcOperation == null)
                        {
                            throw new Exception("ошибка получения объекта операции");
                        }

                        if (_calcOperation.DogovorIdBegin > 0)
                            _dog = (new ContractItemsFactory()).GetById(_calcOperation.DogovorIdBegin,
                                transaction) as DogovorInfo;
                    }
                }
                else if (paymentContext is ClientInfo)
                {
                }
                else if (paymentContext is DogovorInfo)
                {
                    _dog = paymentContext as DogovorInfo;
                }
                else
                {
                    throw new Exception("указанный контекст операции не поддерживается");
                }
            }

            if (isLogDebug != 0)
                debugLog += "CreatePaymentDocument-InitContext: " +
                            (DateTime.Now - start).TotalSeconds + Environment.NewLine;

            if (!updateData)
            {
                // Documents are made only when the source asks for them or the caller forces it.
                // Otherwise the call just returns the log.
                if (_source.CreateCashPointDoucments || forceCreationCashPointDocuments)
                {
                    // A contract context takes the simple path with one document in slot 1. Other
                    // contexts go through InitPrintArgs and all four slots.
                    if (paymentContext is DogovorInfo)
                    {
                        //выдача без коробок
                        start = DateTime.Now;
                        AddSimplePrintArgs();
                        debugLog += "CreatePaymentDocument-AddSimplePrintArgs: " +
                                    (DateTime.Now - start).TotalSeconds + Environment.NewLine;

                        start = DateTime.Now;
                        if (!AddPayOrder(userId, userName, _source, _args1, _argsList1, paymentOperation, transaction))
                        {
                            throw new Exception("ошибка добавления кассовых документов");
                        }
                        debugLog += "CreatePaymentDocument-AddPayOrder: " +
                                    (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                    }
                    else
                    {
                        start = DateTime.Now;
                        debugLog += InitPrintArgs(userId, transaction);
                        debugLog += "CreatePaymentDocument-InitPrintArgs: " +
                                    (DateTime.Now - start).TotalSeconds + Environment.NewLine;

                        start = DateTime.Now;
                        // The || chain stops at the first slot that fails, so later slots are not
                        // attempted before the exception is thrown.
                        if (!AddPayOrder(userId, userName, _source, _args1, _argsList1, paymentOperation, transaction) ||
                            !AddPayOrder(userId, userName, _source, _args2, _argsList2, paymentOperation, transaction) ||
                            !AddPayOrder(userId, userName, _source, _args3, _argsList3, paymentOperation, transaction) ||
                            !AddPayOrder(userId, userName, _source, _args4, _argsList4, paymentOperation, transaction))
                        {
                            throw new Exception("ошибка добавления кассовых документов");
                        }

                        debugLog += "CreatePaymentDocument-AddPayOrder2: " +
                                    (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                    }
                }
            }
            else
            {
                start = DateTime.Now;
                // In update mode, each existing order of the payment operation gets the
                // operation's accounting date as its creation time and is saved. The first failed
                // save throws, and earlier updates stay in the transaction.
                var orders = _paymentOperation.GetOrders(transaction);
                debugLog += "CreatePaymentDocument-GetOrders: " +
                            (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                foreach (var order in orders)
                {
                    start = DateTime.Now;
                    order.CreationTime = _paymentOperation.AccountingDate;
                    if (!order.Update(transaction))
                    {
                        throw new Exception("ошибка обновления кассового документа");
                    }

                    debugLog += "CreatePaymentDocument-orderUpdate: " +
                                (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }
            }

            return debugLog;
        }
    }

    #endregion
}
